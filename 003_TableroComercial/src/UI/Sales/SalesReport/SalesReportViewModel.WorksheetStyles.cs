/*
 * Formats each generated sales worksheet in stages and reports them as general steps 4 to 8 of 9
 * on the shared ProgressBarContext. First it draws borders on data segments, then it bolds the
 * total bars below each segment and the group titles, and then it applies combined column formats
 * and fixes widths. Last, it deletes optional column groups that a sheet does not need and puts
 * filter drop-downs on the header row. Column deletion comes after all styling because every
 * earlier address is built from column positions in infoCase.Columns. The number of columns
 * deleted on each sheet is carried into the final filter and width pass.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    internal partial class SalesReportViewModel : DocumentViewModelBase
    {
        /// <summary>
        /// Expects each sheet's Worksheet to be open and its SegmentsData, TitlesEntity,
        /// RowInitialValues and RowIteration to be filled. Each style pass loops over every sheet
        /// in list order.
        /// </summary>
        private void ApplyStylesToWorksheets(List<WorksheetPropertiesSalesDetailed> enumerableworksheetsProps, InfoCaseSalesDetailed infoCase, CancellationToken cancellationToken)
        {
            // The cancellation token is attached to the options that every parallel style pass
            // receives, so a cancel can stop those passes.
            ParallelOptions parallelOptionsPerCent = UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor();

            parallelOptionsPerCent.CancellationToken = cancellationToken;

            // The style passes report numeric progress, so the bar is determinate until the column
            // deletion stage sets it back to indeterminate.
            ProgressBarContext.IsIndeterminate = false;

            // Letter of the last report column, computed from the full column count, so that
            // bordered rows span the whole width before any column is deleted.
            string lastColumn = UtilitiesForExcel.GetExcelColumnName(infoCase.Columns.Count);

            #region Style Totales y Subtotales de data

            foreach (WorksheetPropertiesSalesDetailed workspreadSheetProps in enumerableworksheetsProps)
            {
                // The progress index starts at zero for every sheet and is passed by value.
                int indexStyleDynamic = 0;

                ProgressBarContext.DescriptionLabelProgress = $"Proceso General 4 / 9 Aplicando estilos cuadriculas de datos : Hoja {workspreadSheetProps.NumberSheet} de {enumerableworksheetsProps.Count}";

                // Each segment tuple holds a first and last row, and becomes "A{first}:{last
                // column}{last}". The helper also receives the row count, last minus first plus
                // one (rows 10 to 14 give 5), and the starting row.
                _ = new UtilitiesForExcel().ApplicationStyleExcelByCoordinates<ValueTuple<int, int>>(
                        x => $"A{x.Item1}:{lastColumn}{x.Item2}",
                        "Styles dataGroup",
                        parallelOptionsPerCent,
                        workspreadSheetProps.SegmentsData,
                        range => { UtilitiesForExcel.RangeLineBorder(range); },
                        ProgressBarContext.SetValueProgressNonConcurrent,
                        indexStyleDynamic,
                        workspreadSheetProps.SegmentsData.Count,
                        workspreadSheetProps.Worksheet,
                        x => x.Item2 - x.Item1 + 1,
                        x => x.Item1);
            }

            // For each sheet, its segments are ordered by last row descending, and the row just
            // below each segment (Item2 + 1) is expanded by infoCase into the range strings of its
            // total bar. The outer list follows sheet order.
            List<List<string>> rangesTotalBarBySheet = enumerableworksheetsProps
                .Select(wsPropItem => wsPropItem.SegmentsData
                    .OrderByDescending(x => x.Item2)
                    .SelectMany(param => infoCase.GetRangesSubSplitForStyleTotalBar(param.Item2 + 1))
                    .ToList())
                .ToList();

            foreach (WorksheetPropertiesSalesDetailed workspreadSheetProps in enumerableworksheetsProps)
            {
                int indexStyleDynamic = 0;

                ProgressBarContext.DescriptionLabelProgress = $"Proceso General 5 / 9 Aplicando estilos totales de grupo : Hoja {workspreadSheetProps.NumberSheet} de {enumerableworksheetsProps.Count}";

                // The strings are already addresses, so the selector returns them unchanged and no
                // row-count or start-row selectors are given. The list is read at NumberSheet - 1,
                // which needs sheets numbered from 1 in list order.
                _ = new UtilitiesForExcel().ApplicationStyleExcelByCoordinates<string>(
                        x => x,
                        "Styles totales grupo",
                        parallelOptionsPerCent,
                        rangesTotalBarBySheet[workspreadSheetProps.NumberSheet - 1],
                        range =>
                        {
                            UtilitiesForExcel.RangeLineBorder(range);
                            UtilitiesForExcel.RangeFontBold(range);
                        },
                        ProgressBarContext.SetValueProgressNonConcurrent,
                        indexStyleDynamic,
                        rangesTotalBarBySheet[workspreadSheetProps.NumberSheet - 1].Count,
                        workspreadSheetProps.Worksheet,
                        null,
                        null);
            }

            #endregion

            #region Style Títulos, subtotales y nombre

            foreach (WorksheetPropertiesSalesDetailed workspreadSheetProps in enumerableworksheetsProps)
            {
                int indexStyleDynamic = 0;

                ProgressBarContext.DescriptionLabelProgress = $"Proceso General 6 / 9 Aplicando estilos títulos de grupo : Hoja {workspreadSheetProps.NumberSheet} de {enumerableworksheetsProps.Count}";

                // Each title tuple is bolded across columns A to D only, from its first to its
                // last row.
                _ = new UtilitiesForExcel().ApplicationStyleExcelByCoordinates<ValueTuple<int, int>>(
                        x => $"A{x.Item1}:D{x.Item2}",
                        "Styles títulos grupo",
                        parallelOptionsPerCent,
                        workspreadSheetProps.TitlesEntity,
                        range => { UtilitiesForExcel.RangeFontBold(range); },
                        ProgressBarContext.SetValueProgressNonConcurrent,
                        indexStyleDynamic,
                        workspreadSheetProps.SegmentsData.Count,
                        workspreadSheetProps.Worksheet,
                        x => x.Item1,
                        null);
            }

            #endregion

            #region Format Styles

            foreach (WorksheetPropertiesSalesDetailed workspreadSheetProps in enumerableworksheetsProps)
            {
                ProgressBarContext.DescriptionLabelProgress = $"Proceso General 7 / 9 Aplicando formatos y ajustes de tamaño : Hoja {workspreadSheetProps.NumberSheet} de {enumerableworksheetsProps.Count}";

                // The counter runs from 1 up to a fixed total of 8. The autofit helper advances it
                // by reference.
                int indexWs7 = 1;

                int totalIndexWs7 = 8;

                // Each style definition pairs an action with column segments. All segments are
                // joined with commas into one multi-area address covering the data rows
                // RowInitialValues to RowIteration, and the action runs once on that union range.
                infoCase.CombineStyles.ForEach(styleDefinition
                    => {
                        var textOfRanges = String.Join(",", styleDefinition.Item2.Select(
                            segment => {
                                // A segment whose left and right columns match becomes a
                                // single-column area, such as "C{start}:C{end}". Otherwise it
                                // spans from the left column letter to the right one.
                                if (segment.Left == segment.Right)
                                {
                                    var column = UtilitiesForExcel.GetExcelColumnName(segment.Left);
                                    return $"{column}{workspreadSheetProps.RowInitialValues}:{column}{workspreadSheetProps.RowIteration}";
                                }
                                else
                                {
                                    var columnLeft = UtilitiesForExcel.GetExcelColumnName(segment.Left);
                                    var columnRight = UtilitiesForExcel.GetExcelColumnName(segment.Right);
                                    return $"{columnLeft}{workspreadSheetProps.RowInitialValues}:{columnRight}{workspreadSheetProps.RowIteration}";
                                }
                            }));

                        // The wrapper is disposed at the end of each style definition, before the
                        // next range is built.
                        using var rangeSpecial = new ComWrapper<Microsoft.Office.Interop.Excel.Range>(
                                workspreadSheetProps.Worksheet.Range[textOfRanges, Type.Missing]);

                        styleDefinition.Item1(rangeSpecial.ObjectCOM);
                    });

                ProgressBarContext.SetValueProgressNonConcurrent(indexWs7++, totalIndexWs7);

                // The row passed in is the header row, one above the first data row.
                UtilitiesForExcel.WorksheetAutoFitNoLineSplitRow(workspreadSheetProps.Worksheet, ProgressBarContext.SetValueProgressNonConcurrent, ref indexWs7, totalIndexWs7, workspreadSheetProps.RowInitialValues - 1);

                // After autofit, column A is forced narrow and column D is given a fixed width of
                // 13.
                workspreadSheetProps.Worksheet.Columns[1].ColumnWidth = 1;

                workspreadSheetProps.Worksheet.Columns[4].ColumnWidth = 13;

                ProgressBarContext.SetValueProgressNonConcurrent(indexWs7++, totalIndexWs7);

                UtilitiesForExcel.IncrementColumnWidth(workspreadSheetProps.Worksheet, infoCase.Columns.Count, 2, 1);

                ProgressBarContext.SetValueProgressNonConcurrent(indexWs7++, totalIndexWs7);
            }

            #endregion

            #region Eliminar Registros por estado de los checkbox

            ProgressBarContext.IsIndeterminate = true;

            // Reassigned per sheet from noComputablesBySheet in the filter loop.
            int noComputables = 0;

            Dictionary<WorksheetPropertiesSalesDetailed, int> noComputablesBySheet = new Dictionary<WorksheetPropertiesSalesDetailed, int>();

            foreach (WorksheetPropertiesSalesDetailed workspreadSheetProps in enumerableworksheetsProps)
            {
                ProgressBarContext.DescriptionLabelProgress = $"Proceso General 8 / 9 Descartando columnas no requeridas : Hoja {workspreadSheetProps.NumberSheet} de {enumerableworksheetsProps.Count}";

                // Positions are 1-based to match Excel column numbering (Columns[1] is column A),
                // which is why count1 starts at 1.
                List<int> numberColumns = new List<int>();

                int count1 = 1;

                foreach (ColumnInfoExportExcel item in infoCase.Columns)
                {
                    switch (item.KeyContextGroup)
                    {
                        case "Lote / Característica":

                            // The shared lot and characteristic column is removed only when the
                            // sheet needs neither characteristics nor lots.
                            if (!workspreadSheetProps.RequireCharacteristic && !workspreadSheetProps.RequireLotes) numberColumns.Add(count1);

                            break;

                        case "Pedimentos":

                            if (!workspreadSheetProps.RequirePedimentos) numberColumns.Add(count1);

                            break;

                        case "Series":

                            if (!workspreadSheetProps.RequireSeries) numberColumns.Add(count1);

                            break;

                        case "Lotes":

                            if (!workspreadSheetProps.RequireLotes) numberColumns.Add(count1);

                            break;
                    }

                    count1++;
                }

                // Deleting from the rightmost position keeps the remaining positions valid. With
                // columns 5 and 8, deleting 8 first leaves 5 in place, but deleting 5 first would
                // shift 8 to 7.
                foreach (var index in numberColumns.OrderByDescending(x => x))
                {
                    string letterStart = UtilitiesForExcel.GetExcelColumnName(index - 1);

                    string letterEnd = UtilitiesForExcel.GetExcelColumnName(index);

                    string start1 = $"{letterStart}1";

                    // Covers the deleted column from the header row down to the last data row.
                    string end1 = $"{letterEnd}{(workspreadSheetProps.RowInitialValues - 1)}:{letterEnd}{workspreadSheetProps.RowIteration}";

                    using var rangeDelete = new ComWrapper<Microsoft.Office.Interop.Excel.Range>(
                                        workspreadSheetProps.Worksheet.Range[$"{start1},{end1}", Type.Missing]);

                    //Eliminar la columna
                    rangeDelete.ObjectCOM.Delete(
                        Microsoft.Office.Interop.Excel.XlDeleteShiftDirection.xlShiftToLeft);
                }

                // The number of columns removed is kept per sheet, and the filter loop below uses
                // each sheet's own value.
                noComputablesBySheet[workspreadSheetProps] = numberColumns.Count;
            }

            foreach (WorksheetPropertiesSalesDetailed workspreadSheetProps in enumerableworksheetsProps)
            {
                // Uses the count of columns deleted from this sheet only, because each sheet can
                // lose a different set.
                noComputables = noComputablesBySheet[workspreadSheetProps];

                int numberRange = workspreadSheetProps.RowInitialValues - 1;

                // The header-row address ends at the last column left after deletions. For
                // example, 20 columns with 3 deleted end at the 17th column.
                var address = $"A{numberRange}:{UtilitiesForExcel.GetExcelColumnName(infoCase.Columns.Count - noComputables)}{numberRange}";

                //Poner filtros en los encabezados de las columnas principales
                using (var rangeAutofilter = new ComWrapper<Microsoft.Office.Interop.Excel.Range>(
                                        workspreadSheetProps.Worksheet.Range[address, Type.Missing]))
                {
                    // Field 1 with no criteria and VisibleDropDown set to true shows the filter
                    // arrows without hiding any rows.
                    rangeAutofilter.ObjectCOM.AutoFilter(
                                        1,
                                        Type.Missing,
                                        Microsoft.Office.Interop.Excel.XlAutoFilterOperator.xlAnd,
                                        Type.Missing,
                                        true);
                }

                // The widths are fitted again after the deletions. Column A is then reset to its
                // margin width and column D to its fixed width, because AutoFit would change them.
                workspreadSheetProps.Worksheet.Columns.AutoFit();
                workspreadSheetProps.Worksheet.Columns[1].ColumnWidth = 1;
                workspreadSheetProps.Worksheet.Columns[4].ColumnWidth = 13;
                // The widths are widened only across the columns that remain on this sheet.
                UtilitiesForExcel.IncrementColumnWidth(workspreadSheetProps.Worksheet, infoCase.Columns.Count - noComputables, 2, 1);
            }

            #endregion
        }
    }
}
