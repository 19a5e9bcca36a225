/*
 * Loads and exports the profit-per-customer grid. A load fetches movements summarized by customer,
 * turns each into a numbered AgentOrCustumer row and computes totals, and a grid click opens a
 * modal details window filtered to the clicked customer. The first CreateExcel switches on the
 * export mode, fills object[,] blocks of at most NumberLimit rows and flushes each full block to
 * the current worksheet before adding a new one. The second CreateExcel exports the grid's own
 * rows on background tasks. Both share the inherited app, wb and ws fields, so the title helpers
 * must run before ws is replaced by a new sheet.
 */
using ExportKitAddInMicrosoftOfficeInteropExcel;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.BaseReport;
using Tablero_Comercial.UI.Details.DetailsOperations;
using Tablero_Comercial.UI.Main;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Tablero_Comercial.Properties;
using Microsoft.Office.Interop.Excel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Tablero_Comercial.UI.Utility.ProfitperCustomer.Dgv
{
    /// <summary>
    /// Grid view model over AgentOrCustumer rows that also serves the 80/20 report through both
    /// IDgvsReport8020 interfaces; the export code reads classifiers and progress through
    /// ViewModelFather and AsignBaseReport.
    /// </summary>
    class DgvProfitperCustumerViewModel
        : DgvUtilityViewModelBase<AgentOrCustumer>, IDgvsReport8020<AgentOrCustumer>, IDgvsReport8020
    {
        /// <summary>
        /// Backing field for IsVisiblityAgentColumns; only the 80/20 constructor sets it, and it
        /// sets it to true.
        /// </summary>
        bool _IsVisiblityAgentColumns;
        /// <summary>
        /// Setter raises OnPropertyChanged with no equality check, so bound views are notified on
        /// every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsVisiblityAgentColumns
        {
            get
            {
                return _IsVisiblityAgentColumns;
            }
            set
            {
                _IsVisiblityAgentColumns = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Chained to by the two constructors below through this(), so they run the parameterless
        /// base constructor and not the filter-taking one.
        /// </summary>
        public DgvProfitperCustumerViewModel() : base() { }

        /// <summary>
        /// 80/20 constructor: hands the filter and the sheet label to the base, registers itself as
        /// the father's selected view model and then loads the 80/20 data from the origin list and
        /// sales amount.
        /// </summary>
        public DgvProfitperCustumerViewModel
            (bool Permission_Excel,
            BaseReportViewModel ViewModelFather,
            FilterReport Filter,
            List<AgentOrCustumer> OriginList,
            double SalesAmount) : base(Filter, "Clientes")
        {
            // Switches the agent columns on, matching the agent code and name that the grid-row
            // export writes in columns four and five.
            IsVisiblityAgentColumns = true;
            this.Permission_Excel = Permission_Excel;
            // The father's SelectedViewModel is pointed at this instance before the back-reference
            // is stored, so both links exist by the time LoadData8020 runs.
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;

            // Runs last, after Permission_Excel and ViewModelFather are set, so the load can
            // already see both of them.
            LoadData8020(OriginList, SalesAmount);
        }

        /// <summary>
        /// Constructor for the plain profit-per-customer screen. The click handler and the
        /// movement-list export both require a ProfitperCustomerViewModel father, so this is the
        /// constructor they depend on.
        /// </summary>
        public DgvProfitperCustumerViewModel(bool Permission_Excel, ProfitperCustomerViewModel ViewModelFather) : this()
        {
            this.Permission_Excel = Permission_Excel;
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;
        }

        /// <summary>
        /// Sets only the father link and leaves Permission_Excel at whatever value the base gives
        /// it.
        /// </summary>
        public DgvProfitperCustumerViewModel(BaseReportViewModel ViewModelFather) : this()
        {
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;
        }

        /// <summary>
        /// Opens the operation details for the selected customer. It does nothing unless the father
        /// is a ProfitperCustomerViewModel, so grids created with another father ignore the click.
        /// </summary>
        protected override void ExecuteClickDgvDocument(object obj)
        {
            if (ViewModelFather is ProfitperCustomerViewModel viewModelFather)
            {
                // The customer id is written into the object returned by Clone, not into Filter
                // itself.
                FilterReport NewFilter = (FilterReport)Filter.Clone();
                // Requires a selected row: DgvUtilityCurrent is dereferenced without a null check.
                NewFilter.IdAgentCustumer = DgvUtilityCurrent.Id;
                System.Windows.Window MainView = null;

                // Looks for the first open MainView to use as the dialog owner; if none is open,
                // MainView stays null and is passed through as null.
                foreach (System.Windows.Window item in System.Windows.Application.Current.Windows)
                {
                    if (item is MainView)
                    {
                        MainView = item;
                        break;
                    }
                }

                DetailsOperationsView DetailsOperationsView =
                    new DetailsOperationsView(MainView, Permission_Excel, NewFilter, ByWay.Customer);
                // ShowDialog blocks here until the details window is closed.
                DetailsOperationsView.ShowDialog();
            }
        }

        /// <summary>
        /// Reloads the grid. It replaces the cancellation source, requests movements summarized by
        /// customer, converts and numbers them, selects the first row and recalculates totals from
        /// the new list.
        /// </summary>
        internal override async Task LoadDgvWithFilter()
        {
            // A fresh CancellationTokenSource is made on each load, so a cancellation requested
            // during an earlier run does not carry over to this one.
            CancelTokenGlobal = new CancellationTokenSource();
            // Captured by the Select lambda. ToList enumerates exactly once, so the rows are
            // numbered 1, 2, 3 and so on in the order of Data.
            int number = 1;
            List<DocumentMovent> Data = await DataWithFilterAsync(Filter, ModeReportGeneration.summarized, ByWay.Customer, true);
            // A null result yields an empty list rather than a null one, which keeps
            // FirstOrDefault and the totals step below from failing.
            DgvUtilityList = Data != null
                ? Data.Select(item => {
                    AgentOrCustumer a = item.ToCustomer();
                    a.Number = number++;
                    return a;
                }).ToList()
                : new List<AgentOrCustumer>();
            // Becomes null when the list is empty, and the click handler then has no row to read.
            DgvUtilityCurrent = DgvUtilityList.FirstOrDefault();
            // Each row is cast to Amount, so the totals are computed from the same objects the
            // grid shows.
            CalculateTotals(AsignBaseReport(), DgvUtilityList.Select(Customer => (Amount)Customer));
        }

        /// <summary>
        /// Movement-list export: it builds one object[,] block per worksheet in the layout chosen
        /// by export.ModeReport. The local title helpers capture ClaProduct, declared first.
        /// </summary>
        protected override void CreateExcel(string filename, FilterReport filter, Export export, List<DocumentMovent> list)
        {
            // Declared before the local title helpers that capture it. Direct cast, so this export
            // throws InvalidCastException unless the father is a ProfitperCustomerViewModel.
            var ClaProduct = ((ProfitperCustomerViewModel)ViewModelFather).ClassificationProduct;

            // Writes the report header across columns one to ten and the eight summarized column
            // headers at row 7 with an autofilter; it always targets whatever sheet ws currently
            // holds.
            void TitlesOfSummarized()
            {
                // A null or empty initial code prints as nothing, and the final code gets its
                // label only when it is present.
                string CustomerIni = string.IsNullOrEmpty(filter.InitialCode) ? "" : filter.InitialCode;
                string CustomerFin = string.IsNullOrEmpty(filter.FinalCode) ? "" : "Cliente Final: " + filter.FinalCode;

                ParamsHeaderExportWorksheet parWS = new ParamsHeaderExportWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = 1,
                    LastColumn = 10,
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Settings.Default.CompanyName,
                    ExportTitle = "Utilidad por Cliente Reporte Resumido",
                    DescriptionLabel1 = $"{filter.InitialDate:dd/MM/yyyy} Al {filter.FinalDate:dd/MM/yyyy}",
                    DescriptionLabel2 = $"Documento Modelo: {filter.ModelName} Cliente Inicial: {CustomerIni} {CustomerFin}",
                };
                parWS.HeaderExportWorksheetBy();

                ParamsHeaderColumnsWorksheet parHeader = new ParamsHeaderColumnsWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = new object[]
                       {
                            "#",
                            "Código",
                            "Razón Social",
                            "Importe Ventas",
                            "Descuento",
                            "Importe de costo",
                            "Utilidad",
                            "Margen"
                       },
                    Row = 7,
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders
                };
                parHeader.HeaderColumnsWorksheetBy();
            }

            // Customer-product headers: ten fixed columns, then one header per product classifier
            // when classifiers are requested.
            void TitlesOfCustomerProducts()
            {
                string CustomerIni = string.IsNullOrEmpty(filter.InitialCode) ? "" : filter.InitialCode;
                // Unlike the summarized header, the final code is quoted and joined with "Al" to
                // read as a range.
                string CustomerFin = string.IsNullOrEmpty(filter.FinalCode) ? "" : $"Al '{filter.FinalCode}'";

                ParamsHeaderExportWorksheet parWS = new ParamsHeaderExportWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = 1,
                    LastColumn = 10,
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Settings.Default.CompanyName,
                    ExportTitle = "Utilidad por Cliente Reporte Cliente - Producto",
                    DescriptionLabel1 = $"{filter.InitialDate:dd/MM/yyyy} Al {filter.FinalDate:dd/MM/yyyy}",
                    DescriptionLabel2 = $"Documento Modelo: {filter.ModelName} Cliente: '{CustomerIni}' {CustomerFin}",
                };
                parWS.HeaderExportWorksheetBy();

                // The capacity of 16 covers the ten fixed headers plus six classifier names,
                // matching the six classification ids that each row carries.
                var ColumnHeaders = new List<object>(16)
                       {
                            "Código",
                            "Razón Social",
                            "Código",
                            "Producto",
                            "Unidades",
                            "Importe Ventas",
                            "Descuento",
                            "Importe de costo",
                            "Utilidad",
                            "Margen"
                       };
                // Classifier names are appended in ArrayOfClassifier order, which is the same
                // order the row loops use when they fill the columns after the fixed ones.
                if (export.IsItIncludeclassifiers)
                {
                    foreach (Classifier item in ClaProduct.ArrayOfClassifier)
                    {
                        ColumnHeaders.Add(item.Name);
                    }
                }
                ParamsHeaderColumnsWorksheet parHeader = new ParamsHeaderColumnsWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = ColumnHeaders.ToArray(),
                    Row = 7,
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders
                };
                parHeader.HeaderColumnsWorksheetBy();
            }

            // Customer-document-product headers: fifteen fixed columns covering customer, agent,
            // series, folio, date and product, then any classifier columns.
            void TitlesOfCDP()
            {
                string CustomerIni = string.IsNullOrEmpty(filter.InitialCode) ? "" : filter.InitialCode;
                string CustomerFin = string.IsNullOrEmpty(filter.FinalCode) ? "" : $"Al '{filter.FinalCode}'";

                ParamsHeaderExportWorksheet parWS = new ParamsHeaderExportWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = 1,
                    LastColumn = 10,
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Settings.Default.CompanyName,
                    ExportTitle = "Utilidad por Cliente Reporte Cliente - Documento - Producto",
                    DescriptionLabel1 = $"{filter.InitialDate:dd/MM/yyyy} Al {filter.FinalDate:dd/MM/yyyy}",
                    DescriptionLabel2 = $"Documento Modelo: {filter.ModelName} Cliente: '{CustomerIni}' {CustomerFin}",
                };
                parWS.HeaderExportWorksheetBy();

                var ColumnHeaders = new List<object>(19)
                       {
                            "Código",
                            "Razón Social",
                            "Código",
                            "Agente",
                            "Serie",
                            "Folio",
                            "Fecha",
                            "Código",
                            "Producto",
                            "Unidades",
                            "Importe Ventas",
                            "Descuento",
                            "Importe de costo",
                            "Utilidad",
                            "Margen"
                       };
                // Same classifier suffix as the other layouts, starting after the fifteenth
                // column.
                if (export.IsItIncludeclassifiers)
                {
                    foreach (Classifier item in ClaProduct.ArrayOfClassifier)
                    {
                        ColumnHeaders.Add(item.Name);
                    }
                }
                ParamsHeaderColumnsWorksheet parHeader = new ParamsHeaderColumnsWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = ColumnHeaders.ToArray(),
                    Row = 7,
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders
                };
                parHeader.HeaderColumnsWorksheetBy();
            }

            // Detailed headers: nine fixed columns, shared by customer header rows and product
            // rows.
            void TitlesOfDetailed()
            {
                string CustomerIni = string.IsNullOrEmpty(filter.InitialCode) ? "" : filter.InitialCode;
                string CustomerFin = string.IsNullOrEmpty(filter.FinalCode) ? "" : $"Al '{filter.FinalCode}'";

                ParamsHeaderExportWorksheet parWS = new ParamsHeaderExportWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = 1,
                    LastColumn = 10,
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Settings.Default.CompanyName,
                    ExportTitle = "Utilidad por Cliente Reporte Cliente y sus productos",
                    DescriptionLabel1 = $"{filter.InitialDate:dd/MM/yyyy} Al {filter.FinalDate:dd/MM/yyyy}",
                    DescriptionLabel2 = $"Documento Modelo: {filter.ModelName} Cliente: '{CustomerIni}' {CustomerFin}",
                };
                parWS.HeaderExportWorksheetBy();

                // A capacity of 15 fits the nine fixed headers plus six classifier names.
                var ColumnHeaders = new List<object>(15)
                       {
                            "#",
                            "Código",
                            "Razón Social",
                            "Unidades",
                            "Importe Ventas",
                            "Descuento",
                            "Importe de costo",
                            "Utilidad",
                            "Margen"
                       };
                // Appended in the same order as the j + 9 data columns written for product rows.
                if (export.IsItIncludeclassifiers)
                {
                    foreach (Classifier item in ClaProduct.ArrayOfClassifier)
                    {
                        ColumnHeaders.Add(item.Name);
                    }
                }
                ParamsHeaderColumnsWorksheet parHeader = new ParamsHeaderColumnsWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = ColumnHeaders.ToArray(),
                    Row = 7,
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders
                };
                parHeader.HeaderColumnsWorksheetBy();
            }

            // The mode chooses the switch branch below; any unlisted value falls into the
            // summarized branch.
            ModeReportGeneration modeReport = export.ModeReport;
            // BRVM receives progress visibility, per-item progress and the indeterminate flag
            // during the export.
            BaseReportViewModel BRVM = AsignBaseReport();

            // Direct cast, so this export throws InvalidCastException unless the father is a
            // ProfitperCustomerViewModel.
            var ClaCustomer = ((ProfitperCustomerViewModel)ViewModelFather).ClassificationCustomer;

            // Every switch branch, including the default that shares the summarized body, assigns
            // these, which lets the final FillExcel call after the switch use them.
            int row = 0,
                columns,
                columnInitImport,
                columnFinImport,
                columnMargin,
                InitRowValues,
                IncrementColumnWidth_minColumn,
                IncrementColumnWidth_maxColumn,
                IncrementColumnWidth_increment;
            bool RequireTotals, RequireBorders, RequireNoTotals;
            object[,] dataInArray;
            // NumberLimit caps the rows in one sheet's block; indexCounter is the 1-based number
            // written in column one and keeps counting across sheets; countProgress counts items
            // already consumed from list.
            int NumberLimit, indexCounter = 1, countProgress = 0, ExcelColsWidht = 0;
            // In Detailed mode this starts as the number of product rows minus one and is added to
            // the block size, reserving room for the blank rows left between customer groups.
            int Movent_IdMovent_0_Count;
            // doc is true when the last row written was a product row, so the next customer header
            // leaves one blank row first; MovCustumerOverSplit forces a sheet break before the
            // next item.
            bool doc, MovCustumerOverSplit;
            // Set when a customer header is deferred to, or carried over onto, a new sheet; the
            // split code only tests whether it is null.
            DocumentMovent Movent_Aux;
            ActionModeFormulaExcel ActionModeFormula;
            // The new application, workbook and first sheet go into the inherited fields that
            // FillExcel and the title helpers use; the wrappers below exist so that Dispose runs
            // on leaving the block.
            app = new Microsoft.Office.Interop.Excel.Application();
            wb = app.Workbooks.Add();
            ws = (Worksheet)(wb.Worksheets[1]);

            //We add object IDisposable in order for call Dispose method
            using (ComWrapper<Microsoft.Office.Interop.Excel.Application> comApp =
                   new ComWrapper<Microsoft.Office.Interop.Excel.Application>(app))
            using (ComWrapper<Microsoft.Office.Interop.Excel.Workbook> comWb =
                   new ComWrapper<Microsoft.Office.Interop.Excel.Workbook>(wb))
            using (ComWrapper<Microsoft.Office.Interop.Excel.Worksheets> comWss =
                   new ComWrapper<Microsoft.Office.Interop.Excel.Worksheets>(wb))
            {
                // Each branch fills dataInArray and writes its titles, but leaves the last block
                // for the single FillExcel call after the switch.
                switch (modeReport)
                {
                    // Summarized and default share one body, so an unrecognised mode still
                    // produces the summarized layout.
                    case ModeReportGeneration.summarized:
                    default:
                        row = 0;
                        // Eight columns: number, code, name, sales, discount, cost, profit,
                        // margin. The amounts occupy the 1-based columns 4 to 7, and column 8 is
                        // the margin.
                        columns = 8;
                        columnInitImport = 4;
                        columnFinImport = 7;
                        columnMargin = 8;
                        // Column headers are at row 7, so data starts at row 8; the split row for
                        // freezing panes is InitRowValues - 1.
                        InitRowValues = 8;

                        RequireTotals = true;
                        RequireBorders = true;
                        RequireNoTotals = false;
                        IncrementColumnWidth_minColumn = 4;
                        IncrementColumnWidth_maxColumn = 8;
                        IncrementColumnWidth_increment = 1;
                        ActionModeFormula = ActionModeFormulaExcel.FormulaWithSimpleSubtotal;
                        // 999,992 rows per sheet, so data written from row 8 ends no later than
                        // row 999,999.
                        NumberLimit = 1000000 - InitRowValues;
                        // The block has as many rows as there are items, up to the limit. For
                        // example, 2,500 items give 2,500 rows, and 1,200,000 items give a first
                        // block of 999,992.
                        dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];
                        indexCounter = 1;
                        countProgress = 0;

                        BRVM.VisibilityProgress = Visibility.Visible;
                        foreach (DocumentMovent item in list)
                        {
                            // On cancellation the loop stops, but the rows gathered so far are
                            // still written and saved after the switch.
                            if (CancelTokenGlobal.Token.IsCancellationRequested)
                            {
                                break;
                            }

                            // When the block is full, the current sheet gets its titles, data,
                            // widths and frozen header, and a new sheet is started. With 1,200,000
                            // items the second block gets 1,200,000 − 999,992 = 200,008 rows.
                            if (row >= NumberLimit)
                            {
                                TitlesOfSummarized();
                                // row is passed as the count of filled rows; this call always uses
                                // the simple-subtotal formula mode.
                                FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, row, RequireTotals, RequireBorders, RequireNoTotals, false, false, 0, 0, ActionModeFormulaExcel.FormulaWithSimpleSubtotal);

                                // AutoFit runs first and the helper then widens columns 4 to 8 by
                                // one, so the added width is on top of the fitted width.
                                ws.Columns.AutoFit();
                                Domain.Utilities.UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                                // Freezing goes through ActiveWindow and any exception is
                                // swallowed, so a failure here never stops the export.
                                try
                                {
                                    app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                                    app.Application.ActiveWindow.FreezePanes = true;
                                }
                                catch (Exception) { };

                                // The new sheet is added after the last one and becomes ws, so
                                // everything written from here on goes to it.
                                ws = wb.Sheets.Add(After: wb.Sheets[wb.Sheets.Count]);

                                // Items not yet consumed; the next block is sized to these so the
                                // last sheet is not over-allocated.
                                int RestOfRows = list.Count - countProgress;
                                if (RestOfRows > 0)
                                {
                                    dataInArray =
                                        new object[RestOfRows < NumberLimit ? RestOfRows : NumberLimit, columns];
                                    row = 0;
                                }
                            }

                            // Numbers are stored as text produced by string.Format with the
                            // current culture; indexCounter continues across sheets rather than
                            // restarting.
                            dataInArray[row, 0] = string.Format("{0}", indexCounter);
                            // Codes pass through NormaliceTextCodesForExcel before being stored,
                            // and a null name becomes an empty string.
                            dataInArray[row, 1] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeCustumer);
                            dataInArray[row, 2] = item.NameCustumer ?? "";
                            dataInArray[row, 3] = string.Format("{0}", item.SalesAmount);
                            dataInArray[row, 4] = string.Format("{0}", item.Discount);
                            dataInArray[row, 5] = string.Format("{0}", item.AmountCost);
                            dataInArray[row, 6] = string.Format("{0}", item.Utility);
                            dataInArray[row, 7] = string.Format("{0}", item.Margin);
                            
                            row += 1;
                            indexCounter += 1;
                            countProgress += 1;
                            // Progress is reported once per item, as current count then total.
                            BRVM.SetValueProgressNonConcurrent(countProgress, list.Count);
                        }

                        // Titles for the last sheet; its data is written by the FillExcel call
                        // after the switch.
                        TitlesOfSummarized();
                        break;
                    // Detailed layout: a movement with IdMovent 0 is a customer header row holding
                    // number, code and name, followed by product rows. A blank row separates one
                    // customer group from the next, and a group that cannot fit in the rest of a
                    // sheet is moved to a new sheet.
                    case ModeReportGeneration.Detailed:
                        row = 0;

                        // Nine columns: number, code, name, units, sales, discount, cost, profit,
                        // margin. Product rows put the product code and name in columns two and
                        // three.
                        columns = 9;
                        columnInitImport = 5;
                        columnFinImport = 8;
                        columnMargin = 9;
                        InitRowValues = 8;

                        // No totals and no borders, with RequireNoTotals set and the
                        // complex-subtotal formula mode.
                        RequireTotals = false;
                        RequireBorders = false;
                        RequireNoTotals = true;

                        IncrementColumnWidth_minColumn = 4;
                        IncrementColumnWidth_maxColumn = 9;
                        IncrementColumnWidth_increment = 1;
                        ActionModeFormula = ActionModeFormulaExcel.FormulaWithComplexSubtotal;
                        // Counts product rows. For example, three customers with two products each
                        // give 6 − 1 = 5 here.
                        Movent_IdMovent_0_Count = list.Count(x => x.IdMovent != 0);
                        Movent_IdMovent_0_Count -= 1;
                        // Adds one column per product classifier after the nine fixed columns.
                        if (export.IsItIncludeclassifiers)
                        {
                            int NumberOfClasifier = ClaProduct.ArrayOfClassifier.Length;
                            columns += NumberOfClasifier;
                        }
                        NumberLimit = 1000000 - InitRowValues;
                        // Adds the reserved separator rows to the item count. In the example
                        // above, 9 items plus 5 make a block of 14 rows, while 11 are used: 9 rows
                        // and 2 blanks. FillExcel receives only the used count.
                        dataInArray = new object[list.Count + Movent_IdMovent_0_Count < NumberLimit ? list.Count + Movent_IdMovent_0_Count : NumberLimit, columns];
                        Movent_Aux = null;
                        MovCustumerOverSplit = false;
                        doc = false;
                        BRVM.VisibilityProgress = Visibility.Visible;
                        foreach (DocumentMovent item in list)
                        {

                            if (CancelTokenGlobal.Token.IsCancellationRequested)
                            {
                                break;
                            }

                            // A forced split from a deferred customer group flushes the sheet even
                            // when it is not full.
                            if (row >= NumberLimit || MovCustumerOverSplit)
                            {
                                // Cleared first, so the forced split happens only once for the
                                // deferred group.
                                MovCustumerOverSplit = false;
                                TitlesOfDetailed();
                                FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, row, RequireTotals, RequireBorders, RequireNoTotals, false, false, 0, 0, ActionModeFormulaExcel.FormulaWithComplexSubtotal);

                                ws.Columns.AutoFit();
                                Domain.Utilities.UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                                try
                                {
                                    app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                                    app.Application.ActiveWindow.FreezePanes = true;
                                }
                                catch (Exception) { };

                                ws = wb.Sheets.Add(After: wb.Sheets[wb.Sheets.Count]);
                                int RestOfRows = list.Count - countProgress;
                                // A customer header is carried over: the new sheet starts with the
                                // current item's customer code and name, taken as a header row,
                                // and RestOfRows gains one for that repeated row.
                                if (Movent_Aux != null)
                                {
                                    RestOfRows += 1;
                                    if (RestOfRows > 0)
                                    {
                                        dataInArray = new object[RestOfRows + Movent_IdMovent_0_Count < NumberLimit ? RestOfRows + Movent_IdMovent_0_Count : NumberLimit, columns];
                                        row = 0;
                                    }
                                    // This is written from item, which at this point is usually
                                    // the first product of the carried customer, so the header
                                    // uses its CodeCustumer and NameCustumer.
                                    dataInArray[row, 0] = string.Format("{0}", indexCounter);
                                    dataInArray[row, 1] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeCustumer);
                                    dataInArray[row, 2] = item.NameCustumer ?? "";
                                    indexCounter += 1;
                                    row += 1;
                                    doc = false;
                                    // Clearing these means the first product on the new sheet
                                    // follows the header directly, with no blank row.
                                    Movent_Aux = null;
                                }
                                else
                                {
                                    // With no header to carry, one reserved separator row is
                                    // dropped before the new block is sized.
                                    Movent_IdMovent_0_Count -= 1;
                                    if (RestOfRows > 0)
                                    {
                                        dataInArray = new object[RestOfRows + Movent_IdMovent_0_Count < NumberLimit ? RestOfRows + Movent_IdMovent_0_Count : NumberLimit, columns];
                                        row = 0;
                                    }
                                }
                            }

                            // Customer header: it decides whether the whole group fits in the
                            // current sheet, does not fit anywhere, or must move to the next
                            // sheet.
                            if (item.IdMovent == 0)
                            {
                                // Counts the consecutive items from the current position that
                                // share this customer, the header included; Skip(countProgress)
                                // lands on this item because countProgress equals the items
                                // already consumed. A header with four products gives 5, or 6
                                // after a product row because of the blank separator.
                                int NumberOfRowCustumers = list.Skip(countProgress).TakeWhile(x => item.IdCustumer == x.IdCustumer).Count();
                                if (doc)
                                {
                                    NumberOfRowCustumers += 1;
                                }

                                // The group is larger than a whole sheet, so it starts here and
                                // spills over. Movent_Aux makes the next sheet repeat the header,
                                // and indexCounter advances only when that repeat is written.
                                if (NumberOfRowCustumers > NumberLimit)
                                {
                                    Movent_Aux = item.Clone() as DocumentMovent;
                                    if (doc)
                                    {
                                        row += 1;
                                    }
                                    dataInArray[row, 0] = string.Format("{0}", indexCounter);
                                    dataInArray[row, 1] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeCustumer);
                                    dataInArray[row, 2] = item.NameCustumer ?? "";
                                    doc = false;
                                }
                                else if ((NumberOfRowCustumers + row) > NumberLimit)
                                {
                                    Movent_Aux = item.Clone() as DocumentMovent;
                                    MovCustumerOverSplit = true;
                                    // One reserved separator is released, because the group now
                                    // starts a sheet and needs no blank row above it.
                                    Movent_IdMovent_0_Count -= 1;
                                    // The header takes no array row here, so the row += 1 below
                                    // leaves row where it is.
                                    row -= 1;
                                }
                                else
                                {
                                    // A product row came before, so one row is skipped to leave
                                    // the blank separator between groups.
                                    if (doc)
                                    {
                                        row += 1;
                                    }
                                    dataInArray[row, 0] = string.Format("{0}", indexCounter);
                                    dataInArray[row, 1] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeCustumer);
                                    dataInArray[row, 2] = item.NameCustumer ?? "";
                                    indexCounter += 1;
                                    doc = false;
                                }
                            }
                            else
                            {
                                // Column one stays empty on product rows, so numbers appear only
                                // beside customer headers.
                                dataInArray[row, 1] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeProduct);
                                dataInArray[row, 2] = item.NameProduct ?? "";
                                dataInArray[row, 3] = string.Format("{0}", item.UnitsHidden);
                                dataInArray[row, 4] = string.Format("{0}", item.SalesAmount);
                                dataInArray[row, 5] = string.Format("{0}", item.Discount);
                                dataInArray[row, 6] = string.Format("{0}", item.AmountCost);
                                dataInArray[row, 7] = string.Format("{0}", item.Utility);
                                dataInArray[row, 8] = string.Format("{0}", item.Margin);
                                // Classifier text: each of the six ids is looked up in
                                // ValuesSelect when that list has entries, falling back to
                                // ValuesNotSelect when nothing is found there or the description
                                // is empty; a null result becomes an empty string.
                                if (export.IsItIncludeclassifiers)
                                {
                                    int[] IDInArray =
                                    {
                                     item.IdClassificationValue1, item.IdClassificationValue2,
                                     item.IdClassificationValue3, item.IdClassificationValue4,
                                     item.IdClassificationValue5, item.IdClassificationValue6
                                    };
                                    string[] Inicial = new string[ClaProduct.ArrayOfClassifier.Length];
                                    for (int j = 0; j < IDInArray.Length; j++)
                                    {
                                        if (ClaProduct.ArrayOfClassifier[j].ValuesSelect != null && ClaProduct.ArrayOfClassifier[j].ValuesSelect.Count > 0)
                                        {
                                            Inicial[j] = ClaProduct
                                                      .ArrayOfClassifier[j].ValuesSelect
                                                      .Where(x => x.Id == IDInArray[j])
                                                      .Select(y => y.Description)
                                                      .FirstOrDefault();
                                        }
                                        if (string.IsNullOrEmpty(Inicial[j]))
                                        {
                                            Inicial[j] = ClaProduct
                                                      .ArrayOfClassifier[j].ValuesNotSelect
                                                      .Where(x => x.Id == IDInArray[j])
                                                      .Select(y => y.Description)
                                                      .FirstOrDefault();
                                        }
                                        // Classifier j goes in column j + 9, just after the nine
                                        // fixed columns and in the same order as the appended
                                        // headers.
                                        dataInArray[row, j + 9] = Inicial[j] ?? "";
                                    }
                                }
                                // Marks that a product row was written, so the next customer
                                // header inserts a blank row.
                                doc = true;
                            }

                            // row advances for every item written and the progress count for
                            // every item, including a deferred header that wrote nothing.
                            row += 1;
                            countProgress += 1;
                            BRVM.SetValueProgressNonConcurrent(countProgress, list.Count);
                        }

                        // Titles for the last Detailed sheet, written before the shared FillExcel
                        // call.
                        TitlesOfDetailed();
                        break;
                    // Customer-product layout: one flat row per item holding customer, product,
                    // units and the five figures, then the classifier columns.
                    case ModeReportGeneration.CustomerProducts:
                        row = 0;
                        // Ten fixed columns; the amounts are in columns 6 to 9 and the margin in
                        // column 10, all 1-based.
                        columns = 10;
                        columnInitImport = 6;
                        columnFinImport = 9;
                        columnMargin = 10;
                        InitRowValues = 8;

                        // Totals, borders and RequireNoTotals are all set, with the
                        // complex-subtotal formula mode.
                        RequireTotals = true;
                        RequireBorders = true;
                        RequireNoTotals = true;

                        IncrementColumnWidth_minColumn = 5;
                        IncrementColumnWidth_maxColumn = 10;
                        IncrementColumnWidth_increment = 1;
                        ActionModeFormula = ActionModeFormulaExcel.FormulaWithComplexSubtotal;
                        if (export.IsItIncludeclassifiers)
                        {
                            int NumberOfClasifier = ClaProduct.ArrayOfClassifier.Length;
                            columns += NumberOfClasifier;
                        }
                        NumberLimit = 1000000 - InitRowValues;
                        // Sized like the summarized block because no separator rows are inserted
                        // here.
                        dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];

                        BRVM.VisibilityProgress = Visibility.Visible;
                        foreach (DocumentMovent item in list)
                        {
                            if (CancelTokenGlobal.Token.IsCancellationRequested)
                            {
                                break;
                            }

                            // Same full-block split as summarized, but it widens columns 5 to 10
                            // and uses the complex-subtotal mode.
                            if (row >= NumberLimit)
                            {
                                TitlesOfCustomerProducts();
                                FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, row, RequireTotals, RequireBorders, RequireNoTotals, false, false, 0, 0, ActionModeFormulaExcel.FormulaWithComplexSubtotal);
                                ws.Columns.AutoFit();
                                Domain.Utilities.UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                                try
                                {
                                    app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                                    app.Application.ActiveWindow.FreezePanes = true;
                                }
                                catch (Exception) { };

                                ws = wb.Sheets.Add(After: wb.Sheets[wb.Sheets.Count]);
                                int RestOfRows = list.Count - countProgress;
                                if (RestOfRows > 0)
                                {
                                    dataInArray = new object[RestOfRows < NumberLimit ? RestOfRows : NumberLimit, columns];
                                    row = 0;
                                }
                            }

                            // Customer code and name come first here, with no running-number
                            // column.
                            dataInArray[row, 0] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeCustumer);
                            dataInArray[row, 1] = item.NameCustumer ?? "";
                            dataInArray[row, 2] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeProduct);
                            dataInArray[row, 3] = item.NameProduct ?? "";
                            dataInArray[row, 4] = string.Format("{0}", item.UnitsHidden);
                            dataInArray[row, 5] = string.Format("{0}", item.SalesAmount);
                            dataInArray[row, 6] = string.Format("{0}", item.Discount);
                            dataInArray[row, 7] = string.Format("{0}", item.AmountCost);
                            dataInArray[row, 8] = string.Format("{0}", item.Utility);
                            dataInArray[row, 9] = string.Format("{0}", item.Margin);
                            // Same two-list lookup as Detailed, but the classifier columns start
                            // at index 10, after the ten fixed columns.
                            if (export.IsItIncludeclassifiers)
                            {
                                int[] IDInArray =
                                {
                                     item.IdClassificationValue1, item.IdClassificationValue2,
                                     item.IdClassificationValue3, item.IdClassificationValue4,
                                     item.IdClassificationValue5, item.IdClassificationValue6
                                };
                                string[] Inicial = new string[ClaProduct.ArrayOfClassifier.Length];
                                for (int j = 0; j < IDInArray.Length; j++)
                                {
                                    if (ClaProduct.ArrayOfClassifier[j].ValuesSelect != null && ClaProduct.ArrayOfClassifier[j].ValuesSelect.Count > 0)
                                    {
                                        Inicial[j] = ClaProduct
                                                  .ArrayOfClassifier[j].ValuesSelect
                                                  .Where(x => x.Id == IDInArray[j])
                                                  .Select(y => y.Description)
                                                  .FirstOrDefault();
                                    }
                                    if (string.IsNullOrEmpty(Inicial[j]))
                                    {
                                        Inicial[j] = ClaProduct
                                                  .ArrayOfClassifier[j].ValuesNotSelect
                                                  .Where(x => x.Id == IDInArray[j])
                                                  .Select(y => y.Description)
                                                  .FirstOrDefault();
                                    }
                                    dataInArray[row, j + 10] = Inicial[j] ?? "";
                                }
                            }
                            row += 1;
                            countProgress += 1;
                            BRVM.SetValueProgressNonConcurrent(countProgress, list.Count);
                        }

                        // Titles for the last customer-product sheet.
                        TitlesOfCustomerProducts();
                        break;
                    // Customer-document-product layout: one row per movement with customer, agent,
                    // series, folio, date and product, then the figures and classifiers.
                    case ModeReportGeneration.CDP:

                        // The 1-based column of the date formula, which is data index 6. It is
                        // given a fixed width of 13 after every AutoFit.
                        ExcelColsWidht = 7;
                        row = 0;
                        // Fifteen fixed columns; the amounts are in columns 11 to 14 and the
                        // margin in column 15.
                        columns = 15;
                        columnInitImport = 11;
                        columnFinImport = 14;
                        columnMargin = 15;
                        InitRowValues = 8;

                        RequireTotals = true;
                        RequireBorders = true;
                        RequireNoTotals = true;

                        IncrementColumnWidth_minColumn = 10;
                        IncrementColumnWidth_maxColumn = 15;
                        IncrementColumnWidth_increment = 1;
                        ActionModeFormula = ActionModeFormulaExcel.FormulaWithComplexSubtotal;
                        if (export.IsItIncludeclassifiers)
                        {
                            int NumberOfClasifier = ClaProduct.ArrayOfClassifier.Length;
                            columns += NumberOfClasifier;
                        }
                        NumberLimit = 1000000 - InitRowValues;
                        // No separator rows are inserted, so the block is sized to the item count
                        // up to the limit.
                        dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];

                        BRVM.VisibilityProgress = Visibility.Visible;
                        foreach (DocumentMovent item in list)
                        {
                            if (CancelTokenGlobal.Token.IsCancellationRequested)
                            {
                                break;
                            }

                            if (row >= NumberLimit)
                            {
                                TitlesOfCDP();
                                FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, row, RequireTotals, RequireBorders, RequireNoTotals, false, false, 0, 0, ActionModeFormulaExcel.FormulaWithComplexSubtotal);
                                ws.Columns.AutoFit();
                                // The fixed width is applied after AutoFit, so the fitted width of
                                // the date column does not last.
                                if (ExcelColsWidht > 0)
                                {
                                    ws.Columns[ExcelColsWidht].ColumnWidth = 13;
                                }
                                Domain.Utilities.UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                                try
                                {
                                    app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                                    app.Application.ActiveWindow.FreezePanes = true;
                                }
                                catch (Exception) { };

                                ws = wb.Sheets.Add(After: wb.Sheets[wb.Sheets.Count]);
                                int RestOfRows = list.Count - countProgress;
                                if (RestOfRows > 0)
                                {
                                    dataInArray = new object[RestOfRows < NumberLimit ? RestOfRows : NumberLimit, columns];
                                    row = 0;
                                }
                            }

                            dataInArray[row, 0] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeCustumer);
                            dataInArray[row, 1] = item.NameCustumer ?? "";
                            // Agent code goes through the same normalisation as the other codes,
                            // and a null agent name becomes an empty string.
                            dataInArray[row, 2] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeAgent);
                            dataInArray[row, 3] = item.NameAgent ?? "";
                            dataInArray[row, 4] = item.Serie ?? "";
                            dataInArray[row, 5] = string.Format("{0}", item.Invoice);
                            // The custom format puts the year, month and day as the three DATE
                            // arguments, so Excel evaluates a real date whatever the culture's
                            // date format.
                            dataInArray[row, 6] = string.Format("=DATE({0:yyyy,MM,dd})", item.Date);
                            dataInArray[row, 7] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeProduct);
                            dataInArray[row, 8] = item.NameProduct ?? "";
                            dataInArray[row, 9] = string.Format("{0}", item.UnitsHidden);
                            dataInArray[row, 10] = string.Format("{0}", item.SalesAmount);
                            dataInArray[row, 11] = string.Format("{0}", item.Discount);
                            dataInArray[row, 12] = string.Format("{0}", item.AmountCost);
                            dataInArray[row, 13] = string.Format("{0}", item.Utility);
                            dataInArray[row, 14] = string.Format("{0}", item.Margin);
                            // Same classifier lookup, with columns starting at index 15 after the
                            // fifteen fixed ones.
                            if (export.IsItIncludeclassifiers)
                            {
                                int[] IDInArray =
                                {
                                     item.IdClassificationValue1, item.IdClassificationValue2,
                                     item.IdClassificationValue3, item.IdClassificationValue4,
                                     item.IdClassificationValue5, item.IdClassificationValue6
                                };
                                string[] Inicial = new string[ClaProduct.ArrayOfClassifier.Length];
                                for (int j = 0; j < IDInArray.Length; j++)
                                {
                                    if (ClaProduct.ArrayOfClassifier[j].ValuesSelect != null && ClaProduct.ArrayOfClassifier[j].ValuesSelect.Count > 0)
                                    {
                                        Inicial[j] = ClaProduct
                                                  .ArrayOfClassifier[j].ValuesSelect
                                                  .Where(x => x.Id == IDInArray[j])
                                                  .Select(y => y.Description)
                                                  .FirstOrDefault();
                                    }
                                    if (string.IsNullOrEmpty(Inicial[j]))
                                    {
                                        Inicial[j] = ClaProduct
                                                  .ArrayOfClassifier[j].ValuesNotSelect
                                                  .Where(x => x.Id == IDInArray[j])
                                                  .Select(y => y.Description)
                                                  .FirstOrDefault();
                                    }
                                    dataInArray[row, j + 15] = Inicial[j] ?? "";
                                }
                            }
                            row += 1;
                            countProgress += 1;
                            BRVM.SetValueProgressNonConcurrent(countProgress, list.Count);
                        }

                        // Titles for the last CDP sheet, before the shared FillExcel call.
                        TitlesOfCDP();
                        break;
                }

                // The progress bar becomes indeterminate because the final write reports no
                // per-item progress.
                BRVM.IsIndeterminate = true;
                // Writes the last or only block to the current sheet, using the formula mode
                // chosen by the branch.
                FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, row, RequireTotals, RequireBorders, RequireNoTotals, false, false, 0, 0, ActionModeFormula);
                try
                {
                    // Fits the last sheet and freezes its header rows through an extension method,
                    // widens the mode's range of amount columns, then re-applies the CDP date
                    // width.
                    ws.WorksheetAutoFitNoLineSplitRow((uint)(InitRowValues - 1));
                    ws.IncrementColumnWidthByRange((uint)IncrementColumnWidth_minColumn, (uint)IncrementColumnWidth_maxColumn, IncrementColumnWidth_increment);
                    if (ExcelColsWidht > 0)
                    {
                        ws.Columns[ExcelColsWidht].ColumnWidth = 13;
                    }
                    // Saving and quitting sit in the same try; any exception from formatting or
                    // saving closes the workbook and Excel and is rethrown, and the using blocks
                    // still dispose the wrappers afterwards.
                    app.SaveWorkbookAndQuitApplication(wb, filename);
                }
                catch (Exception)
                {
                    try { wb.Close(false); app.Quit(); } catch (Exception) { }
                    throw;
                }
            }
        }

        /// <summary>
        /// Exports the grid's AgentOrCustumer rows in the 80/20 summarized layout. Filling runs on
        /// one Task.Run and writing, saving and quitting on a second; the wait cursor and COM
        /// release then follow on the caller's context.
        /// </summary>
        protected override async Task CreateExcel(string filename, FilterReport filter, List<AgentOrCustumer> list)
        {
            // A new token source, so a cancellation left from an earlier run does not stop this
            // export.
            CancelTokenGlobal = new CancellationTokenSource();
            // The wait cursor is cleared at the end, also when a task throws.
            Mouse.OverrideCursor = Cursors.Wait;

            // Uses the same inherited app, wb and ws fields as the movement export; the title
            // helper below writes to whichever sheet ws holds.
            app = new Microsoft.Office.Interop.Excel.Application();
            wb = app.Workbooks.Add();
            ws = wb.Worksheets[1];
            Range xlRange = ws.UsedRange;

            #region Void for Excel

            // 80/20 headers: ten columns, including the agent code and name between the customer
            // and the figures.
            void TitlesOfSummarized()
            {
                string CustomerIni = string.IsNullOrEmpty(filter.InitialCode) ? "" : filter.InitialCode;
                string CustomerFin = string.IsNullOrEmpty(filter.FinalCode) ? "" : "Cliente Final: " + filter.FinalCode;

                ParamsHeaderExportWorksheet parWS = new ParamsHeaderExportWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = 1,
                    LastColumn = 10,
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Settings.Default.CompanyName,
                    ExportTitle = "Reporte 8020 Utilidad por Cliente",
                    DescriptionLabel1 = $"{filter.InitialDate:dd/MM/yyyy} Al {filter.FinalDate:dd/MM/yyyy}",
                    DescriptionLabel2 = $"Documento Modelo: {filter.ModelName} Cliente Inicial: {CustomerIni} {CustomerFin}",
                };
                parWS.HeaderExportWorksheetBy();

                ParamsHeaderColumnsWorksheet parHeader = new ParamsHeaderColumnsWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = new object[]
                       {
                            "#",
                            "Código",
                            "Razón Social",
                            "Código",
                            "Agente",
                            "Importe Ventas",
                            "Descuento",
                            "Importe de costo",
                            "Utilidad",
                            "Margen"
                       },
                    Row = 7,
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders
                };
                parHeader.HeaderColumnsWorksheetBy();
            }

            #endregion

            int row = 0,
                columns,
                columnInitImport,
                columnFinImport,
                columnMargin,
                InitRowValues,
                IncrementColumnWidth_minColumn,
                IncrementColumnWidth_maxColumn,
                IncrementColumnWidth_increment;
            bool RequireTotals, RequireBorders, RequireNoTotals;
            object[,] dataInArray;
            int NumberLimit, countProgress;

            BaseReportViewModel BRVM = AsignBaseReport();

            row = 0;
            // Ten columns; the amounts are in columns 6 to 9, the margin is in column 10 and data
            // starts at row 8.
            columns = 10;
            columnInitImport = 6;
            columnFinImport = 9;
            columnMargin = 10;
            InitRowValues = 8;

            RequireTotals = true;
            RequireBorders = true;
            RequireNoTotals = false;
            // Column widening starts at column 6 and runs up to columns, so it covers the amount
            // and margin columns.
            IncrementColumnWidth_minColumn = 6;
            IncrementColumnWidth_maxColumn = 10;
            IncrementColumnWidth_increment = 1;
            // Same 999,992-row cap per sheet as the movement export.
            NumberLimit = 1000000 - InitRowValues;
            dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];
            countProgress = 0;
            // Filling runs on a thread-pool task so the UI stays responsive; ws, wb and app are
            // used from that thread.
            bool excelClosed = false;
            try
            {
            await Task.Run(async () =>
            {
                BRVM.VisibilityProgress = Visibility.Visible;
                foreach (AgentOrCustumer item in list)
                {
                    if (CancelTokenGlobal.Token.IsCancellationRequested)
                    {
                        break;
                    }

                    // Same full-block split as the movement export, using the complex-subtotal
                    // mode throughout.
                    if (row >= NumberLimit)
                    {
                        TitlesOfSummarized();
                        FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues,
                            dataInArray, row, RequireTotals, RequireBorders, RequireNoTotals, false, false,
                            0, 0, ActionModeFormulaExcel.FormulaWithComplexSubtotal);
                        ws.Columns.AutoFit();
                        Domain.Utilities.UtilitiesForExcel.IncrementColumnWidth(ref ws, columns, IncrementColumnWidth_minColumn,
                            IncrementColumnWidth_increment);
                        try
                        {
                            app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                            app.Application.ActiveWindow.FreezePanes = true;
                        }
                        catch (Exception) { };
                        ws = wb.Sheets.Add(After: wb.Sheets[wb.Sheets.Count]);

                        // ws.UsedRange is read again for the new sheet so that xlRange follows ws.
                        xlRange = ws.UsedRange;

                        int RestOfRows = list.Count - countProgress;
                        if (RestOfRows > 0)
                        {
                            dataInArray =
                                new object[RestOfRows < NumberLimit ? RestOfRows : NumberLimit, columns];
                            row = 0;
                        }
                    }

                    // Uses the Number given at load time, not a running counter, so the exported
                    // numbering matches the grid.
                    dataInArray[row, 0] = string.Format("{0}", item.Number);
                    dataInArray[row, 1] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(item.Code);
                    dataInArray[row, 2] = item.Name ?? "";
                    // CodeAltEntity and NameAltEntity fill the agent columns.
                    dataInArray[row, 3] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeAltEntity);
                    dataInArray[row, 4] = item.NameAltEntity ?? "";
                    dataInArray[row, 5] = string.Format("{0}", item.SalesAmount);
                    dataInArray[row, 6] = string.Format("{0}", item.Discount);
                    dataInArray[row, 7] = string.Format("{0}", item.AmountCost);
                    dataInArray[row, 8] = string.Format("{0}", item.Utility);
                    dataInArray[row, 9] = string.Format("{0}", item.Margin);

                    row += 1;
                    countProgress += 1;
                    // Awaited progress takes the total first and the count second, the reverse of
                    // SetValueProgressNonConcurrent.
                    await BRVM.SetValueProgress(list.Count, countProgress);
                }

                // Titles for the last sheet; its data is written in the second task.
                TitlesOfSummarized();
            });

            // The final write, formatting and save run on a second task once filling has finished.
            await Task.Run(() =>
            {
                BRVM.IsIndeterminate = true;
                FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues,
                    dataInArray, row, RequireTotals, RequireBorders, RequireNoTotals, false, false,
                    0, 0, ActionModeFormulaExcel.FormulaWithComplexSubtotal);
                // Any failure in fitting, widening or freezing panes is swallowed, so saving still
                // goes ahead.
                try
                {
                    ws.Columns.AutoFit();
                    Domain.Utilities.UtilitiesForExcel.IncrementColumnWidth(ref ws, columns, IncrementColumnWidth_minColumn,
                        IncrementColumnWidth_increment);
                    app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                    app.Application.ActiveWindow.FreezePanes = true;
                }
                catch (Exception) { };

                // Activates the workbook and its first sheet before saving, so the file opens on
                // the first sheet rather than the last one added.
                wb.Activate();
                ((Microsoft.Office.Interop.Excel.Worksheet)wb.Worksheets[1]).Activate();
                // Saves under the given name, then closes and quits; unlike the formatting above,
                // these calls are not inside a try.
                wb.SaveAs(filename, AccessMode: XlSaveAsAccessMode.xlNoChange);
                wb.Close(true);
                app.Quit();
                excelClosed = true;

                // Hides the progress bar and clears the indeterminate flag after the workbook is
                // closed.
                BRVM.VisibilityProgress = Visibility.Hidden;
                BRVM.IsIndeterminate = false;
            });
            }
            finally
            {
            // If the export stopped early, the workbook is closed unsaved and Excel quits here.
            if (!excelClosed)
            {
                try { wb.Close(false); app.Quit(); } catch (Exception) { }
            }
            Mouse.OverrideCursor = null;

            #region Liberar excel
            // Releases the runtime wrappers of the last sheet, the workbook and the application;
            // sheets added during splitting were held only through ws.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
            #endregion
            }

        }
    }
}
