/*
 * Exports a grid of profit per sales document to Excel workbooks and drives its load and detail
 * actions. The grid load fetches summarized document movements for the current filter, numbers
 * them from 1, selects the first row and recalculates totals on the parent report. The synchronous
 * CreateExcel picks a layout from the export mode, packs rows into a two-dimensional buffer and
 * writes it a sheet at a time, starting a new sheet when the row limit is reached. The async
 * CreateExcel does the same for the 80/20 list, running the fill and the save on pool threads.
 * Both methods share the app, wb, ws and CancelTokenGlobal members, so only one export should run
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Excel = Microsoft.Office.Interop.Excel;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using System.Runtime.CompilerServices;
using LiveCharts;
using System.Threading;
using System.Data;
using System.Drawing;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.UI.BaseReport;

namespace Tablero_Comercial.UI.Utility.DocumentUtility.Dgv
{
    /// <summary>
    /// Grid view model for profit per document. It registers itself as the parent report's selected
    /// view model in every constructor that takes a parent, and it can also serve as an 80/20 grid
    /// fed with a list that was already computed.
    /// </summary>
    class DgvDocumentUtilityViewModel : DgvUtilityViewModelBase<Entities.Domain.DocumentUtility>, IDgvsReport8020<Entities.Domain.DocumentUtility>
    {
        /// <summary>
        /// Owner window for the document detail dialog. It is set by one constructor, or found
        /// lazily on the first click.
        /// </summary>
        private Window WinTeam;
        
        public DgvDocumentUtilityViewModel()
        {
            
        }

        /// <summary>
        /// Attaches to a parent report without loading data. Setting SelectedViewModel first makes
        /// this instance the parent's active grid before the back reference is stored.
        /// </summary>
        public DgvDocumentUtilityViewModel(BaseReportViewModel ViewModelFather) : this()
        {
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;
        }

        /// <summary>
        /// Full constructor for the normal grid. The filter must be assigned before
        /// LoadDetailsAsync runs, because the load reads Filter. The constructor returns before the
        /// rows arrive.
        /// </summary>
        public DgvDocumentUtilityViewModel(Window WinTeam, Boolean Permission_Excel, BaseReportViewModel ViewModelFather, FilterReport Filter) : this()
        {
            this.Permission_Excel = Permission_Excel;
            this.WinTeam = WinTeam;
            this.Filter = Filter;
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;
            LoadDetailsAsync();
        }
        /// <summary>
        /// 80/20 constructor. It chains to the base constructor with the filter and the label
        /// "Documentos" instead of this(), and hands the source list and the sales amount to
        /// LoadData8020 rather than querying again.
        /// </summary>
        public DgvDocumentUtilityViewModel(Boolean Permission_Excel, BaseReportViewModel ViewModelFather, FilterReport Filter,List<Entities.Domain.DocumentUtility> OriginList, double SalesAmount) : base(Filter, "Documentos") 
        {
            this.Permission_Excel = Permission_Excel;
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;
            LoadData8020(OriginList, SalesAmount);
        }

        /// <summary>
        /// Attaches to a DocumentUtilityViewModel parent and sets the Excel permission only. No
        /// filter is stored and no load is started.
        /// </summary>
        public DgvDocumentUtilityViewModel(Boolean Permission_Excel, DocumentUtilityViewModel ViewModelFather) : this()
        {
            this.Permission_Excel = Permission_Excel;
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;
        }

        /// <summary>
        /// Opens the detail of the selected row as a modal dialog. When no owner window was given,
        /// the first open MainView becomes the owner and is kept for later clicks. If none is open,
        /// WinTeam stays null and is passed as it is.
        /// </summary>
        protected override void ExecuteClickDgvDocument(object obj)
        {
            if (WinTeam == null)
            {
                foreach (Window item in Application.Current.Windows)
                {
                    if (item is UI.Main.MainView)
                    {
                        WinTeam = item;
                        break;
                    }
                }
            }
            // DgvUtilityCurrent is dereferenced here, so a row must be selected. The Excel
            // permission is passed through so the detail view follows the same rule as this grid.
            UI.Documents.DocumentDetail.DocumentDetailView Documents = new UI.Documents.DocumentDetail.DocumentDetailView(WinTeam, DgvUtilityCurrent.Id, Permission_Excel);
            Documents.ShowDialog();
        }

        /// <summary>
        /// Constructors cannot await, so this async void wrapper starts the load and returns at the
        /// first await.
        /// </summary>
        private async void LoadDetailsAsync()
        {
            await LoadDgvWithFilter();
        }

        /// <summary>
        /// Reloads the grid from the filter. It fetches movements grouped by document in summarized
        /// mode, converts each one to a DocumentUtility, numbers them 1, 2, 3 in the order
        /// received, selects the first row and recalculates the parent report's totals.
        /// </summary>
        internal override async Task LoadDgvWithFilter()
        {
            // A fresh token source replaces the shared one, so a cancel requested against an
            // earlier export or load does not stop this one.
            CancelTokenGlobal = new CancellationTokenSource();
            Int32 number = 1;

            List<DocumentMovent> ListDocument = await DataWithFilterAsync(Filter, ModeReportGeneration.summarized, ByWay.Document, true);
            // The counter is captured by the lambda and advances once per item; ToList forces the
            // projection immediately, so the numbers follow list order. A null result gives an
            // empty grid instead of an exception.
            DgvUtilityList = ListDocument != null ? ListDocument.Select(item => 
                { 
                    Entities.Domain.DocumentUtility move6 = item.ToDocumentUtility();
                    move6.Number = number++;
                    return move6;
                }).ToList() : new List<Entities.Domain.DocumentUtility>();
            // On an empty list FirstOrDefault gives null, so nothing is selected and totals are
            // computed over no rows.
            DgvUtilityCurrent = DgvUtilityList.FirstOrDefault();
            CalculateTotals(AsignBaseReport(), DgvUtilityList.Select(Document => Document));
        }

        /// <summary>
        /// Builds and saves a workbook from document movements in the layout chosen by
        /// export.ModeReport. Each layout sets its column count, the 1-based columns of the money
        /// block and the margin, the first data row and the flags for totals, borders and unit
        /// columns. It then fills rows into dataInArray and flushes full buffers to the current
        /// sheet. The last buffer is written after the switch, except for layouts that write their
        /// own ranges. Cancellation stops the loop, but whatever was already buffered is still
        /// written and saved.
        /// </summary>
        protected override void CreateExcel(String filename, FilterReport filter, Export export, List<Entities.Domain.DocumentMovent> list)
        {
            ModeReportGeneration typeReport = export.ModeReport;
            var BRVM = AsignBaseReport();
            Boolean RequireColPendingUnits = false;
            object[,] dataInArray = null;
            int i = 0;
            int countProgress = 0;
            Int32 number = 1;
            int columns = 1;
            int columnInitImport = 1;
            int columnFinImport = 1;
            int columnMargin = 1;
            int InitRowValues = 1;
            Boolean RequireTotals = true;
            Boolean RequireBorders = true;
            Boolean RequireColUnits = false;
            int IncrementColumnWidth_minColumn = 1;
            int IncrementColumnWidth_maxColumn = 1;
            int IncrementColumnWidth_increment = 1;
            // Column that gets a fixed width of 13 after AutoFit, usually the date column; -1
            // means no column is fixed.
            int columnCFPattern = -1;
            // The application, workbook and first sheet are held in members because the local
            // header functions and FillExcel work on them, and ws is replaced every time a new
            // sheet is added.
            this.app = new Excel.Application();
            this.wb = app.Workbooks.Add(Type.Missing);
            this.ws = (Excel.Worksheet)wb.Worksheets[1];
            // The wrappers are disposed in reverse order in the nested finally blocks, so the COM
            // objects are released even if filling or saving throws.
            ComWrapper<Excel.Application> applicationWrapper = new ComWrapper<Excel.Application>(app);
            try
            {
                ComWrapper<Excel.Workbook> workbookWrapper = new ComWrapper<Excel.Workbook>(wb);
                try
                {
                    ComWrapper<Excel.Worksheets> worksheetsWrapper = new ComWrapper<Excel.Worksheets>(wb);
                    try
                    {
                        switch (typeReport)
                        {
                            // Summarized layout: one row per document with 13 columns. The title
                            // block is above, headers are on row 7, data starts on row 8, and the
                            // money block runs from column 9 to 12 with the margin in column 13.
                            case ModeReportGeneration.summarized:
                                columnCFPattern = 4;
                                i = 0;
                                columns = 13;
                                columnInitImport = 9;
                                columnFinImport = 12;
                                columnMargin = 13;
                                InitRowValues = 8;
                                RequireTotals = true;
                                RequireBorders = true;
                                RequireColUnits = false;
                                IncrementColumnWidth_minColumn = 9;
                                IncrementColumnWidth_maxColumn = 13;
                                IncrementColumnWidth_increment = 1;
                                // Rows that fit on one sheet below the header block: 1000000 - 8 =
                                // 999992. The same arithmetic with a different first row is
                                // repeated in each layout.
                                int NumberLimit = 1000000 - InitRowValues;
                                // The buffer holds at most one sheet. For 500 items it is 500 by
                                // 13; for 1,500,000 items it is 999992 by 13 and is reallocated
                                // after the first sheet is written.
                                dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];
                                BRVM.VisibilityProgress = Visibility.Visible;
                                foreach (var item in list)
                                {
                                    // Breaking here keeps the rows already buffered, and the code
                                    // after the switch writes and saves them.
                                    if (CancelTokenGlobal.Token.IsCancellationRequested) break;
                                    // The buffer is full: write headers and data to the current
                                    // sheet, format it, then continue on a new sheet. The check
                                    // runs before the current item is written, so that item
                                    // becomes row 0 of the next buffer.
                                    if (i >= NumberLimit)
                                    {
                                        ExcelHeaderSummarized();
                                        FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, i, RequireTotals, RequireBorders, RequireColUnits, RequireColPendingUnits, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false, 0);
                                        ws.Columns.AutoFit();
                                        if (columnCFPattern > 0)
                                        {
                                            ws.Columns[columnCFPattern].ColumnWidth = 13;
                                        }
                                        UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                                        try
                                        {
                                            // SplitRow 7 freezes rows 1 to 7, keeping the title
                                            // block and column headers visible. Errors are
                                            // swallowed because the active window may not be
                                            // available, and the export goes on without frozen
                                            // panes.
                                            app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                                            app.Application.ActiveWindow.FreezePanes = true;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        // The new sheet is added after the last one and becomes
                                        // ws, so the headers, FillExcel and formatting calls that
                                        // follow act on it.
                                        ws = wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);
                                        // countProgress does not yet include the current item, so
                                        // the remainder counts it. With 1,500,000 items the second
                                        // buffer is 1,500,000 - 999992 = 500008 rows.
                                        Int32 CountRangeTry = list.Count - countProgress;
                                        if (CountRangeTry > 0)
                                        {
                                            dataInArray = new object[CountRangeTry < NumberLimit ? CountRangeTry : NumberLimit, columns];
                                            i = 0;
                                        }
                                    }
                                    // The sequence number keeps counting across sheets, so the
                                    // second sheet starts at 999993 and not at 1.
                                    dataInArray[i, 0] = String.Format("{0}", number);
                                    dataInArray[i, 1] = item.Serie ?? "";
                                    dataInArray[i, 2] = item.Invoice.ToString().NormaliceTextCodesForExcel();
                                    // Dates are written as a DATE formula built from the year,
                                    // month and day, so the sheet receives a real date regardless
                                    // of regional date formats.
                                    dataInArray[i, 3] = String.Format("=DATE({0:yyyy,MM,dd})", item.Date);
                                    dataInArray[i, 4] = item.CodeCustumer.NormaliceTextCodesForExcel();
                                    dataInArray[i, 5] = item.NameCustumer ?? "";
                                    dataInArray[i, 6] = item.CodeAgent.NormaliceTextCodesForExcel();
                                    dataInArray[i, 7] = item.NameAgent ?? "";
                                    dataInArray[i, 8] = String.Format("{0}", item.SalesAmount);
                                    dataInArray[i, 9] = String.Format("{0}", item.Discount);
                                    dataInArray[i, 10] = String.Format("{0}", item.AmountCost);
                                    dataInArray[i, 11] = String.Format("{0}", item.Utility);
                                    dataInArray[i, 12] = String.Format("{0}", item.Margin);
                                    i++;
                                    number++;
                                    countProgress++;
                                    BRVM.SetValueProgressNonConcurrent(countProgress, list.Count);
                                }
                                // The last sheet gets its headers here; its data is written by the
                                // shared FillExcel after the switch.
                                ExcelHeaderSummarized();
                                break;
                            // Detailed layout: a document header row followed by one row per
                            // product movement. There are 14 columns and two header rows (7 and
                            // 8), so data starts on row 9. Borders and totals are off, and the
                            // unit and pending-unit columns are on.
                            case ModeReportGeneration.Detailed:
                                columnCFPattern = 4;
                                i = 0;
                                columns = 14;
                                columnInitImport = 9;
                                columnFinImport = 12;
                                columnMargin = 13;
                                InitRowValues = 9;
                                RequireTotals = false;
                                RequireBorders = false;
                                RequireColUnits = true;
                                RequireColPendingUnits = true;
                                IncrementColumnWidth_minColumn = 8;
                                IncrementColumnWidth_maxColumn = 14;
                                IncrementColumnWidth_increment = 1;
                                NumberLimit = 1000000 - InitRowValues;
                                dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];
                                // lastMovent keeps a copy of a document header that must be
                                // repeated at the top of the next sheet. RangeMoventLast asks for
                                // a sheet break before the next item, so a document is not split
                                // across sheets when it would fit whole on a new one.
                                DocumentMovent lastMovent = null;
                                Boolean RangeMoventLast = false;
                                BRVM.VisibilityProgress = Visibility.Visible;
                                foreach (var item in list)
                                {
                                    if (CancelTokenGlobal.Token.IsCancellationRequested) break;
                                    // A break happens either because the buffer is full or because
                                    // the previous header asked for one.
                                    if (i >= NumberLimit || RangeMoventLast)
                                    {
                                        RangeMoventLast = false;
                                        ExcelHeaderDetailed();
                                        FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, i, RequireTotals, RequireBorders, RequireColUnits, RequireColPendingUnits, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false, 0);
                                        ws.Columns.AutoFit();
                                        if (columnCFPattern > 0)
                                        {
                                            ws.Columns[columnCFPattern].ColumnWidth = 13;
                                        }
                                        UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                                        try
                                        {
                                            app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                                            app.Application.ActiveWindow.FreezePanes = true;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        ws = wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);
                                        Int32 CountRangeTry = list.Count - countProgress;
                                        // A pending header is written again as row 0 of the new
                                        // sheet, so the movements that follow keep their document
                                        // context.
                                        if (lastMovent != null)
                                        {
                                            // One extra slot is reserved for the repeated header:
                                            // with 10 items left the new buffer has 11 rows, and i
                                            // ends at 1 after the header.
                                            CountRangeTry++;
                                            if (CountRangeTry > 0)
                                            {
                                                dataInArray = new object[CountRangeTry < NumberLimit ? CountRangeTry : NumberLimit, columns];
                                                i = 0;
                                            }
                                            dataInArray[i, 0] = String.Format("{0}", number);
                                            dataInArray[i, 1] = lastMovent.Serie ?? "";
                                            dataInArray[i, 2] = lastMovent.Invoice.ToString().NormaliceTextCodesForExcel();
                                            dataInArray[i, 3] = String.Format("=DATE({0:yyyy,MM,dd})", lastMovent.Date);
                                            dataInArray[i, 4] = lastMovent.CodeCustumer.NormaliceTextCodesForExcel();
                                            dataInArray[i, 5] = lastMovent.NameCustumer ?? "";
                                            dataInArray[i, 6] = lastMovent.CodeAgent.NormaliceTextCodesForExcel();
                                            dataInArray[i, 7] = lastMovent.NameAgent ?? "";
                                            number++;
                                            i++;
                                            lastMovent = null;
                                        }
                                        else if (CountRangeTry > 0)
                                        {
                                            dataInArray = new object[CountRangeTry < NumberLimit ? CountRangeTry : NumberLimit, columns];
                                            i = 0;
                                        }
                                    }
                                    // IdMovent 0 marks a document header row; any other value is a
                                    // product movement of the last header.
                                    if (item.IdMovent == 0)
                                    {
                                        // Counts the contiguous run of items from the current
                                        // position that share this document id, the header
                                        // included. It assumes each header is followed directly by
                                        // its movements.
                                        int con = list.Skip(countProgress).TakeWhile(x => item.IdDocument == x.IdDocument).Count();
                                        // The document is longer than a whole sheet, so it must be
                                        // split anyway. The header is written here and copied, and
                                        // it is written again with the same number on the next
                                        // sheet, where number is finally advanced.
                                        if (con > NumberLimit)
                                        {
                                            lastMovent = item.Clone() as DocumentMovent;
                                            dataInArray[i, 0] = String.Format("{0}", number);
                                            dataInArray[i, 1] = item.Serie ?? "";
                                            dataInArray[i, 2] = item.Invoice.ToString().NormaliceTextCodesForExcel();
                                            dataInArray[i, 3] = String.Format("=DATE({0:yyyy,MM,dd})", item.Date);
                                            dataInArray[i, 4] = item.CodeCustumer.NormaliceTextCodesForExcel();
                                            dataInArray[i, 5] = item.NameCustumer ?? "";
                                            dataInArray[i, 6] = item.CodeAgent.NormaliceTextCodesForExcel();
                                            dataInArray[i, 7] = item.NameAgent ?? "";
                                        }
                                        else if (con + i > NumberLimit) 
                                        {
                                            lastMovent = item.Clone() as DocumentMovent;
                                            RangeMoventLast = true;
                                            // The header takes no array row here, so the i++
                                            // below leaves i where it is.
                                            i--;
                                        }
                                        else
                                        {
                                            dataInArray[i, 0] = String.Format("{0}", number);
                                            dataInArray[i, 1] = item.Serie ?? "";
                                            dataInArray[i, 2] = item.Invoice.ToString().NormaliceTextCodesForExcel();
                                            dataInArray[i, 3] = String.Format("=DATE({0:yyyy,MM,dd})", item.Date);
                                            dataInArray[i, 4] = item.CodeCustumer.NormaliceTextCodesForExcel();
                                            dataInArray[i, 5] = item.NameCustumer ?? "";
                                            dataInArray[i, 6] = item.CodeAgent.NormaliceTextCodesForExcel();
                                            dataInArray[i, 7] = item.NameAgent ?? "";
                                            number++;
                                        }
                                    }
                                    else
                                    {
                                        dataInArray[i, 5] = item.CodeProduct.NormaliceTextCodesForExcel();
                                        dataInArray[i, 6] = item.NameProduct ?? "";
                                        dataInArray[i, 7] = String.Format("{0}", item.Units);
                                        dataInArray[i, 8] = String.Format("{0}", item.SalesAmount);
                                        dataInArray[i, 9] = String.Format("{0}", item.Discount);
                                        dataInArray[i, 10] = String.Format("{0}", item.AmountCost);
                                        dataInArray[i, 11] = String.Format("{0}", item.Utility);
                                        dataInArray[i, 12] = String.Format("{0}", item.Margin);
                                        dataInArray[i, 13] = String.Format("{0}", item.PendingUnits);
                                    }
                                    i++;
                                    countProgress++;
                                    BRVM.SetValueProgressNonConcurrent(countProgress, list.Count);
                                }
                                ExcelHeaderDetailed();
                                break;
                            // Document, customer, agent and product layout: one row per movement
                            // with 15 columns and no sequence column. The date moves to column 3,
                            // which gets the fixed width, and the money block shifts to columns 11
                            // to 14.
                            case ModeReportGeneration.DCAP:
                                columnCFPattern = 3;
                                i = 0;
                                columns = 15;
                                columnInitImport = 11;
                                columnFinImport = 14;
                                columnMargin = 15;
                                InitRowValues = 8;
                                RequireTotals = true;
                                RequireBorders = true;
                                RequireColUnits = true;
                                IncrementColumnWidth_minColumn = 10;
                                IncrementColumnWidth_maxColumn = 15;
                                IncrementColumnWidth_increment = 1;
                                NumberLimit = 1000000 - InitRowValues;
                                dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];
                                BRVM.VisibilityProgress = Visibility.Visible;
                                foreach (var item in list)
                                {
                                    if (CancelTokenGlobal.Token.IsCancellationRequested) break;
                                    if (i >= NumberLimit)
                                    {
                                        ExcelHeaderDCAP();
                                        FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, i, RequireTotals, RequireBorders, RequireColUnits, RequireColPendingUnits, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false, 0);
                                        ws.Columns.AutoFit();
                                        if (columnCFPattern > 0)
                                        {
                                            ws.Columns[columnCFPattern].ColumnWidth = 13;
                                        }
                                        UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                                        try
                                        {
                                            app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                                            app.Application.ActiveWindow.FreezePanes = true;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        ws = wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);
                                        Int32 CountRangeTry = list.Count - countProgress;
                                        if (CountRangeTry > 0)
                                        {
                                            dataInArray = new object[CountRangeTry < NumberLimit ? CountRangeTry : NumberLimit, columns];
                                            i = 0;
                                        }
                                    }
                                    // UnitsHidden is exported as the units column instead of
                                    // Units.
                                    dataInArray[i, 0] = item.Serie ?? "";
                                    dataInArray[i, 1] = item.Invoice.ToString().NormaliceTextCodesForExcel();
                                    dataInArray[i, 2] = String.Format("=DATE({0:yyyy,MM,dd})", item.Date);
                                    dataInArray[i, 3] = item.CodeCustumer.NormaliceTextCodesForExcel();
                                    dataInArray[i, 4] = item.NameCustumer ?? "";
                                    dataInArray[i, 5] = item.CodeAgent.NormaliceTextCodesForExcel();
                                    dataInArray[i, 6] = item.NameAgent ?? "";
                                    dataInArray[i, 7] = item.CodeProduct.NormaliceTextCodesForExcel();
                                    dataInArray[i, 8] = item.NameProduct ?? "";
                                    dataInArray[i, 9] = String.Format("{0}", item.UnitsHidden);
                                    dataInArray[i, 10] = String.Format("{0}", item.SalesAmount);
                                    dataInArray[i, 11] = String.Format("{0}", item.Discount);
                                    dataInArray[i, 12] = String.Format("{0}", item.AmountCost);
                                    dataInArray[i, 13] = String.Format("{0}", item.Utility);
                                    dataInArray[i, 14] = String.Format("{0}", item.Margin);
                                    i++;
                                    countProgress++;
                                    BRVM.SetValueProgressNonConcurrent(countProgress, list.Count);
                                }
                                ExcelHeaderDCAP();
                                break;
                            // Shipment layout: movements joined with their delivery address. This
                            // layout writes its ranges directly instead of calling FillExcel, and
                            // the total column is a formula.
                            case ModeReportGeneration.DocumentsProductShipment:
                                columnCFPattern = 1;
                                i = 0;
                                columns = 15;
                                columnInitImport = 11;
                                columnFinImport = 14;
                                columnMargin = 15;
                                InitRowValues = 8;
                                RequireTotals = true;
                                RequireBorders = true;
                                RequireColUnits = true;
                                IncrementColumnWidth_minColumn = 13;
                                IncrementColumnWidth_maxColumn = 15;
                                IncrementColumnWidth_increment = 1;
                                NumberLimit = 1000000 - InitRowValues;
                                // Addresses for all document ids are fetched in one call. It
                                // blocks the current thread until the repository task completes.
                                var listaddress = ((IAddressRepository)new AddressRepository()).GetAddress(list.Select(x => x.IdDocument).ToList()).GetAwaiter().GetResult();
                                // This is an inner join on document id and address catalogue id:
                                // movements without an address are left out, and a document with
                                // several addresses yields one row per address. The join is
                                // materialized here, and the buffer is sized from its row count.
                                var zAddress = list.Join(listaddress,
                            documentMovent => documentMovent.IdDocument,
                            address => address.IdCatalogue,
                            (documentMovent, address) => new
                    {
                        documentMovent.IdDocument,
                        address.IdCatalogue,
                        documentMovent.Date,
                        documentMovent.Serie,
                        documentMovent.Invoice,
                        documentMovent.CodeCustumer,
                        documentMovent.NameCustumer,
                        documentMovent.CodeAgent,
                        NameAgent = documentMovent.NameAgent,
                        address.DateDelivery,
                        address.Municipality,
                        address.State,
                        documentMovent.CodeProduct,
                        documentMovent.NameProduct,
                        documentMovent.UnitsHidden,
                        documentMovent.PriceProduct
                    }).ToList();
                                dataInArray = new object[zAddress.Count < NumberLimit ? zAddress.Count : NumberLimit, columns];
                                BRVM.VisibilityProgress = Visibility.Visible;
                                foreach (var item in zAddress)
                                {
                                    if (CancelTokenGlobal.Token.IsCancellationRequested) break;
                                    // Full buffer: write the 15 columns A to O of this sheet
                                    // directly. This mirrors the final write after the loop.
                                    if (i >= NumberLimit)
                                    {
                                        ExcelHeaderDocumentsProductShipment();
                                        // With i at 999992 and data from row 8, the range is
                                        // A8:O999999.
                                        Excel.Range filltable8020r = ws.Range[$"A{InitRowValues}:O{InitRowValues + i - 1}"];
                                        filltable8020r.Value = dataInArray;
                                        filltable8020r.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                                        // Quantity gets a plain number format and price and total
                                        // a currency format; both show negatives in red and in
                                        // parentheses.
                                        ws.Range[$"M{InitRowValues}:M{InitRowValues + i - 1}"].NumberFormat = "#,##0.00_);[Red](#,##0.00)";
                                        ws.Range[$"N{InitRowValues}:O{InitRowValues + i - 1}"].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                                        ws.Columns.AutoFit();
                                        if (columnCFPattern > 0)
                                        {
                                            ws.Columns[columnCFPattern].ColumnWidth = 13;
                                        }
                                        UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                                        try
                                        {
                                            app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                                            app.Application.ActiveWindow.FreezePanes = true;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        ws = wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);
                                        Int32 CountRangeTry = zAddress.Count - countProgress;
                                        if (CountRangeTry > 0)
                                        {
                                            dataInArray = new object[CountRangeTry < NumberLimit ? CountRangeTry : NumberLimit, columns];
                                            i = 0;
                                        }
                                    }
                                    // The shipment date and the delivery date are both written as
                                    // DATE formulas.
                                    dataInArray[i, 0] = $"=DATE({item.Date:yyyy,MM,dd})";
                                    dataInArray[i, 1] = item.Serie ?? "";
                                    dataInArray[i, 2] = item.Invoice.ToString().NormaliceTextCodesForExcel();
                                    dataInArray[i, 3] = item.CodeCustumer.NormaliceTextCodesForExcel();
                                    dataInArray[i, 4] = item.NameCustumer ?? "";
                                    dataInArray[i, 5] = item.CodeAgent.NormaliceTextCodesForExcel();
                                    dataInArray[i, 6] = item.NameAgent ?? "";
                                    dataInArray[i, 7] = $"=DATE({item.DateDelivery:yyyy,MM,dd})";
                                    dataInArray[i, 8] = item.Municipality ?? "";
                                    dataInArray[i, 9] = item.State ?? "";
                                    dataInArray[i, 10] = item.CodeProduct.NormaliceTextCodesForExcel();
                                    dataInArray[i, 11] = item.NameProduct ?? "";
                                    // Quantity and price are written as strings; the number
                                    // formats applied after the write act on the cells Excel
                                    // produces from them.
                                    dataInArray[i, 12] = $"{item.UnitsHidden}";
                                    dataInArray[i, 13] = $"{item.PriceProduct}";
                                    // Each total multiplies quantity by price on its own row. For
                                    // the first row, i is 0 and InitRowValues is 8, giving =M8*N8.
                                    // Because i restarts on every sheet, the references stay
                                    // correct after a break.
                                    dataInArray[i, 14] = $"=M{InitRowValues + i}*N{InitRowValues + i}";
                                    i++;
                                    countProgress++;
                                    BRVM.SetValueProgressNonConcurrent(countProgress, list.Count);
                                }
                                ExcelHeaderDocumentsProductShipment();
                                BRVM.IsIndeterminate = true;
                                // When no joined rows remain, the range write is skipped; the
                                // header is written either way.
                                if (i > 0)
                                {
                                    Excel.Range filltableShipment = ws.Range[$"A{InitRowValues}:O{InitRowValues + i - 1}"];
                                    filltableShipment.Value = dataInArray;
                                    filltableShipment.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                                    ws.Range[$"M{InitRowValues}:M{InitRowValues + i - 1}"].NumberFormat = "#,##0.00_);[Red](#,##0.00)";
                                    ws.Range[$"N{InitRowValues}:O{InitRowValues + i - 1}"].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                                }
                                break;
                            // These modes collect no rows in this view model.
                            case ModeReportGeneration.AgentProducts:
                                break;
                            case ModeReportGeneration.ADP:
                                break;
                            case ModeReportGeneration.CustomerProducts:
                                break;
                            case ModeReportGeneration.CDP:
                                break;
                            // Documents by concept: movements sorted by concept id and written as
                            // separate blocks on the sheet. Each block has a code line, a concept
                            // line, a title row, its rows and a gap. New sheets are started when a
                            // block would pass the row limit.
                            case ModeReportGeneration.DocumentsConcept:
                                {
                                    columnCFPattern = 4;
                                    ExcelHeaderDocumentsConcepts();
                                    i = 0;
                                    columns = 13;
                                    columnInitImport = 9;
                                    columnFinImport = 12;
                                    columnMargin = 13;
                                    // Row 10 is the first data row of a block; its code, concept
                                    // and title rows take rows 7, 8 and 9. Because blocks move
                                    // down the sheet, InitRowValues changes after each block.
                                    InitRowValues = 10;
                                    RequireTotals = true;
                                    RequireBorders = true;
                                    RequireColUnits = false;
                                    IncrementColumnWidth_minColumn = 9;
                                    IncrementColumnWidth_maxColumn = 13;
                                    IncrementColumnWidth_increment = 1;
                                    List<DocumentMovent> ListGroupConcept = new List<DocumentMovent>();
                                    DocumentMovent LastItem = null;
                                    NumberLimit = 1000000 - InitRowValues;
                                    Int32 LastId = -1;
                                    BRVM.VisibilityProgress = Visibility.Visible;
                                    // Grouping relies on the ordering: every change of concept id
                                    // closes the current group. LastId starts at -1 and the group
                                    // starts empty, so the first item falls to the final else and
                                    // opens the first group.
                                    foreach (var item in list.OrderBy(x => x.IdConceptDocument))
                                    {
                                        if (CancelTokenGlobal.Token.IsCancellationRequested) break;
                                        // Same concept as the open group: only the group grows,
                                        // and nothing is written yet.
                                        if (LastId == item.IdConceptDocument)
                                        {
                                            ListGroupConcept.Add(item);
                                            LastItem = item;

                                        }
                                        else if (ListGroupConcept.Count > 0)
                                        {
                                            // LastItem is set before the flush because
                                            // ExcelBodyDocumentsConcepts copies its concept id
                                            // into LastId. This is how LastId moves to the concept
                                            // of the item that opens the next group.
                                            LastItem = item;
                                            // The five extra rows are the code, concept and title
                                            // rows plus spacing. A group that cannot fit even on a
                                            // fresh sheet is cut: part goes on the current sheet,
                                            // the rest on a new one.
                                            if (ListGroupConcept.Count + 5 > NumberLimit)
                                            {
                                                List<DocumentMovent> listAdd = new List<DocumentMovent>();
                                                // Larger than a whole sheet: exactly NumberLimit
                                                // rows are written now.
                                                if (ListGroupConcept.Count > NumberLimit)
                                                {
                                                    listAdd.AddRange(ListGroupConcept);

                                                    ListGroupConcept = new List<DocumentMovent>(listAdd.Take(NumberLimit));

                                                    ExcelBodyDocumentsConcepts();

                                                    // The parameterless flush sets the group to null, so
                                                    // the leftover rows are restored here and then
                                                    // written on the new sheet with the new item.
                                                    ListGroupConcept = new List<DocumentMovent>(listAdd.Skip(NumberLimit));
                                                }
                                                else
                                                {
                                                    listAdd.AddRange(ListGroupConcept);

                                                    // Fits within one sheet's limit but not with its
                                                    // block rows: 6 rows fewer than the limit are
                                                    // written, leaving room for the block rows.
                                                    ListGroupConcept = new List<DocumentMovent>(listAdd.Take(NumberLimit - 6));

                                                    ExcelBodyDocumentsConcepts();

                                                    ListGroupConcept = new List<DocumentMovent>(listAdd.Skip(NumberLimit - 6));
                                                }

                                                ws.Columns.AutoFit();
                                                if (columnCFPattern > 0)
                                                {
                                                    ws.Columns[columnCFPattern].ColumnWidth = 13;
                                                }
                                                // The new sheet gets the title block and restarts at
                                                // row 10. The flush then writes the leftover rows
                                                // and starts a new group with the current item.
                                                ws = wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);
                                                ExcelHeaderDocumentsConcepts();
                                                InitRowValues = 10;
                                                ExcelBodyDocumentsConcepts(item);
                                            }
                                            else if (ListGroupConcept.Count + InitRowValues - 10 > NumberLimit)
                                            {
                                                ws.Columns.AutoFit();
                                                if (columnCFPattern > 0)
                                                {
                                                    ws.Columns[columnCFPattern].ColumnWidth = 13;
                                                }
                                                UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                                                ws = wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);
                                                ExcelHeaderDocumentsConcepts();
                                                InitRowValues = 10;
                                                ExcelBodyDocumentsConcepts(item);
                                            }
                                            else
                                            {
                                                ExcelBodyDocumentsConcepts(item);
                                            }
                                        }
                                        else 
                                        {
                                            LastId = item.IdConceptDocument;
                                            ListGroupConcept = null;
                                            dataInArray = null;
                                            ListGroupConcept = new List<DocumentMovent>() { item };
                                            LastItem = item;
                                        }
                                    }

                                    // Writes the pending group as a block at InitRowValues and
                                    // moves InitRowValues below it. When an item is passed, that
                                    // item opens the next group. It captures and changes the
                                    // loop's locals (LastId, ListGroupConcept, dataInArray,
                                    // InitRowValues, i, number, ws), so it only works inside this
                                    // case.
                                    void ExcelBodyDocumentsConcepts(DocumentMovent item = null)
                                    {
                                        LastId = LastItem.IdConceptDocument;
                                        // The code and concept labels come from the first movement
                                        // of the group; all its members share the concept id.
                                        ws.Range[$"A{InitRowValues - 3}"].Value = "Código: " + ListGroupConcept.First().CodeConcept;
                                        ws.Range[$"A{InitRowValues - 2}"].Value = "Concepto: " + ListGroupConcept.First().ConceptDocument;
                                        int rowTitles = InitRowValues - 1;
                                        String[] titles = { "#", "Serie", "Folio", "Fecha", "Código", "Razón Social", "Código", "Agente", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" };
                                        // Column letters come from adding the index to 'A', so the
                                        // 13 titles land in A to M. This works only while the
                                        // titles stay within 26 columns.
                                        for (int col = 0; col < titles.Length; col++)
                                        {
                                            ws.Range[$"{(char)('A' + col)}{rowTitles}"].Value = titles[col];
                                        }
                                        Excel.Range TitlesTable = ws.Range[$"A{rowTitles}:M{rowTitles}"];
                                        TitlesTable.Interior.Color = ColorTranslator.FromHtml("#343A89");
                                        TitlesTable.Font.Color = Color.White;
                                        // The buffer is sized to the group, not to a sheet, and
                                        // FillExcel receives its exact row count.
                                        dataInArray = new object[ListGroupConcept.Count, columns];
                                        int row = 0;
                                        foreach (DocumentMovent movent in ListGroupConcept)
                                        {
                                            dataInArray[row, 0] = String.Format("{0}", number);
                                            dataInArray[row, 1] = movent.Serie ?? "";
                                            dataInArray[row, 2] = movent.Invoice.ToString().NormaliceTextCodesForExcel();
                                            dataInArray[row, 3] = String.Format("=DATE({0:yyyy,MM,dd})", movent.Date);
                                            dataInArray[row, 4] = movent.CodeCustumer.NormaliceTextCodesForExcel();
                                            dataInArray[row, 5] = movent.NameCustumer ?? "";
                                            dataInArray[row, 6] = movent.CodeAgent.NormaliceTextCodesForExcel();
                                            dataInArray[row, 7] = movent.NameAgent ?? "";
                                            dataInArray[row, 8] = String.Format("{0}", movent.SalesAmount);
                                            dataInArray[row, 9] = String.Format("{0}", movent.Discount);
                                            dataInArray[row, 10] = String.Format("{0}", movent.AmountCost);
                                            dataInArray[row, 11] = String.Format("{0}", movent.Utility);
                                            dataInArray[row, 12] = String.Format("{0}", movent.Margin);
                                            // i serves both as the running row count and as the
                                            // progress value. number keeps counting across blocks
                                            // and sheets.
                                            i++;
                                            number++;
                                            row++;
                                            BRVM.SetValueProgressNonConcurrent(i, list.Count);
                                        }
                                        FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, dataInArray.GetLength(0), RequireTotals, RequireBorders, RequireColUnits, RequireColPendingUnits, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false, 0);
                                        // The next block starts five rows after the last data row.
                                        // A block of 3 rows at row 10 moves InitRowValues to 18,
                                        // so its code, concept and title rows fall on 15, 16 and
                                        // 17.
                                        InitRowValues = InitRowValues + ListGroupConcept.Count + 5;
                                        ListGroupConcept = null;
                                        dataInArray = null;
                                        // The item that ended the group opens the next one;
                                        // without an item the group stays null until reassigned.
                                        if (item != null)
                                        {
                                            ListGroupConcept = new List<DocumentMovent>() { item };
                                        }
                                    }

                                    // LastItem is null only when no item was read, on an empty
                                    // list or on a cancel before the first item. In that case
                                    // there is no group to flush.
                                    if (LastItem == null)
                                    {
                                        break;
                                    }
                                    // Flushes the group still open when the loop ends, including
                                    // after a cancel.
                                    ExcelBodyDocumentsConcepts();
                                    break;
                                }
                        }
                        BRVM.IsIndeterminate = true;
                        // The shipment and concept layouts have already written their data; all
                        // other modes flush their last buffer of i rows here.
                        switch (typeReport)
                        {
                            case ModeReportGeneration.DocumentsProductShipment:
                                break;
                            case ModeReportGeneration.DocumentsConcept:
                                break;
                            default:
                                FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, i, RequireTotals, RequireBorders, RequireColUnits, RequireColPendingUnits, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false, 0);
                                break;
                        }
                        // Final formatting of the last sheet. COM errors are ignored so the
                        // workbook is still saved.
                        try
                        {
                            ws.Columns.AutoFit();
                            if (columnCFPattern > 0)
                            {
                                ws.Columns[columnCFPattern].ColumnWidth = 13;
                            }
                            UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                        }
                        catch (COMException)
                        {
                        }
                        // Concept sheets are not frozen because their title rows move from block
                        // to block; at this point InitRowValues points below the last block.
                        if (typeReport != ModeReportGeneration.DocumentsConcept)
                        {
                            try
                            {
                                app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                                app.Application.ActiveWindow.FreezePanes = true;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Saves the workbook under filename and quits Excel before the wrappers
                        // are disposed.
                        InstanceHelper.SaveWorkbookAndQuitApplication(this.app, this.wb, filename);
                    }
                    finally
                    {
                        // Disposal runs innermost first: worksheets, then workbook, then
                        // application.
                        if (worksheetsWrapper != null)
                        {
                            worksheetsWrapper.Dispose();
                        }
                    }
                }
                finally
                {
                    if (workbookWrapper != null)
                    {
                        workbookWrapper.Dispose();
                    }
                }
            }
            finally
            {
                if (applicationWrapper != null)
                {
                    applicationWrapper.Dispose();
                }
            }

            void ExcelHeaderExport(String exportTitle)
            {
                String cliente = String.IsNullOrEmpty(filter.InitialCode) ? "(Todos)" : filter.InitialCode;
                ParamsHeaderExportWorksheet headerParams = new ParamsHeaderExportWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = 1,
                    LastColumn = 10,
                    SystemName = Tablero_Comercial.Domain.RuntimeEnvironment.SystemName,
                    SystemVersion = Tablero_Comercial.Domain.RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Tablero_Comercial.Properties.Settings.Default.CompanyName,
                    ExportTitle = exportTitle,
                    DescriptionLabel1 = String.Format("{0:dd/MM/yyyy} Al {1:dd/MM/yyyy}", filter.InitialDate, filter.FinalDate),
                    DescriptionLabel2 = "Documento Modelo: " + filter.ModelName + " Cliente: " + cliente
                };
                Headers.HeaderExportWorksheetBy(headerParams);
            }

            // Writes a header row of column titles at the given row and left column, with optional
            // AutoFilter, using the configured header colors.
            void ExcelHeaderColumns(object[] columnHeaders, uint headerRow, uint leftColumn, Boolean withAutoFilter)
            {
                ParamsHeaderColumnsWorksheet columnsParams = new ParamsHeaderColumnsWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = columnHeaders,
                    Row = headerRow,
                    LeftColumn = leftColumn,
                    IsWithAutoFilter = withAutoFilter,
                    InteriorCellColor = Tablero_Comercial.Domain.RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = Tablero_Comercial.Domain.RuntimeEnvironment.FontColorHeaders
                };
                Headers.HeaderColumnsWorksheetBy(columnsParams);
            }

            // Summary headers on row 7 from column A, with AutoFilter; data follows from row 8.
            void ExcelHeaderSummarized()
            {
                ExcelHeaderExport("Utilidad por Documento Reporte Resumido");
                ExcelHeaderColumns(new object[] { "#", "Serie", "Folio", "Fecha", "Código", "Razón Social", "Código", "Agente", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" }, 7, 1, true);
            }

            // Two header rows without AutoFilter: the document titles on row 7 and the product
            // subtitles on row 8 starting at column 6, above the columns that movement rows reuse
            // for product code, name and units.
            void ExcelHeaderDetailed()
            {
                ExcelHeaderExport("Utilidad por Documento Reporte Detallado");
                ExcelHeaderColumns(new object[] { "#", "Serie", "Folio", "Fecha", "Código", "Razón Social", "Código", "Agente", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen", "Unidades Pendientes" }, 7, 1, false);
                ExcelHeaderColumns(new object[] { "Código Producto", "Producto", "Unidades" }, 8, 6, false);
            }

            // Fifteen titles starting at column A, with AutoFilter; there is no sequence column in
            // this layout.
            void ExcelHeaderDCAP()
            {
                ExcelHeaderExport("Utilidad por Documento Reporte Documento - Cliente - Agente - Producto");
                ExcelHeaderColumns(new object[] { "Serie", "Folio", "Fecha", "Código", "Razón Social", "Código", "Agente", "Código", "Producto", "Unidades", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" }, 7, 1, true);
            }

            // Fifteen titles for the shipment layout, matching columns A to O written by the
            // direct range writes.
            void ExcelHeaderDocumentsProductShipment()
            {
                ExcelHeaderExport("Utilidad por Documento Reporte Documento - Producto - Envió");
                ExcelHeaderColumns(new object[] { "Fecha", "Serie", "Folio", "Código", "Cliente", "Código 2", "Agente", "Fecha Entrega", "Municipio", "Estado", "Código 3", "Producto", "Cantidad", "Precio", "Total" }, 7, 1, true);
            }

            // Only the title block: each concept block writes its own labels and titles.
            void ExcelHeaderDocumentsConcepts()
            {
                ExcelHeaderExport("Utilidad por Documento Reporte Documentos por concepto");
            }
        }

        /// <summary>
        /// 80/20 export of the grid rows. The Excel objects are created on the calling thread, the
        /// buffer loop and the save run in Task.Run, and the progress bar and wait cursor are
        /// restored at the end. Rows keep the Number already set on each item instead of being
        /// renumbered.
        /// </summary>
        protected override async Task CreateExcel(string filename, FilterReport filter, List<Entities.Domain.DocumentUtility> list)
        {
            var BRVM = AsignBaseReport();
            this.CancelTokenGlobal = new CancellationTokenSource();
            // The wait cursor is set before Excel starts and cleared only after the save
            // completes.
            Mouse.OverrideCursor = Cursors.Wait;
            this.app = new Excel.Application();
            this.wb = app.Workbooks.Add(Type.Missing);
            this.ws = (Excel.Worksheet)wb.Worksheets[1];
            Boolean excelClosed = false;
            try
            {
            var xlRange = this.ws.UsedRange;
            // The bar is indeterminate only while progress is switched on; the fill loop then
            // reports real values.
            BRVM.IsIndeterminate = true;
            await ShowProgress(true);
            BRVM.IsIndeterminate = false;
            Int32 i = 0;
            int columns = 13;
            int columnInitImport = 9;
            int columnFinImport = 12;
            int columnMargin = 13;
            int InitRowValues = 8;
            Boolean RequireTotals = true;
            Boolean RequireBorders = true;
            int IncrementColumnWidth_minColumn = 8;
            int IncrementColumnWidth_maxColumn = 13;
            int IncrementColumnWidth_increment = 1;
            // 1000000 - 8 = 999992 rows per sheet, as in the summarized layout.
            int NumberLimit = 1000000 - InitRowValues;
            var dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];
            int countProgress = 0;
            // The whole fill loop runs on a pool thread, including sheet breaks and header writes.
            await Task.Run(async () =>
            {
                await ShowProgress(true);
                foreach (var item in list)
                {
                    if (CancelTokenGlobal.Token.IsCancellationRequested) break;
                    if (i >= NumberLimit)
                    {
                        await ExcelHeader8020();
                        FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, i, RequireTotals, RequireBorders, false, false, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false, 0);
                        ws.Columns.AutoFit();
                        ws.Columns[4].ColumnWidth = 13;
                        UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                        try
                        {
                            app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                            app.Application.ActiveWindow.FreezePanes = true;
                        }
                        catch (Exception)
                        {
                        }
                        ws = wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);
                        xlRange = ws.UsedRange;
                        Int32 CountRangeTry = list.Count - countProgress;
                        if (CountRangeTry > 0)
                        {
                            dataInArray = new object[CountRangeTry < NumberLimit ? CountRangeTry : NumberLimit, columns];
                            i = 0;
                        }
                    }
                    // The grid's number is reused, so the sheet shows the same sequence as the
                    // 80/20 grid.
                    dataInArray[i, 0] = String.Format("{0}", item.Number);
                    dataInArray[i, 1] = item.Serie ?? "";
                    dataInArray[i, 2] = item.Invoice.ToString().NormaliceTextCodesForExcel();
                    dataInArray[i, 3] = String.Format("=DATE({0:yyyy,MM,dd})", item.Date);
                    dataInArray[i, 4] = item.CodeCustumer.NormaliceTextCodesForExcel();
                    dataInArray[i, 5] = item.NameCustumer ?? "";
                    dataInArray[i, 6] = item.CodeAgent.NormaliceTextCodesForExcel();
                    dataInArray[i, 7] = item.NameAgent ?? "";
                    dataInArray[i, 8] = String.Format("{0}", item.SalesAmount);
                    dataInArray[i, 9] = String.Format("{0}", item.Discount);
                    dataInArray[i, 10] = String.Format("{0}", item.AmountCost);
                    dataInArray[i, 11] = String.Format("{0}", item.Utility);
                    dataInArray[i, 12] = String.Format("{0}", item.Margin);
                    i++;
                    countProgress++;
                    // i restarts at 0 on every new sheet, so the reported value is relative to the
                    // current sheet.
                    await BRVM.SetValueProgress(list.Count, i);
                }
                await ExcelHeader8020();
            });
            BRVM.IsIndeterminate = true;
            // The final flush, formatting, activation of the first sheet, save, close and quit run
            // together on a pool thread. Any formatting error skips the rest of the formatting but
            // not the save.
            await Task.Run(() =>
            {
                FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, i, RequireTotals, RequireBorders, false, false, false, 0, 0, Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false, 0);
                try
                {
                    ws.Columns.AutoFit();
                    ws.Columns[4].ColumnWidth = 13;
                    UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment);
                    app.Application.ActiveWindow.SplitRow = InitRowValues - 1;
                    app.Application.ActiveWindow.FreezePanes = true;
                }
                catch (Exception)
                {
                }
                // Activating the first sheet before saving makes the file open on sheet 1 rather
                // than on the last sheet added.
                wb.Activate();
                ((Excel.Worksheet)wb.Worksheets[1]).Activate();
                wb.SaveAs(filename);
                wb.Close(true);
                app.Quit();
                excelClosed = true;
            });
            BRVM.IsIndeterminate = false;
            }
            finally
            {
                // If the export stopped early, the workbook is closed unsaved and Excel quits here.
                if (!excelClosed)
                {
                    try
                    {
                        wb.Close(false);
                        app.Quit();
                    }
                    catch (Exception)
                    {
                    }
                }
                // COM references are released only after Excel has quit; ws is the last sheet
                // assigned.
                await ShowProgress(false);
                Mouse.OverrideCursor = null;
                Marshal.ReleaseComObject(ws);
                Marshal.ReleaseComObject(wb);
                Marshal.ReleaseComObject(app);
            }

            // Shows or hides the progress bar synchronously and returns a completed task so the
            // callers can await it.
            Task ShowProgress(bool active)
            {
                if (active)
                {
                    BRVM.VisibilityProgress = Visibility.Visible;
                }
                else
                {
                    BRVM.VisibilityProgress = Visibility.Hidden;
                }
                return Task.CompletedTask;
            }

            // Writes the 80/20 title block and the 13 column titles on row 7 with AutoFilter; it
            // finishes synchronously.
            Task ExcelHeader8020()
            {
                String cliente = String.IsNullOrEmpty(filter.InitialCode) ? "(Todos)" : filter.InitialCode;
                ParamsHeaderExportWorksheet headerParams = new ParamsHeaderExportWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = 1,
                    LastColumn = 10,
                    SystemName = Tablero_Comercial.Domain.RuntimeEnvironment.SystemName,
                    SystemVersion = Tablero_Comercial.Domain.RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Tablero_Comercial.Properties.Settings.Default.CompanyName,
                    ExportTitle = "Reporte 8020 Utilidad por Documento",
                    DescriptionLabel1 = String.Format("{0:dd/MM/yyyy} Al {1:dd/MM/yyyy}", filter.InitialDate, filter.FinalDate),
                    DescriptionLabel2 = "Documento Modelo: " + filter.ModelName + " Cliente: " + cliente
                };
                Headers.HeaderExportWorksheetBy(headerParams);
                ParamsHeaderColumnsWorksheet columnsParams = new ParamsHeaderColumnsWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = new object[] { "#", "Serie", "Folio", "Fecha", "Código", "Razón Social", "Código", "Agente", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" },
                    Row = 7,
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = Tablero_Comercial.Domain.RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = Tablero_Comercial.Domain.RuntimeEnvironment.FontColorHeaders
                };
                Headers.HeaderColumnsWorksheetBy(columnsParams);
                return Task.CompletedTask;
            }
        }
    }
}
