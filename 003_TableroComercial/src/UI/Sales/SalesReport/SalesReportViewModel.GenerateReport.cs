/*
 * Generates a sales report as an Excel workbook through COM interop, driven by the selected
 * filter. It starts Excel and a new workbook, then picks a column and grouping configuration from
 * the filter's document group. It queries the sales movements and runs them through a parallel
 * pipeline that adjusts currency, processes each movement, then groups, maps and sorts the rows.
 * The sorted rows are split into segments, and each segment gets its own sheet with titles, values
 * and a total row. Every resulting sheet is then styled, auto-fitted and resized before the
 * workbook is saved and Excel quits, and the per-sheet objects are disposed in the finally block.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using FilterSalesReportEntity = Tablero_Comercial.Entities.Domain.FilterReport;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    internal partial class SalesReportViewModel : DocumentViewModelBase
    {
        /// <summary>
        /// Returns true once the workbook is saved. Cancellation and exceptions propagate to the
        /// caller, except COM errors raised while styling a sheet.
        /// </summary>
        internal async Task<bool> GenerateReport(string filename, FilterSalesReportEntity filterReport, CancellationToken cancellationToken)
        {
            // Declared outside the try so the finally block can dispose whatever sheet records
            // were collected.
            List<WorksheetPropertiesSales> wsps = null;
            try
            {
                ProgressBarContext.DescriptionLabelProgress = $"Proceso General 1 / 5 Iniciando instancia de Microsoft Excel";
                ProgressBarContext.IsIndeterminate = true;
                ProgressBarContext.VisibilityProgress = Visibility.Visible;
                // Nested usings dispose the workbook wrapper before the application wrapper, in
                // reverse order of creation.
                using (ComWrapper<Microsoft.Office.Interop.Excel.Application> appcw =
                    new(new Microsoft.Office.Interop.Excel.Application()))
                using (ComWrapper<Workbook> ContainerWb = new(appcw.ObjectCOM.Workbooks.Add()))
                {
                    int countSheet = 0;
                    ProgressBarContext.DescriptionLabelProgress = $"Proceso General 2 / 5 Obteniendo configuración para los filtros seleccionados";
                    var infocase = GetInfoCase(filterReport.GroupDocument);
                    // Titles are boxed to object for cell writing, and their count later fixes how
                    // many columns get widened.
                    var titles = infocase.Columns.Select(x => (object)x.CellTitleData).ToList();
                    ProgressBarContext.DescriptionLabelProgress = $"Proceso General 3 / 5 Consultando base de datos";
                    var movements = await DocumentRepository.GetDocumentSells(filterReport, cancellationToken, RuntimeEnvironment.LevelUser);
                    ProgressBarContext.DescriptionLabelProgress = $"Proceso de hoja {1} / 3 Insertando títulos : Hoja {1}";
                    // COM collections are 1-based, so index 1 is the sheet the new workbook starts
                    // with.
                    var firstWs = (Worksheet)ContainerWb.ObjectCOM.Worksheets[1];
                    // The first sheet's titles are written before querying rows because its
                    // starting value row sets the segment size for every sheet.
                    var (firstWs_RowInitialValues, firstWs_RowIteration) = infocase.InsertTitles(ContainerWb.ObjectCOM, firstWs, filterReport, titles);
                    // The ordering is applied while still parallel, and PLINQ keeps it through the
                    // later Select and AsSequential. Each segment holds 1000000 minus the start
                    // row. For example, a start row of 6 gives segments of 999,994 rows, with
                    // values ending at row 999,999. After AsSequential, the Select body runs once
                    // per segment in sequence as ToList enumerates, so countSheet and the COM
                    // calls are not touched concurrently.
                    wsps = movements.
                        AsParallel().
                        WithCancellation(cancellationToken).
                        WithDegreeOfParallelism(UtilitiesForParallelism.GetDegreeOfParallelismFromPercentProcessor()).
                        Select(mov => mov.GetMovementWithAjustCurrencyIfRequire(true)).
                        GroupBy(mov => mov.IdMovent).
                        SelectMany(GroupMovementId => MovementDetail.SingularMovementProcess(GroupMovementId)).
                        GroupBy(infocase.GroupBySelector).
                        Select(infocase.SelectMapperGroupRow).
                        OrderBy(infocase.OrderBySelector).
                        ThenBy(param => param.Header.Date).
                        ThenBy(param => param.Header.IdMovent).
                        Select(param => param.Value).
                        AsSequential().
                        SplitInSegments(1000000 - firstWs_RowInitialValues).
                        Select(segment =>
                        {
                            WorksheetPropertiesSales worksheetPropertiesSales = new();
                            countSheet++;
                            // The first segment reuses the sheet whose titles are already in
                            // place. Later segments add a sheet after the current last one, whose
                            // 1-based index equals Sheets.Count.
                            if (countSheet > 1)
                            {
                                ProgressBarContext.DescriptionLabelProgress = $"Proceso de hoja {1} / 3 Insertando títulos : Hoja {countSheet}";
                                worksheetPropertiesSales.Worksheet = ContainerWb.ObjectCOM.Worksheets.Add(After: ContainerWb.ObjectCOM.Sheets[ContainerWb.ObjectCOM.Sheets.Count]);
                                (worksheetPropertiesSales.RowInitialValues, worksheetPropertiesSales.RowIteration) = infocase.InsertTitles(ContainerWb.ObjectCOM, worksheetPropertiesSales.Worksheet, filterReport, titles);
                            }
                            else
                            {
                                worksheetPropertiesSales.Worksheet = firstWs;
                                (worksheetPropertiesSales.RowInitialValues, worksheetPropertiesSales.RowIteration) = (firstWs_RowInitialValues, firstWs_RowIteration);
                            }
                            ProgressBarContext.DescriptionLabelProgress = $"Proceso de hoja {2} / 3 Procesando valores : Hoja {countSheet}";
                            // The matrix dimensions size the target range. For example, 500 rows
                            // by 12 columns starting at row 6 covers column A through column 12,
                            // rows 6 to 505.
                            object[,] rows = segment.ToMatrix();

                            ProgressBarContext.DescriptionLabelProgress = $"Proceso de hoja {3} / 3 Insertando valores : Hoja {countSheet}";
                            using (ComWrapper<Range> rangewcw = new(worksheetPropertiesSales.Worksheet.Range[$"A{worksheetPropertiesSales.RowInitialValues}:" +
                                $"{UtilitiesForExcel.GetExcelColumnName(rows.GetLength(1))}{worksheetPropertiesSales.RowInitialValues + rows.GetLength(0) - 1}"]))
                            {
                                // Assigning the whole 2D array writes every cell in one COM call
                                // instead of one call per cell.
                                rangewcw.ObjectCOM.Value = rows;
                                UtilitiesForExcel.RangeLineBorder(rangewcw.ObjectCOM);
                            }

                            // RowIteration is moved past the value rows, so it points at the row
                            // for the total bar. The totals receive the span from the first value
                            // row to the last value row.
                            worksheetPropertiesSales.RowIteration += rows.GetLength(0);
                            // Generate total Bar
                            List<object> TotalBar = infocase.GenerateTotalBar((worksheetPropertiesSales.RowInitialValues, worksheetPropertiesSales.RowIteration - 1));
                            using (ComWrapper<Range> rangewcw = new(worksheetPropertiesSales.Worksheet.Range[$"A{worksheetPropertiesSales.RowIteration}:" +
                                $"{UtilitiesForExcel.GetExcelColumnName(TotalBar.Count)}{worksheetPropertiesSales.RowIteration}"]))
                            {
                                rangewcw.ObjectCOM.Value = TotalBar.ToArray();
                            }
                            // Only the sub-ranges returned for the total row are bolded and
                            // bordered.
                            foreach (string subSplit in infocase.GetRangesSubSplitForStyleTotalBar(worksheetPropertiesSales.RowIteration))
                            {
                                using (ComWrapper<Range> rangewcw = new(worksheetPropertiesSales.Worksheet.Range[subSplit]))
                                {
                                    UtilitiesForExcel.RangeFontBold(rangewcw.ObjectCOM);
                                    UtilitiesForExcel.RangeLineBorder(rangewcw.ObjectCOM);
                                }
                            }

                            return worksheetPropertiesSales;
                        }).ToList();
                    // With no movements, ToList yields an empty list. The title-only first sheet
                    // is then added so it still gets styled and saved.
                    if (!wsps?.Any() ?? true)
                        wsps = new List<WorksheetPropertiesSales> { new() { Worksheet = firstWs, RowInitialValues = firstWs_RowInitialValues, RowIteration = firstWs_RowIteration } };
                    // The progress bar switches to determinate mode, counting per-sheet styling
                    // steps.
                    ProgressBarContext.ValueProgress = 0;
                    ProgressBarContext.DescriptionLabelProgress = $"Proceso General 4 / 5 Aplicando formatos y estilos";
                    ProgressBarContext.IsIndeterminate = false;
                    int countProgressStyle = 1;
                    // Each sheet is budgeted 8 progress steps. Three are reported here, and the
                    // auto-fit helper advances the same counter through the ref argument.
                    int maxProgressStyle = wsps.Count * 8;
                    wsps.ForEach(worksheetPropertiesSales =>
                    {
                        // A COM error skips the remaining styling for that sheet only, and the
                        // loop moves on to the next sheet.
                        try
                        {
                            // Each style definition pairs an action with column spans. The spans
                            // are joined with commas into one multi-area range running from the
                            // first value row to the total row. For example, spans (2,2) and (5,7)
                            // with rows 6 to 506 give column 2 plus columns 5 through 7, each over
                            // rows 6 to 506.
                            infocase.CombineStyles.ForEach(styleDefinition =>
                            {
                                string stringRango = string.Join(",",
                                     styleDefinition.Item2.Select(segment =>
                                     {
                                         // A single-column span uses the same column on both sides
                                         // of the colon.
                                         if (segment.Left == segment.Right)
                                         {
                                             string Left = UtilitiesForExcel.GetExcelColumnName(segment.Left);
                                             return $"{Left}{worksheetPropertiesSales.RowInitialValues}:{Left}{worksheetPropertiesSales.RowIteration}";
                                         }
                                         else
                                             return $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{worksheetPropertiesSales.RowInitialValues}:" +
                                                     $"{UtilitiesForExcel.GetExcelColumnName(segment.Right)}{worksheetPropertiesSales.RowIteration}";
                                     }));
                                using (ComWrapper<Range> cwcRange = new(worksheetPropertiesSales.Worksheet.Range[stringRango]))
                                {
                                    styleDefinition.Item1(cwcRange.ObjectCOM);
                                }
                            });
                            ProgressBarContext.SetValueProgressNonConcurrent(countProgressStyle++, maxProgressStyle);
                            // The row before the first value row is passed to the auto-fit helper,
                            // and the helper reports progress through the shared counter.
                            UtilitiesForExcel.WorksheetAutoFitNoLineSplitRow(worksheetPropertiesSales.Worksheet, ProgressBarContext.SetValueProgressNonConcurrent, ref countProgressStyle, maxProgressStyle, worksheetPropertiesSales.RowInitialValues - 1);
                            // Column 1 is set to width 1 after the auto-fit, so the auto-fit does
                            // not widen it again.
                            worksheetPropertiesSales.Worksheet.Columns[1].ColumnWidth = 1;
                            ProgressBarContext.SetValueProgressNonConcurrent(countProgressStyle++, maxProgressStyle);
                            // Adds 2 to the width of each title column.
                            UtilitiesForExcel.IncrementColumnWidth(worksheetPropertiesSales.Worksheet, titles.Count, 2);
                            ProgressBarContext.SetValueProgressNonConcurrent(countProgressStyle++, maxProgressStyle);
                        }
                        catch (System.Runtime.InteropServices.COMException) { }
                    });
                    ProgressBarContext.DescriptionLabelProgress = $"Proceso General 5 / 5 Guardando";
                    ProgressBarContext.IsIndeterminate = true;
                    // Excel has quit after this call, and the using blocks then dispose the
                    // workbook and application wrappers.
                    UtilitiesForExcel.SaveWorkbookAndQuitApplication(appcw.ObjectCOM, ContainerWb.ObjectCOM, filename); // Release resources
                    return true;
                }
            }
            finally
            {
                // Runs on success, cancellation or failure, after the using blocks have already
                // released the workbook and application. The null-conditional operators tolerate a
                // list that was never assigned or that contains null entries.
                wsps?.ForEach(wsp => wsp?.Dispose());
            }
        }
    }
}
