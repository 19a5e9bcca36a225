using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    /// <summary>
    /// Unit of measure record; its abbreviation serves as the code.
    /// </summary>
    class AdmUnidadesMedidaPeso
    {
        public int CIDUNIDAD { get; set; }
        public string CABREVIATURA { get; set; }
        public string CNOMBREUNIDAD { get; set; }

        public Search ToSearch()
        {
            return new Search()
            {
                Id = CIDUNIDAD,
                Code = CABREVIATURA,
                Name = CNOMBREUNIDAD
            };
        }
    }
}
