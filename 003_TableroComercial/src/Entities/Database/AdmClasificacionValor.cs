using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    /// <summary>
    /// Classification value record mapped to the domain type used in filters.
    /// </summary>
    class AdmClasificacionValor
    {
        public int CIDVALORCLASIFICACION { get; set; }
        public string CCODIGOVALORCLASIFICACION { get; set; }
        public string CVALORCLASIFICACION { get; set; }

        public ClassificationValue ToDomain()
        {
            return new ClassificationValue()
            {
                Id = CIDVALORCLASIFICACION,
                Code = CCODIGOVALORCLASIFICACION,
                Description = CVALORCLASIFICACION
            };
        }
    }
}
