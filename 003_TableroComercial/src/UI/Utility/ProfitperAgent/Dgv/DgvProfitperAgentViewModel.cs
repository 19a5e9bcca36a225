/*
 * Shows the profit-by-agent grid and writes it to Excel workbooks. LoadDgvWithFilter fills
 * DgvUtilityList from the summarized agent query, numbering rows from 1 and updating totals, while
 * the 8020 constructor loads from a list it is given. The first CreateExcel overload turns
 * document movements into one of four sheet layouts chosen by the export mode, and the second
 * writes the agent list itself as the 80/20 sheet. Both overloads fill an object array per sheet
 * and start a new sheet once that array reaches its row cap. Each sheet gets titles and headers,
 * and the overloads share the app, wb and ws fields and CancelTokenGlobal for cancelling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.BaseReport;
using Tablero_Comercial.UI.Details.DetailsOperations;

namespace Tablero_Comercial.UI.Utility.ProfitperAgent.Dgv
{
    /// <summary>
    /// Grid view model whose rows are AgentOrCustumer items; through IDgvsReport8020 the same grid
    /// is also built from a list handed over by another report, not only from a filtered query.
    /// </summary>
    class DgvProfitperAgentViewModel : DgvUtilityViewModelBase<AgentOrCustumer>, IDgvsReport8020<AgentOrCustumer>
    {
        #region ctor
        /// <summary>
        /// Parameterless constructor that two of the other overloads chain to through this();
        /// unlike the 8020 overload it passes no filter or title to the base class.
        /// </summary>
        public DgvProfitperAgentViewModel() { }

        /// <summary>
        /// Constructor para 8020
        /// </summary>
        public DgvProfitperAgentViewModel(bool Permission_Excel, BaseReportViewModel ViewModelFather, FilterReport Filter, List<AgentOrCustumer> OriginList, Double SalesAmount) :
            base(Filter, "Agentes")
        {
            this.Permission_Excel = Permission_Excel;
            // The parent's SelectedViewModel points at this instance before LoadData8020 runs, so
            // the parent already shows this grid while the rows are loaded.
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;
            // Rows come from OriginList rather than from DataWithFilterAsync, and SalesAmount is
            // handed to LoadData8020 along with them.
            LoadData8020(list: OriginList, SalesAmount: SalesAmount);            
        }

        //Constructor que llama DockWindowViewModel al comenzar la operacion.
        public DgvProfitperAgentViewModel(bool Permission_Excel, ProfitperAgentViewModel ViewModelFather) : this()
        {
            // Used when the profit-by-agent report starts; no data is loaded here, so the grid
            // stays empty until LoadDgvWithFilter or another loader runs.
            this.Permission_Excel = Permission_Excel;
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;
        }

        /// <summary>
        /// Constructor para 8020
        /// </summary>
        public DgvProfitperAgentViewModel(BaseReportViewModel ViewModelFather) : this()
        {
            // Only links parent and child; unlike the other 8020 overload it records no Excel
            // permission, filter or rows.
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;
        }
        #endregion

        /// <summary>
        /// Opens the operations detail window for the agent in the current grid row, but only when
        /// the parent is the profit-by-agent report; under any other parent the click does nothing.
        /// </summary>
        protected override void ExecuteClickDgvDocument(object obj)
        {
            if (ViewModelFather is ProfitperAgentViewModel)
            {
                // The agent id is set on a clone of Filter rather than on Filter itself, and the
                // dialog receives that clone.
                var FilterCurrent = (FilterReport)Filter.Clone();
                // DgvUtilityCurrent is read without a null check, so this path expects a selected
                // row.
                FilterCurrent.IdAgentCustumer = DgvUtilityCurrent.Id;

                // FirstOrDefault yields null when no MainView window is open, and that value is
                // passed on to the dialog unchanged.
                var win = System.Windows.Application.Current.Windows.OfType<Main.MainView>().FirstOrDefault();
                // ByWay.Agent is the same mode LoadDgvWithFilter queries with, so the dialog is
                // opened for the same kind of id the grid rows hold.
                var DetailsOperationsView = new DetailsOperationsView(win, Permission_Excel: this.Permission_Excel, Filter: FilterCurrent, Dock: ByWay.Agent);

                // ShowDialog is modal, so this method does not return until the detail window is
                // closed.
                DetailsOperationsView.ShowDialog();
            }
        }


        /// <summary>
        /// Reloads the grid from the summarized agent query for the current Filter and recalculates
        /// the totals from the loaded rows.
        /// </summary>
        internal override async Task LoadDgvWithFilter()
        {
            // A fresh token source replaces any earlier one, so a cancel requested during a
            // previous load or export does not stop this one.
            CancelTokenGlobal = new CancellationTokenSource();

            // Row numbers start at 1; the lambda below captures count and raises it once per item.
            var count = 1;
            // Summarized mode with ByWay.Agent asks for one aggregated row per agent.
            var res = await DataWithFilterAsync(Filter, mode: ModeReportGeneration.summarized, by: ByWay.Agent);
            // A null result becomes an empty list, so DgvUtilityList is never null after this
            // statement. ToList enumerates the Select at once, so the numbering follows the order
            // of res: three results get Number 1, 2 and 3.
            DgvUtilityList = res != null ? res.Select(item =>
            {
                var economicAgent = item.ToAgent();
                economicAgent.Number = (count++);
                return economicAgent;
            }).ToList() : new List<AgentOrCustumer>();
            // Selects the first row, or null when the query returned nothing.
            DgvUtilityCurrent = DgvUtilityList.FirstOrDefault();

            // Totals are summed from the rows cast to Amount and given to the base report that
            // AsignBaseReport returns; an empty list passes no rows.
            CalculateTotals(AsignBaseReport(), DgvUtilityList.Select(Agent => (Amount)Agent));
        }

        /// <summary>
        /// Writes DocumentMovent rows to a new workbook in the layout picked by export.ModeReport
        /// and saves it to filename. Rows go into an in-memory array for each sheet. When the array
        /// reaches NumberLimit, the sheet is given titles, filled, sized and frozen, and a fresh
        /// sheet is appended. The last sheet is handled after the switch and then handed to
        /// SaveWorkbookAndQuitApplication.
        /// </summary>
        protected override void CreateExcel(string filename, FilterReport filter, Export export, List<DocumentMovent> list)
        {
            var mode = export.ModeReport;
            // BRVM is the base report whose progress bar is updated while rows are copied.
            var BRVM = this.AsignBaseReport();

            // Every case of the switch, default included, assigns these locals, and the FillExcel
            // call after the switch reads them for the last sheet.
            int i;
            int columns;
            int tmpColInt;
            int tmpColFin;
            int columnMargin;
            int InitRow;
            bool RequireTotals;
            bool RequireBorders;
            bool IsDetailedReport;
            object[,] dataInArray;
            // Number of data rows one sheet may take: the per-sheet cap minus the rows above the
            // data.
            int NumberLimit;//limite de filas

            // countProgress counts list items processed across all sheets and drives both the
            // progress bar and the size of each new array. rowNumber is the value written to the #
            // column, and unlike i it is not reset when a new sheet starts.
            int countProgress = 0;
            int rowNumber = 1;
            int IncrementColumnWidth_minColumn = 1;
            int IncrementColumnWidth_maxColumn = 1;
            int IncrementColumnWidth_increment = 1;
            // Per-sheet row cap, kept below Excel's 1,048,576-row worksheet limit; with InitRow 8
            // it gives NumberLimit 999,992 data rows per sheet.
            int excelFormatRowxWorkbook = 1000000;

            // Column that gets a fixed width after autofit; -1 means none, and only the ADP layout
            // sets it.
            int columnPercent = -1;

            // Starts a new Excel instance and works on the first sheet of a new workbook. ws is
            // later reassigned to each appended sheet, so the code after the switch always acts on
            // the last one.
            app = new Microsoft.Office.Interop.Excel.Application();
            wb = app.Workbooks.Add();
            ws = (Microsoft.Office.Interop.Excel.Worksheet)wb.Worksheets[1];

            //Instanciate COMWrapper for app
            using var appWrapper = new ExportKitAddInMicrosoftOfficeInteropExcel.ComWrapper<Microsoft.Office.Interop.Excel.Application>(app as Microsoft.Office.Interop.Excel.Application);
            {
                //Instanciate COMWrapper for wb
                using var workbookWrapper = new ExportKitAddInMicrosoftOfficeInteropExcel.ComWrapper<Microsoft.Office.Interop.Excel.Workbook>(wb);
                {
                    //Instanciate COMWrapper for sheets
                    using var workSheetWrapper = new ExportKitAddInMicrosoftOfficeInteropExcel.ComWrapper<Microsoft.Office.Interop.Excel.Worksheets>(wb);
                    {
                        // Writes the summary title block and the eight-column header row onto the
                        // current ws, with the headers on row 7 so that data begins at InitRow 8.
                        // The final-agent text is left out when FinalCode is empty, and an empty
                        // InitialCode prints as blank.
                        void TitlesOfSummarized()
                        {
                            var AgentIni = string.IsNullOrEmpty(filter.InitialCode) ? "" : filter.InitialCode;
                            var AgentFin = string.IsNullOrEmpty(filter.FinalCode) ? "" : $"Agente Final: {filter.FinalCode}";


                            ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderExportWorksheet
                            {
                                Workbook = wb,
                                Worksheet = ws,
                                FirstColumn = (uint)1,
                                LastColumn = (uint)10,
                                SystemName = RuntimeEnvironment.SystemName,
                                SystemVersion = RuntimeEnvironment.Version,
                                DTGeneration = DateTime.Now,
                                Company = Properties.Settings.Default.CompanyName,
                                ExportTitle = "Utilidad por Agente Reporte Resumido",
                                DescriptionLabel1 = $"{filter.InitialDate:dd/MM/yyyy} Al {filter.FinalDate:dd/MM/yyyy}",
                                DescriptionLabel2 = $"Documento Modelo: {filter.ModelName} Agente Inicial: {AgentIni} {AgentFin}"
                            });

                            ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderColumnsWorksheetBy(new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet
                            {
                                Workbook = wb,
                                Worksheet = ws,
                                ColumnHeaders = new object[] { "#", "Código", "Agente", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" },
                                Row = (uint)7,
                                LeftColumn = (uint)1,
                                IsWithAutoFilter = true,
                                InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                                FontColor = RuntimeEnvironment.FontColorHeaders

                            });
                        }

                        // Same title block for the agent-and-products layout, with a nine-column
                        // header that adds Unidades and prints the agent range as quoted codes.
                        void TitlesOfDetailed()
                        {
                            var AgentIni = string.IsNullOrEmpty(filter.InitialCode) ? "" : filter.InitialCode;
                            var AgentFin = string.IsNullOrEmpty(filter.FinalCode) ? "" : $"Al '{filter.FinalCode}'";

                            ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderExportWorksheet
                            {
                                Workbook = wb,
                                Worksheet = ws,
                                FirstColumn = (uint)1,
                                LastColumn = (uint)10,
                                SystemName = RuntimeEnvironment.SystemName,
                                SystemVersion = RuntimeEnvironment.Version,
                                DTGeneration = DateTime.Now,
                                Company = Properties.Settings.Default.CompanyName,
                                ExportTitle = "Utilidad por Agente Reporte Agente y sus productos",
                                DescriptionLabel1 = $"{filter.InitialDate:dd/MM/yyyy} Al {filter.FinalDate:dd/MM/yyyy}",
                                DescriptionLabel2 = $"Documento Modelo: {filter.ModelName} Agente: '{AgentIni}' {AgentFin}"
                            });

                            ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderColumnsWorksheetBy(new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet
                            {
                                Workbook = wb,
                                Worksheet = ws,
                                ColumnHeaders = new object[] { "#", "Código", "Agente", "Unidades", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" },
                                Row = (uint)7,
                                LeftColumn = (uint)1,
                                IsWithAutoFilter = true,
                                InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                                FontColor = RuntimeEnvironment.FontColorHeaders

                            });
                        }

                        // Title and ten-column header for the agent-product layout, where each row
                        // carries both the agent and the product code and name.
                        void TitlesOfAgentProducts()
                        {
                            var AgentIni = string.IsNullOrEmpty(filter.InitialCode) ? "" : filter.InitialCode;
                            var AgentFin = string.IsNullOrEmpty(filter.FinalCode) ? "" : $"Al '{filter.FinalCode}'";
                            ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderExportWorksheet
                            {
                                Workbook = wb,
                                Worksheet = ws,
                                FirstColumn = (uint)1,
                                LastColumn = (uint)10,
                                SystemName = RuntimeEnvironment.SystemName,
                                SystemVersion = RuntimeEnvironment.Version,
                                DTGeneration = DateTime.Now,
                                Company = Properties.Settings.Default.CompanyName,
                                ExportTitle = "Utilidad por Agente Reporte Agente - Producto",
                                DescriptionLabel1 = $"{filter.InitialDate:dd/MM/yyyy} Al {filter.FinalDate:dd/MM/yyyy}",
                                DescriptionLabel2 = $"Documento Modelo: {filter.ModelName} Agente: '{AgentIni}' {AgentFin}"

                            });

                            ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderColumnsWorksheetBy(new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet
                            {
                                Workbook = wb,
                                Worksheet = ws,
                                ColumnHeaders = new object[] { "Código", "Agente", "Código", "Producto", "Unidades", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" },
                                Row = (uint)7,
                                LeftColumn = (uint)1,
                                IsWithAutoFilter = true,
                                InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                                FontColor = RuntimeEnvironment.FontColorHeaders

                            });
                        }

                        // Title and fifteen-column header for the agent-document-product layout:
                        // agent, document series, folio and date, customer, product, then the
                        // amounts. Column 5 is Fecha, the column later given a fixed width.
                        void TitlesOfADP()
                        {
                            var AgentIni = string.IsNullOrEmpty(filter.InitialCode) ? "" : filter.InitialCode;
                            var AgentFin = string.IsNullOrEmpty(filter.FinalCode) ? "" : $"Al '{filter.FinalCode}'";

                            ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderExportWorksheet
                            {
                                Workbook = wb,
                                Worksheet = ws,
                                FirstColumn = (uint)1,
                                LastColumn = (uint)10,
                                SystemName = RuntimeEnvironment.SystemName,
                                SystemVersion = RuntimeEnvironment.Version,
                                DTGeneration = DateTime.Now,
                                Company = Properties.Settings.Default.CompanyName,
                                ExportTitle = "Utilidad por Agente Reporte Agente - Documento - Producto ",
                                DescriptionLabel1 = $"{filter.InitialDate:dd/MM/yyyy} Al {filter.FinalDate:dd/MM/yyyy}",
                                DescriptionLabel2 = $"Documento Modelo: {filter.ModelName} Agente: '{AgentIni}' {AgentFin}"
                            });

                            ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderColumnsWorksheetBy(new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet
                            {
                                Workbook = wb,
                                Worksheet = ws,
                                ColumnHeaders = new object[] { "Código", "Agente", "Serie", "Folio", "Fecha", "Código", "Cliente", "Código", "Producto", "Unidades", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" },
                                Row = (uint)7,
                                LeftColumn = (uint)1,
                                IsWithAutoFilter = true,
                                InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                                FontColor = RuntimeEnvironment.FontColorHeaders

                            });
                        }

                        // Each case sets the layout constants and copies list into dataInArray,
                        // starting new sheets as needed; the last, partly filled sheet is written
                        // after the switch using the same constants.
                        switch (mode)
                        {
                            //Summarized
                            case ModeReportGeneration.summarized:
                            // DCAP, DocumentsProductShipment and any mode without its own case are
                            // written with the summary layout.
                            case ModeReportGeneration.DCAP:
                            case ModeReportGeneration.DocumentsProductShipment:
                            default:
                                {
                                    i = 0;
                                    // The column positions handed to FillExcel follow the header
                                    // row: the amounts span column 4 (Importe Ventas) to column 7
                                    // (Utilidad), and Margen is column 8. Data starts at row 8,
                                    // under the headers on row 7.
                                    columns = 8;
                                    tmpColInt = 4;
                                    tmpColFin = 7;
                                    columnMargin = 8;
                                    InitRow = 8;
                                    RequireTotals = true;
                                    RequireBorders = true;
                                    IsDetailedReport = false;
                                    IncrementColumnWidth_minColumn = 4;
                                    IncrementColumnWidth_maxColumn = 8;
                                    NumberLimit = excelFormatRowxWorkbook - InitRow;
                                    // The first array holds the whole list when it fits, and
                                    // otherwise one sheet's worth: 500 items give 500 rows, and
                                    // 1,200,000 items give 999,992.
                                    dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];
                                    BRVM.VisibilityProgress = System.Windows.Visibility.Visible;

                                    foreach (var item in list)
                                    {
                                        // Cancelling stops the copy but not the export: the rows
                                        // gathered so far are still written after the switch and
                                        // the workbook is saved.
                                        if (CancelTokenGlobal.Token.IsCancellationRequested)
                                        {
                                            break;
                                        }

                                        // A full array means the current sheet is done. With
                                        // 1,200,000 items this happens on item 999,993, when i
                                        // equals 999,992.
                                        if (i >= NumberLimit)
                                        {
                                            // Titles and data are written to the sheet held in ws
                                            // before ws is replaced below; the final sheet gets
                                            // the same treatment after the loop.
                                            TitlesOfSummarized();

                                            FillExcel(columns, tmpColInt, tmpColFin, columnMargin, InitRow, dataInArray, i, RequireTotals, RequireBorders, IsDetailedReport, false, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false);

                                            // Columns are autofitted first, and then
                                            // IncrementColumnWidth is applied from column 4 to
                                            // column 8, the amount and margin columns.
                                            ws.Columns.AutoFit();
                                            UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                                            // Splitting at row 7 and freezing keeps the titles and
                                            // header row in view while scrolling; a failure here
                                            // is ignored so the export continues.
                                            try
                                            {
                                                //Fijar Panel
                                                app.Application.ActiveWindow.SplitRow = InitRow - 1;
                                                app.Application.ActiveWindow.FreezePanes = true;
                                            }
                                            catch (Exception)
                                            {
                                            }


                                            // The new sheet is appended after the last one and
                                            // becomes ws for the rows that follow.
                                            ws = (Microsoft.Office.Interop.Excel.Worksheet)wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);

                                            // Items still to copy, including the current one. With
                                            // 1,200,000 items and 999,992 already counted, count
                                            // is 200,008, so the next array has 200,008 rows.
                                            // count is at least 1 here because the current item
                                            // has not been counted yet.
                                            var count = list.Count - countProgress;

                                            if (count > 0)
                                            {
                                                dataInArray = new object[count < NumberLimit ? count : NumberLimit, columns];
                                                i = 0;
                                            }
                                        }

                                        // The # column shows rowNumber, which keeps growing across
                                        // sheets, so the second sheet starts at 999,993.
                                        dataInArray[i, 0] = string.Format("{0}", rowNumber);
                                        // Agent codes pass through NormaliceTextCodesForExcel
                                        // before being stored. Amounts are stored as strings
                                        // formatted with the current culture.
                                        dataInArray[i, 1] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeAgent);
                                        dataInArray[i, 2] = item.NameAgent ?? "";
                                        dataInArray[i, 3] = string.Format("{0}", item.SalesAmount);
                                        dataInArray[i, 4] = string.Format("{0}", item.Discount);
                                        dataInArray[i, 5] = string.Format("{0}", item.AmountCost);
                                        dataInArray[i, 6] = string.Format("{0}", item.Utility);
                                        dataInArray[i, 7] = string.Format("{0}", item.Margin);

                                        i++;
                                        rowNumber++;
                                        countProgress++;

                                        // Progress is reported after every row as items done out
                                        // of list.Count.
                                        BRVM.SetValueProgressNonConcurrent(countProgress, list.Count);
                                    }

                                    // Titles for the last sheet; its data is written by the
                                    // FillExcel call after the switch.
                                    TitlesOfSummarized();
                                    break;
                                }

                            // Agent-and-products layout: the list is read as an agent row with
                            // IdMovent 0 followed by that agent's product rows. Agent rows fill
                            // the #, Código and Agente columns, while product rows reuse Código
                            // and Agente for the product and fill the amounts. Only agent rows are
                            // numbered. An agent's block is kept on one sheet when it fits, and
                            // pendingItem tracks an agent row that has to carry over to the next
                            // sheet.
                            case ModeReportGeneration.Detailed:
                                {
                                    i = 0;
                                    // Unidades takes column 4, so the amounts run from column 5 to
                                    // column 8 and Margen moves to column 9.
                                    columns = 9;
                                    tmpColInt = 5;
                                    tmpColFin = 8;
                                    columnMargin = 9;
                                    InitRow = 8;
                                    // No totals or borders are requested for this layout, and
                                    // IsDetailedReport is passed as true.
                                    RequireTotals = false;
                                    RequireBorders = false;
                                    IsDetailedReport = true;
                                    IncrementColumnWidth_minColumn = 4;
                                    IncrementColumnWidth_maxColumn = 9;
                                    NumberLimit = excelFormatRowxWorkbook - InitRow;
                                    dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];
                                    // pendingItem is set when an agent's rows must continue on, or
                                    // be moved to, the next sheet. rowNoFill forces the current
                                    // sheet to be closed before the next row is placed, even when
                                    // the sheet is not full.
                                    DocumentMovent pendingItem = null;
                                    var rowNoFill = false;
                                    BRVM.VisibilityProgress = System.Windows.Visibility.Visible;

                                    foreach (var item in list)
                                    {
                                        if (CancelTokenGlobal.Token.IsCancellationRequested)
                                        {
                                            break;
                                        }
                                        // A new sheet starts when the array is full, or when the
                                        // previous agent row did not fit in the space left.
                                        if (i >= NumberLimit || rowNoFill)
                                        {
                                            //Exportar a Excel
                                            rowNoFill = false;

                                            TitlesOfDetailed();

                                            FillExcel(columns, tmpColInt, tmpColFin, columnMargin, InitRow, dataInArray, i, RequireTotals, RequireBorders, IsDetailedReport, false, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false);

                                            ws.Columns.AutoFit();

                                            UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);

                                            try
                                            {
                                                //Fijar Panel
                                                app.Application.ActiveWindow.SplitRow = InitRow - 1;
                                                app.Application.ActiveWindow.FreezePanes = true;
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            ws = (Microsoft.Office.Interop.Excel.Worksheet)wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);

                                            // count is the number of items still to copy,
                                            // including the current one. When an agent row is
                                            // pending, one more row is reserved so the agent's
                                            // code and name can be repeated at the top of the new
                                            // sheet.
                                            var count = list.Count - countProgress;

                                            if (pendingItem != null)
                                            {
                                                count++;

                                                if (count > 0)
                                                {
                                                    dataInArray = new object[count < NumberLimit ? count : NumberLimit, columns];
                                                    i = 0;
                                                }

                                                // The agent's code and name at the top of the new
                                                // sheet are taken from the current item. When the
                                                // list is grouped by agent, that item is the next
                                                // row of the agent that was pending.
                                                dataInArray[i, 0] = string.Format("{0}", rowNumber);
                                                dataInArray[i, 1] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeAgent);
                                                dataInArray[i, 2] = item.NameAgent ?? "";
                                                rowNumber++;
                                                i++;
                                                pendingItem = null;
                                            }
                                            else if (count > 0)
                                            {
                                                dataInArray = new object[count < NumberLimit ? count : NumberLimit, columns];
                                                i = 0;
                                            }
                                        }

                                        // IdMovent 0 marks an agent row. countProgress equals the
                                        // current item's index, so Skip starts at this agent row,
                                        // and TakeWhile counts it together with the rows right
                                        // after it that share its IdAgent.
                                        if (item.IdMovent == 0)
                                        {
                                            var QuantityRegistersByAgent = list.Skip(countProgress).TakeWhile(x => item.IdAgent == x.IdAgent).Count();
                                            // A block longer than a whole sheet cannot be kept
                                            // together: the agent row is written here, and
                                            // pendingItem makes the next sheet repeat the agent's
                                            // code and name.
                                            if (QuantityRegistersByAgent > NumberLimit)
                                            {

                                                pendingItem = item.Clone() as DocumentMovent;

                                                dataInArray[i, 0] = string.Format("{0}", rowNumber);
                                                dataInArray[i, 1] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeAgent);
                                                dataInArray[i, 2] = item.NameAgent ?? "";
                                            }
                                            else if (QuantityRegistersByAgent + i > NumberLimit)
                                            {

                                                // The block fits on a sheet but not in the rows left
                                                // on this one. Nothing is written for the agent now,
                                                // and rowNoFill closes this sheet on the next pass
                                                // so the block starts on a new sheet. Example: with
                                                // NumberLimit 999,992, i at 999,990 and a block of 5
                                                // rows, 5 + 999,990 is over the limit.
                                                pendingItem = item.Clone() as DocumentMovent;
                                                rowNoFill = true;
                                                // The agent row takes no array row here, so the
                                                // i++ below leaves i where it is.
                                                i--;
                                            }
                                            else
                                            {
                                                // The block fits on the current sheet, so the agent
                                                // row is written here and numbered.
                                                dataInArray[i, 0] = string.Format("{0}", rowNumber);
                                                dataInArray[i, 1] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeAgent);
                                                dataInArray[i, 2] = item.NameAgent ?? "";

                                                rowNumber++;
                                            }
                                        }
                                        else
                                        {
                                            // Product rows leave the # column empty and put the
                                            // product code and name in columns 2 and 3, under the
                                            // agent's entries; the amounts start with Unidades in
                                            // column 4.
                                            dataInArray[i, 1] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeProduct);
                                            dataInArray[i, 2] = item.NameProduct ?? "";
                                            dataInArray[i, 3] = string.Format("{0}", item.UnitsHidden);
                                            dataInArray[i, 4] = string.Format("{0}", item.SalesAmount);
                                            dataInArray[i, 5] = string.Format("{0}", item.Discount);
                                            dataInArray[i, 6] = string.Format("{0}", item.AmountCost);
                                            dataInArray[i, 7] = string.Format("{0}", item.Utility);
                                            dataInArray[i, 8] = string.Format("{0}", item.Margin);
                                        }

                                        // i advances for every item written, agent or product, so
                                        // each written list item takes one array row.
                                        i++;
                                        countProgress++;

                                        BRVM.SetValueProgressNonConcurrent(countProgress, list.Count);
                                    }

                                    // Titles for the last sheet of this layout; FillExcel after
                                    // the switch writes its data.
                                    TitlesOfDetailed();
                                    break;
                                }

                            // Agent-product layout: every row repeats the agent code and name next
                            // to the product, so rows can be split across sheets at any point
                            // without losing which agent they belong to.
                            case ModeReportGeneration.AgentProducts:
                                {
                                    i = 0;
                                    columns = 10;
                                    // Unidades is column 5 here, so the amounts run from column 6
                                    // to column 9, Margen is column 10, and IncrementColumnWidth
                                    // covers columns 5 to 10.
                                    tmpColInt = 6;
                                    tmpColFin = 9;
                                    columnMargin = 10;
                                    InitRow = 8;
                                    RequireTotals = true;
                                    RequireBorders = true;
                                    IsDetailedReport = true;
                                    IncrementColumnWidth_minColumn = 5;
                                    IncrementColumnWidth_maxColumn = 10;
                                    NumberLimit = excelFormatRowxWorkbook - InitRow;
                                    dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];

                                    BRVM.VisibilityProgress = System.Windows.Visibility.Visible;

                                    foreach (var item in list)
                                    {
                                        if (CancelTokenGlobal.Token.IsCancellationRequested)
                                        {
                                            break;
                                        }

                                        // Same sheet change as in the summary layout: write the
                                        // full sheet, size and freeze it, append a sheet and size
                                        // the next array from the items left.
                                        if (i >= NumberLimit)
                                        {
                                            //Exportar a Excel
                                            TitlesOfAgentProducts();

                                            FillExcel(columns, tmpColInt, tmpColFin, columnMargin, InitRow, dataInArray, i, RequireTotals, RequireBorders, IsDetailedReport, false, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false);

                                            ws.Columns.AutoFit();
                                            UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);

                                            try
                                            {
                                                //Fijar Panel
                                                app.Application.ActiveWindow.SplitRow = InitRow - 1;
                                                app.Application.ActiveWindow.FreezePanes = true;
                                            }
                                            catch (Exception)
                                            {
                                            }


                                            ws = (Microsoft.Office.Interop.Excel.Worksheet)wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);

                                            var count = list.Count - countProgress;

                                            if (count > 0)
                                            {
                                                dataInArray = new object[count < NumberLimit ? count : NumberLimit, columns];
                                                i = 0;
                                            }
                                        }

                                        dataInArray[i, 0] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeAgent);
                                        dataInArray[i, 1] = item.NameAgent ?? "";
                                        dataInArray[i, 2] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeProduct);
                                        dataInArray[i, 3] = item.NameProduct ?? "";
                                        dataInArray[i, 4] = string.Format("{0}", item.UnitsHidden);
                                        dataInArray[i, 5] = string.Format("{0}", item.SalesAmount);
                                        dataInArray[i, 6] = string.Format("{0}", item.Discount);
                                        dataInArray[i, 7] = string.Format("{0}", item.AmountCost);
                                        dataInArray[i, 8] = string.Format("{0}", item.Utility);
                                        dataInArray[i, 9] = string.Format("{0}", item.Margin);
                                        i++;
                                        countProgress++;

                                        BRVM.SetValueProgressNonConcurrent(countProgress, list.Count);
                                    }

                                    TitlesOfAgentProducts();
                                    break;
                                }

                            // Agent-document-product layout with one row per document line (agent,
                            // series, folio, date, customer, product and amounts), fifteen columns
                            // in all.
                            case ModeReportGeneration.ADP:
                                {
                                    // Column 5 holds the date and is set to width 13 on every
                                    // sheet of this layout.
                                    columnPercent = 5;
                                    i = 0;
                                    columns = 15;
                                    // The amounts run from column 11 (Importe Ventas) to column 14
                                    // (Utilidad), Margen is column 15, and IncrementColumnWidth
                                    // covers columns 10 to 15.
                                    tmpColInt = 11;
                                    tmpColFin = 14;
                                    columnMargin = 15;
                                    InitRow = 8;
                                    RequireTotals = true;
                                    RequireBorders = true;
                                    IsDetailedReport = true;
                                    IncrementColumnWidth_minColumn = 10;
                                    IncrementColumnWidth_maxColumn = 15;
                                    NumberLimit = excelFormatRowxWorkbook - InitRow;
                                    dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];
                                    BRVM.VisibilityProgress = System.Windows.Visibility.Visible;

                                    foreach (var item in list)
                                    {
                                        if (CancelTokenGlobal.Token.IsCancellationRequested)
                                        {
                                            break;
                                        }

                                        if (i >= NumberLimit)
                                        {
                                            TitlesOfADP();

                                            FillExcel(columns, tmpColInt, tmpColFin, columnMargin, InitRow, dataInArray, i, RequireTotals, RequireBorders, IsDetailedReport, false, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false);

                                            ws.Columns.AutoFit();
                                            // The fixed date width is set after AutoFit so the
                                            // autofit does not replace it, and before
                                            // IncrementColumnWidth runs.
                                            if (columnPercent > 0)
                                                ws.Columns[columnPercent].ColumnWidth = 13;
                                            UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);

                                            try
                                            {
                                                //Fijar Panel
                                                app.Application.ActiveWindow.SplitRow = InitRow - 1;
                                                app.Application.ActiveWindow.FreezePanes = true;
                                            }
                                            catch (Exception)
                                            {
                                            }


                                            ws = (Microsoft.Office.Interop.Excel.Worksheet)wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);


                                            var count = list.Count - countProgress;

                                            if (count > 0)
                                            {
                                                dataInArray = new object[count < NumberLimit ? count : NumberLimit, columns];
                                                i = 0;
                                            }
                                        }

                                        dataInArray[i, 0] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeAgent);
                                        dataInArray[i, 1] = item.NameAgent ?? "";
                                        dataInArray[i, 2] = item.Serie ?? "";
                                        dataInArray[i, 3] = string.Format("{0}", item.Invoice);
                                        // The date is written as a DATE formula built from year,
                                        // month and day, so Excel holds a date value rather than
                                        // text whose reading would depend on locale.
                                        dataInArray[i, 4] = string.Format("=DATE({0:yyyy,MM,dd})", item.Date);
                                        dataInArray[i, 5] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeCustumer);
                                        dataInArray[i, 6] = item.NameCustumer ?? "";
                                        dataInArray[i, 7] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeProduct);
                                        dataInArray[i, 8] = item.NameProduct ?? "";
                                        dataInArray[i, 9] = string.Format("{0}", item.UnitsHidden);
                                        dataInArray[i, 10] = string.Format("{0}", item.SalesAmount);
                                        dataInArray[i, 11] = string.Format("{0}", item.Discount);
                                        dataInArray[i, 12] = string.Format("{0}", item.AmountCost);
                                        dataInArray[i, 13] = string.Format("{0}", item.Utility);
                                        dataInArray[i, 14] = string.Format("{0}", item.Margin);
                                        i++;
                                        countProgress++;

                                        BRVM.SetValueProgressNonConcurrent(countProgress, list.Count);
                                    }

                                    TitlesOfADP();
                                    break;
                                }
                        }

                        // The progress bar switches to indeterminate while the last sheet is
                        // written and saved, since no more per-row progress follows.
                        BRVM.IsIndeterminate = true;

                        // Writes the rows gathered for the last sheet. i is the number of array
                        // rows filled: fewer than the array size when cancellation stopped the
                        // loop early, and 0 for an empty list.
                        FillExcel(columns, tmpColInt, tmpColFin, columnMargin, InitRow, dataInArray, i, RequireTotals, RequireBorders, IsDetailedReport, false, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false);

                        try
                        {
                            // The last sheet goes through WorksheetAutoFitNoLineSplitRow with row
                            // InitRow - 1, here 7, instead of the inline AutoFit and freeze used
                            // for earlier sheets. It then gets the same widening and, for ADP, the
                            // fixed date width.
                            ExportKitAddInMicrosoftOfficeInteropExcel.WorksheetHelper.WorksheetAutoFitNoLineSplitRow(ws, (uint)(InitRow - 1));
                            ExportKitAddInMicrosoftOfficeInteropExcel.ColumnsHelper.IncrementColumnWidthByRange(ws, (uint)IncrementColumnWidth_minColumn, (uint)IncrementColumnWidth_maxColumn, IncrementColumnWidth_increment);
                            if (columnPercent > 0)
                                ws.Columns[columnPercent].ColumnWidth = 13;

                            // Saving to filename and closing Excel are left to
                            // SaveWorkbookAndQuitApplication.
                            ExportKitAddInMicrosoftOfficeInteropExcel.InstanceHelper.SaveWorkbookAndQuitApplication(app, wb, filename);
                        }
                        catch (Exception)
                        {
                            // Any exception while sizing or saving closes the workbook and Excel
                            // and is rethrown; the using declarations above are still disposed as
                            // the method exits.
                            try
                            {
                                wb.Close(false);
                                app.Quit();
                            }
                            catch (Exception) { }
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the 80/20 agent list to a workbook, one row per agent using its existing Number,
        /// in the summary column layout and with the same per-sheet split as the other overload.
        /// The copy runs on a worker thread. release then writes the last sheet, saves and closes
        /// Excel, and the COM references are released at the end.
        /// </summary>
        protected override async Task CreateExcel(string filename, FilterReport filter, List<AgentOrCustumer> list)
        {
            // A new token source is created so this export starts uncancelled.
            CancelTokenGlobal = new CancellationTokenSource();

            // The wait cursor stays set until the COM objects are released at the end of the
            // method.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            app = new Microsoft.Office.Interop.Excel.Application();
            wb = app.Workbooks.Add();
            ws = wb.Worksheets[1];
            Microsoft.Office.Interop.Excel.Range xlRange = ws.UsedRange;
            var BRVM = this.AsignBaseReport();

            var i = 0;
            // Same positions as the summary layout: the amounts are in columns 4 to 7, Margen is
            // in column 8, and data starts at row 8 under the headers on row 7.
            var columns = 8;
            var columnInitImport = 4;
            var columnFinImport = 7;
            var columnMargin = 8;
            var InitRowValues = 8;
            var RequireTotals = true;
            var RequireBorders = true;
            var IncrementColumnWidth_minColumn = 4;
            var IncrementColumnWidth_maxColumn = 8;
            var IncrementColumnWidth_increment = 1;

            // 999,992 data rows per sheet, the same as in the other overload.
            var NumberLimit = 1000000 - InitRowValues;
            var dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];
            var countProgress = 0;

            // Writes the 80/20 title block and header row onto the current ws. It runs
            // synchronously and returns a completed task, so awaiting it adds no asynchrony.
            Task SetSettingsForHeadersWorksheetActived()
            {
                var AgentIni = string.IsNullOrEmpty(filter.InitialCode) ? "" : filter.InitialCode;
                var AgentFin = string.IsNullOrEmpty(filter.FinalCode) ? "" : $"Agente Final: {filter.FinalCode}";

                var headerParams = new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderExportWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = (uint)1,
                    LastColumn = (uint)10,
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Properties.Settings.Default.CompanyName,
                    ExportTitle = "Reporte 8020 Utilidad por Agente",
                    DescriptionLabel1 = $"{filter.InitialDate:dd/MM/yyyy} Al {filter.FinalDate:dd/MM/yyyy}",
                    DescriptionLabel2 = $"Documento Modelo: {filter.ModelName} Agente Inicial: {AgentIni} {AgentFin}"
                };

                ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(headerParams);

                ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderColumnsWorksheetBy(new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = new object[] { "#", "Código", "Agente", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" },
                    Row = (uint)7,
                    LeftColumn = (uint)1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders
                });

                return Task.CompletedTask;
            }

            // Writes the rows left in dataInArray to the last sheet, sizes and freezes it,
            // activates the first sheet, saves to filename and quits Excel. It runs only after the
            // copy task has finished, because it reads the final i and dataInArray.
            void release()
            {
                BRVM.IsIndeterminate = true;
                FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, i, RequireTotals, RequireBorders, false, false, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false);

                try
                {
                    ws.Columns.AutoFit();
                    UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                    app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                    app.Application.ActiveWindow.FreezePanes = true;
                }
                catch (Exception) { }

                // Activating the first sheet before saving makes it the sheet shown when the file
                // is opened.
                wb.Activate();
                ((Microsoft.Office.Interop.Excel.Worksheet)wb.Worksheets[1]).Activate();
                // SaveAs writes to filename, wb.Close(true) follows the save, and Quit then ends
                // the Excel instance started above.
                wb.SaveAs(filename);
                wb.Close(true);
                app.Quit();
                BRVM.VisibilityProgress = System.Windows.Visibility.Hidden;
                BRVM.IsIndeterminate = true;
            }

            // The row copy runs on a thread-pool thread, which keeps the WPF dispatcher free to
            // show progress while the array is filled.
            try
            {
            await Task.Run(async () =>
            {
                BRVM.VisibilityProgress = System.Windows.Visibility.Visible;

                foreach (var item in list)
                {

                    if (CancelTokenGlobal.Token.IsCancellationRequested)
                    {
                        break;
                    }

                    // A full array finishes this sheet and moves the copy to an appended one, as
                    // in the other overload.
                    if (i >= NumberLimit)
                    {
                        await SetSettingsForHeadersWorksheetActived();

                        FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, i, RequireTotals, RequireBorders, false, false, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false);

                        ws.Columns.AutoFit();
                        UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);

                        try
                        {
                            app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                            app.Application.ActiveWindow.FreezePanes = true;
                        }
                        catch (Exception) { }

                        ws = (Microsoft.Office.Interop.Excel.Worksheet)wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);
                        xlRange = ws.UsedRange;

                        var count = list.Count - countProgress;

                        if (count > 0)
                        {
                            dataInArray = new object[count < NumberLimit ? count : NumberLimit, columns];
                            i = 0;
                        }
                    }

                    // Number comes from the list itself, set when the rows were loaded, rather
                    // than from a counter kept by this method.
                    dataInArray[i, 0] = string.Format("{0}", item.Number);
                    dataInArray[i, 1] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.Code);
                    dataInArray[i, 2] = item.Name ?? "";
                    dataInArray[i, 3] = string.Format("{0}", item.SalesAmount);
                    dataInArray[i, 4] = string.Format("{0}", item.Discount);
                    dataInArray[i, 5] = string.Format("{0}", item.AmountCost);
                    dataInArray[i, 6] = string.Format("{0}", item.Utility);
                    dataInArray[i, 7] = string.Format("{0}", item.Margin);

                    i++;

                    countProgress++;

                    // Progress is awaited after each row so the bar shows items done out of
                    // list.Count.
                    await BRVM.SetValueProgress(list.Count, countProgress);

                }

                // Titles for the last sheet; release writes its data.
                await SetSettingsForHeadersWorksheetActived();
            });

            // release runs as a separate thread-pool task once the copy task has completed.
            await Task.Run((Action)release);
            }
            catch (Exception)
            {
                try
                {
                    wb.Close(false);
                    app.Quit();
                }
                catch (Exception) { }
                throw;
            }
            finally
            {
                // After Excel has quit, the cursor is restored and the runtime references to ws, wb
                // and app are released, in that order.
                System.Windows.Input.Mouse.OverrideCursor = null;
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
            }
        }

    }
}
