/*
 * Declares asynchronous access to permission data. It reads permissions and warehouse access for a
 * level, lists profiles by a search string, inserts access, permission and report records, and
 * reads or updates the stored level. Each write returns success as a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Database.BI;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IPermissionRepository
    {
        Task<List<PermissionRegistration>> GetPermisos(int nivel);
        Task<List<Search>> GetPerfiles(string search);
        Task<bool> InsertAccess(BIAccess access);
        Task<bool> InsertPermission(BIPermission permission);
        Task<bool> InsertReport(BIReport report);
        Task<int> GetNivelDB();
        Task<bool> UpdateNivelDB(int nivel);
        Task<bool> InsertUpdateAccessWarehouse(BIalmacenAcceso access);
        Task<bool> InsertAccessWarehouse(BIalmacenAcceso access);
        Task<List<SelectItem>> GetAccessWarehouse(int nivel);
    }
}
