/*
 * Declares asynchronous currency operations: saving a currency id with a checked flag, reading one
 * bool setting, and listing currencies.
 */
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    interface ICurrencyRepository
    {
        Task<bool> InsertUpdateCurrency(int idMoneda, bool check);
        Task<bool> GetCurrent();
        Task<System.Collections.Generic.List<Search>> GetListCurrent();
    }
}
