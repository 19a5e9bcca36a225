/*
 * State the pieces of the inventory report share while a workbook is built (sheets, rows,
 * header columns, timers), the steps the global report runs after its headers, and the
 * members the compatibility check of the optional columns and the two helper classes use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Data.BdHelpers;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    internal partial class InventoryReportViewModel : ProductViewModelBase
    {
        #region State of the workbook
        /// <summary>
        /// Rows of the query, the first row of values (the by-warehouse report sets its own) and
        /// the columns where the units and the imports blocks start; the sheets are WSpList.
        /// </summary>
        private List<ProductInventory> ListProductInventory = new List<ProductInventory>();
        private new int RowInitialValues = 8;
        private int columnInvIniUnit, columnInvIniImport;

        /// <summary>
        /// Parallelism of the styling, which GenerateReport sets for each run.
        /// </summary>
        private new ParallelOptions options = new ParallelOptions();

        /// <summary>
        /// Whether each sheet of the export (ProductPrint.ExcelWsItem) carries series and
        /// pedimentos.
        /// </summary>
        private Dictionary<int, bool> WsExportItem = new Dictionary<int, bool>();
        #endregion

        #region Steps of the global report
        /// <summary>
        /// Writes each product of the query (its row and its lot, serie and characteristic rows)
        /// into the rows of the sheets.
        /// </summary>
        private Task PaintWorkSheetHeaderBy() => ProcessEntityWithDataBase();

        /// <summary>
        /// Writes the rows gathered into the columns of each sheet.
        /// </summary>
        private Task PaintWorkSheetColumnBy() => InsertDataAsync(WSpList);

        /// <summary>
        /// Totals, formats and frozen headers of each sheet, then the optional columns no product
        /// needs are removed.
        /// </summary>
        private async Task ProcessWorkSheetsBy()
        {
            await ApplyFormulasAndGlobalStylesAsync(WSpList);
            await RemoveUnusedColumnsAsync(WSpList);
        }

        /// <summary>
        /// The lot, serie and characteristic rows of each sheet in italics on a grey background, so
        /// they read as the detail of the product row above them.
        /// </summary>
        private async Task CharacteristicsRangesBy()
        {
            await AddStylesReport();
            await Task.Run(() =>
            {
                foreach (var WSp in WSpList)
                    foreach (var (firstRow, lastRow) in WSp.CoordinatesCharact)
                    {
                        Range range = WSp.Worksheet.Range[$"A{firstRow}:{GetExcelColumnName(WSp.Columns)}{lastRow}"];
                        range.Font.Italic = true;
                        range.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Gainsboro);
                    }
            });
        }

        /// <summary>
        /// A product goes to the sheets when its row passes the print mode.
        /// </summary>
        private Task GetTransactionProduct(List<ProductInventory> ProductGroup) =>
            ProductGroup.Count > 0 && Filtro(ProductGroup[0]) ? SearchGroupToExcelReportAsync(ProductGroup) : Task.CompletedTask;

        /// <summary>
        /// A new sheet after the first one: its header rows copied from the first sheet, and its
        /// rows and column positions.
        /// </summary>
        private async Task<WorksheetProperties> AddWorksheetAsync(WorksheetProperties WSp, Worksheet ws)
        {
            var first = WSpList[0];
            string headers = $"A1:{GetExcelColumnName(first.Columns)}{first.RowInitialValues - 1}";
            await Task.Run(() => ws.Range[headers].Value = first.Worksheet.Range[headers].Value);
            (WSp.Worksheet, WSp.RowInitialValues, WSp.RowIteration, WSp.Columns) = (ws, first.RowInitialValues, first.RowInitialValues, first.Columns);
            (WSp.ColumnLote, WSp.ColumnSeries, WSp.ColumnPetition, WSp.ColumnExchangeRate) = (first.ColumnLote, first.ColumnSeries, first.ColumnPetition, first.ColumnExchangeRate);
            return WSp;
        }
        #endregion

        #region Steps of GenerateReport
        /// <summary>
        /// The first sheet of a report with its headers.
        /// </summary>
        private Task<WorksheetProperties> WSInitialWorksheetProperties(WorksheetProperties WSp, Worksheet ws) => wsConfigHeaderAsync(WSp, ws);

        /// <summary>
        /// Gathers the rows of every product of the query into the sheets.
        /// </summary>
        private Task ConsolidateValuesHistoryChainedSerialAvgCost() => ProcessEntityWithDataBase();

        /// <summary>
        /// Puts the list of sheets in the order they have in the workbook.
        /// </summary>
        private Task ReorderWorksheetsAsync() => Task.Run(() =>
        {
            var order = wb.Worksheets.Cast<Worksheet>().ToList();
            WSpList = WSpList.OrderBy(x => order.IndexOf(x.Worksheet)).ToList();
        });

        /// <summary>
        /// Writes the rows into the columns of each sheet, with a filter on its column titles.
        /// </summary>
        private async Task AdjustingColumnsAndFilter()
        {
            await InsertDataAsync(WSpList);
            foreach (var WSp in WSpList)
                WSp.Worksheet.Range[$"A{WSp.RowInitialValues - 1}:{GetExcelColumnName(WSp.Columns)}{WSp.RowInitialValues - 1}"].AutoFilter();
        }

        /// <summary>
        /// Totals, formats and frozen headers of each sheet, then the optional columns no product
        /// needs are removed.
        /// </summary>
        private Task PrepareFinalWorksheetsAsync() => ProcessWorkSheetsBy();

        /// <summary>
        /// Leaves the workbook on its first sheet, so the saved file opens there.
        /// </summary>
        private Task SavingFinalExcel() => Task.Run(() =>
        {
            wb.Activate();
            ((Worksheet)wb.Worksheets[1]).Activate();
        });
        #endregion

        #region Series and lots
        /// <summary>
        /// Writes each product into the sheets; without classification only the product rows go.
        /// </summary>
        private async Task ProcessInventoryAndClassification(Dictionary<string, List<ProductInventory>> GetProductInventory, bool isClassification)
        {
            foreach (var group in GetProductInventory.Values)
                await GetTransactionProduct(isClassification ? group : group.Where(x => x.TypeMovement == (int)TypeMovementForReport.INVENTORY).ToList());
        }

        /// <summary>
        /// Orders the lot rows of a product by lot and its serie rows by serial number.
        /// </summary>
        private void ProcessItemRecursion(ProductInventory item)
        {
            item.TmpListLote = item.TmpListLote?.OrderBy(x => x.LotNumber).ToList();
            item.TmpListSerie = item.TmpListSerie?.OrderBy(x => x.NumberSerie).ToList();
        }
        #endregion

        #region Optional columns of older databases
        /// <summary>
        /// Database of the company (CONTPAQi names it after the folder of its data), the database
        /// the compatibility check connects to, the companies products may come from (the one
        /// open) and the settings of the company database.
        /// </summary>
        private DirectoryInfo DatabaseStore => string.IsNullOrEmpty(Settings.Default.CompanyRoute) ? null : new DirectoryInfo(Settings.Default.CompanyRoute);
        private string MasterConnection => "master";
        private Catalogs.CatalogList Enterprise => new Catalogs.CatalogList { Items = { new Catalogs.Catalog { CatalogId = Settings.Default.CompanyId, CatalogCode = DatabaseStore?.Name } } };
        private Support _ss => new Support(DatabaseStore?.Name);

        /// <summary>
        /// First value of the field in the catalog table, converted to the type asked for and
        /// given as a number (true is 1); the default when the table holds none.
        /// </summary>
        private int GetValueTable(Type type, string field, Catalogs.CatalogosGenerales catalog, string condition, object defaultValue) =>
            Convert.ToInt32(Convert.ChangeType(_ss.GetValue(catalog == Catalogs.CatalogosGenerales.Series ? "Serie" : catalog.ToString(), field, condition) ?? defaultValue, type));

        /// <summary>
        /// One-based column whose title (row above the values) starts with the alias or has it as
        /// initials ("TC" for "Tipo de cambio"); -1 when no title matches.
        /// </summary>
        private int GetIndexByAliasName(Worksheet ws, string alias)
        {
            for (int column = 1; ws.Range[$"{GetExcelColumnName(column)}{RowInitialValues - 1}"].Value is string title; column++)
                if (title.StartsWith(alias, StringComparison.OrdinalIgnoreCase) || string.Concat(title.Split(' ').Where(x => x.Length > 2).Select(x => char.ToUpper(x[0]))) == alias)
                    return column;
            return -1;
        }
        #endregion

        /// <summary>
        /// Writes one product group into the last sheet of its list (by-warehouse layout), for the
        /// sheet of a product of the by-warehouse report.
        /// </summary>
        private sealed partial class InventoryWorkbookBuilder
        {
            private readonly InventoryReportViewModel ExcelManager;
            private readonly List<WorksheetProperties> WSpList;
            private ProductPrint ProductPrintItem => ExcelManager.ProductPrintItem;

            public InventoryWorkbookBuilder(InventoryReportViewModel ExcelManager, WorksheetProperties WSp)
            {
                this.ExcelManager = ExcelManager;
                WSpList = new List<WorksheetProperties> { WSp };
            }

            /// <summary>
            /// A sheet with the by-warehouse headers, for a product that does not fit its sheet.
            /// </summary>
            private Task<WorksheetProperties> Create_Add_Worksheet(WorksheetProperties WSp, Worksheet ws) => ExcelManager.wsConfigHeaderAsync(WSp, ws);
        }

        /// <summary>
        /// Earlier export of the report (InventoryReport.xaml.cs), kept over the state of the view
        /// model: products go to the sheets through SearchGroupToExcelReportAsync.
        /// </summary>
        private sealed partial class InventoryExcelExport
        {
            public InventoryReportViewModel DrcOption { get; set; }
            private Stopwatch stopwatch = new Stopwatch();
            private List<ProductInventory> ListProductInventory => DrcOption.ListProductInventory;
            private List<WorksheetProperties> WSpList => DrcOption.WSpList;
            private ProductPrint ProductPrintItem => DrcOption.ProductPrintItem;

            private Task ProcessProduct(List<ProductInventory> ProductGroup) => DrcOption.SearchGroupToExcelReportAsync(ProductGroup);
        }
    }
}
