using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Inventory
{
    /// <summary>
    /// Products of low rotation in a warehouse, as a sheet of an Excel report.
    /// </summary>
    internal static class LowRotationProduct
    {
        /// <summary>
        /// Reads the stock movement of every product in the warehouse over the period and puts on
        /// the last sheet of the list, under their column titles, the products of low rotation:
        /// those that sold at most inventoryWithoutSale units, or whose rotation (units out over
        /// the units there were) is at most inventoryPercentage percent. Products with no stock
        /// and no movement are left out.
        /// </summary>
        public static async Task LoadDataLowRotationProduct(int idWarehouse, DateTime initialDate, DateTime finalDate, int inventoryWithoutSale, int inventoryPercentage, List<WorksheetProperties> worksheets, CancellationTokenSource cancellationTokenSource)
        {
            var repository = new ProductRepository();
            var products = await repository.GetProductSlowMovement(new FilterReport
            {
                InitialCode = (await repository.GetFirsProduct())?.Code,
                FinalCode = (await repository.GetLastProduct())?.Code,
                InitialDate = initialDate,
                FinalDate = finalDate,
                IdWarehouseSelect = idWarehouse.ToString()
            }, cancellationTokenSource.Token);

            var sheet = worksheets.Last();
            sheet.WorksheetName = "Productos de baja rotación";
            sheet.Filter = $"Sin venta: hasta {inventoryWithoutSale} unidades vendidas  Rotación: hasta {inventoryPercentage} %";
            sheet.ListOfArraysRows = new List<object[]> { new object[] { "Código", "Producto", "Almacén", "Última compra", "Compra", "Existencia inicial", "Entradas", "Salidas", "Rotación", "Existencia", "Costo" } };
            foreach (var product in products)
            {
                product.Percentage = (product.InitialExistence + product.Icome) != 0 ? product.Output / (product.InitialExistence + product.Icome) : 0;
                product.Existence = product.InitialExistence + product.Icome - product.Output;
                if ((product.InitialExistence != 0 || product.Icome != 0 || product.Output != 0 || product.Existence != 0) &&
                    (product.Output <= inventoryWithoutSale || product.Percentage <= inventoryPercentage / 100.0))
                {
                    sheet.ListOfArraysRows.Add(new object[] { product.CodeProduct, product.NameProduct, product.NameStore, string.Format("=DATE({0:yyyy,MM,dd})", product.Date), product.BuySerieFolio,
                        product.InitialExistence, product.Icome, product.Output, product.Percentage, product.Existence, product.Cost });
                }
            }
            sheet.Columns = sheet.ListOfArraysRows[0].Length;
        }
    }
}
