using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Persistence.Service.Domain;

namespace Tablero_Comercial.UI.Purchase.PurchaseReport
{
    /// <summary>
    /// State and steps shared by the pieces that write the purchase report workbook: the sheets in
    /// progress, the column positions of the amounts and the helpers that fill and style them.
    /// </summary>
    internal partial class PurchaseReportViewModel : DocumentViewModelBase
    {
        #region [ ESTADO DEL LIBRO ]
        /// <summary>
        /// The pieces reach this view model and its base members through these names.
        /// </summary>
        private PurchaseReportViewModel cwm => this;
        private PurchaseReportViewModel documentBase => this;
        private CancellationTokenSource CancelTokenCommand => CancelTokenGlobal;
        private Workbook Workbook => wb;

        /// <summary>
        /// Sheets of the workbook being written, in order; the last one receives new rows.
        /// </summary>
        private readonly List<WorksheetProperties> WSpList = new List<WorksheetProperties>();
        private WorksheetProperties WSp => WSpList.LastOrDefault();
        private WorksheetProperties WSpParam => WSpList.LastOrDefault();
        private Worksheet Ws;
        private Range C;
        private Range currentRow;

        private List<MovementDetail> ListMovementsDetail = new List<MovementDetail>();
        private Stopwatch stopwatch = new Stopwatch();

        private int RowIteration, RowInitialValues, RowIterator = 1, pageIterator, WorksheetsQuantity = 1;
        private int columnUnits, columnPrice, columnNeto, columDiscount, columnNetoDiscount, columnTax, columnTotal, Columns;
        private bool IsChecked_Include_Properties_Product, IsChecked_Multiple_Worksheets;
        private bool AllowLotes, AllowSeries, AllowPedimentos;
        private int CountProgress, TotalProgress, even, total_Pages;
        private double total_rows => ListMovementsDetail.Count;
        private bool IsProgress;

        /// <summary>
        /// Held open while the report runs; the loops wait on it between rows.
        /// </summary>
        private readonly ManualResetEventSlim pAllPc = new ManualResetEventSlim(true);

        /// <summary>
        /// The counterpart of the grouping: a product report names the supplier columns with it.
        /// </summary>
        private string TextForClient => "proveedor";

        /// <summary>
        /// Only the checked extra columns go into the report.
        /// </summary>
        private List<SelectItem> listOfDocumentPlus => _listOfDocumentPlus.Where(x => x.IsChecked).ToList();
        private List<SelectItem> listOfMovementPlus => _listOfMovementPlus.Where(x => x.IsChecked).ToList();
        private List<SelectItem> DocumentTypeVal => _listOfDocumentPlus;
        private List<SelectItem> MovementTypeVal => _listOfMovementPlus;
        #endregion

        #region [ CONSULTA ]
        /// <summary>
        /// Filter of the purchase query from the form: product and supplier ranges, dates,
        /// classifications, chosen concepts and grouping.
        /// </summary>
        private FilterReport CreateFilterReport() => new FilterReport()
        {
            InitialCode = SearchAproxProductContext.SearchSelectInitial.Code,
            FinalCode = SearchAproxProductContext.SearchSelectFinal.Code,
            InitialCodeCustumerProvider = SearchAproxSupplierContext.SearchSelectInitial.Code,
            FinalCodeCustumerProvider = SearchAproxSupplierContext.SearchSelectFinal.Code,
            InitialDate = InitialDate,
            FinalDate = FinalDate,
            ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true),
            ClassificationSupplier = Classification.ConvertToListArrayFromArrayClassfier(ClassificationSupplier.ArrayOfClassifier, true),
            TypeReportValue = TypeReport.DocumentBuy,
            IdConceptDocument = string.Join(",", ConceptContentViewModel.SelectList.Select(item => item.Id)),
            GroupDocument = IsChecked_Grouped_Product ? TypeGroupDocument.ByProduct : TypeGroupDocument.ByProvider
        };

        /// <summary>
        /// Loads the purchase movements of the form's filter into ListMovementsDetail.
        /// </summary>
        private async Task SearchMovementsDetailAsyncGeneral()
        {
            ListMovementsDetail = await FieldsCaculation(await ServiceMovementDetail.MovementReportAsync(CreateFilterReport()));
            TotalProgress = ListMovementsDetail.Count;
        }

        /// <summary>
        /// Amounts in a foreign currency are converted to the report currency.
        /// </summary>
        private Task<List<MovementDetail>> FieldsCaculation(List<MovementDetail> movements) =>
            Task.FromResult(movements.Select(x => x.GetMovementWithAjustCurrencyIfRequire(true)).ToList());
        #endregion

        #region [ HOJAS ]
        /// <summary>
        /// Prepares a sheet for the report: it becomes the current sheet and starts after the
        /// title rows.
        /// </summary>
        private Task<WorksheetProperties> CreateANewWorksheetAndGetSpreadsheet(WorksheetProperties wsp, Worksheet worksheet)
        {
            wsp.Worksheet = worksheet;
            wsp.RowInitialValues = wsp.RowIteration = 8;
            wsp.Columns = Columns;
            return Task.FromResult(wsp);
        }

        /// <summary>
        /// Writes the report title and period on the first rows of the sheet.
        /// </summary>
        private Task GenerateOneWSHeaderAsync(ref Worksheet worksheet)
        {
            worksheet.Cells[1, 1] = Properties.Settings.Default.CompanyName;
            worksheet.Cells[2, 1] = IsChecked_Grouped_Product ? "Reporte de Compras Detallado por producto" : "Reporte de Compras Detallado por proveedor";
            worksheet.Cells[3, 1] = $"Del {InitialDate:dd/MM/yyyy} Al {FinalDate:dd/MM/yyyy}";
            worksheet.Range["A1:A3"].Font.Bold = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Moves the rows of a finished group into the sheet's buffer and empties the group.
        /// </summary>
        private Task InsertRangesByGrouping(WorksheetProperties wsp, List<object[]> rows)
        {
            wsp.ListOfArraysRows.AddRange(rows);
            wsp.RowIteration += rows.Count;
            rows.Clear();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the column titles of the sheet's data on the row above the first data row.
        /// </summary>
        private Task GenerateFormulasForHeaderAsync(WorksheetProperties wsp, Worksheet worksheet)
        {
            if (!WSpList.Contains(wsp)) WSpList.Add(wsp);
            wsp.Worksheet = worksheet;
            wsp.Columns = Math.Max(wsp.Columns, wsp.ListOfArraysRows.Select(x => x.Length).DefaultIfEmpty(columnTotal).Max());
            using (var header = new ComWrapper<Range>(worksheet.Range[$"A{wsp.RowInitialValues - 1}:{GetExcelColumnName(wsp.Columns)}{wsp.RowInitialValues - 1}"]))
                Headers_Style(header.ObjectCOM);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Header colours of the preferences on one header cell (row + 1, column), bold.
        /// </summary>
        private void Headers_Style(ref Worksheet worksheet, int row, int column) => Headers_Style((Range)worksheet.Cells[row + 1, column]);

        private static void Headers_Style(Range range)
        {
            range.Interior.Color = System.Drawing.ColorTranslator.ToOle(Domain.RuntimeEnvironment.InteriorColorHeaders);
            range.Font.Color = System.Drawing.ColorTranslator.ToOle(Domain.RuntimeEnvironment.FontColorHeaders);
            range.Font.Bold = true;
        }

        /// <summary>
        /// Keeps the header row in view while scrolling.
        /// </summary>
        private void Worksheet_Freeze(ref Worksheet worksheet)
        {
            worksheet.Activate();
            app.ActiveWindow.SplitRow = 1;
            app.ActiveWindow.FreezePanes = true;
        }

        private static void releaseObjectExcel(object obj)
        {
            if (obj != null && Marshal.IsComObject(obj)) Marshal.ReleaseComObject(obj);
        }
        #endregion

        #region [ FILAS ]
        /// <summary>
        /// Detail row of a movement: document, counterpart and amounts.
        /// </summary>
        private void AgregarDatosEntity(MovementDetail item, ref List<object[]> rows, ref int row)
        {
            rows.Add(new object[] { item.Serie, item.Folio, $"=DATE({item.Date:yyyy,MM,dd})",
                IsChecked_Grouped_Product ? item.CodeCustumerProvider.NormaliceTextCodesForExcel() : item.ProductCode.NormaliceTextCodesForExcel(),
                IsChecked_Grouped_Product ? item.NameCustumerProvider : item.ProductName,
                item.Units, item.Price, item.Net, item.Discounts, item.Net - item.Discounts, item.Taxe, item.Total });
            row++;
        }

        /// <summary>
        /// Same row with the counterpart columns left blank, for a movement already titled.
        /// </summary>
        private void AgregarDatosEntityWithoutDescription(MovementDetail item, ref List<object[]> rows, ref int row)
        {
            rows.Add(new object[] { item.Serie, item.Folio, $"=DATE({item.Date:yyyy,MM,dd})", "", "",
                item.Units, item.Price, item.Net, item.Discounts, item.Net - item.Discounts, item.Taxe, item.Total });
            row++;
        }

        /// <summary>
        /// Title line of a movement's characteristics: its lot, serial or customs numbers.
        /// </summary>
        private void AgregarTituloCharact(MovementDetail item, ref List<object[]> rows, ref int row)
        {
            rows.Add(new object[] { "", "", "", item.LotNumber, item.NumberSerie, item.Petition });
            row++;
        }

        /// <summary>
        /// Totals row of a group, labelled by the grouping.
        /// </summary>
        private void AgregarDatosEntityGroup_R(MovementDetail item, ref List<object[]> rows, ref int row)
        {
            rows.Add(new object[] { "", "", "", "", IsChecked_Grouped_Product ? "Total Producto" : "Total Proveedor" });
            row++;
        }

        /// <summary>
        /// Header cells of the checked extra document and movement columns, after column 33.
        /// </summary>
        private void SetColumnsCabeceraExtraDocMov(List<SelectItem> documentPlus, List<SelectItem> movementPlus, int rowInitialValues)
        {
            int column = 34;
            foreach (var item in documentPlus.Concat(movementPlus))
                ws.Cells[rowInitialValues + 2, column++].Value2 = item.Name;
        }

        /// <summary>
        /// Values of the checked extra columns of one movement, from the given column on.
        /// </summary>
        private void SetColumnsValuesFromDocMov(MovementDetail movement, List<SelectItem> documentPlus, List<SelectItem> movementPlus, int column, int row)
        {
            foreach (var item in documentPlus)
                ws.Cells[row, column++].Value2 = item.Id switch { 1 => movement.ReferenceDoc, 2 => movement.ObservationsDoc, 3 => movement.ExtraTextDoc1, 4 => movement.ExtraTextDoc2, _ => movement.ExtraTextDoc3 };
            foreach (var item in movementPlus)
                ws.Cells[row, column++].Value2 = item.Id switch { 1 => movement.WarehouseMov, 2 => movement.ReferenceMov, 3 => movement.ObservationsMov, 4 => movement.ExtraTextMov1, 5 => movement.ExtraTextMov2, _ => movement.ExtraTextMov3 };
        }

        /// <summary>
        /// Widths of the extra columns over the written rows, as the fixed columns have.
        /// </summary>
        private void SetColumnsValuesDocMov(List<SelectItem> documentPlus, List<SelectItem> movementPlus, int rowInitialValues, int rowCount)
        {
            int extras = documentPlus.Count + movementPlus.Count;
            if (extras > 0)
                ws.Range[ws.Cells[rowInitialValues + 2, 34], ws.Cells[rowCount, 33 + extras]].Columns.AutoFit();
        }
        #endregion

        #region [ ESTILOS ]
        /// <summary>
        /// Each group is written to the sheet as soon as it ends.
        /// </summary>
        private async Task WorkerStylesProcessSheetExcel(List<MovementDetail> movements)
        {
            if (movements.Count == 0) return;
            var rows = new List<object[]>();
            int row = WSp.RowIteration;
            movements.ForEach(x => AgregarDatosEntity(x, ref rows, ref row));
            AgregarDatosEntityGroup_R(movements[0], ref rows, ref row);
            await InsertRangesByGrouping(WSp, rows);
        }

        /// <summary>
        /// Totals row under each block of data: the sum of the imports of the block.
        /// </summary>
        private void CalculateAndSetImportsRows(WorksheetProperties wsp)
        {
            foreach (var (row, column) in wsp.CoordinatesImportsTotEntity)
                wsp.Worksheet.Cells[row, column].Formula = $"=SUM({GetExcelColumnName(column)}{wsp.RowInitialValues}:{GetExcelColumnName(column)}{row - 1})";
        }

        private void SetStylePropertyAsyncExcel(WorksheetProperties wsp) =>
            wsp.CoordinatesCharact.ForEach(x => ((Range)wsp.Worksheet.Rows[x.Row]).Font.Italic = true);

        private void SetStyleGroupsAsyncExcel(WorksheetProperties wsp, int total, int units) =>
            wsp.CoordinatesTitleEntity.ForEach(x => UtilitiesForExcel.RangeFontBold(wsp.Worksheet.Range[$"A{x.Row}:{GetExcelColumnName(total)}{x.Row}"]));

        private void SetStyleDataAsyncExcel(WorksheetProperties wsp, int total, int units, int price)
        {
            if (wsp.RowIteration > wsp.RowInitialValues)
                UtilitiesForExcel.RangeLineBorder(wsp.Worksheet.Range[$"A{wsp.RowInitialValues}:{GetExcelColumnName(total)}{wsp.RowIteration - 1}"]);
        }

        private void SetStyleFormulasGroupsAsyncExcel(WorksheetProperties wsp, int total, int units) =>
            wsp.CoordinatesImportsTotEntity.ForEach(x => UtilitiesForExcel.RangeFontBold(wsp.Worksheet.Range[$"{GetExcelColumnName(units)}{x.Row}:{GetExcelColumnName(total)}{x.Row}"]));

        private void OpenErrorWindowMessageBox(string title, string message) =>
            WinTeam?.MessageBoxShowSTAOwner(message, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        #endregion

        /// <summary>
        /// Progress note sent to the debugger output when a sheet is started.
        /// </summary>
        private static class Client
        {
            internal static void Info(string message, bool show) => Debug.WriteLine(message);
        }
    }
}
