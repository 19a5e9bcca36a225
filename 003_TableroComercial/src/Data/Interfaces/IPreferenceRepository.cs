/*
 * Declares asynchronous preference storage: reading preference values for a user id, and inserting
 * users, preferences and preference values, with each insert returning a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Database.BI;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IPreferenceRepository
    {
        Task<List<PreferenciasValue>> GetPreferenciasBy(int idUser);
        Task<bool> InsertUsuario(UsuarioBI user);
        Task<bool> InsertPreferenceValue(PreferenciasValue preferencias);
        Task<bool> InsertPreference(PreferenciasBI preferencia);
    }
}
