/*
 * Turns purchase movement details into Excel report sheets through Office interop, as part of the
 * purchase report view model. Movements are walked in list order and cut into groups whenever the
 * product or supplier id changes, and each group goes to the sheet-styling worker. Header builders
 * write the report banner and a column title row, storing the title positions in shared fields
 * such as columnUnits, columnPrice, columnNeto and columnTotal. Those same fields later drive bulk
 * data insertion and the totals, number formats, borders and frozen panes applied to every sheet
 * in WSpList. Progress text, the cancellation token and the workbook all come from cwm, and the
 * labels mark data insertion as step 3 of 4 and global styling as step 4 of 4.
 */
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using LiveCharts;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities;
using Tablero_Comercial.Entities.Domain;
using Application = Microsoft.Office.Interop.Excel.Application;
using Clipboard = System.Windows.Clipboard;
using DataTable = System.Data.DataTable;
using Window = System.Windows.Window;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;

namespace Tablero_Comercial.UI.Purchase.PurchaseReport
{
    internal partial class PurchaseReportViewModel : DocumentViewModelBase
    {
        /// <summary>
        /// Splits ListMovementsDetail into runs of consecutive items that share a key and hands
        /// each finished run to WorkerStylesProcessSheetExcel. The key is IdProducto when grouping
        /// by product and IdCustumerProvider when grouping by supplier. Equal keys that are not
        /// adjacent end up in separate runs, so the grouping follows the order of the list. After
        /// the loop the run still being collected is passed on, also after a cancellation break.
        /// </summary>
        private async Task WorkerProcessStylesGlobalExcelSheets()
        {
            // The stopwatch field is started here, not recreated, so its elapsed time adds to
            // whatever it already held.
            stopwatch.Start();
            List<MovementDetail> listMovementsDetail = new List<MovementDetail>();
            // Key of the run being collected; the same variable holds a product id or a supplier
            // id, depending on the grouping mode.
            int currentProductId = 0;

            foreach (MovementDetail item in ListMovementsDetail)
            {
                // The token is read from cwm for each item, so a cancellation requested mid-loop
                // stops at the next item.
                CancellationToken ctx = cwm.CancelTokenGlobal.Token;
                if (ctx.IsCancellationRequested)
                {
                    break;
                }

                // agrupamos movimientos 
                if (IsChecked_Grouped_Product)
                {
                    // Example: ids 5, 5, 7 pass the still empty starting list when the first 5
                    // arrives, then pass [5, 5] when 7 arrives, and pass [7] after the loop.
                    if (item.IdProducto == currentProductId)
                    {
                        // agregar articulo a movimientos
                        listMovementsDetail.Add(item);
                    }
                    else
                    {
                        // nueva linea de producto
                        // grupo de movimientos y calculos de documentos y movimientos
                        await WorkerStylesProcessSheetExcel(listMovementsDetail);

                        // The new key and a fresh list holding the current item are set only after
                        // the previous run was awaited, so the awaited call keeps the old list
                        // object.
                        currentProductId = item.IdProducto;
                        listMovementsDetail = new List<MovementDetail>
                        {
                            item
                        };
                    }
                }
                else
                {
                    // When neither grouping option is checked, no item joins any run and only the
                    // progress counter advances.
                    if (IsChecked_Grouped_Supplier)
                    {
                        // por proveedor
                        if (item.IdCustumerProvider == currentProductId)
                        {
                            // agregar articulo a movimientos
                            listMovementsDetail.Add(item);
                        }
                        else
                        {
                            // nueva linea de producto
                            // grupo de movimientos y calculos de documentos y movimientos
                            await WorkerStylesProcessSheetExcel(listMovementsDetail);

                            currentProductId = item.IdCustumerProvider;
                            listMovementsDetail = new List<MovementDetail>
                            {
                                item
                            };
                        }
                    }
                }


                // Progress advances once per movement, whether it joined a run or started one;
                // CountProgress is incremented before it is passed.
                await cwm.SetValueProgress(++cwm.CountProgress, cwm.TotalProgress);
            }

            // insertamos movimientos
            await WorkerStylesProcessSheetExcel(listMovementsDetail);

            stopwatch.Stop();
        }

        /// <summary>
        /// Builds the column title row for the sheet in the WSpParam member and records the 1-based
        /// positions of the amount columns in shared fields; nothing happens when the group is
        /// empty. The layout matches WorkerHeadersSheetExcel, and both must stay in step with the
        /// row arrays inserted later.
        /// </summary>
        private async Task WorkerViewColumsSheetExcel(List<MovementDetail> GroupEntity)
        {
            if (GroupEntity.Count > 0)
            {
                // preparamos cabeceras
                List<object> Titles = new List<object>
                {
                    "Serie",
                    "Folio",
                    "Fecha"
                };

                // Extra document fields follow Serie/Folio/Fecha, and extra movement fields follow
                // the grouping columns, so every later position shifts with the sizes of
                // listOfDocumentPlus and listOfMovementPlus.
                listOfDocumentPlus.ForEach(x => Titles.Add(x.Name));

                // Product grouping adds the supplier as a column and supplier grouping adds the
                // product; with neither option this code/name pair is left out.
                if (IsChecked_Grouped_Product)
                {
                    Titles.Add("Código");
                    Titles.Add("Proveedor");
                }
                else
                {
                    if (IsChecked_Grouped_Supplier)
                    {
                        Titles.Add("Código");
                        Titles.Add("Producto");
                    }
                }

                listOfMovementPlus.ForEach(x => Titles.Add(x.Name));

                Titles.Add("Unidades");
                // Count read right after each Add is the 1-based column number of that title.
                // Example: product grouping with no extra fields gives Unidades 6, Precio 7, Neto
                // 8, Descuento 9, Neto-Desc 10, Impuesto 11, Total 12 and Tipo de cambio 21.
                columnUnits = Titles.Count;
                Titles.Add("Precio");
                columnPrice = Titles.Count;
                Titles.Add("Neto");
                columnNeto = Titles.Count;
                Titles.Add("Descuento");
                columDiscount = Titles.Count;
                Titles.Add("Neto-Desc");
                columnNetoDiscount = Titles.Count;
                Titles.Add("Impuesto");
                columnTax = Titles.Count;
                Titles.Add("Total");
                columnTotal = Titles.Count;
                Titles.Add("Lote");
                Titles.Add("Fecha de caducidad");
                Titles.Add("Series");
                Titles.Add("Pedimentos");
                Titles.Add("Fecha Pedimento");
                Titles.Add("Numero Aduana");
                Titles.Add("Aduana");
                Titles.Add("Clave SAT");

                // Tipo de cambio ultima mayor columna
                Titles.Add("Tipo de cambio");

                // Tipo de cambio is always appended last, so its position equals the column count
                // stored next.
                WSpParam.ColumnExchangeRate = Titles.Count;

                // Titles go one row above RowInitialValues, where data starts, with an auto filter
                // on that header row.
                WSpParam.Columns = Titles.Count;
                // helper : diseñando cabeceras
                ParamsHeaderColumnsWorksheet pHElements = new ParamsHeaderColumnsWorksheet
                {
                    Workbook = cwm.wb,
                    Worksheet = WSpParam.Worksheet,
                    ColumnHeaders = Titles.ToArray(),
                    Row = (uint)(WSpParam.RowInitialValues - 1),
                    LeftColumn =1 ,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders
                };
                // download columsn headers
                Headers.HeaderColumnsWorksheetBy(pHElements);
            }
        }


        /// <summary>
        /// Writes the report banner (system, company, title, date and filter ranges) and then the
        /// column title row, and returns the same WorksheetProperties instance it was given once
        /// its column counts are set.
        /// </summary>
        private async Task<WorksheetProperties> WorkerHeadersSheetExcel(WorksheetProperties WSpParam, Worksheet wsAdd)
        {
            // Progress switches to indeterminate because this work reports no count.
            cwm.IsIndeterminate = true;
            cwm.DescriptionLabelProgress = "Generando hoja con encabezados...";

            // Dispatcher.Invoke runs the whole block synchronously on the UI thread, so the method
            // returns only after both header helpers have finished.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // conseguimos las descripciones :
                string ProductIni = string.IsNullOrEmpty(cwm.SearchAproxProductContext.SearchSelectInitial.Code) ? "(Ninguno)" : cwm.SearchAproxProductContext.SearchSelectInitial.Code;
                // An empty initial code reads "(Ninguno)" while an empty final code becomes an
                // empty string, so "Del Producto: A10 Al: A20" turns into "Del Producto: (Ninguno)
                // " when neither code is chosen.
                string ProductFin = string.IsNullOrEmpty(cwm.SearchAproxProductContext.SearchSelectFinal.Code) ? "" : "Al: " + cwm.SearchAproxProductContext.SearchSelectFinal.Code;

                string CustomerIni = string.IsNullOrEmpty(cwm.SearchAproxSupplierContext.SearchSelectInitial.Code) ? "(Ninguno)" : cwm.SearchAproxSupplierContext.SearchSelectInitial.Code;
                string CustomerFin = string.IsNullOrEmpty(cwm.SearchAproxSupplierContext.SearchSelectFinal.Code) ? "" : "Al: " + cwm.SearchAproxSupplierContext.SearchSelectFinal.Code;


                // iniciamos hoja excel con datos generados automaticamente
                ParamsHeaderExportWorksheet pEW = new ParamsHeaderExportWorksheet
                {
                    Workbook = cwm.wb,
                    Worksheet = WSpParam.Worksheet,

                    FirstColumn = 1,
                    LastColumn = 10,
                    // datos del sistema 
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,

                    Company = Tablero_Comercial.Properties.Settings.Default.CompanyName,
                    ExportTitle =
                        IsChecked_Grouped_Product
                            ? "Reporte de Compras Detallado por producto"
                            : IsChecked_Grouped_Supplier
                                ? "Reporte de Compras Detallado por proveedor"
                                : "",
                    // fechas de inicial y final
                    DescriptionLabel1 = $"Del {cwm.InitialDate:dd/MM/yyyy} Al {cwm.FinalDate:dd/MM/yyyy}",
                    DescriptionLabel2 = IsChecked_Grouped_Product
                        ? $"Del Producto: {ProductIni} {ProductFin}"
                        : IsChecked_Grouped_Supplier
                            ? $"Del Producto: {ProductIni} {ProductFin}   Del Proveedor: {CustomerIni} {CustomerFin}"
                            : ""
                };

                // The banner spans columns 1 to 10. In supplier mode the second label shows both
                // the product and the supplier ranges, in product mode only the product range, and
                // with neither option the title and label are empty.
                Headers.HeaderExportWorksheetBy(pEW);

                // preparamos cabeceras
                List<object> Titles = new List<object>
                {
                    "Serie",
                    "Folio",
                    "Fecha"
                };

                // Same title sequence and position fields as WorkerViewColumsSheetExcel, here
                // written to the WSpParam parameter rather than the member of the same name.
                listOfDocumentPlus.ForEach(x => Titles.Add(x.Name));

                if (IsChecked_Grouped_Product)
                {
                    Titles.Add("Código");
                    Titles.Add("Proveedor");
                }
                else
                {
                    if (IsChecked_Grouped_Supplier)
                    {
                        Titles.Add("Código");
                        Titles.Add("Producto");
                    }
                }

                listOfMovementPlus.ForEach(x => Titles.Add(x.Name));

                Titles.Add("Unidades");
                columnUnits = Titles.Count;
                Titles.Add("Precio");
                columnPrice = Titles.Count;
                Titles.Add("Neto");
                columnNeto = Titles.Count;
                Titles.Add("Descuento");
                columDiscount = Titles.Count;
                Titles.Add("Neto-Desc");
                columnNetoDiscount = Titles.Count;
                Titles.Add("Impuesto");
                columnTax = Titles.Count;
                Titles.Add("Total");
                columnTotal = Titles.Count;
                Titles.Add("Lote");
                Titles.Add("Fecha de caducidad");
                Titles.Add("Series");
                Titles.Add("Pedimentos");
                Titles.Add("Fecha Pedimento");
                Titles.Add("Numero Aduana");
                Titles.Add("Aduana");
                Titles.Add("Clave SAT");
                // Tipo de cambio ultima mayor columna
                Titles.Add("Tipo de cambio");

                // Both counts are stored on the passed instance, which is what the caller gets
                // back.
                WSpParam.ColumnExchangeRate = Titles.Count;

                WSpParam.Columns = Titles.Count;
                // helper : diseñando cabeceras
                ParamsHeaderColumnsWorksheet pHElements = new ParamsHeaderColumnsWorksheet
                {
                    Workbook = cwm.wb,
                    Worksheet = WSpParam.Worksheet,
                    ColumnHeaders = Titles.ToArray(),
                    Row = (uint)(WSpParam.RowInitialValues - 1),
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders
                };
                // download columsn headers
                Headers.HeaderColumnsWorksheetBy(pHElements);
            });

            return WSpParam;
        }


        // FINAL PROCESS INIT

        private async Task WorkerProcessGlobalColumns()
        {
            // Only the label is set on the UI thread; the Excel work below runs on a pool thread.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // dar mensaje de proceso de estilos
                cwm.DescriptionLabelProgress = "Proceso 4 / 4 Aplicando Fórmulas y Estilos Globales";
            });

            try
            {
                // styles formulas
                await Task.Run(() =>
                {
                    // The token given to Task.Run only keeps the task from starting; once it runs,
                    // every sheet in WSpList is styled.
                    foreach (WorksheetProperties item in WSpList)
                    {
                        // The column left of Unidades gets the "Totales" caption on row
                        // RowIteration, the totals row just below the last data row, RowIteration
                        // - 1.
                        string columUnitsLETTER = cwm.GetExcelColumnName(columnUnits - 1);
                        item.Worksheet.Range[$"{columUnitsLETTER}{item.RowIteration}"].Value = "Totales";

                        // ultima columna para generas estilos tabla 
                        string columnSign = cwm.GetExcelColumnName(columnUnits);
                        // The same relative formula is written from Unidades through Total, so
                        // Excel shifts it per cell and each column sums only itself. SUBTOTALES is
                        // the Spanish local name of SUBTOTAL, which is why FormulaLocal is used,
                        // and function 9 sums only the rows left visible by the auto filter.
                        // Example: Unidades in F and data rows 9 to 40 give =SUBTOTALES(9, F9:F40)
                        // in F41 and =SUBTOTALES(9, G9:G40) in G41.
                        string sumLETTER = cwm.GetExcelColumnName(columnTotal);

                        // aplicar formula de suma
                        item.Worksheet.Range[$"{columnSign}{item.RowIteration}:{sumLETTER}{item.RowIteration}"].FormulaLocal =
                            $"=SUBTOTALES(9, {columnSign}{item.RowInitialValues}:{columnSign}{item.RowIteration - 1})";

                        // general style
                        Microsoft.Office.Interop.Excel.Range rangeStyleTotals = item.Worksheet.Range[$"{columUnitsLETTER}{item.RowIteration}:{sumLETTER}{item.RowIteration}"];
                        // Bold and borders cover the caption cell through Total on the totals row.
                        rangeStyleTotals.Font.Bold = true;
                        rangeStyleTotals.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;

                        // Under product grouping the sum under Precio is removed, leaving that
                        // totals cell empty; columnPrice is set by the header builders, and the
                        // check skips the clear while it is still 0.
                        if (IsChecked_Grouped_Product)
                        {
                            if (columnPrice > 0)
                            {
                                item.Worksheet.Range[$"{cwm.GetExcelColumnName(columnPrice)}{item.RowIteration}"].ClearContents();
                            }
                        }

                        // Aplicar Formatos visuales decimales
                        item.Worksheet.Range[$"{columnSign}{item.RowInitialValues}:{columnSign}{item.RowIteration}"].NumberFormat = "#,##0.00_);[Red](#,##0.00)";

                        // Units get a plain two-decimal format with negatives in red parentheses.
                        // The currency format starts at Precio under product grouping and at Neto
                        // otherwise, so in the other modes Precio keeps its existing format.
                        string colPrice = cwm.GetExcelColumnName(IsChecked_Grouped_Product ? columnPrice : columnNeto);

                        item.Worksheet.Range[$"{colPrice}{item.RowInitialValues}:{sumLETTER}{item.RowIteration}"].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";

                        // final sign all styles and formulas added
                        string finalSign = cwm.GetExcelColumnName(Columns);

                        // Borders cover all data rows from column A to the last column but stop
                        // above the totals row, which got its own borders on the amount columns.
                        item.Worksheet.Range[$"A{item.RowInitialValues}:{finalSign}{item.RowIteration - 1}"].Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;

                        try
                        {
                            // Sizing, activation and pane freezing are wrapped so that a failure
                            // there is only logged and the remaining sheets are still processed.
                            item.Worksheet.Columns.AutoFit();
                            UtilitiesForExcel.IncrementColumnWidth(ref item.WorksheetAsVariable, columnTotal, columnUnits);
                            item.Worksheet.Activate();
                            // The sheet is activated first because SplitRow and FreezePanes act on
                            // the active window; splitting at row 7 keeps the first seven rows
                            // fixed while scrolling.
                            cwm.app.ActiveWindow.SplitRow = 7;
                            cwm.app.ActiveWindow.FreezePanes = true;
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.Message);
                        }
                    }
                }, cwm.CancelTokenGlobal.Token);
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                // Cancellation before the task starts lands here and ends the step with a console
                // message.
                Console.WriteLine("se cancelo procesos globales de columnas de reporte de compras resumido");
            }
        }

        /// <summary>
        /// Copies each sheet's prepared row arrays into one rectangular array and writes it with a
        /// single Range.Value assignment, instead of one interop call per cell.
        /// </summary>
        private async Task WorkerProcessDataSheetsExcel()
        {
            // A fresh stopwatch replaces the shared field, so timing starts from zero;
            // WorkerProcessStylesGlobalExcelSheets starts this same field without resetting it.
            stopwatch = new Stopwatch();
            // ya fue proceseado columnas

            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // paso 3.1
                cwm.DescriptionLabelProgress = "Proceso 3 / 4 Insertando Datos";
                cwm.IsIndeterminate = true;
            });

            // -----------------------------------
            try
            {
                // colocar datos , movimientos de forma transpuesta desde matriz columnas x filas
                await Task.Run(() =>
                {
                    stopwatch.Start();

                    foreach (WorksheetProperties WSp in WSpList)
                    {
                        // insertar directamente a la hoja en memoria
                        object[,] product = new object[WSp.ListOfArraysRows.Count, Columns];
                        // The row count is the number of prepared rows and the width is Columns,
                        // so each array row fills cells from column A onward.
                        for (int i = 0; i < product.GetLength(0); i++)
                        {
                            // Rows shorter than Columns leave the remaining cells null, which
                            // shows as blank, and values past Columns are dropped.
                            for (int j = 0; j < WSp.ListOfArraysRows[i].Length && j < Columns; j++)
                            {
                                product[i, j] = WSp.ListOfArraysRows[i][j];
                            }
                        }

                        string finalSign = cwm.GetExcelColumnName(Columns);

                        // Example: RowInitialValues 9, 3 rows and Columns 21 write the range
                        // A9:U11.
                        WSp.Worksheet.Range[$"A{WSp.RowInitialValues}:{finalSign}{WSp.RowInitialValues + product.GetLength(0) - 1}"].Value = product;
                    }

                    stopwatch.Stop();
                    // Elapsed time covers building and writing the arrays of all sheets.
                    Console.WriteLine($"Duración Transformar Matrix e Insertar:{stopwatch.ElapsedMilliseconds:N0}");
                }, cwm.CancelTokenGlobal.Token);
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                Console.WriteLine("Se cancelo inserción de datos en reporte de compras resumido");
            }
        }
    }
}
