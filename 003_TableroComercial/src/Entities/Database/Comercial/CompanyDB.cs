using System.Linq;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database.Comercial
{
    /// <summary>
    /// Company record from the Empresas table of the general database.
    /// </summary>
    class CompanyDB
    {
        public int CIDEMPRESA { get; set; }
        public string CNOMBREEMPRESA { get; set; }
        public string CRUTADATOS { get; set; }

        /// <summary>
        /// The company database is named after the last folder of its data route, so
        /// "C:\Compac\Empresas\adDEMO\" gives "adDEMO".
        /// </summary>
        public Company ToDomain()
        {
            return new Company()
            {
                Id = CIDEMPRESA,
                Name = CNOMBREEMPRESA,
                Route = CRUTADATOS,
                DataBase = CRUTADATOS?.TrimEnd('\\', '/').Split('\\', '/').Last()
            };
        }
    }
}
