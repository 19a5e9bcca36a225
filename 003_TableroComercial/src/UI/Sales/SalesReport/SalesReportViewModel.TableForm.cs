using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OfficeOpenXml;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Structure.EntitySalesReport;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    /// <summary>
    /// Columns and styles of the table form of the sales report, which EPPlus writes
    /// (GenerateExportsTable).
    /// </summary>
    internal partial class SalesReportViewModel : DocumentViewModelBase
    {
        #region [ FORMA TABLA ]
        /// <summary>
        /// Ids of the product classification items among the extra movement columns; they follow
        /// the six movement ids (1 to 6), so the parameters sheet never lists an item in both.
        /// </summary>
        private const int C1 = 7, C2 = 8, C3 = 9, C4 = 10, C5 = 11;

        /// <summary>
        /// Background of the column headers of the report sheets.
        /// </summary>
        private Color DefaultHeaderStyleColor => ExcelColors.Header;

        /// <summary>
        /// Column where the amounts of the table begin, right after its grouping columns (agent,
        /// customer, product and document); the one before it carries the label of the totals.
        /// </summary>
        private int ColumnsNumberOfInitialGrouping => EnumerableAlterMovements.ColumnsOfTable.TakeWhile(column => !column.RequireTotal).Count() + 1;

        /// <summary>
        /// Columns of the table sheet, in the order EnumerableAlterMovements writes them.
        /// </summary>
        private IEnumerable<ColumnInfoExportExcel> GetColumnsToExport() =>
            EnumerableAlterMovements.ColumnsOfTable.Select(column => new ColumnInfoExportExcel { CellTitleData = column.Title, RequireTotal = column.RequireTotal });

        /// <summary>
        /// One area per row (the header, the first data row and the last one given) over the run
        /// of columns.
        /// </summary>
        private IEnumerable<ExcelAddress> RangesRowsStartFinalFromColumnNumber(int rowStart, int rowData, int rowFinal, RangeConsecutiveNumber columns) =>
            new[] { rowStart, rowData, rowFinal }.Select(row => new ExcelAddress(row, columns.Left, row, columns.Right));

        /// <summary>
        /// Gives the whole range the style of its first cell, its parent: the label column of the
        /// totals for a run of total columns.
        /// </summary>
        private Action<ExcelRange> UiCopyParentStyle => range => range.StyleID = range.Worksheet.Cells[range.Start.Row, range.Start.Column].StyleID;
        #endregion
    }
}
