/*
 * Groups a sorted inventory movement list by product and, for each group whose first row has
 * movement type 1, calls ProcessProduct when the group passes the filter chosen in
 * ProductPrintItem.ModePrintProduct, reporting progress per row. A separate entry point times a
 * background pass over each worksheet's characteristic and lot coordinates. Both methods share the
 * stopwatch field, which EnterStylesBackground replaces with a new instance, and the cancellation
 * token and progress reporter of DrcOption.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities;
using Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    #region ARCHIVO OBSOLETO
    internal partial class InventoryReportViewModel : ProductViewModelBase
    {
        private sealed partial class InventoryExcelExport
        {
            /// <summary>
            /// Funcion que ejecuta el proceso en segundo plano al estar procesando los decoradores
            /// </summary>
            public async Task ProccesDesigContainer()
            {
                // Start resumes the shared stopwatch, so time already on it from an earlier run is
                // added to.
                stopwatch.Start();
                int Count = 0;
                // -1 makes the first row always open a new group, provided no product has id -1.
                int IdProduct = -1;

                // Starts empty, so the check at the first group boundary finds no first row and
                // sends nothing.
                List<Entities.Domain.ProductInventory> ProductIvIt = new List<Entities.Domain.ProductInventory>();

                // Grouping relies on rows of the same product being next to each other; a product
                // split across the list is processed as separate groups.
                foreach (var ProductInventoryitem in ListProductInventory)
                {
                    // A cancel leaves the loop, but the group collected so far still goes through
                    // the final check after the loop.
                    if (DrcOption.CancelTokenGlobal.Token.IsCancellationRequested)
                        break;

                    if (ProductInventoryitem.IdProducto == IdProduct)
                        ProductIvIt.Add(ProductInventoryitem);
                    else
                    {

                        // Every filter reads only the first row of the group, which holds the
                        // initial stock, incoming and outgoing totals.
                        if (ProductIvIt?.FirstOrDefault()?.TypeMovement == 1)
                        {
                            switch (ProductPrintItem.ModePrintProduct)
                            {
                                case ModePrintProduct.All:
                                    await ProcessProduct(ProductIvIt);
                                    break;
                                case ModePrintProduct.OnlyWithMovements:
                                    // A group counts as having movements when incoming or outgoing
                                    // differs from zero.
                                    if (ProductIvIt?.FirstOrDefault()?.ExistenceIncome != 0 || ProductIvIt?.FirstOrDefault()?.ExistenceOutputs != 0)
                                        await ProcessProduct(ProductIvIt);
                                    break;
                                case ModePrintProduct.OnlyWithStock:
                                    // The null fallback wraps the whole sum; for example 10
                                    // initial + 5 in − 12 out gives 3, which passes the
                                    // greater-than-zero test, while exactly 0 does not.
                                    double FinalExistence = ProductIvIt?.FirstOrDefault()?.InitialExistence + ProductIvIt?.FirstOrDefault()?.ExistenceIncome
                                        - ProductIvIt?.FirstOrDefault()?.ExistenceOutputs ?? 0;
                                    if ((double)0 < FinalExistence)
                                        await ProcessProduct(ProductIvIt);
                                    break;
                                case ModePrintProduct.WithMovementsOrStock:
                                    // The stock test below is reached only when the movement test
                                    // fails, so a group is sent at most once.
                                    if (ProductIvIt?.FirstOrDefault()?.ExistenceIncome != 0 || ProductIvIt?.FirstOrDefault()?.ExistenceOutputs != 0)
                                        await ProcessProduct(ProductIvIt);
                                    else if (ProductIvIt?.FirstOrDefault()?.ExistenceIncome == 0 || ProductIvIt?.FirstOrDefault()?.ExistenceOutputs == 0)
                                    {
                                        double FinalStock = ProductIvIt?.FirstOrDefault()?.InitialExistence + ProductIvIt?.FirstOrDefault()?.ExistenceIncome
                                        - ProductIvIt?.FirstOrDefault()?.ExistenceOutputs ?? 0;
                                        if ((double)0 < FinalStock)
                                            await ProcessProduct(ProductIvIt);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        // The current row opens the next group only after the previous group was
                        // checked.
                        IdProduct = ProductInventoryitem.IdProducto;
                        ProductIvIt = new List<Entities.Domain.ProductInventory> { ProductInventoryitem };
                    }
                    // Progress counts rows, not products, against the full list size.
                    await DrcOption.SetValueProgress(++Count, ListProductInventory.Count);
                }

                //Esta instrucción se encarga de procesar el ultimo valor que quedo en la lista ProductIvIt
                if (ProductIvIt?.FirstOrDefault()?.TypeMovement == 1)
                {
                    // Same filtering as inside the loop, applied to the group still open when
                    // iteration ends.
                    switch (ProductPrintItem.ModePrintProduct)
                    {
                        case ModePrintProduct.All:
                            await ProcessProduct(ProductIvIt);
                            break;
                        case ModePrintProduct.OnlyWithMovements:
                            if (ProductIvIt?.FirstOrDefault()?.ExistenceIncome != 0 || ProductIvIt?.FirstOrDefault()?.ExistenceOutputs != 0)
                                await ProcessProduct(ProductIvIt);
                            break;
                        case ModePrintProduct.OnlyWithStock:
                            double FinalExistence = ProductIvIt?.FirstOrDefault()?.InitialExistence + ProductIvIt?.FirstOrDefault()?.ExistenceIncome
                                - ProductIvIt?.FirstOrDefault()?.ExistenceOutputs ?? 0;
                            if ((double)0 < FinalExistence)
                                await ProcessProduct(ProductIvIt);
                            break;
                        case ModePrintProduct.WithMovementsOrStock:
                            if (ProductIvIt?.FirstOrDefault()?.ExistenceIncome != 0 || ProductIvIt?.FirstOrDefault()?.ExistenceOutputs != 0)
                                await ProcessProduct(ProductIvIt);
                            else if (ProductIvIt?.FirstOrDefault()?.ExistenceIncome == 0 || ProductIvIt?.FirstOrDefault()?.ExistenceOutputs == 0)
                            {
                                double FinalStock = ProductIvIt?.FirstOrDefault()?.InitialExistence + ProductIvIt?.FirstOrDefault()?.ExistenceIncome
                                 - ProductIvIt?.FirstOrDefault()?.ExistenceOutputs ?? 0;
                                if ((double)0 < FinalStock)
                                    await ProcessProduct(ProductIvIt);
                            }
                            break;
                        default:
                            break;
                    }

                }
                stopwatch.Stop();
            }


            /// <summary>
            /// Funcion de los estilos del excel
            /// </summary>
            public async Task EnterStylesBackground()
            {
                // A fresh stopwatch here means the time printed below covers only the styling
                // pass.
                stopwatch = new Stopwatch();
                // Task.Run unwraps the returned task, so this awaits the whole pass; the token
                // only stops it if cancelled before it starts.
                await Task.Run(() => StylesBackground(), DrcOption.CancelTokenGlobal.Token);
                // N0 prints the milliseconds as a whole number with digit grouping.
                Console.WriteLine("Duración Estilos:" + stopwatch.ElapsedMilliseconds.ToString("N0"));
            }

            private async Task StylesBackground()
            {
                DrcOption.DescriptionLabelProgress = "Proceso 6 / 6 Aplicando Estilos a Características y/o Lotes";
                stopwatch.Start();
                int CountStyle = 0, totalStyles;
                var progress = new ConcurrentBag<int>();

                // The total is taken before lots are merged into the characteristic list, so each
                // coordinate is counted once.
                totalStyles = WSpList.Sum(selector => selector.CoordinatesCharact.Count + selector.CoordinatesLote.Count);

                foreach (var WSpItem in WSpList)
                {
                    // Lot coordinates are appended to the characteristic list itself, so running
                    // this again on the same WSpList would add the lots a second time.
                    WSpItem.CoordinatesCharact.AddRange(WSpItem.CoordinatesLote);
                    // All coordinates of one worksheet are run concurrently, and worksheets are
                    // handled one after another.
                    await Task.WhenAll(
                        WSpItem.CoordinatesCharact.Select(
                            async coordenadas =>
                            {
                            }
                    ));
                }

                // Stops the stopwatch whose elapsed time the caller prints.
                stopwatch.Stop();
            }
        }
    }
    #endregion
}
