using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using SDKCONTPAQ.BEANS;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    /// <summary>
    /// State of the export in progress and the steps that the Excel writers of the sales report
    /// share: the filter, the chosen extra columns, the file and the token of the run.
    /// </summary>
    internal partial class SalesReportViewModel : DocumentViewModelBase
    {
        #region [ EXPORTACIÓN EN CURSO ]
        private SalesReportFilter filterReport = new SalesReportFilter();
        private SalesReportFilter FilterReport => filterReport;
        private FilterReport _filterReport => filterReport;
        private List<SelectItem> listOfDocumentPlusChecked => _listOfDocumentPlus.Where(x => x.IsChecked).ToList();
        private List<SelectItem> listOfMovementPlusChecked => _listOfMovementPlus.Where(x => x.IsChecked).ToList();
        private List<SelectItem> ListOfDocument => ListOfDocumentPlus;
        private List<SelectItem> ListOfMovement => ListOfMovementPlus;
        private string filename = string.Empty;
        private CancellationTokenSource cancellationTokenSource => CancelTokenGlobal;
        private CancellationTokenSource cancellationTokenSourceReport => CancelTokenGlobal;
        private CancellationToken cancellationToken => CancelTokenGlobal?.Token ?? CancellationToken.None;

        /// <summary>
        /// Warehouses chosen in the form; none chosen means the profile's warehouses.
        /// </summary>
        private IEnumerable<Search> departmentSelections => (IEnumerable<Search>)WarehousesContentViewModel?.SelectList ?? new List<Search>();

        /// <summary>
        /// Customer of the movements report: the first code of the customer range.
        /// </summary>
        private (string Cliente, string Agente) cFiltrosAdicionales => (SearchAproxCustomerContext.SearchSelectInitial?.Code ?? "", SearchAproxAgentContext.SearchSelectInitial?.Code ?? "");

        private readonly UserDateCommercialConfigRepository effectRepository = new UserDateCommercialConfigRepository();
        private readonly GeneralServices _generalServices = new GeneralServices();
        private SalesReportFilter _settingsConfigReport => filterReport;
        #endregion

        #region [ RESUMIDO ]
        /// <summary>
        /// Layout of the summarized report for the grouping.
        /// </summary>
        private InfoCaseSalesSummarized GetInfoCase(TypeGroupDocument typeGroupDocument) => GetInfoCaseSalesSummarized(typeGroupDocument);

        /// <summary>
        /// Workbook that InitializingExcel opened for the report in progress.
        /// </summary>
        private Workbook workbookOfReport;

        /// <summary>
        /// Opens a workbook in the Excel instance; false when Excel refuses it.
        /// </summary>
        private bool InitializingExcel(Application application, out Workbook workbook)
        {
            try
            {
                workbook = workbookOfReport = application.Workbooks.Add();
                return true;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                workbook = null;
                return false;
            }
        }

        /// <summary>
        /// Writes the summarized report on the first sheet of the workbook: titles, one row per
        /// group, the totals row and the column styles, then saves it to the export file.
        /// </summary>
        private Task<bool> CreateActionSheetsReport(Application application, IEnumerable<MovementDetail> movements,
            (TypeGroupDocument typeGroupDocument, Func<MovementDetail, object> funcGroupKeyBuilder, Func<Workbook, Worksheet, FilterReport, (int, int)> funcTitlesParams,
            List<ColumnInfoExportExcel> infoActionsColumns, Func<IGrouping<object, MovementDetail>, HeaderValue<MovementDetail, IEnumerable<object>>> funcHedearValues,
            Func<(int startData, int endData), List<object>> totalsFuncBuilder, Func<int, IEnumerable<string>> rangesTotalSumBuilder,
            List<(Action<Range>, List<RangeConsecutiveNumber>)> styles) report)
        {
            var workbook = workbookOfReport;
            var worksheet = (Worksheet)workbook.Worksheets[1];
            var (rowInitialValues, _) = report.funcTitlesParams(workbook, worksheet, _filterReport);
            var rows = movements.GroupBy(report.funcGroupKeyBuilder).Select(report.funcHedearValues).Select(x => x.Value).ToMatrix();
            int rowTotal = rowInitialValues + rows.GetLength(0);
            if (rows.Length > 0)
                worksheet.Range[$"A{rowInitialValues}:{UtilitiesForExcel.GetExcelColumnName(rows.GetLength(1))}{rowTotal - 1}"].Value = rows;
            if (report.totalsFuncBuilder != null)
            {
                var totals = report.totalsFuncBuilder((rowInitialValues, rowTotal - 1));
                worksheet.Range[$"A{rowTotal}:{UtilitiesForExcel.GetExcelColumnName(totals.Count)}{rowTotal}"].Value = totals.ToArray();
                foreach (var range in report.rangesTotalSumBuilder(rowTotal))
                    UtilitiesForExcel.RangeFontBold(worksheet.Range[range]);
            }
            report.styles.ForEach(style => style.Item1(worksheet.Range[GetStringRangeByRangesNumberCollection(style.Item2, rowInitialValues, rowTotal)]));
            UtilitiesForExcel.SaveWorkbookAndQuitApplication(application, workbook, filename);
            return Task.FromResult(true);
        }
        #endregion

        #region [ DETALLADO ]
        private InfoCaseSalesDetailed ConfigurationInfo(TypeGroupDocument typeGroupDocument, List<SelectItem> listDocumentPlusChecked, List<SelectItem> listMovementPlusChecked) =>
            GetInfoSalesDetailed(typeGroupDocument, listDocumentPlusChecked, listMovementPlusChecked);

        /// <summary>
        /// Pages of one group that fit in the rows left on a sheet.
        /// </summary>
        private static IEnumerable<GroupEntity_Materialized<MovementDetail, object>> GetGroupEntityMaterialized(GroupEntity<MovementDetail, object> groupEntity, int maxSpaceByGroupEntity, int maxSpaceByGroupRecord) =>
            groupEntity.SplitRecordsOnGroupRecord(maxSpaceByGroupEntity, maxSpaceByGroupRecord);

        /// <summary>
        /// Writes each page of a group: its header rows (only on its first page), the movement
        /// rows with their characteristic or lot rows, and its totals row; a page that does not fit
        /// goes to a new sheet with its own titles. The general total closes every sheet.
        /// </summary>
        private IEnumerable<WorksheetPropertiesSalesDetailed> AddRecordAndGetGroupEntityMaterializedInWorksheet(IEnumerable<GroupEntity_Materialized<MovementDetail, object>> pages,
            Workbook workbook, WorksheetPropertiesSalesDetailed sheet, int spacesHeaderGroup, int verticalSpaceLastRow, int horizontalSpace, InfoCaseSalesDetailed infoCase)
        {
            var titles = infoCase.Columns.Select(x => x.CellTitleData).ToList();
            foreach (var page in pages)
            {
                var rows = new List<List<object>>();
                if (!page.IsEntityUsePreview) rows.AddRange(infoCase.MapperHeaderGroup(page.HeaderEntity));
                int titleRows = rows.Count;
                foreach (var record in page.CollectionEntity ?? new List<GroupRecord_Materialized<MovementDetail, object>>())
                {
                    rows.Add(infoCase.MapperRow_MovementOwner(record.RecordOwner));
                    foreach (var sub in record.CollectionRecord)
                    {
                        if (sub is MovementCharacteristic characteristic) { rows.Add(infoCase.MapperRow_MovementCharacteristics(characteristic)); sheet.RequireCharacteristic = true; }
                        else if (sub is MovementLayer layer)
                        {
                            rows.Add(infoCase.MapperRow_MovementLote(layer));
                            sheet.RequireLotes |= !string.IsNullOrEmpty(layer.LotNumber) && layer.LotNumber != "0";
                            sheet.RequireSeries |= !string.IsNullOrEmpty(layer.NumberSerie);
                            sheet.RequirePedimentos |= !string.IsNullOrEmpty(layer.Petition) && layer.Petition != "0";
                        }
                    }
                }
                if (sheet.RowIteration + rows.Count + verticalSpaceLastRow + horizontalSpace > 1000000)
                {
                    yield return CloseSheet(sheet, infoCase);
                    var worksheet = (Worksheet)workbook.Worksheets.Add(After: workbook.Sheets[workbook.Sheets.Count]);
                    var (rowInitialValues, rowIteration) = infoCase.InsertTitles(workbook, worksheet, filterReport, titles);
                    sheet = new WorksheetPropertiesSalesDetailed { NumberSheet = sheet.NumberSheet + 1, Worksheet = worksheet, RowInitialValues = rowInitialValues, RowIteration = rowIteration };
                }
                if (titleRows > 0) sheet.TitlesEntity.Add((sheet.RowIteration, sheet.RowIteration + titleRows - 1));
                int firstData = sheet.RowIteration + titleRows;
                rows.Add(infoCase.GenerateTotalBarEntity((firstData, sheet.RowIteration + rows.Count - 1)));
                WriteRows(sheet.Worksheet, sheet.RowIteration, rows);
                sheet.SegmentsData.Add((firstData, sheet.RowIteration + rows.Count - 2));
                sheet.RowIteration += rows.Count + verticalSpaceLastRow;
            }
            yield return CloseSheet(sheet, infoCase);
        }

        /// <summary>
        /// General total of the sheet under its last group.
        /// </summary>
        private static WorksheetPropertiesSalesDetailed CloseSheet(WorksheetPropertiesSalesDetailed sheet, InfoCaseSalesDetailed infoCase)
        {
            if (infoCase.GenerateTotalBarGeneral != null && sheet.RowIteration > sheet.RowInitialValues)
                WriteRows(sheet.Worksheet, sheet.RowIteration, new List<List<object>> { infoCase.GenerateTotalBarGeneral((sheet.RowInitialValues, sheet.RowIteration - 1)) });
            return sheet;
        }

        /// <summary>
        /// Rows of unequal length go to the sheet in one block, starting at column A.
        /// </summary>
        private static void WriteRows(Worksheet worksheet, int row, List<List<object>> rows)
        {
            if (rows.Count == 0) return;
            var matrix = rows.ToMatrix();
            worksheet.Range[$"A{row}:{UtilitiesForExcel.GetExcelColumnName(matrix.GetLength(1))}{row + matrix.GetLength(0) - 1}"].Value = matrix;
        }

        /// <summary>
        /// Styles of every sheet, then the titles and headers stay in view while scrolling.
        /// </summary>
        private void InsertFrozenPanesAndDefaultStyle(List<WorksheetPropertiesSalesDetailed> sheets, InfoCaseSalesDetailed infoCase)
        {
            ApplyStylesToWorksheets(sheets, infoCase, cancellationToken);
            foreach (var sheet in sheets)
            {
                sheet.Worksheet.Activate();
                sheet.Worksheet.Application.ActiveWindow.SplitRow = sheet.RowInitialValues - 1;
                sheet.Worksheet.Application.ActiveWindow.FreezePanes = true;
            }
        }
        #endregion

        #region [ MOVIMIENTOS ]
        /// <summary>
        /// One row per customer group: the customer, then its sales totals in the chosen columns.
        /// </summary>
        private void ExportSalesSummaryAsReport(List<HeaderEnumerable<MovementDetail>> clients, IEnumerable<SelectItem> totalColumns, CancellationToken token) =>
            ExportMovementGroups(clients, totalColumns, group => new List<List<object>> { new List<object> { group.Header.CodeCustumerProvider, group.Header.NameCustumerProvider } }, token);

        /// <summary>
        /// Every movement of each document, with its characteristic or lot lines.
        /// </summary>
        private void ExportMovementsAsReport(List<HeaderEnumerable<MovementDetail>> documents, IEnumerable<SelectItem> totalColumns, Func<HeaderEnumerable<MovementDetail>, GroupEntity<MovementDetail, object>> groupEntitySelector, CancellationToken token) =>
            ExportMovementGroups(documents, totalColumns, group => groupEntitySelector(group).CollectionEntity
                .SelectMany(record => new[] { new List<object> { record.RecordOwner.Serie, record.RecordOwner.Folio, record.RecordOwner.ProductCode, record.RecordOwner.ProductName } }
                .Concat((record.CollectionRecord ?? Enumerable.Empty<object>()).Select(sub => new List<object> { "", "", "", sub.ToString() }))).ToList(), token);

        /// <summary>
        /// Writes the groups to the export file, each row followed by the group's totals of units,
        /// net, discount, tax and total, as many as totalColumns chooses.
        /// </summary>
        private void ExportMovementGroups(List<HeaderEnumerable<MovementDetail>> groups, IEnumerable<SelectItem> totalColumns, Func<HeaderEnumerable<MovementDetail>, List<List<object>>> rowsOfGroup, CancellationToken token)
        {
            var totals = new Func<MovementDetail, double>[] { x => x.Units, x => x.Net, x => x.Discounts, x => x.Taxe, x => x.Total }.Take(Math.Max(1, totalColumns.Count())).ToArray();
            var application = new Application();
            InitializingExcel(application, out var workbook);
            var rows = groups.SelectMany(group =>
            {
                token.ThrowIfCancellationRequested();
                return rowsOfGroup(group).Select(row => row.Concat(totals.Select(total => (object)group.Elements.Sum(total))).ToList());
            }).ToList();
            WriteRows((Worksheet)workbook.Worksheets[1], 1, rows);
            UtilitiesForExcel.SaveWorkbookAndQuitApplication(application, workbook, filename);
        }
        #endregion

        #region [ TIPOS ]
        /// <summary>
        /// Filter of the sales report with the kind of data and the total columns of the
        /// movements report.
        /// </summary>
        internal sealed class SalesReportFilter : FilterReport
        {
            public CREPORTTIPODATO ReportTypeData { get; set; } = CREPORTTIPODATO.DatosVentasDevoluciones;
            public List<SelectItem> TotalColumns { get; set; } = new List<SelectItem>();
            public TypeGroupDocument TypeGroupDocument => GroupDocument;
        }

        /// <summary>
        /// Date settings of the user for the sales queries.
        /// </summary>
        private sealed class UserDateCommercialConfigRepository
        {
            /// <summary>
            /// No shift of the period is configured for the user: the report reads the dates as
            /// given, on today's working date.
            /// </summary>
            public (TimeSpan Difference, DateTime Date) GetUserDateCommercialConfig() => (TimeSpan.Zero, DateTime.Today);
        }

        /// <summary>
        /// Sales movements of a filter for the user's warehouses.
        /// </summary>
        private sealed class GeneralServices
        {
            public Task<List<MovementDetail>> obtenerMovementPageFilterAsync(FilterReport filterReport) =>
                new Data.Repositories.DocumentRepository().GetDocumentSells(filterReport, CancellationToken.None, RuntimeEnvironment.LevelUser);
        }
        #endregion
    }
}
