/*
 * Declares the product queries behind searches, top rankings, inventory, kardex, max/min and
 * slow-movement reports, plus one write that saves a max/min setting. Most report queries take a
 * FilterReport or a more specific filter together with a CancellationToken. The warehouse units
 * and amounts, price list and product max/min queries take no token, so they cannot be cancelled
 * through this interface.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IProductRepository
    {
        Task<Search> GetFirsProduct();
        Task<Search> GetLastProduct();
        
        /// <summary>
        /// The typo argument defaults to TypoProduc.AllProduc, so a plain text search is not
        /// narrowed by product type.
        /// </summary>
        Task<List<Search>> GetProductSearch(string search, TypoProduc typo = TypoProduc.AllProduc);
        Task<List<Search>> GetProductSearchById(int Id);
        Task<List<Product>> GetTopProduct(FilterReport filter, CancellationToken cancellationToken);
        Task<List<Product>> GetTopProductUnit(FilterReport filter, CancellationToken cancellationToken);
        Task<List<ProductInventory>> GetInventoryReport(FilterReport filter, CancellationToken cancellationToken);
        Task<List<ProductInventory>> GetInventoryReportByWarehouse(FilterReport filter, CancellationToken cancellationToken);

        Task<List<Kardex>> GetKardexGlobal(FilterReport filter, CancellationToken cancellationToken);
        Task<List<Kardex>> GetKardexStore(FilterReport filter, CancellationToken cancellationToken);
        Task<List<MaximumMinimum>> GetMaxMinByWarehouse(FilterMaxMin filter, CancellationToken cancellationToken);
        Task<List<SlowMovement>> GetProductSlowMovement(FilterReport filter, CancellationToken cancellationToken);
        Task<List<ProductWarehouse>> ProductsWarehouseUnits(FilterWarehouseSale filter);
        /// <summary>
        /// Takes the same filter as the units query, plus an int idCurrent.
        /// </summary>
        Task<List<ProductWarehouse>> ProductsWarehouseAmounts(FilterWarehouseSale filter, int idCurrent);
        Task<List<ProductWithPriceList>> GetProductWithPrices(FilterProduct filter);
        Task<List<ProductMaxMin>> GetProductMaxMin(FilterAnalisisMaxMin filter);
        /// <summary>
        /// Returns a bool that reports success of the insert or update.
        /// </summary>
        Task<bool> InsertOrUpdateMaxMin(SelectProductWHInventoryMaxMin item);
    }
}
