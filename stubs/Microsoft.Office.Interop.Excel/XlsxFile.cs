// Stand-in for Microsoft Excel (the host program behind Microsoft.Office.Interop.Excel): its
// file format. A workbook is written to, or read from, a real .xlsx through ClosedXML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Converts the in-memory workbook to a real .xlsx through ClosedXML, and back again. Save
    /// copies each sheet's cells and formats, merges, widths, auto-filter and window settings. Load
    /// rebuilds sheets from their cells, merges and widths alone.
    /// </summary>
    internal static class XlsxFile
    {
        private static readonly Dictionary<int, XLAlignmentHorizontalValues> Alignments = new Dictionary<int, XLAlignmentHorizontalValues>
        {
            [(int)XlHAlign.xlHAlignCenter] = XLAlignmentHorizontalValues.Center,
            [(int)XlHAlign.xlHAlignLeft] = XLAlignmentHorizontalValues.Left,
            [(int)XlHAlign.xlHAlignRight] = XLAlignmentHorizontalValues.Right,
        };

        internal static void Save(Workbook workbook, string path)
        {
            using (var book = new XLWorkbook())
            {
                foreach (var sheet in workbook.List)
                {
                    var ws = book.AddWorksheet(sheet.Name);
                    foreach (var pair in sheet.CellMap)
                    {
                        var (cell, target) = (pair.Value, ws.Cell(pair.Key.Row, pair.Key.Column));
                        if (cell.Formula != null)
                            target.FormulaA1 = cell.Formula.Substring(1);
                        else
                            target.Value = XLCellValue.FromObject(cell.Value, CultureInfo.InvariantCulture);
                        var style = target.Style;
                        if (cell.NumberFormat != null)
                            style.NumberFormat.Format = cell.NumberFormat;
                        style.Font.Bold = cell.Bold;
                        style.Font.Italic = cell.Italic;
                        if (cell.FontName != null)
                            style.Font.FontName = cell.FontName;
                        if (cell.FontSize != null)
                            style.Font.FontSize = cell.FontSize.Value;
                        if (cell.FontColor != null)
                            style.Font.FontColor = Color(cell.FontColor.Value);
                        if (cell.Interior != null)
                            style.Fill.BackgroundColor = Color(cell.Interior.Value);
                        // Any alignment other than left, centre or right is dropped when saving,
                        // whereas Excel also keeps others such as justify and fill.
                        if (cell.HorizontalAlignment != null && Alignments.TryGetValue(cell.HorizontalAlignment.Value, out var alignment))
                            style.Alignment.Horizontal = alignment;
                        if ((cell.Edges & 1) != 0) style.Border.LeftBorder = XLBorderStyleValues.Thin;
                        if ((cell.Edges & 2) != 0) style.Border.TopBorder = XLBorderStyleValues.Thin;
                        if ((cell.Edges & 4) != 0) style.Border.RightBorder = XLBorderStyleValues.Thin;
                        if ((cell.Edges & 8) != 0) style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    }
                    foreach (var merge in sheet.Merges)
                        ws.Range(merge.Row1, merge.Column1, merge.Row2, merge.Column2).Merge();
                    foreach (var width in sheet.Widths)
                        ws.Column(width.Key).Width = width.Value;
                    if (sheet.Filter is { } filter)
                    {
                        var autoFilter = ws.Range(filter.Range.Row1, filter.Range.Column1, filter.Range.Row2, filter.Range.Column2).SetAutoFilter();
                        if (filter.Criteria1 != null)
                            autoFilter.Column(filter.Field).EqualTo(filter.Criteria1.ToString(), false);
                    }
                    // Only rows are frozen here, above SplitRow, whereas Excel's frozen panes can
                    // also fix columns.
                    if (sheet.Window.FreezePanes)
                        ws.SheetView.FreezeRows(sheet.Window.SplitRow);
                    ws.ShowGridLines = sheet.Window.DisplayGridlines;
                    if (sheet.Tab.Color != null)
                        ws.SetTabColor(Color(Range.Bgr(sheet.Tab.Color)));
                }
                if (workbook.ActiveSheet != null)
                    book.Worksheet(workbook.List.IndexOf(workbook.ActiveSheet) + 1).SetTabActive();
                book.SaveAs(path);
            }
        }

        /// <summary>Reads each sheet's values, formulas, merges and column widths.</summary>
        internal static void Load(Workbook workbook, string path)
        {
            using (var book = new XLWorkbook(path))
                foreach (var ws in book.Worksheets)
                {
                    var sheet = new Worksheet(workbook, ws.Name);
                    workbook.List.Add(sheet);
                    workbook.SheetsCreated++;
                    foreach (var source in ws.CellsUsed())
                    {
                        var cell = sheet.Cell(source.Address.RowNumber, source.Address.ColumnNumber, true);
                        var value = source.Value;
                        if (source.HasFormula)
                            cell.Formula = "=" + source.FormulaA1;
                        else
                            cell.Value = value.IsNumber ? value.GetNumber() : value.IsText ? value.GetText() : value.IsBoolean ? value.GetBoolean()
                                : value.IsDateTime ? value.GetDateTime() : value.IsTimeSpan ? (object)value.GetTimeSpan() : null;
                    }
                    sheet.Merges.AddRange(ws.MergedRanges.Select(m => (m.FirstCell().Address.RowNumber, m.FirstCell().Address.ColumnNumber,
                        m.LastCell().Address.RowNumber, m.LastCell().Address.ColumnNumber)));
                    foreach (var column in ws.ColumnsUsed())
                        sheet.Widths[column.ColumnNumber()] = column.Width;
                }
            // The first sheet becomes active after loading, whatever sheet was active when the
            // file was saved, whereas Excel reopens on the saved active sheet.
            workbook.ActiveSheet = workbook.List.FirstOrDefault();
        }

        /// <summary>Excel colour numbers are BGR: red in the low byte.</summary>
        private static XLColor Color(int bgr) => XLColor.FromArgb(bgr & 0xFF, (bgr >> 8) & 0xFF, (bgr >> 16) & 0xFF);
    }
}
