/*
 * Declares asynchronous warehouse queries: first and last entries, search, lookup by id, listing
 * and an inventory report. Most take a nivel, and GetStoreAll also has an overload without one.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IStoreRepository
    {
        Task<Search> GetFirstStore(int nivel);
        Task<Search> GetLastStore(int nivel);
        Task<List<Search>> GetStoreSearch(string search, int nivel);
        Task<List<Search>> GetStoreSearchById(int Id);
        Task<List<SelectItem>> GetStoreAll(int nivel);
        Task<List<SelectItem>> GetStoreAll();
        Task<List<WarehouseInventory>> GetWarehouseInventory(FilterWarehouseInventory filter, CancellationToken cancellationToken, int nivel);

    }
}
