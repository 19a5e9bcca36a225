/*
 * Builds report workbooks in Excel through COM interop. Constructing a SpreadSheet starts Excel
 * and adds one workbook. Either header method then writes a centered title block and a green,
 * bordered, frozen header row on the active sheet, and returns that row number so callers can
 * write data below it. SaveAndCloseSheet saves the workbook, closes it and quits Excel, so it must
 * come last. GetColumnName turns a column count into the letter name used for the merge ranges.
 */
using System;
using System.Reflection;
using ElExcel = Microsoft.Office.Interop.Excel;
using Microsoft.Win32;

namespace Tablero_Comercial.UI.Documents.CollectionDocuments
{
    public class SpreadSheet
    {
        /// <summary>
        /// Zero-based lookup table for the 26 single-letter column names.
        /// </summary>
        private const string CellByIndex = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        public ElExcel.Application Excel { get; private set; }
        public ElExcel.Workbook WorkBook { get; private set; }

        /// <summary>
        /// Each instance starts its own Excel process and adds a workbook; the header methods write
        /// to Excel's active sheet, which is in this workbook.
        /// </summary>
        public SpreadSheet()
        {
            Excel = new ElExcel.Application();
            WorkBook = Excel.Workbooks.Add(true);
        }

        /// <summary>
        /// Takes a 1-based column number. For example, 28 becomes 27, 27 / 26 - 1 = 0 gives 'A' and
        /// 27 % 26 = 1 gives 'B', so the result is "AB". Numbers below 1 or above 702 index outside
        /// the table and throw.
        /// </summary>
        public string GetColumnName(int index)
        {
            index--;

            string ret = string.Empty;

            if (index >= CellByIndex.Length)
            {
                // Prefix letter, used only from column 27 on, so at most two letters are produced.
                ret += CellByIndex[(index / CellByIndex.Length) - 1];
            }

            ret += CellByIndex[index % CellByIndex.Length];

            return ret;
        }

        /// <summary>
        /// Lays out row 1 with a fixed caption in A1:B1 and today's date, row 2 "Tablero
        /// Comercial", row 3 the title, row 4 the optional date range, then one blank row. It
        /// returns the header row: 6 with a date range, 5 without.
        /// </summary>
        public int CreateReportPeriodHeader(string title, string[] headers, string dateRange = "", bool IsWithFilter = true)
        {
            int currentLine = 1;

            var lastIndex = GetColumnName(headers.Length);

            Excel.Range["A1", "B1"].Merge();
            Excel.Cells[1, 1] = "Reporte Cobranza de Periodo";
            Excel.Cells[1, 1].HorizontalAlignment = ElExcel.XlHAlign.xlHAlignCenter;
            Excel.Range["A1", "B1"].Font.Bold = true;

            // The date goes in the last header column of row 1; with one or two headers it falls
            // inside the merged A1:B1.
            Excel.Cells[currentLine, headers.Length] = DateTime.Now.ToString("yyyy/MM/dd");
            Excel.Cells[currentLine, headers.Length].HorizontalAlignment = ElExcel.XlHAlign.xlHAlignCenter;
            Excel.Cells[currentLine, headers.Length].Font.Bold = true;

            currentLine++;

            // currentLine is 2 here, so this merge covers one row from A to the last header
            // column.
            Excel.Range["A2", $"{lastIndex}{currentLine}"].Merge();
            Excel.Cells[currentLine, 1] = "Tablero Comercial";
            Excel.Cells[currentLine, 1].HorizontalAlignment = ElExcel.XlHAlign.xlHAlignCenter;
            Excel.Range["A2", $"{lastIndex}{currentLine}"].Font.Bold = true;

            currentLine++;
            Excel.Range["A3", $"{lastIndex}{currentLine}"].Merge();
            Excel.Cells[currentLine, 1] = title;
            Excel.Cells[currentLine, 1].HorizontalAlignment = ElExcel.XlHAlign.xlHAlignCenter;

            currentLine++;

            if (!string.IsNullOrEmpty(dateRange))
            {
                // The literal "A4" matches currentLine, which is always 4 at this point.
                Excel.Range["A4", $"{lastIndex}{currentLine}"].Merge();
                Excel.Cells[currentLine, 1] = dateRange;
                Excel.Cells[currentLine, 1].HorizontalAlignment = ElExcel.XlHAlign.xlHAlignCenter;
                currentLine++;
            }

            // Leaves one empty row between the title block and the header row.
            currentLine += 1;

            var firstCell = ExcelRange(currentLine, 1);
            var finalCell = ExcelRange(currentLine, headers.Length);

            ElExcel.Range header1 = Excel.Range[firstCell, finalCell];

            // Assigns the array across the row, one header per column from A to the last column.
            header1.Value = headers;
            header1.Interior.Color = ElExcel.XlRgbColor.rgbGreen;
            header1.Font.Color = ElExcel.XlRgbColor.rgbWhite;

            Excel.Range[$"A{currentLine}", $"{lastIndex}{currentLine}"].Borders.LineStyle = ElExcel.XlLineStyle.xlContinuous;

            // Freezes everything down to the header row, so the header stays visible while
            // scrolling.
            Excel.ActiveWindow.SplitRow = currentLine;
            Excel.ActiveWindow.FreezePanes = true;

            if (IsWithFilter)
            {
                // Field 1 with missing criteria only turns on the filter dropdowns and hides no
                // rows.
                header1.AutoFilter(1, Type.Missing, ElExcel.XlAutoFilterOperator.xlAnd, Type.Missing, true);
            }

            return currentLine;
        }

        /// <summary>
        /// Same layout and return value as CreateReportPeriodHeader; only the row 1 caption
        /// differs.
        /// </summary>
        public int CreateReportPeriodHeaderPrevious(string title, string[] headers, string dateRange = "", bool IsWithFilter = true)
        {
            int currentLine = 1;

            var lastIndex = GetColumnName(headers.Length);

            Excel.Range["A1", "B1"].Merge();
            Excel.Cells[1, 1] = "Reporte Cobranza de Periodo Anteriores ";
            Excel.Cells[1, 1].HorizontalAlignment = ElExcel.XlHAlign.xlHAlignCenter;
            Excel.Range["A1", "B1"].Font.Bold = true;

            Excel.Cells[currentLine, headers.Length] = DateTime.Now.ToString("yyyy/MM/dd");
            Excel.Cells[currentLine, headers.Length].HorizontalAlignment = ElExcel.XlHAlign.xlHAlignCenter;
            Excel.Cells[currentLine, headers.Length].Font.Bold = true;

            currentLine++;

            Excel.Range["A2", $"{lastIndex}{currentLine}"].Merge();
            Excel.Cells[currentLine, 1] = "Tablero Comercial";
            Excel.Cells[currentLine, 1].HorizontalAlignment = ElExcel.XlHAlign.xlHAlignCenter;
            Excel.Range["A2", $"{lastIndex}{currentLine}"].Font.Bold = true;

            currentLine++;
            Excel.Range["A3", $"{lastIndex}{currentLine}"].Merge();
            Excel.Cells[currentLine, 1] = title;
            Excel.Cells[currentLine, 1].HorizontalAlignment = ElExcel.XlHAlign.xlHAlignCenter;

            currentLine++;

            if (!string.IsNullOrEmpty(dateRange))
            {
                Excel.Range["A4", $"{lastIndex}{currentLine}"].Merge();
                Excel.Cells[currentLine, 1] = dateRange;
                Excel.Cells[currentLine, 1].HorizontalAlignment = ElExcel.XlHAlign.xlHAlignCenter;
                currentLine++;
            }

            currentLine += 1;

            var firstCell = ExcelRange(currentLine, 1);
            var finalCell = ExcelRange(currentLine, headers.Length);

            ElExcel.Range header1 = Excel.Range[firstCell, finalCell];

            header1.Value = headers;
            header1.Interior.Color = ElExcel.XlRgbColor.rgbGreen;
            header1.Font.Color = ElExcel.XlRgbColor.rgbWhite;

            Excel.Range[$"A{currentLine}", $"{lastIndex}{currentLine}"].Borders.LineStyle = ElExcel.XlLineStyle.xlContinuous;

            Excel.ActiveWindow.SplitRow = currentLine;
            Excel.ActiveWindow.FreezePanes = true;

            if (IsWithFilter)
            {
                header1.AutoFilter(1, Type.Missing, ElExcel.XlAutoFilterOperator.xlAnd, Type.Missing, true);
            }

            return currentLine;
        }

        /// <summary>
        /// After this call Excel has quit, so the Excel and WorkBook properties can no longer be
        /// used.
        /// </summary>
        public void SaveAndCloseSheet(string file)
        {
            // xlNoChange keeps the workbook's current access mode when saving.
            WorkBook.SaveAs(file, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, ElExcel.XlSaveAsAccessMode.xlNoChange, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            WorkBook.Close(true, Missing.Value, Missing.Value);
            Excel.Quit();
        }

        /// <summary>
        /// Returns the single cell at 1-based row and column of the active sheet; the header
        /// methods use it to find the ends of the header row.
        /// </summary>
        public ElExcel.Range ExcelRange(int row, int column)
        {
            return Excel.Cells[row, column];
        }
    }
}
