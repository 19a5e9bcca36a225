/*
 * Writes small report sheets through the Excel interop API using the UtilitiesForExcel helpers.
 * Each sheet is saved with SaveWorkbookAndQuitApplication and the .xlsx is reopened with ClosedXML
 * to check values, formulas, styles, widths and the frozen pane. Each test gets its own temporary
 * path, application and workbook from the constructor, and Dispose deletes the file. The last
 * tests call the text, format and column-name helpers directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Tablero_Comercial.Domain.Utilities;
using Xunit;
using XCEL = Microsoft.Office.Interop.Excel;

namespace TableroComercial.Tests.Tablero
{
    /// <summary>UtilitiesForExcel writing a report sheet on the Excel stand-in, read back from the saved .xlsx.</summary>
    public class ExcelWritingTests : IDisposable
    {
        readonly string path = Path.Combine(Path.GetTempPath(), $"tablero-{Guid.NewGuid():N}.xlsx");
        readonly XCEL.Application app = new XCEL.Application();
        readonly XCEL.Workbook book;
        /// <summary>
        /// Not readonly, because the entity-style helpers take it by ref.
        /// </summary>
        XCEL.Worksheet sheet;

        public ExcelWritingTests()
        {
            book = app.Workbooks.Add();
            sheet = (XCEL.Worksheet)book.Worksheets[1];
        }

        IXLWorksheet Saved()
        {
            // The file is reopened with ClosedXML, so the asserts see what was persisted rather
            // than the in-memory sheet.
            UtilitiesForExcel.SaveWorkbookAndQuitApplication(app, book, path);
            return new XLWorkbook(path).Worksheet(1);
        }

        public void Dispose() => File.Delete(path);

        [Fact]
        public void ReportSheetIsStyledFrozenUnderItsHeaderAndSaved()
        {
            // As the fallback title path leaves it, with screen updating and calculation off.
            app.ScreenUpdating = false;
            app.Calculation = XCEL.XlCalculation.xlCalculationManual;
            sheet.Range["A7:C7"].Value = new object[] { "Código", "Producto", "Importe" };
            // The code 0042 becomes a TEXT formula so its leading zeros survive; the name's
            // padding is trimmed and its line break becomes a single space.
            sheet.Range["A8:C8"].Value = new object[] { "0042".NormaliceTextCodesForExcel(), UtilitiesForExcel.NormaliceTextNamesForExcel(" Tornillo\n3/8 "), 1234.5 };
            UtilitiesForExcel.RangeFontBold(sheet.Range["A7:C7"]);
            UtilitiesForExcel.RangeLineBorder(sheet.Range["A7:C8"]);
            UtilitiesForExcel.RangeNumberFormatCurrency(sheet.Range["C8"]);
            var progress = new List<double>();
            int count = 0;

            // Called with 5 and 7, it reports progress values 0 to 4, freezes the sheet below row
            // 7 and restores screen updating and automatic calculation, as the asserts check.
            UtilitiesForExcel.WorksheetAutoFitNoLineSplitRow(sheet, (value, max) => progress.Add(value), ref count, 5, 7);
            var saved = Saved();

            Assert.Equal(new double[] { 0, 1, 2, 3, 4 }, progress);
            Assert.Equal("TEXT(\"0042\",\"0000*@\")", saved.Cell("A8").FormulaA1);
            Assert.Equal(("Tornillo 3/8", 1234.5), (saved.Cell("B8").GetString(), saved.Cell("C8").GetDouble()));
            Assert.Equal("$#,##0.00_);[Red]($#,##0.00)", saved.Cell("C8").Style.NumberFormat.Format);
            Assert.True(saved.Cell("B7").Style.Font.Bold);
            Assert.False(saved.Cell("B8").Style.Font.Bold);
            Assert.Equal(XLBorderStyleValues.Thin, saved.Cell("C8").Style.Border.BottomBorder);
            Assert.Equal((7, false), (saved.SheetView.SplitRow, saved.ShowGridLines));
            Assert.Equal((true, XCEL.XlCalculation.xlCalculationAutomatic), (app.ScreenUpdating, app.Calculation));
        }

        [Fact]
        public void EntitySheetStylesCoverTheColumnsTheyName()
        {
            sheet.Range["A10:K10"].Value = new object[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
            sheet.Range["A2:A3"].Value = new object[,] { { "Línea" }, { "Marca" } };

            // The arguments are the totals row, 10, followed by the units and amounts columns, 5
            // and 6.
            UtilitiesForExcel.SetStyleImportsTotEntity(ref sheet, 10, 5, 6);
            UtilitiesForExcel.CharacteristicsRange(ref sheet, 2, 3, 1, 1);
            UtilitiesForExcel.IncrementColumnWidth(ref sheet, 2);   // columns 1-2 by 1
            UtilitiesForExcel.IncrementColumnWidth(sheet, 3);       // columns 2-3 by 2
            var saved = Saved();

            // Totals row: from one column before the units to three after the amounts (D..I).
            Assert.Equal("DEFGHI", string.Concat(saved.Row(10).CellsUsed(c => c.Style.Font.Bold).Select(c => c.Address.ColumnLetter)));
            Assert.Equal(XLBorderStyleValues.None, saved.Cell("J10").Style.Border.TopBorder);
            Assert.Equal((true, 8d), (saved.Cell("A3").Style.Font.Italic, saved.Cell("A3").Style.Font.FontSize));
            // From the 8.43 default width, column 1 gains 1, column 2 gains 1 + 2 and column 3
            // gains 2, giving 9.43, 11.43 and 10.43.
            Assert.Equal(new[] { 9.43, 11.43, 10.43 }, new[] { saved.Column(1).Width, saved.Column(2).Width, saved.Column(3).Width });
        }

        [Fact]
        public void CodesAndColumnNamesFollowExcelRules()
        {
            // Column names count in base 26 with no zero digit: 27 is AA, 52 is AZ, and 16384, the
            // last column, is XFD; 0 gives an empty name.
            Assert.Equal(new[] { "", "A", "Z", "AA", "AZ", "XFD" }, new[] { 0, 1, 26, 27, 52, 16384 }.Select(UtilitiesForExcel.GetExcelColumnName));
            Assert.Equal("=TEXT(\"A 12\",\"0000*@\")", " A\r\n12 ".NormaliceTextCodesForExcel()); // line breaks become one space
            Assert.Equal("O'Brien", "O'Brien".NormaliceTextCodesForExcel());                       // quoted text stays plain
            Assert.Equal(("", ""), (UtilitiesForExcel.NormaliceTextCodesForExcel(null), "".NormaliceTextCodesForExcel()));
            // Empty text gets the plain pattern, while a code gets one zero per character after
            // trimming: " A12 " trims to three characters, giving 000.
            Assert.Equal(("", "\"#*@\"", "\"000*@\""), (UtilitiesForExcel.GetNumberFormatForCodesOrInvoices(null),
                UtilitiesForExcel.GetNumberFormatForCodesOrInvoices(""), UtilitiesForExcel.GetNumberFormatForCodesOrInvoices(" A12 ")));
            // Zero yields an empty string; −45 is written as its digits in a TEXT formula whose
            // pattern wraps the zeros in parentheses.
            Assert.Equal(("", "=TEXT(\"-45\",\"(000*@)\")"), (UtilitiesForExcel.FormatInTextFormForCodeError(0), UtilitiesForExcel.FormatInTextFormForCodeError(-45)));
        }

        [Fact]
        public void CostMethodLabelOrErrorLabelForAnUnknownMethod()
        {
            // Method 5 maps to PEPS; an unlisted id such as 0 returns the error label instead of
            // throwing.
            Assert.Equal("PEPS", UtilitiesForExcel.GetDescriptionMethodCost(5));
            Assert.Equal("----ERROR: METODO NO ENCONTRADO----", UtilitiesForExcel.GetDescriptionMethodCost(0));
        }
    }
}
