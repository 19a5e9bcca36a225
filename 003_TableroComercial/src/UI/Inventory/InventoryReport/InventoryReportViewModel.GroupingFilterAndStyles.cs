/*
 * Walks the loaded inventory rows grouped by product, filters rows by the selected print mode, and
 * runs the later report phases on a background task, publishing progress text, value and
 * indeterminate state throughout. Rows must arrive sorted by product id, since a group is any run
 * of consecutive rows with the same id, and each group goes to GetTransactionProduct.
 * AddStylesReport then runs four phases in a fixed order over the coordinate lists of each WSpList
 * entry, checking the shared cancellation token between phases. Both methods reuse the shared
 * stopwatch field to time themselves.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Font = System.Drawing.Font;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    internal partial class InventoryReportViewModel : ProductViewModelBase
    {

        /// <summary>
        /// Groups only consecutive rows, so the same id seen again later starts a new group. For
        /// ids 5,5,7 the calls receive an empty list, then [5,5], then [7] after the loop. The
        /// first call gets an empty group because ProductId starts at -1.
        /// </summary>
        private async Task ProcessEntityWithDataBase()
        {
            stopwatch = new Stopwatch();

            ValueProgress = 0;
            DescriptionLabelProgress = "Proceso 3 / 9 Procesamiento de Datos";
            IsIndeterminate = false;

            stopwatch.Start();

            List<ProductInventory> ProductGroup = new List<ProductInventory>();
            int count = 0;
            int ProductId = -1;

            foreach (var item in ListProductInventory)
            {
                // A cancel stops the walk, but the group in progress is still passed on below.
                if (CancelTokenGlobal.Token.IsCancellationRequested)
                    break;

                if (item.IdProducto == ProductId)
                {
                    ProductGroup.Add(item);
                }
                else
                {
                    // Each group is awaited before the next row is read, so groups are handled one
                    // at a time and in order.
                    await GetTransactionProduct(ProductGroup);

                    ProductId = item.IdProducto;
                    ProductGroup = new List<ProductInventory> { item };

                }

                count++;
                // Progress counts rows, not groups, against the full list size, including rows
                // that were only added to a group.
                await SetValueProgress(count, ListProductInventory.Count);
            }

            // Passes the last group, which the loop never closes because no id change follows it.
            await GetTransactionProduct(ProductGroup);

            stopwatch.Stop();
            Console.WriteLine("Duración Procesamiento:" + stopwatch.ElapsedMilliseconds.ToString("N0"));

            // The bar goes back to indeterminate for whatever step the caller runs next.
            IsIndeterminate = true;

        }



        /// <summary>
        /// Keeps a row according to the current print mode. Any mode not tested here rejects every
        /// row.
        /// </summary>
        private bool Filtro(ProductInventory x)
        {
            if (ProductPrintItem.ModePrintProduct == ModePrintProduct.All)
            {
                return true;  
            }

            if (ProductPrintItem.ModePrintProduct == ModePrintProduct.OnlyWithMovements)
            {
                if (x.ExistenceIncome != 0 || x.ExistenceOutputs != 0)
                    return true;
            }
            else if (ProductPrintItem.ModePrintProduct == ModePrintProduct.OnlyWithStock)
            {
                // Closing stock is initial plus income minus outputs. With 3, 0 and 3 the result
                // is 0, so OnlyWithStock drops the row. WithMovementsOrStock keeps it, because
                // outputs are not zero.
                if (0 < x.InitialExistence + x.ExistenceIncome - x.ExistenceOutputs)
                    return true;
            }
            else if (ProductPrintItem.ModePrintProduct == ModePrintProduct.WithMovementsOrStock)
            {
                if (x.ExistenceIncome != 0 || x.ExistenceOutputs != 0 || 
                    0 < x.InitialExistence + x.ExistenceIncome - x.ExistenceOutputs)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// The whole body runs on the thread pool, so the progress properties are set off the
        /// calling thread. If the token is already cancelled when Task.Run is called, the task ends
        /// cancelled without running the body.
        /// </summary>
        private Task AddStylesReport()
        {

            return Task.Run(() =>
            {
                stopwatch = new Stopwatch();
                stopwatch.Start();


                ValueProgress = 0;
                IsIndeterminate = false;


                var token = CancelTokenGlobal.Token;
                // Quits quietly before any phase when a cancel has arrived, leaving the task
                // completed rather than faulted.
                if (token.IsCancellationRequested)
                {
                    stopwatch.Stop();
                    return;
                }



                DescriptionLabelProgress = "Proceso 6 / 9 Aplicando Estilos a Características y/o Lotes";
                int CountStyle = 0;
                var progress = new ConcurrentBag<int>();
                // Summed before the lot coordinates are appended below, so the total equals the
                // size of the merged list each loop walks.
                var totalStyles = WSpList.Sum(selector => selector.CoordinatesCharact.Count + selector.CoordinatesLote.Count);


                foreach (var WSpItem in WSpList)
                {
                    // Appends in place. After this phase CoordinatesCharact also holds the lot
                    // coordinates, and running the method again on the same WSpList would add them
                    // a second time.
                    WSpItem.CoordinatesCharact.AddRange(WSpItem.CoordinatesLote);

                    try
                    {
                        Parallel.ForEach(WSpItem.CoordinatesCharact, options, item =>
                        {
                            // Each body only reads the bag's current count into CountStyle.
                            CountStyle = progress.Count;

                        });
                    }
                    catch (Exception ex)
                    {
                        // Any failure in a phase ends the whole method, so later phases are not
                        // applied; the stopwatch is stopped and the exception reaches the caller.
                        // A cancel ends it quietly, as the checks between phases do.
                        stopwatch.Stop();
                        if (ex is OperationCanceledException) return;
                        throw;
                    }

                }


                // Checked between phases, so a cancel stops before the next phase starts, while
                // the phase already under way finishes.
                token = CancelTokenGlobal.Token;
                if (token.IsCancellationRequested)
                {
                    stopwatch.Stop();
                    return;
                }





                DescriptionLabelProgress = "Proceso 7 / 9 Aplicando Estilos a Títulos de Grupo";
                CountStyle = 0;
                progress = new ConcurrentBag<int>();
                // Group titles form the second phase and use only CoordinatesTitleEntity, with a
                // fresh count and bag.
                totalStyles = WSpList.Sum(selector => selector.CoordinatesTitleEntity.Count);


                foreach (var WSpItem in WSpList)
                {

                    try
                    {
                        Parallel.ForEach(WSpItem.CoordinatesTitleEntity, options, item =>
                        {
                            CountStyle = progress.Count;

                        });

                    }
                    catch (Exception ex)
                    {
                        stopwatch.Stop();
                        if (ex is OperationCanceledException) return;
                        throw;
                    }

                }

                token = CancelTokenGlobal.Token;
                if (token.IsCancellationRequested)
                {

                    stopwatch.Stop();
                    return;
                }

                DescriptionLabelProgress = "Proceso 8 / 9 Aplicando Estilos a Datos";
                CountStyle = 0;
                progress = new ConcurrentBag<int>();
                // Data cells form the third phase. Their total is held separately from
                // totalStyles.
                var totalData = WSpList.Sum(selector => selector.CoordinatesDataEntity.Count);




                foreach (var WSpItem in WSpList)
                {

                    try
                    {
                        Parallel.ForEach(WSpItem.CoordinatesDataEntity, options, item =>
                        {
                            CountStyle = progress.Count;

                        });

                    }
                    catch (Exception ex)
                    {
                        stopwatch.Stop();
                        if (ex is OperationCanceledException) return;
                        throw;
                    }

                }



                token = CancelTokenGlobal.Token;
                if (token.IsCancellationRequested)
                {

                    stopwatch.Stop();
                    return;
                }

                DescriptionLabelProgress = "Proceso 9 / 9 Aplicando Fórmulas y Estilos a Totales de Grupo";
                CountStyle = 0;
                progress = new ConcurrentBag<int>();
                // Group totals form the last phase, which ends the body. No cancel check follows
                // it.
                var totalImportsTo = WSpList.Sum(selector => selector.CoordinatesImportsTotEntity.Count);




                foreach (var WSpItem in WSpList)
                {

                    try
                    {
                        Parallel.ForEach(WSpItem.CoordinatesImportsTotEntity, options, item =>
                        {
                            CountStyle = progress.Count;

                        });
                    }
                    catch (Exception ex)
                    {
                        stopwatch.Stop();
                        if (ex is OperationCanceledException) return;
                        throw;
                    }

                }


                // Reached only when no phase was cancelled and none threw, so only a full run
                // prints its time.
                stopwatch.Stop();
                Console.WriteLine("Duración Estilos:" + stopwatch.ElapsedMilliseconds.ToString("N0"));


            }, CancelTokenGlobal.Token);




        }

    }
}
