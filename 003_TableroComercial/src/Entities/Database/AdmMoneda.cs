using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    /// <summary>
    /// Currency record; its SAT key serves as the code.
    /// </summary>
    class AdmMoneda
    {
        public int CIDMONEDA { get; set; }
        public string CCLAVESAT { get; set; }
        public string CNOMBREMONEDA { get; set; }

        public Search ToSearch()
        {
            return new Search()
            {
                Id = CIDMONEDA,
                Code = CCLAVESAT,
                Name = CNOMBREMONEDA
            };
        }
    }
}
