using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment;

namespace Tablero_Comercial.Entities.Structure.EntitySalesReport
{
    /// <summary>
    /// Codes that Excel replaces in the text of a header or footer.
    /// </summary>
    internal static class ExcelFooterSerialMaker
    {
        /// <summary>
        /// Number of the printed page.
        /// </summary>
        public const string FormatPageNumber = ExcelHeaderFooter.PageNumber;
    }

    /// <summary>
    /// Colours of the report sheets.
    /// </summary>
    internal static class ExcelColors
    {
        public static Color White => Color.White;

        /// <summary>
        /// Background of the column headers, #343A89 as in the Excel titles of the reports.
        /// </summary>
        public static Color Header => Color.FromArgb(52, 58, 137);
    }

    /// <summary>
    /// Font given to a range: only the parts that are set change, the rest of the cells' font
    /// stays.
    /// </summary>
    internal class Font
    {
        public string Name { get; set; }
        public float? Size { get; set; }
        public bool? Bold { get; set; }
        public Color? Color { get; set; }
    }

    /// <summary>
    /// Alignment of one cell address: horizontal alignment and indent.
    /// </summary>
    internal record ExcelHorizontalAlignment(int Indent, HorizontalAlignment Alignment, string Address)
    {
        public static HorizontalAlignment General => HorizontalAlignment.General;
    }

    /// <summary>
    /// What the report sheets need from a worksheet that EPPlus does not give.
    /// </summary>
    internal static class EPPlusWorksheetExtensions
    {
        extension(ExcelHeaderFooter)
        {
            /// <summary>
            /// Total of printed pages.
            /// </summary>
            public static string Pages => ExcelHeaderFooter.NumberOfPages;
        }

        /// <summary>
        /// Rows fromRow to toRow, whole.
        /// </summary>
        public static ExcelRange Rows(this ExcelWorksheet worksheet, int fromRow, int toRow) => worksheet.Cells[$"{fromRow}:{toRow}"];

        public static void SetCellsRangeStyle(this ExcelRange range, Font font) => SetFont(range.Style.Font, font);

        /// <summary>
        /// Styles the cells of styleLocation, each with its own alignment; without locations, the
        /// last row holding values so far (before the data load, the header of the sheet), aligned
        /// left when alignLeft is set. fill paints them with colorFilled (hex without '#') and
        /// border draws a thin line around each cell.
        /// </summary>
        public static void SetContentAndStyleCells(this ExcelWorksheet worksheet, bool alignLeft, ExcelHorizontalAlignment[] styleLocation, bool fill, bool border, Font font, string colorFilled = null)
        {
            var lastRow = worksheet.Cells.Where(cell => cell.Value != null).GroupBy(cell => cell.Start.Row).OrderBy(row => row.Key).LastOrDefault();
            var locations = styleLocation?.Select(location => (worksheet.Cells[location.Address], (HorizontalAlignment?)location.Alignment, location.Indent))
                ?? (lastRow is null
                    ? Enumerable.Empty<(ExcelRange, HorizontalAlignment?, int)>()
                    : new[] { (worksheet.Cells[lastRow.Key, 1, lastRow.Key, lastRow.Max(cell => cell.Start.Column)], alignLeft ? HorizontalAlignment.Left : (HorizontalAlignment?)null, 0) });

            foreach (var (cells, alignment, indent) in locations)
            {
                if (alignment.HasValue)
                {
                    cells.Style.HorizontalAlignment = alignment.Value;
                    cells.Style.Indent = indent;
                }
                if (fill)
                {
                    cells.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    cells.Style.Fill.BackgroundColor.SetColor(ColorTranslator.FromHtml("#" + colorFilled));
                }
                if (border)
                {
                    cells.Style.Border.Top.Style = cells.Style.Border.Bottom.Style = cells.Style.Border.Left.Style = cells.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                }
                SetFont(cells.Style.Font, font);
            }
        }

        /// <summary>
        /// Applies each style to its areas of the sheet; positions picks the areas by their order
        /// (0 the first), null takes them all.
        /// </summary>
        public static void AggregateArea(this ExcelWorksheet worksheet, Dictionary<Action<ExcelRange>, IEnumerable<ExcelAddress>> areas, IEnumerable<int> positions)
        {
            foreach (var area in areas)
            {
                foreach (var address in area.Value.Where((address, index) => positions?.Contains(index) ?? true))
                {
                    area.Key(worksheet.Cells[address.Address]);
                }
            }
        }

        /// <summary>
        /// The colour as "#RRGGBB".
        /// </summary>
        public static string RGBtoHex(this Color color) => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

        /// <summary>
        /// The hex colour without its leading '#', as EPPlus and OOXML colours are written.
        /// </summary>
        public static string RemoveFirstHashInHex(this string hex) => hex.StartsWith("#") ? hex.Substring(1) : hex;

        private static void SetFont(ExcelFont excelFont, Font font)
        {
            if (font.Name != null) excelFont.Name = font.Name;
            if (font.Size.HasValue) excelFont.Size = font.Size.Value;
            if (font.Bold.HasValue) excelFont.Bold = font.Bold.Value;
            if (font.Color.HasValue) excelFont.Color.SetColor(font.Color.Value);
        }
    }
}
