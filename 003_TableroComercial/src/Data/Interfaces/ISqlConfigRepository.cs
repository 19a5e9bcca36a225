/*
 * Declares reading, testing and saving the SqlConfig; IsCorrectConnection returns the outcome of
 * the test as a bool.
 */
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    interface ISqlConfigRepository
    {
        Task<SqlConfig> GetConfig();
        Task<bool> IsCorrectConnection(SqlConfig sqlConfig);
        Task SaveConfig(SqlConfig sqlConfig);
    }
}
