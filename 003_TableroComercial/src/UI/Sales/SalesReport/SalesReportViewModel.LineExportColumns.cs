using System;
using System.Collections.Generic;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    /// <summary>
    /// Columns and title block of the export of every sales line (ExportExcel).
    /// </summary>
    partial class SalesReportViewModel : DocumentViewModelBase
    {
        #region [ EXPORTACIÓN POR LÍNEA ]
        partial class ColumnInfoExportExcel
        {
            /// <summary>
            /// Title of the column.
            /// </summary>
            public object Title => CellTitleData;

            /// <summary>
            /// Reads the value of the column from a line.
            /// </summary>
            public Func<MovementDetail, object> ExtractorValue { get; set; }
        }

        /// <summary>
        /// Columns of the export: a narrow first column that marks every line with 1 (the totals
        /// add up the rows marked 1), then the document, the customer, the product and the
        /// amounts, the units and amounts totalled.
        /// </summary>
        private IEnumerable<ColumnInfoExportExcel> GetInfoExcelProperties() => new List<ColumnInfoExportExcel>
        {
            new() { CellTitleData = "", ExtractorValue = x => 1 },
            new() { CellTitleData = "Serie", ExtractorValue = x => x.Serie },
            new() { CellTitleData = "Folio", ExtractorValue = x => UtilitiesForExcel.NormaliceTextCodesForExcel(x.Folio.ToString()) },
            new() { CellTitleData = "Fecha", ExtractorValue = x => string.Format("=DATE({0:yyyy,MM,dd})", x.Date) },
            new() { CellTitleData = "Código", ExtractorValue = x => UtilitiesForExcel.NormaliceTextCodesForExcel(x.CodeCustumerProvider) },
            new() { CellTitleData = "Cliente", ExtractorValue = x => x.NameCustumerProvider },
            new() { CellTitleData = "Código", ExtractorValue = x => UtilitiesForExcel.NormaliceTextCodesForExcel(x.ProductCode) },
            new() { CellTitleData = "Producto", ExtractorValue = x => x.ProductName },
            new() { CellTitleData = "UM", ExtractorValue = x => x.Abbreviation },
            new() { CellTitleData = "Unidades", RequireTotal = true, ActionsOnColumn = [UtilitiesForExcel.RangeNumberFormatUnits], ExtractorValue = x => x.Units },
            new() { CellTitleData = "Precio", ActionsOnColumn = [UtilitiesForExcel.RangeNumberFormatCurrency], ExtractorValue = x => x.Price },
            new() { CellTitleData = "Neto", RequireTotal = true, ActionsOnColumn = [UtilitiesForExcel.RangeNumberFormatCurrency], ExtractorValue = x => x.Net },
            new() { CellTitleData = "Descuento", RequireTotal = true, ActionsOnColumn = [UtilitiesForExcel.RangeNumberFormatCurrency], ExtractorValue = x => x.Discounts },
            new() { CellTitleData = "Impuesto", RequireTotal = true, ActionsOnColumn = [UtilitiesForExcel.RangeNumberFormatCurrency], ExtractorValue = x => x.Taxe },
            new() { CellTitleData = "Total", RequireTotal = true, ActionsOnColumn = [UtilitiesForExcel.RangeNumberFormatCurrency], ExtractorValue = x => x.Total },
        };

        /// <summary>
        /// Writes the title block and the column titles on the sheet; returns the first data row
        /// as the row where the data starts and as the row being written.
        /// </summary>
        private (int rowInitial, int rowNow) InsertAndReturnRowIterative(Excel.Workbook workbook, Excel.Worksheet worksheet, FilterReport filter, List<object> titles) =>
            UtilitiesForExcel.TitlesStandardTryVBAOrRegular(workbook, worksheet, titles, "Reporte de ventas por movimiento",
                $"Del {filter.InitialDate:dd/MM/yyyy} al {filter.FinalDate:dd/MM/yyyy}",
                $"Producto inicial: {filter.InitialCode}  Producto final: {filter.FinalCode}", false);
        #endregion
    }
}
