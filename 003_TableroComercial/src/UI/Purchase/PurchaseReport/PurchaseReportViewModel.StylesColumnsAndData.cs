/*
 * Applies fonts and fills, deletes conditional columns, writes fixed headers and fills cost
 * figures into the Excel worksheets held in WSpList, where each entry pairs a worksheet and its
 * table object with lists of cell coordinates. Each method first awaits the UI dispatcher and then
 * runs its loop inside Task.Run. Every method but GlobalColumns sends its Excel calls back through
 * Invoke or InvokeAsync; GlobalColumns writes from the pool thread. Cancellation comes from
 * documentBase: CancelTokenGlobal is handed to Task.Run or checked in the loop, while
 * CancelTokenCommand is checked per worksheet in RemoveColumns and per detail in InsertData.
 * InsertStyleToBody and InsertData both replace and time the shared stopwatch field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Application = System.Windows.Application;
using Task = System.Threading.Tasks.Task;

namespace Tablero_Comercial.UI.Purchase.PurchaseReport
{
    internal partial class PurchaseReportViewModel : DocumentViewModelBase
    {
        
        /// <summary>
        /// Styles four groups of ranges in a fixed order: characteristic cells, entity titles,
        /// entity data, then import totals. Each group runs over every worksheet before the next
        /// group starts, so where a range appears in two lists the later group's settings win.
        /// </summary>
        private async Task InsertStyleToBody()
        {
            // Awaiting an empty dispatcher operation resumes only after the UI thread has
            // processed this queued item, so work posted ahead of it at the same priority runs
            // first.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
            });
            try
            {
                // The token passed here only stops the task from starting; once running,
                // cancellation is noticed by the IsCancellationRequested checks between passes,
                // which return quietly instead of throwing.
                await Task.Run(async () =>
                {
                    // The stopwatch field is shared with InsertData, which also replaces it with a
                    // new instance.
                    stopwatch = new Stopwatch();
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                    });
                    stopwatch.Start();
                    var CountStyle = 0;
                    // totalStyles is the number of ranges in this pass, summed over every
                    // worksheet; CountStyle counts up toward it as each range is styled.
                    var totalStyles = WSpList.Sum(selector => selector.CoordinatesCharact.Count);
                    foreach (var WSpItem in WSpList)
                    {
                        // Each coordinate becomes one InvokeAsync posted to the UI thread, and
                        // WhenAll waits until all of this worksheet's ranges are styled before
                        // moving to the next worksheet. The dispatcher runs the posted delegates
                        // one at a time, so no two Excel calls overlap.
                        await Task.WhenAll(WSpItem.CoordinatesCharact.Select(async coordinates =>
                        {
                            await Application.Current.Dispatcher.InvokeAsync(delegate
                            {
                                WSpItem.WorksheetRef.Range[coordinates].Font.Name = "RFS Dov";
                                WSpItem.WorksheetRef.Range[coordinates].Font.Size =
                                    WSpItem.WorksheetRef.Range[coordinates].Font.Size;
                                WSpItem.WorksheetRef.Range[coordinates].Font.Color = XlRgbColor.rgbBlack;
                                WSpItem.WorksheetRef.Range[coordinates].Font.Italic = false;
                                // CountStyle is only touched inside dispatcher delegates, which
                                // run on the UI thread one by one, so the increment needs no lock.
                                CountStyle++;
                                Console.WriteLine(CountStyle);
                            });
                        }));
                    }
                    // Checked once per pass, after every worksheet in that pass is finished, so a
                    // cancel during a pass still lets that pass complete.
                    if (documentBase.CancelTokenGlobal.Token.IsCancellationRequested)
                    {
                        stopwatch.Stop();
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                    });
                    // Reset so the printed counter restarts at 1 for the title pass.
                    CountStyle = 0;
                    totalStyles = WSpList.Sum(selector => selector.CoordinatesTitleEntity.Count);
                    foreach (var WSpItem in WSpList)
                    {
                        await Task.WhenAll(WSpItem.CoordinatesTitleEntity.Select(async coordinates =>
                        {
                            await Application.Current.Dispatcher.InvokeAsync(delegate
                            {
                                // Title ranges get a light blue fill with bold Verdana 11 in dark
                                // slate gray.
                                WSpItem.WorksheetRef.Range[coordinates].Interior.Color = XlRgbColor.rgbLightBlue;
                                WSpItem.WorksheetRef.Range[coordinates].Font.Name = "Verdana";
                                WSpItem.WorksheetRef.Range[coordinates].Font.Size = 11;
                                WSpItem.WorksheetRef.Range[coordinates].Font.Bold = true;
                                WSpItem.WorksheetRef.Range[coordinates].Font.Color = XlRgbColor.rgbDarkSlateGray;
                                WSpItem.WorksheetRef.Range[coordinates].Font.Italic = false;
                                CountStyle++;
                                Console.WriteLine(CountStyle);
                            });
                        }));
                    }
                    // Same checkpoint as after the first pass; returning here leaves the data and
                    // total ranges unstyled.
                    if (documentBase.CancelTokenGlobal.Token.IsCancellationRequested)
                    {
                        stopwatch.Stop();
                        return;
                    }
                    
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                    });
                    CountStyle = 0;
                    totalStyles = WSpList.Sum(selector => selector.CoordinatesDataEntity.Count);
                    foreach (var WSpItem in WSpList)
                    {
                        await Task.WhenAll(WSpItem.CoordinatesDataEntity.Select(async coordinates =>
                        {
                            await Application.Current.Dispatcher.InvokeAsync(delegate
                            {
                                // Data ranges get a light cyan fill with Bell MT 11 in black; Bold
                                // is not set here, so each range keeps the weight it already had.
                                WSpItem.WorksheetRef.Range[coordinates].Interior.Color = XlRgbColor.rgbLightCyan;
                                WSpItem.WorksheetRef.Range[coordinates].Font.Name = "Bell MT";
                                WSpItem.WorksheetRef.Range[coordinates].Font.Size = 11;
                                WSpItem.WorksheetRef.Range[coordinates].Font.Color = XlRgbColor.rgbBlack;
                                WSpItem.WorksheetRef.Range[coordinates].Font.Italic = false;
                                CountStyle++;
                                Console.WriteLine(CountStyle);
                            });
                        }));
                    }
                    // Returning here skips only the import-total pass.
                    if (documentBase.CancelTokenGlobal.Token.IsCancellationRequested)
                    {
                        stopwatch.Stop();
                        return;
                    }
                    
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                    });
                    CountStyle = 0;
                    // Last pass; it has no cancellation check after it, so once started it runs
                    // through to the timing output.
                    totalStyles = WSpList.Sum(selector => selector.CoordinatesImportsTotEntity.Count);
                    foreach (var WSpItem in WSpList)
                    {
                        await Task.WhenAll(WSpItem.CoordinatesImportsTotEntity.Select(async coordinates =>
                        {
                                await Application.Current.Dispatcher.InvokeAsync(delegate
                                {
                                    WSpItem.WorksheetRef.Range[coordinates].Interior.Color = XlRgbColor.rgbSkyBlue;
                                    WSpItem.WorksheetRef.Range[coordinates].Font.Name = "Segoe UI";
                                    WSpItem.WorksheetRef.Range[coordinates].Font.Size = 11;
                                    WSpItem.WorksheetRef.Range[coordinates].Font.Bold = true;
                                    WSpItem.WorksheetRef.Range[coordinates].Font.Color = XlRgbColor.rgbDarkGreen;
                                    WSpItem.WorksheetRef.Range[coordinates].Font.Italic = false;
                                    CountStyle++;
                                    Console.WriteLine(CountStyle);
                                });
                            }));
                    }
                    // Stopped and printed only when all four passes finish; the early returns stop
                    // it without printing.
                    stopwatch.Stop();
                    Console.WriteLine("Duración Estilos:" + stopwatch.ElapsedMilliseconds.ToString("N0"));
                }, documentBase.CancelTokenGlobal.Token);
            }
            catch (TaskCanceledException)
            {
                // Reached when the task is canceled before it starts and the awaited Task.Run
                // throws; cancellation noticed inside the body returns normally instead.
                Console.WriteLine(@"Se cancelo aplicación de estilos en reporte de compras detallado");
            }
        }
        
        
        /// <summary>
        /// For each entity title cell, deletes its whole worksheet column when the header text is
        /// one of five fixed labels and the cell to its right is empty. Each read and delete runs
        /// synchronously on the UI thread, one title cell at a time.
        /// </summary>
        private async Task RemoveColumns()
        {
           await Application.Current.Dispatcher.InvokeAsync(() =>
            {
            });
            try
            {
                await Task.Run(() =>
                {
                    foreach (var WSpItem in WSpList)
                    {
                        // Checked once per worksheet using the command token; the thrown
                        // OperationCanceledException ends the whole loop and is caught below,
                        // leaving columns already deleted gone.
                        documentBase.CancelTokenCommand.Token.ThrowIfCancellationRequested();
                        foreach (var (row, column) in WSpItem.CoordinatesTitleEntity)
                        {
                            string cellValue;
                            string cellValueNext;
                            // Invoke blocks the pool thread until the UI thread has read both
                            // cells and done any deletion, so each title cell is fully handled
                            // before the next is read.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                cellValue = WSpItem.WorksheetRef.Cells[row, column].Value;
                                cellValueNext = WSpItem.WorksheetRef.Cells[row, column + 1].Value;
                                // A null Value means the neighbouring cell is empty; a header
                                // followed by a non-empty cell keeps its column. Example: "Precio
                                // Original" at (4, 12) with (4, 13) blank deletes column 12.
                                if (cellValue == "PURCHASE_QUOTE_ID" && cellValueNext == null)
                                {
                                    WSpItem.WorksheetRef.Cells[row, column].EntireColumn.Delete();
                                }
                                else if (cellValue == "Estatus Cotización" && cellValueNext == null)
                                {
                                    WSpItem.WorksheetRef.Cells[row, column].EntireColumn.Delete();
                                }
                                else if (cellValue == "IMPORT_QUOTE_ID" && cellValueNext == null)
                                {
                                    WSpItem.WorksheetRef.Cells[row, column].EntireColumn.Delete();
                                }
                                else if (cellValue == "Estatus Cotización Importación" && cellValueNext == null)
                                {
                                    WSpItem.WorksheetRef.Cells[row-1,column]    .EntireColumn.Delete();
                                }
                                else if (cellValue == "Precio Original" && cellValueNext == null)
                                {
                                    WSpItem.WorksheetRef.Cells[row, column].EntireColumn.Delete();
                                }
                            });
                        }
                    }
                },documentBase.CancelTokenGlobal.Token);
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine(@"se cancelo proceso de eliminación de columnas no requeridas en reporte de compras detallado");
            }
        }

        /// <summary>
        /// Writes two fixed header labels into cells J4 and K4 of every worksheet, overwriting
        /// whatever they held.
        /// </summary>
        private async Task GlobalColumns()
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
            });
            try
            {
                // No token is passed to Task.Run here, so cancellation is only seen by the
                // per-worksheet check below.
                await Task.Run(() =>
                {
                    foreach (var WSpItem in WSpList)
                    {
                        // Throws before a worksheet is touched, so worksheets already processed
                        // keep their new headers and the rest are left as they were.
                        documentBase.CancelTokenGlobal.Token.ThrowIfCancellationRequested();
                        WSpItem.WorksheetRef.Range["J4"].Value = "Precio Compra Extranjera USD";
                        WSpItem.WorksheetRef.Range["K4"].Value = "Volumenes agregados";
                    }
                });
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine(@"se cancelo procesos globales de columnas en reporte de compra detallado");
            }
        }
        
        /// <summary>
        /// Writes 21 cost and volume figures per movement detail into one table row on the
        /// worksheet whose OperationSpecDetailProp matches the details. The i-th detail goes to the
        /// i-th coordinate, and each coordinate gives the row and first column inside the table's
        /// data body, not sheet coordinates.
        /// </summary>
        private async Task InsertData(List<MovementDetail> GroupEntity, List<(int Row, int Column)> Coordinates)
        {
            // Created before the dispatcher hop but started inside the task, so the timed span
            // covers only the pool-thread work.
            stopwatch = new Stopwatch();
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
            });
           
            try
            {
                await Task.Run(() =>
                {
                    stopwatch.Start();
                    // An empty list writes nothing and shows a "no data" message box instead; the
                    // stopwatch is still stopped and printed.
                    if (GroupEntity.Count > 0)
                    {
                        int CoordinatesCount = 0;
                        // The worksheet is chosen by the first detail whose
                        // OperationSpecDetailProp is non-null, and all details are written to that
                        // one worksheet. At least one such detail and a matching WSpList entry
                        // must exist, otherwise a null reference is dereferenced.
                        var WSpItem = WSpList.FirstOrDefault(selector => selector.OperationSpecDetailProp == GroupEntity.FirstOrDefault(detail=>detail.OperationSpecDetailProp != null).OperationSpecDetailProp);
                        foreach (var detailEntity in GroupEntity)
                        {
                            // Checked before each detail with the command token, so a cancel stops
                            // between rows and leaves earlier rows written.
                            documentBase.CancelTokenCommand.Token.ThrowIfCancellationRequested();
                               
                            // Coordinates must have at least as many entries as GroupEntity, since
                            // CoordinatesCount indexes it once per detail.
                            var (Row, Column) = Coordinates[CoordinatesCount];
                            var ListObjectRef = WSpItem.ListObjectRef;
                                   
                            // Invoke runs synchronously, so Column, a fresh local for each detail,
                            // is advanced only inside this delegate and never carries over between
                            // rows.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                    
                                // DataBodyRange.Cells is relative to the table's first data row
                                // and column, so Row 1 is the first row under the header. Each
                                // value is converted with the invariant culture, so its text uses
                                // a period as decimal separator whatever the machine locale.
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.FreightAirProp.ToString(CultureInfo.InvariantCulture);
                                // The number format is set on the same table body cell that
                                // receives the value.
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                // Each Column++ moves one cell right; the 21 values fill Column
                                // through Column+20. Example: coordinate (3, 5) fills body row 3,
                                // columns 5 to 25, with the first 19 in currency format.
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.FreightExtraccionProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.FreightFrenteraProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.FreightMaritimeProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.FreightPlataformaProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.GastoDesaduanalProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.ImpuestosProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.SeguroImportacionProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.TotCOGSProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.FOBPropMonthCostProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.TCLPropMonthCostProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.ExtraccionPropMonthCostProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.FleteFrenteraPropMonthCostProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.FleteMaritimoPropMonthCostProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.FleteAereoPropMonthCostProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.FletePlataformaPropMonthCostProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.GastoDesadunalPropMonthCostProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.SeguroImportacionPropMonthCostProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.TotCOGSPropMonthCostProp.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "$#,##0.00";
                                Column++;
                                // The 20th value, VolumenCompra, uses a plain two-decimal format
                                // instead of currency.
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.VolumenCompra.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].NumberFormat = "0.00";
                                Column++;
                                // The last value, COGS, gets no number format; instead its column
                                // is set to width 25.
                                ListObjectRef.DataBodyRange.Cells[Row, Column].Value =
                                    detailEntity.COGS.ToString(CultureInfo.InvariantCulture);
                                ListObjectRef.DataBodyRange.Cells[Row, Column].ColumnWidth = 25;

                            });
                                // Advanced after the synchronous Invoke returns, keeping detail
                                // and coordinate indices in step.
                                CoordinatesCount++;
                               
                               
                        }
                    }
                    else
                    {
                        // The message box is opened through the dispatcher because this branch
                        // runs on the pool thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            OpenErrorWindowMessageBox("Sin datos.",
                                "No hay resultado para la hoja.");
                        });
                    }
                    stopwatch.Stop();
                    Console.WriteLine("Duracion Datos"+stopwatch.ElapsedMilliseconds);
                },documentBase.CancelTokenGlobal.Token);
            }
           catch (OperationCanceledException)
            {
                // Catches both a cancel of the global token before the task starts and the
                // command-token throw inside the loop; rows written before the cancel stay in the
                // sheet.
                Console.WriteLine(@"Se cancelo inserción de datos en reporte de compras detallado");
            }
        }
    }
}
