/*
 * Stand-in for the CONTPAQi Comercial SDK (SDKCONTPAQ.Comercial): the readings the inventory report (InventoryReportViewModel.GenerateReport)
 * asks for by their SDK-style names: the inventory of the products, global or per warehouse,
 * through the inventory queries of ProductRepository, and the series of each product.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Inventory.InventoryReport;

namespace SDKCONTPAQ.Comercial
{
    static class CsdkComercial
    {
        /// <summary>
        /// Adds the global inventory of the products of the filter to the list.
        /// </summary>
        public static async Task BDGetListProductInventariesDB(List<ProductInventory> list, FilterReport filter) =>
            list.AddRange(await new ProductRepository().GetInventoryReport(filter, CancellationToken.None));

        /// <summary>
        /// Adds the inventory per warehouse of the products and warehouses of the filter to the
        /// list.
        /// </summary>
        public static async Task BDGetListProductAvailableDB(List<ProductInventory> list, FilterReport filter) =>
            list.AddRange(await new ProductRepository().GetInventoryReportByWarehouse(filter, CancellationToken.None));

        /// <summary>
        /// Gives each product row its series: one block per lot of its serie rows (TypeMovement 4)
        /// in the same warehouse, with their serial numbers.
        /// </summary>
        public static Task BDGetListSeriesByProductsDB(List<ProductInventory> list, FilterReport filter)
        {
            var series = list.Where(x => x.TypeMovement == 4).ToLookup(x => (x.IdProducto, x.IdWareHouse));
            foreach (var row in list.Where(x => x.TypeMovement == 1))
                row.Series = series[(row.IdProducto, row.IdWareHouse)].GroupBy(x => x.LotNumber)
                    .Select(lot => new SerieGroup { NotWhere = 4, SerieList = lot.Select(x => x.NumberSerie).ToList() }).ToList();
            return Task.CompletedTask;
        }
    }
}
