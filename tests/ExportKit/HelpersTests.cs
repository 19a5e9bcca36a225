using System;
using System.IO;
using ClosedXML.Excel;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace TableroComercial.Tests.ExportKit
{
    public class HelpersTests : ExcelSheet
    {
        /// <summary>
        /// Reads a whole column's width; a column never widened reads the standard 8.43.
        /// </summary>
        private double Width(int column) => Worksheet.Columns[column, Type.Missing].ColumnWidth;

        /// <summary>
        /// Column names count in bijective base 26, with no zero digit. So 27 is AA, and 703 (26 +
        /// 26·26 + 1) is AAA, the first three-letter name after ZZ at 702.
        /// </summary>
        [Theory]
        [InlineData(1u, "A")]
        [InlineData(26u, "Z")]
        [InlineData(27u, "AA")]
        [InlineData(703u, "AAA")]
        public void ColumnNamesAreBijectiveBase26(uint column, string name) =>
            Assert.Equal(name, ColumnsHelper.GetExcelColumnName(column));

        [Fact]
        public void WidthsGrowOverAnInclusiveRange()
        {
            // Both bounds are inclusive: columns 2 and 3 go from 8.43 to 10.43, while columns 1
            // and 4 keep 8.43.
            ColumnsHelper.IncrementColumnWidthByRange(Worksheet, 2, 3, 2f);

            Assert.Equal(new[] { 8.43, 10.43, 10.43, 8.43 }, new[] { Width(1), Width(2), Width(3), Width(4) });
        }

        [Fact]
        public void WidthsGrowForListedColumns()
        {
            ColumnsHelper.IncrementColumnWithByEnumerable(Worksheet, [1, 4], 1.5f);

            Assert.Equal(new[] { 9.93, 8.43, 8.43, 9.93 }, new[] { Width(1), Width(2), Width(3), Width(4) });
        }

        [Fact]
        public void SheetIsFrozenWithoutGridlinesAndAutoFitted()
        {
            Worksheet.Range["A9"].Value = "Comercializadora del Norte";
            var steps = 0;

            // The callback is expected 5 times. Column A grows past 20 to fit the text in A9,
            // while empty column B keeps its width.
            WorksheetHelper.WorksheetAutoFitNoLineSplitRow(Worksheet, 7, () => steps++);

            Assert.Equal(5, steps);
            var window = Worksheet.Application.ActiveWindow;
            Assert.Equal((7, true, false), (window.SplitRow, window.FreezePanes, window.DisplayGridlines));
            Assert.True(Width(1) > 20);
            Assert.Equal(8.43, Width(2));
        }

        [Fact]
        public void SaveAndQuitRestoresSettingsAndWritesTheWorkbook()
        {
            Worksheet.Range["A1:B1"].Value = new object[] { "Folio", 125.5 };
            Worksheet.Application.ScreenUpdating = false;
            Worksheet.Application.Calculation = XlCalculation.xlCalculationManual;
            Application.DisplayAlerts = false;

            // The call is expected to turn screen updating, events and alerts back on and
            // calculation back to automatic, besides writing the file.
            InstanceHelper.SaveWorkbookAndQuitApplication(Application, Workbook, FilePath);

            Assert.True(Application.ScreenUpdating && Application.EnableEvents && Application.DisplayAlerts);
            Assert.Equal(XlCalculation.xlCalculationAutomatic, Application.Calculation);
            using (var saved = new XLWorkbook(FilePath))
            {
                Assert.Equal("Folio", saved.Worksheet(1).Cell("A1").GetString());
                Assert.Equal(125.5, saved.Worksheet(1).Cell("B1").GetDouble());
            }
        }

        [Fact]
        public void RangeWideningRejectsNullSheetAndColumnZero()
        {
            Assert.Equal("worksheet", Assert.Throws<ArgumentNullException>(() => ColumnsHelper.IncrementColumnWidthByRange(null, 1, 2)).ParamName);
            Assert.Equal("minColumn", Assert.Throws<ArgumentOutOfRangeException>(() => ColumnsHelper.IncrementColumnWidthByRange(Worksheet, 0, 2)).ParamName);
            Assert.Equal("columnNumber", Assert.Throws<ArgumentOutOfRangeException>(() => ColumnsHelper.GetExcelColumnName(0)).ParamName);
        }

        [Fact]
        public void ListWideningRejectsNullsAndAZeroInTheList()
        {
            Assert.Equal("worksheet", Assert.Throws<ArgumentNullException>(() => ColumnsHelper.IncrementColumnWithByEnumerable(null, [1])).ParamName);
            Assert.Equal("columnsToIncrement", Assert.Throws<ArgumentNullException>(() => ColumnsHelper.IncrementColumnWithByEnumerable(Worksheet, null)).ParamName);
            // Column 2 was widened before the zero raised. Going from 8.43 to 9.43 shows that the
            // default increment, when none is passed, is 1.
            Assert.Equal("columnsToIncrement", Assert.Throws<ArgumentOutOfRangeException>(() => ColumnsHelper.IncrementColumnWithByEnumerable(Worksheet, [2, 0])).ParamName);
            // Columns before the zero were already widened.
            Assert.Equal(9.43, Width(2));
        }

        [Fact]
        public void ListWideningByZeroChangesNothing()
        {
            // With an increment of 0, the zero in the list raises nothing, unlike the test above,
            // and column 1 keeps 8.43.
            ColumnsHelper.IncrementColumnWithByEnumerable(Worksheet, [0, 1], 0f);

            Assert.Equal(8.43, Width(1));
        }
    }
}
