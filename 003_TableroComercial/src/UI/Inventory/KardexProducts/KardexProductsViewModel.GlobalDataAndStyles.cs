/*
 * Builds the kardex report from ListKardex and then formats the Excel sheets in WSpList.
 * ProcessData walks ListKardex once and keeps the rows that pass the existence-control filter. It
 * hands each run of consecutive rows with the same IdProducto to ProductList. ApplyStyles then
 * runs five styling phases in a fixed order on a long-running background task: group titles,
 * initial inventory rows, data, group totals and characteristics. Each phase reads one coordinate
 * list per sheet, styles those row ranges in parallel through Excel interop, and then clears and
 * nulls that list. Progress is pushed to the UI through the dispatcher, and CancelTokenGlobal is
 * checked between rows and between phases.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using CheckBox = System.Windows.Controls.CheckBox;
using Range = Microsoft.Office.Interop.Excel.Range;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    partial class KardexProductsViewModel : ProductViewModelBase
    {
        #region Estado de los estilos
        /// <summary>
        /// Progress of the styling phase running: ranges styled so far, their running counts and
        /// the ranges of the phase on every sheet.
        /// </summary>
        int CountStyle;
        /// <summary>
        /// Each phase of ApplyStyles starts with a fresh empty bag, CountStyle back at zero and
        /// totalStyles set to that phase's range count summed over all sheets.
        /// </summary>
        ConcurrentBag<int> progress = new ConcurrentBag<int>();
        int totalStyles;

        /// <summary>
        /// One lock per styling phase, so its parallel workers show their errors one at a time.
        /// </summary>
        object lockErrorSaveTitleEntity = new object(), lockErrorSaveRowInitialInv = new object(), lockErrorSaveDataEntity = new object(), lockErrorSaveImportsTotEntity = new object(), lockErrorSaveCharact = new object();

        /// <summary>
        /// Shows a message on the UI thread, from whatever thread the styling runs on.
        /// </summary>
        void DisplayMessage(string message, string caption, MessageBoxImage icon) =>
            Application.Current.Dispatcher.Invoke(() => MessageBox.Show(message, caption, MessageBoxButton.OK, icon));

        /// <summary>
        /// Writes the kardex block of one product (its rows, all with the same IdProducto) on the
        /// last sheet of WSpList.
        /// </summary>
        Task ProductList(List<Kardex> GroupEntity) => ListKardexGroupEntitiesProductsGlobal(GroupEntity);
        #endregion

        #region Método que procesa la información que exportará en el reporte
        /// <summary>
        /// Groups the kept kardex rows by product and writes each group, reporting progress per
        /// row. Grouping works on runs, so all rows of a product must be contiguous in ListKardex;
        /// a product split into two runs reaches ProductList twice.
        /// </summary>
        private async Task ProcessData()
        {
            //Proceso 2
            //Variables
            var stopWatch = new Stopwatch();
            // Switches the progress bar to a determinate bar starting at zero; the end of the
            // method switches it back to indeterminate.
            ValueProgress = 0;
            DescriptionLabelProgress = "Proceso 2 / 10 Procesamiento de Datos";
            IsIndeterminate = false;

            stopWatch.Start();
            //Lista donde se almacenaran los kardex agrupados por producto
            List<Kardex> GroupEntity = new List<Kardex>();
            //Contador de productos
            int i = 0;
            //almacena el IdProducto del producto anterior, si son distintos hubo un cambio y se guardan en la lista de GroupEntity
            int IdProd = -1;

            // A row is kept unless its ExistenceControl is 2 or 3 and its TransferType is 3. For
            // example, ExistenceControl 2 with TransferType 1 is kept, ExistenceControl 3 with
            // TransferType 3 is skipped, and ExistenceControl 1 is kept whatever its TransferType.
            // Each ProductList call is awaited before the next row is read, so groups are written
            // one at a time in list order.
            foreach (var item in ListKardex)
            {
                // Cancellation is checked before every row. A break leaves the pending group in
                // GroupEntity, and that group is still written after the loop.
                var cancelToken = CancelTokenGlobal.Token;
                if (cancelToken.IsCancellationRequested) break;

                //Obtiene aquellos registros que estan eliminados y son de venta o son de stock en existencia pero de cualquier tipo de movimiento
                if (((item.ExistenceControl == 2 || item.ExistenceControl == 3) && item.TransferType != 3) ||
                    (item.ExistenceControl != 2 && item.ExistenceControl != 3))
                {
                    //si sigue en el mismo producto agrega a GroupEntity
                    if (item.IdProducto == IdProd)
                        GroupEntity.Add(item);
                    else
                    {
                        //De lo contrario procesa la lista del producto anterior
                        await ProductList(GroupEntity);
                        //LE asigna el nuevo valor a IdProd siendo el nuevo producto
                        IdProd = item.IdProducto;

                        //Reinicia la lista
                        GroupEntity = new List<Kardex> { item };
                    }
                }
                // Counts every row, kept or skipped, so progress reaches ListKardex.Count at the
                // end of a full pass; 500 rows with 40 skipped still report 500 of 500.
                i += 1;
                await SetValueProgress(i, ListKardex.Count);//Al final es importante acomodar este evento para que di el progreso
            }

            // Writes the last run, which the loop never flushes because a flush only happens when
            // a new IdProducto appears.
            await ProductList(GroupEntity);

            stopWatch.Stop();
            // Elapsed time goes to the console only, in milliseconds with group separators.
            Console.WriteLine("Duración Procesamiento:" + stopWatch.ElapsedMilliseconds.ToString("N0"));

            IsIndeterminate = true;//Quitamos el progreso exacto y ponemos el progreso indeterminado
        }
        #endregion

        #region Métodos que dan estilos al documento de Excel

        /// <summary>
        /// Styles every recorded region of every sheet in five sequential phases. Within a phase,
        /// sheets are handled one after another and the ranges of one sheet are handled in
        /// parallel. Every coordinate list must be non-null on entry and is left null on exit, so
        /// this runs once per filled WSpList.
        /// </summary>
        private async Task ApplyStyles()
        {
            try
            {
                // LongRunning gives the body its own thread so the UI stays responsive, which is
                // why progress properties are only touched through
                // Application.Current.Dispatcher.Invoke. If the token is already cancelled when
                // the task is scheduled, the body never runs and the await throws
                // TaskCanceledException. A return inside the body just ends the task normally.
                await Task.Factory.StartNew(() =>
                {
                    #region Dimensión del Excel
                    Stopwatch stopWatch = new Stopwatch();

                    // Resets the bar to a determinate state at zero before the first phase.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ValueProgress = 0;
                        DescriptionLabelProgress = "Proceso 6 / 10 Aplicando Estilos a Títulos de Grupo";
                        IsIndeterminate = false;
                    });

                    // A cancellation between phases ends the whole body, and the coordinate lists
                    // of phases not yet run are left as they are.
                    if (CancelTokenGlobal.Token.IsCancellationRequested) return;

                    stopWatch.Start();

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DescriptionLabelProgress = "Proceso 6 / 10 Aplicando Estilos a Títulos de Grupo";
                    });

                    // Resets the shared progress state for this phase; totalStyles counts ranges,
                    // not rows or cells.
                    CountStyle = 0;
                    progress = [];
                    totalStyles = WSpList.Sum(selector => selector.CoordinatesTitleEntity.Count);

                    // A new lock for each phase, so only the workers of this phase contend on it.
                    lockErrorSaveTitleEntity = new();

                    // Each sheet's ranges finish before the next sheet starts.
                    foreach (WorksheetProperties WSpItem in WSpList)
                    {
                        // Only cancellation is caught at sheet level. Errors on single ranges are
                        // handled inside the worker, so one bad range does not stop the rest of
                        // the sheet.
                        try
                        {
                            // Longest ranges first, with ties broken by the later start row. For
                            // example, (5,10), (12,14) and (20,25) sort as (20,25), (5,10),
                            // (12,14), since both six-row ranges come before the three-row one.
                            // The items are then styled concurrently, so they can finish in any
                            // order.
                            Parallel.ForEach(new ConcurrentBag<(int start, int end)>(WSpItem.CoordinatesTitleEntity.OrderByDescending(OrBy => OrBy.Item2 - OrBy.Item1 + 1)
                                .ThenByDescending(ThBy => ThBy.Item1)), options, (item) =>
                            {
                                try
                                {
                                    (int Item1Rows, int Item2Rows) = item;
                                    // All workers of a sheet share the same Worksheet object,
                                    // while each creates and releases its own Range objects.
                                    Worksheet excelSheet = (Worksheet)WSpItem.excelSheet;

                                    // Merges column A over the whole group, so (5,10) turns A5:A10
                                    // into one cell. The wrapper is released at once because the
                                    // variable is reused below.
                                    Range excelRange = (Range)excelSheet.Range["A" + (Item1Rows), "A" + (Item2Rows)];
                                    excelRange.Merge();
                                    Marshal.FinalReleaseComObject(excelRange);

                                    // First styles the whole block from A to AB as a title. The
                                    // next range overrides every row after the first, so in (5,10)
                                    // only row 5 keeps bold text and this fill, while rows 6 to 10
                                    // get plain text and the second fill.
                                    Range Rango1 = (Range)excelSheet.Range["A" + (Item1Rows), "AB" + (Item2Rows)];

                                    //Negrita
                                    Rango1.Font.Bold = true;
                                    Rango1.Font.Name = "Calibri";
                                    Rango1.Font.Color = 2240304;

                                    Rango1.Borders.LineStyle = 8;
                                    Rango1.Interior.Color = 15775929;

                                    excelRange = (Range)excelSheet.Range["A" + (Item1Rows + 1), "AB" + (Item2Rows)];

                                    excelRange.Font.Bold = false;
                                    excelRange.Font.Name = "Calibri";
                                    excelRange.Font.Color = 2240304;
                                    excelRange.Borders.LineStyle = 8;

                                    excelRange.Interior.Color = 11191294;

                                    // FinalReleaseComObject drops the runtime callable wrappers,
                                    // so the .NET side holds no Excel references to these ranges
                                    // once the worker returns.
                                    Marshal.FinalReleaseComObject(excelRange);
                                    Marshal.FinalReleaseComObject(Rango1);
                                }
                                catch (Exception ex)
                                {
                                    // Dispatcher.Invoke blocks until the message box is closed.
                                    // While one error is shown, other failing workers of this
                                    // phase wait here; workers that do not fail keep running.
                                    lock (lockErrorSaveTitleEntity)
                                    {
                                        DisplayMessage(ex.Message, "Error al dar estilos estilos Título Entidad", MessageBoxImage.Error);
                                    }
                                }
                            });
                        }
                        catch (OperationCanceledException) { }
                        // Also reached after a swallowed OperationCanceledException, which
                        // Parallel.ForEach raises when the token in its ParallelOptions is
                        // cancelled. Clearing and nulling the list frees the coordinates, and
                        // means this phase cannot run again on the same sheets.
                        WSpItem.CoordinatesTitleEntity.Clear();
                        WSpItem.CoordinatesTitleEntity = null;
                    }

                    stopWatch.Stop();

                    // Timing is written to the console only.
                    Console.WriteLine("Duración Estilos Títulos de Grupo:" + stopWatch.ElapsedMilliseconds.ToString("N0"));
                    #endregion

                    #region Dimensión del Excel
                    // Checked again so a cancellation during the title phase stops before the
                    // initial-inventory phase.
                    if (CancelTokenGlobal.Token.IsCancellationRequested) return;

                    stopWatch = new Stopwatch();

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DescriptionLabelProgress = "Proceso 7 / 10 Aplicando Estilos a Fila Inventario Inicial";
                    });

                    stopWatch.Start();

                    // Same reset as the title phase; here the count is of single row numbers.
                    CountStyle = 0;
                    progress = [];
                    totalStyles = WSpList.Sum(selector => selector.CoordinatesRowInitialInv.Count);

                    lockErrorSaveRowInitialInv = new();

                    foreach (WorksheetProperties WSpItem in WSpList)
                    {
                        try
                        {
                            // Row numbers in descending order, for example 40, 25 then 9. Each one
                            // is a single row, and the rows are styled concurrently.
                            Parallel.ForEach(new ConcurrentBag<int>(WSpItem.CoordinatesRowInitialInv.OrderByDescending(OrBy => OrBy)), options, (item) =>
                            {
                                try
                                {
                                    Worksheet excelSheet = (Worksheet)WSpItem.excelSheet;

                                    // Calls Merge on the single cells A and B of the row,
                                    // releasing each Range before the next one is taken.
                                    Range result = (Range)excelSheet.Range["A" + item];
                                    result.Merge();
                                    Marshal.FinalReleaseComObject(result);
                                    result = (Range)excelSheet.Range["B" + item];
                                    result.Merge();
                                    Marshal.FinalReleaseComObject(result);

                                    // Styles the whole row from A to AB in bold with its own fill,
                                    // using the same font, colour and border as the title rows.
                                    result = (Range)excelSheet.Range["A" + item, "AB" + item];
                                    result.Font.Bold = true;
                                    result.Font.Name = "Calibri";
                                    result.Font.Color = 2240304;
                                    result.Borders.LineStyle = 8;
                                    result.Interior.Color = 16768232;

                                    Marshal.FinalReleaseComObject(result);
                                }
                                catch (Exception ex)
                                {
                                    lock (lockErrorSaveRowInitialInv)
                                    {
                                        DisplayMessage(ex.Message, "Error al dar estilos a fila de inventario inicial en reporte de kardex", MessageBoxImage.Error);
                                    }
                                }
                            });
                        }
                        catch (OperationCanceledException) { }
                        // Frees this sheet's initial-inventory rows once they are styled, whether
                        // or not the phase was cancelled.
                        WSpItem.CoordinatesRowInitialInv.Clear();
                        WSpItem.CoordinatesRowInitialInv = null;
                    }

                    stopWatch.Stop();
                    Console.WriteLine("Duración Estilos Inventario inicial:" + stopWatch.ElapsedMilliseconds.ToString("N0"));

                    #endregion

                    #region Dimensión del Excel
                    // Stops before the data phase if cancellation arrived during the
                    // initial-inventory phase.
                    if (CancelTokenGlobal.Token.IsCancellationRequested) return;

                    stopWatch = new Stopwatch();

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DescriptionLabelProgress = "Proceso 8 / 10 Aplicando Estilos a Datos";
                    });

                    stopWatch.Start();

                    // Reset for the data phase, counting the data ranges of all sheets.
                    CountStyle = 0;
                    progress = [];
                    totalStyles = WSpList.Sum(selector => selector.CoordinatesDataEntity.Count);

                    lockErrorSaveDataEntity = new();

                    foreach (WorksheetProperties WSpItem in WSpList)
                    {
                        try
                        {
                            // The data phase is the only one whose width depends on the sheet. It
                            // spans from A to the column named from WSpItem.Columns, computed once
                            // per sheet and shared by its workers.
                            string ColMax = GetExcelColumnName(WSpItem.Columns);

                            // Same ordering as the title phase: longest ranges first, then later
                            // start rows first.
                            Parallel.ForEach(new ConcurrentBag<(int start, int end)>(WSpItem.CoordinatesDataEntity.OrderByDescending(OrBy => OrBy.Item2 - OrBy.Item1 + 1)
                                .ThenByDescending(ThBy => ThBy.Item1)), options, (item) =>
                            {
                                try
                                {
                                    (int Item1Rows, int Item2Rows) = item;
                                    Worksheet excelSheet = (Worksheet)WSpItem.excelSheet;

                                    //Negrita
                                    Range rows = (Range)excelSheet.Range["A" + Item1Rows, ColMax + Item2Rows];
                                    // Plain, non-bold text over every row of the range. For
                                    // example, (12,30) with ColMax AB styles A12:AB30.
                                    rows.Font.Bold = false;
                                    rows.Font.Name = "Calibri";
                                    rows.Font.Color = 2240304;
                                    rows.Borders.LineStyle = 8;
                                    rows.Interior.Color = 16777215;

                                    Marshal.FinalReleaseComObject(rows);
                                }
                                catch (Exception ex)
                                {
                                    lock (lockErrorSaveDataEntity)
                                    {
                                        DisplayMessage(ex.Message, "Error al dar estilos a datos en reporte de kardex", MessageBoxImage.Error);
                                    }
                                }
                            });
                        }
                        catch (OperationCanceledException) { }
                        // Frees this sheet's data ranges after styling.
                        WSpItem.CoordinatesDataEntity.Clear();
                        WSpItem.CoordinatesDataEntity = null;
                    }

                    stopWatch.Stop();
                    Console.WriteLine("Duración Estilos Datos:" + stopWatch.ElapsedMilliseconds.ToString("N0"));

                    #endregion

                    #region Dimensión del Excel
                    // Stops before the totals phase if cancellation arrived during the data phase.
                    if (CancelTokenGlobal.Token.IsCancellationRequested) return;

                    stopWatch = new Stopwatch();

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DescriptionLabelProgress = "Proceso 9 / 10 Aplicando Estilos a Totales de Grupo";
                    });

                    stopWatch.Start();

                    // Reset for the group-totals phase.
                    CountStyle = 0;
                    progress = [];
                    totalStyles = WSpList.Sum(selector => selector.CoordinatesImportsTotEntity.Count);

                    lockErrorSaveImportsTotEntity = new();

                    foreach (WorksheetProperties WSpItem in WSpList)
                    {
                        try
                        {
                            // Both spans are the same for every sheet, because columnInUnits and
                            // columnInImports are not per sheet. The first covers the column
                            // indexes from columnInUnits-1 to columnInUnits+2 (four columns), and
                            // the second from columnInImports to columnInImports+2 (three
                            // columns). For example, 10 and 14 give indexes 9 to 12 and 14 to 16.
                            string ColLeft1 = GetExcelColumnName(columnInUnits - 1);
                            string ColRight1 = GetExcelColumnName(columnInUnits + 2);

                            string ColLeft2 = GetExcelColumnName(columnInImports);
                            string ColRight2 = GetExcelColumnName(columnInImports + 2);

                            // Each range here is a group-total block, styled as two separate
                            // column spans over the same rows.
                            Parallel.ForEach(new ConcurrentBag<(int start, int end)>(WSpItem.CoordinatesImportsTotEntity.OrderByDescending(OrBy => OrBy.Item2 - OrBy.Item1 + 1)
                                .ThenByDescending(ThBy => ThBy.Item1)), options, (item) =>
                            {
                                try
                                {
                                    (int Item1Rows, int Item2Rows) = item;
                                    Worksheet excelSheet = (Worksheet)WSpItem.excelSheet;
                                    // The units block is bold with the fill used for data rows.
                                    Range Rango = (Range)excelSheet.Range[ColLeft1 + Item1Rows, ColRight1 + Item2Rows];

                                    //Negrita
                                    Rango.Font.Bold = true;
                                    Rango.Font.Name = "Calibri";
                                    Rango.Font.Color = 2240304;
                                    Rango.Borders.LineStyle = 8;
                                    Rango.Interior.Color = 16777215;
                                    Marshal.FinalReleaseComObject(Rango);


                                    // The imports block is bold with the fill used for
                                    // initial-inventory rows.
                                    Rango = (Range)excelSheet.Range[ColLeft2 + Item1Rows, ColRight2 + Item2Rows];

                                    //Negrita
                                    Rango.Font.Bold = true;
                                    Rango.Font.Name = "Calibri";
                                    Rango.Font.Color = 2240304;
                                    Rango.Borders.LineStyle = 8;
                                    Rango.Interior.Color = 16768232;

                                    Marshal.FinalReleaseComObject(Rango);
                                }
                                catch (Exception ex)
                                {
                                    lock (lockErrorSaveImportsTotEntity)
                                    {
                                        DisplayMessage(ex.Message, "Error al dar estilos a total de grupo en reporte de kardex", MessageBoxImage.Error);
                                    }
                                }
                            });
                        }
                        catch (OperationCanceledException) { }
                        // Frees this sheet's totals ranges after styling.
                        WSpItem.CoordinatesImportsTotEntity.Clear();
                        WSpItem.CoordinatesImportsTotEntity = null;
                    }

                    stopWatch.Stop();

                    Console.WriteLine("Duración Estilos Totales de Grupo:" + stopWatch.ElapsedMilliseconds.ToString("N0"));
                    #endregion

                    #region Dimensión del Excel
                    // Stops before the last phase if cancellation arrived during the totals phase.
                    if (CancelTokenGlobal.Token.IsCancellationRequested) return;

                    stopWatch = new Stopwatch();

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DescriptionLabelProgress = "Proceso 10 / 10 Aplicando Estilos a Características";
                    });

                    stopWatch.Start();

                    // Reset for the characteristics phase.
                    CountStyle = 0;
                    progress = [];
                    totalStyles = WSpList.Sum(selector => selector.CoordinatesCharact.Count);

                    lockErrorSaveCharact = new();

                    foreach (WorksheetProperties WSpItem in WSpList)
                    {
                        try
                        {
                            // The same unit-column span as the first block of the group totals,
                            // but filled like the imports block.
                            string ColIzq = GetExcelColumnName(columnInUnits - 1);
                            string ColRight = GetExcelColumnName(columnInUnits + 2);

                            Parallel.ForEach(new ConcurrentBag<(int start, int end)>(WSpItem.CoordinatesCharact.OrderByDescending(OrBy => OrBy.Item2 - OrBy.Item1 + 1)
                                .ThenByDescending(ThBy => ThBy.Item1)), options, (item) =>
                            {
                                try
                                {
                                    (int Item1Rows, int Item2Rows) = item;
                                    Worksheet excelSheet = (Worksheet)WSpItem.excelSheet;
                                    // Covers every row of the range across those four columns.
                                    Range Rango = (Range)excelSheet.Range[ColIzq + Item1Rows, ColRight + Item2Rows];

                                    //Negrita
                                    Rango.Font.Bold = true;
                                    Rango.Font.Name = "Calibri";
                                    Rango.Font.Color = 2240304;
                                    Rango.Borders.LineStyle = 8;
                                    Rango.Interior.Color = 16768232;

                                    Marshal.FinalReleaseComObject(Rango);
                                }
                                catch (Exception ex)
                                {
                                    lock (lockErrorSaveCharact)
                                    {
                                        DisplayMessage(ex.Message, "Error al dar estilos a sección de búsqueda en reporte de kardex", MessageBoxImage.Error);
                                    }
                                }
                            });
                        }
                        catch (OperationCanceledException) { }
                        // The last list is released; after this phase, all five coordinate lists
                        // of every sheet are null.
                        WSpItem.CoordinatesCharact.Clear();
                        WSpItem.CoordinatesCharact = null;
                    }

                    stopWatch.Stop();
                    // Timing of the final phase, written to the console only.
                    Console.WriteLine("Duración Estilos Características:" + stopWatch.ElapsedMilliseconds.ToString("N0"));
                    #endregion

                }, CancelTokenGlobal.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            catch (TaskCanceledException)
            {
                // Only reached when the task was cancelled before its body started. A cancellation
                // seen inside the body returns normally and does not print this.
                Console.WriteLine("se cancelo aplicación de estilos en kardex por almacén");
            }
        }
        #endregion
    }
}
