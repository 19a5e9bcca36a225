using System;
using System.Drawing;
using System.Linq;
using ClosedXML.Excel;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Xunit;

namespace TableroComercial.Tests.ExportKit
{
    // Excel here has no VBA trust, so every header is written by the interop fallback.
    public class HeadersTests : ExcelSheet
    {
        /// <summary>
        /// With FirstColumn 2 (B) and LastColumn 29 (AC), the expected layout has row 1 split into
        /// B..P and Q..AC. Below it, four full-width merged rows hold the company, the title and
        /// the two description labels.
        /// </summary>
        [Fact]
        public void ReportHeaderSplitsTheFirstRowAndMergesTheNextFour()
        {
            new ParamsHeaderExportWorksheet
            {
                Workbook = Workbook,
                Worksheet = Worksheet,
                FirstColumn = 2,
                LastColumn = 29,
                SystemName = "Tablero Comercial",
                SystemVersion = "2.1",
                DTGeneration = new DateTime(2024, 5, 17),
                Company = "Comercial del Norte",
                ExportTitle = "Ventas por agente",
                DescriptionLabel1 = "Del 01/05/2024 Al 17/05/2024",
                DescriptionLabel2 = "Del Agente: (Ninguno)",
            }.HeaderExportWorksheetBy();

            var sheet = Saved();
            // Sorting by the second character puts the addresses in row order. Sorting next by
            // length puts "B1:P1" (5 characters) before "Q1:AC1" (6). This holds only while the
            // first column is one letter and the rows are below 10.
            Assert.Equal(new[] { "B1:P1", "Q1:AC1", "B2:AC2", "B3:AC3", "B4:AC4", "B5:AC5" },
                sheet.MergedRanges.Select(range => range.RangeAddress.ToString()).OrderBy(a => a[1]).ThenBy(a => a.Length).ToArray());
            Assert.Equal("Tablero Comercial v2.1", sheet.Cell("B1").GetString());
            Assert.Equal(XLAlignmentHorizontalValues.Left, sheet.Cell("B1").Style.Alignment.Horizontal);
            // The date is written as a DATE formula, not as a literal value. Its result is an OLE
            // Automation serial number, which FromOADate turns back into the date.
            Assert.Equal("DATE(2024,05,17)", sheet.Cell("Q1").FormulaA1);
            Assert.Equal(new DateTime(2024, 5, 17), DateTime.FromOADate(sheet.Cell("Q1").Value.GetNumber()));
            Assert.Equal(XLAlignmentHorizontalValues.Right, sheet.Cell("Q1").Style.Alignment.Horizontal);
            Assert.Equal(new[] { "Comercial del Norte", "Ventas por agente", "Del 01/05/2024 Al 17/05/2024", "Del Agente: (Ninguno)" },
                Enumerable.Range(2, 4).Select(row => sheet.Cell(row, 2).GetString()).ToArray());
            Assert.Equal(XLAlignmentHorizontalValues.Center, sheet.Cell("B3").Style.Alignment.Horizontal);
            // The row under the merged block is expected bold out to the last column. Column A,
            // left of FirstColumn, stays plain.
            Assert.True(sheet.Cell("AC6").Style.Font.Bold);
            Assert.False(sheet.Cell("A1").Style.Font.Bold);
        }

        /// <summary>
        /// Runs once with the auto-filter and once without; every other expectation is the same in
        /// both runs.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ColumnHeaderRowFillsColoursAndOptionallyFilters(bool withAutoFilter)
        {
            Headers.HeaderColumnsWorksheetBy(new ParamsHeaderColumnsWorksheet
            {
                Workbook = Workbook,
                Worksheet = Worksheet,
                LeftColumn = 2,
                Row = 8,
                ColumnHeaders = ["Fecha", "Serie", "Costo\r\nTotal"],
                InteriorCellColor = Color.Red,
                FontColor = Color.White,
                IsWithAutoFilter = withAutoFilter,
            });

            var sheet = Saved();
            // Columns A and E stay empty, so the three headers take one column each from
            // LeftColumn (B). The header "Costo\r\nTotal" is expected back with the carriage
            // return gone.
            Assert.Equal(new[] { "", "Fecha", "Serie", "Costo\nTotal", "" }, Enumerable.Range(1, 5).Select(column => sheet.Cell(8, column).GetString()).ToArray());
            var cell = sheet.Cell("D8");
            Assert.Equal(Color.Red.ToArgb(), cell.Style.Fill.BackgroundColor.Color.ToArgb());
            Assert.Equal(Color.White.ToArgb(), cell.Style.Font.FontColor.Color.ToArgb());
            Assert.True(cell.Style.Font.Bold);
            Assert.Equal(XLAlignmentHorizontalValues.Center, cell.Style.Alignment.Horizontal);
            // When enabled, the filter covers only the header row itself, B8:D8.
            Assert.Equal(withAutoFilter, sheet.AutoFilter.IsEnabled);
            if (withAutoFilter)
                Assert.Equal("B8:D8", sheet.AutoFilter.Range.RangeAddress.ToString());
        }

        [Fact]
        public void SpecialHeadersMergeTheirSpanOnTheRow()
        {
            // A span of 3 starting at column 3 merges C4:E4. A span of 1 merges nothing, which is
            // why Single() finds one merge. F4, between the two headers, stays empty.
            Headers.SpecialExtraColumnsHeadersBy(Workbook, Worksheet, 4,
                new SpecialHeaderDefinition { Value = "En Unidades", LeftColumn = 3, ColumnSpan = 3, InteriorCellColor = Color.Red, FontColor = Color.White },
                new SpecialHeaderDefinition { Value = "Lote", LeftColumn = 7, ColumnSpan = 1, InteriorCellColor = Color.Blue, FontColor = Color.Yellow });

            var sheet = Saved();
            Assert.Equal("C4:E4", sheet.MergedRanges.Single().RangeAddress.ToString());
            Assert.Equal("En Unidades", sheet.Cell("C4").GetString());
            Assert.Equal(Color.Red.ToArgb(), sheet.Cell("E4").Style.Fill.BackgroundColor.Color.ToArgb());
            Assert.Equal("Lote", sheet.Cell("G4").GetString());
            Assert.Equal(Color.Yellow.ToArgb(), sheet.Cell("G4").Style.Font.FontColor.Color.ToArgb());
            Assert.True(sheet.Cell("G4").Style.Font.Bold);
            Assert.Equal(XLAlignmentHorizontalValues.Center, sheet.Cell("C4").Style.Alignment.Horizontal);
            Assert.True(sheet.Cell("F4").IsEmpty());
        }
    }
}
