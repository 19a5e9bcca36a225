/*
 * Holds one profile row and turns it into the same Search shape that the currency, product and
 * unit records build.
 */
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    /// <summary>
    /// User profile of the RepositorioAdminPAQ database.
    /// </summary>
    class CAC30000
    {
        public int IDPERFIL { get; set; }
        public string PERFIL { get; set; }
        public string DESCRIPCION { get; set; }

        public Search ToSearch()
        {
            // The profile name fills Code and the description fills Name.
            return new Search()
            {
                Id = IDPERFIL,
                Code = PERFIL,
                Name = DESCRIPCION
            };
        }
    }
}
