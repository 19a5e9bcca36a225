/*
 * Loads pending-balance documents for a collection period and exports them to Excel through Office
 * automation. The constructor starts an asynchronous load that numbers each document, derives its
 * paid amount and fills the grid and three summary totals. The export command is enabled only with
 * permission, a non-empty grid and no export already running. It asks for a file and a mode, then
 * runs one of two generators on a background task. Both generators write the same heading block
 * through TitlesMain and report progress through the bound progress properties.
 * ExecuteExportCommand resets those properties when the export ends, whether it succeeded, failed
 * or was cancelled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.UI.Dialogs.SelectExport;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Documents.CollectionStatus
{
    internal class CollectionStatusViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared cancellation source; the initial load uses the instance created here, and every
        /// export replaces it with a fresh one before starting its generator task.
        /// </summary>
        CancellationTokenSource CancellationGlobalTokenSource = new CancellationTokenSource();
        /// <summary>
        /// True while an export runs; CanExportCommand reads it so the export command stays
        /// disabled until the finally block of ExecuteExportCommand clears it.
        /// </summary>
        private bool _isExecutingExportExcel;
        /// <summary>
        /// Read-only cut-off date, set only by the filter constructor; the parameterless
        /// constructor leaves it at DateTime's default value.
        /// </summary>
        private readonly DateTime CutOffDate;
        /// <summary>
        /// Export permission given at construction; when false, CanExportCommand returns false
        /// whatever the grid holds.
        /// </summary>
        public bool Permission_Excel { get; private set; }
        /// <summary>
        /// Documents shown in the grid and used as the source rows for both Excel exports.
        /// </summary>
        private List<PendingBalanceDocument> _dgvListOfDocuments;
        public List<PendingBalanceDocument> DgvListOfDocuments
        {
            get => _dgvListOfDocuments;
            set
            {
                _dgvListOfDocuments = value;
                OnPropertyChanged(nameof(DgvListOfDocuments));
            }
        }

        private DateTime _initialDate;
        public DateTime InitialDate
        {
            get => _initialDate;
            set
            {
                _initialDate = value;
                OnPropertyChanged(nameof(InitialDate));
            }
        }
        private DateTime _finalDate;
        public DateTime FinalDate
        {
            get => _finalDate;
            set
            {
                _finalDate = value;
                OnPropertyChanged(nameof(FinalDate));
            }
        }

        private Visibility _visibilityCancel = Visibility.Collapsed;
        public Visibility VisibilityCancel
        {
            get => _visibilityCancel;
            set
            {
                _visibilityCancel = value;
                OnPropertyChanged(nameof(VisibilityCancel));
            }
        }

        private double _total;
        public double Total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        private double _amountPay;
        public double AmountPay
        {
            get => _amountPay;
            set
            {
                _amountPay = value;
                OnPropertyChanged(nameof(AmountPay));
            }
        }

        private double _AmountPending;
        public double AmountPending
        {
            get => _AmountPending;
            set
            {
                _AmountPending = value;
                OnPropertyChanged(nameof(AmountPending));
            }
        }

        private Visibility _VisibilityProgress = Visibility.Collapsed;
        public Visibility VisibilityProgress
        {
            get => _VisibilityProgress;
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged(nameof(VisibilityProgress));
            }
        }


        private bool _IsIndeterminate;
        public bool IsIndeterminate
        {
            get => _IsIndeterminate;
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged(nameof(IsIndeterminate));
            }
        }
        /// <summary>
        /// Progress as a fraction from 0 to 1, since every producer below divides a count by its
        /// maximum and rounds to two decimals.
        /// </summary>
        private double _ValueProgress;
        public double ValueProgress
        {
            get => _ValueProgress;
            set
            {
                _ValueProgress = value;
                OnPropertyChanged(nameof(ValueProgress));
            }
        }

        /// <summary>
        /// Text naming the current export stage, such as title insertion or data processing;
        /// emptied again when an export ends.
        /// </summary>
        private string _descriptionLabelProgress;

        public string DescriptionLabelProgress
        {
            get => _descriptionLabelProgress;
            set
            {
                _descriptionLabelProgress = value;
                OnPropertyChanged(nameof(DescriptionLabelProgress));
            }
        }

        /// <summary>
        /// Repository instance owned by this view model and used only by the initial load.
        /// </summary>
        readonly IDocumentRepository _documentRepository = new DocumentRepository();
        /// <summary>
        /// Async void loader: progress is shown as indeterminate while the repository query runs,
        /// then the documents are numbered and totalled in one pass before the grid and totals are
        /// published together.
        /// </summary>
        private async void LoadInitialResources(FilterCollectionIndicator filter)
        {
            IsIndeterminate = true;
            VisibilityProgress = Visibility.Visible;
            // The query observes the token of the source created at field initialisation; a later
            // export swaps that source and does not affect this call.
            List<PendingBalanceDocument> listOfDocuments = await _documentRepository.GetDocumentsCollectionPeriod(filter, CancellationGlobalTokenSource.Token);
            double total = 0;
            double amountPay = 0;
            double amountPending = 0;
            // Row numbers start at 1 and follow the order the repository returned, so three
            // documents get 1, 2 and 3.
            int number = 1;
            listOfDocuments.ForEach(x =>
            {
                x.Number = number++;
                // Runs before Payment is derived, so Payment and the three totals use whatever
                // amounts this call leaves on the document.
                x.ModifyImportsIfRequireAlterCurrency();
                // Paid amount is derived, not stored: a TOTAL of 1000 with 250 outstanding gives a
                // Payment of 750.
                x.Payment = x.TOTAL - x.Outstanding;
                total += x.TOTAL;
                amountPay += x.Payment;
                amountPending += x.Outstanding;
            });
            // Totals are assigned only after the loop, so the bound summary raises one change
            // notification per value instead of one per document.
            Total = total;
            AmountPay = amountPay;
            AmountPending = amountPending;
            DgvListOfDocuments = listOfDocuments;
            VisibilityProgress = Visibility.Collapsed;
            IsIndeterminate = false;
        }

        public ICommand CancelCommand { get; set; }
        public ICommand ExportCommand { get; set; }
        /// <summary>
        /// Parameterless constructor only wires the export command; CancelCommand is not assigned
        /// in this constructor.
        /// </summary>
        public CollectionStatusViewModel()
        {
            ExportCommand = new ViewModelCommand(ExecuteExportCommand, CanExportCommand);
        }
        /// <summary>
        /// Chains to the parameterless constructor so ExportCommand exists before loading starts;
        /// the load is not awaited, so this constructor returns while the documents are still being
        /// fetched.
        /// </summary>
        internal CollectionStatusViewModel(FilterCollectionIndicator filter, bool permission_Excel) : this()
        {
            Permission_Excel = permission_Excel;
            InitialDate = filter.InitialDate;
            FinalDate = filter.FinalDate;
            CutOffDate = filter.CutOffDate;
            LoadInitialResources(filter);
        }
        /// <summary>
        /// Enables export only with Excel permission, at least one loaded document and no export in
        /// progress; while the grid is still null the null-conditional check yields false.
        /// </summary>
        private bool CanExportCommand(object obj)
        {
            if (Permission_Excel)
            {
                return DgvListOfDocuments?.Any() == true && !_isExecutingExportExcel;
            }
            return false;
        }
        /// <summary>
        /// Async void handler for the export command: it prepares the folder, shows the export
        /// dialog, clears any existing target file, runs the chosen generator and offers to open
        /// the result.
        /// </summary>
        private async void ExecuteExportCommand(object obj)
        {
            _isExecutingExportExcel = true;
            // Forces WPF to re-query CanExecute at once so the export button turns disabled while
            // the flag is set.
            CommandManager.InvalidateRequerySuggested();
            // A fresh source per export, so cancellation of an earlier operation does not prevent
            // this one from starting.
            CancellationGlobalTokenSource = new CancellationTokenSource();
            try
            {
                // The reports folder lives under the configured company route and is created on
                // demand before the dialog opens.
                string directoryTablero = Properties.Settings.Default.CompanyRoute + @"\Reportes Tablero";
                if (!Directory.Exists(directoryTablero))
                {
                    Directory.CreateDirectory(directoryTablero);
                }
                // The dialog gets the two export modes, each carrying a ModeExport value as Id, a
                // file description and a short name, together with the period dates.
                DialogSelectExportView exportView = new DialogSelectExportView(Domain.RuntimeEnvironment.GetValidWindowForOwner<Main.MainView>(), new List<Entities.Domain.Export>
                {
                    new Entities.Domain.Export {
                        Id = (int)SelectExport.ModeExport.Detailed,
                        Description = "EstatusDeCobranza_Detallado",
                        NameReportShort = "Reporte Detallado"
                    },
                    new Entities.Domain.Export {
                        Id = (int)SelectExport.ModeExport.GroupedByCustomer,
                        Description = "EstatusDeCobranza_AgrupadoPorCliente",
                        NameReportShort = "Reporte Agrupado Por Cliente"
                    }
                }, InitialDate, FinalDate);
                // ShowDialog returns a nullable bool; the export runs only when the dialog closes
                // with true.
                if (exportView.ShowDialog().Value)
                {
                    // An existing file with the chosen name must be removed before SaveAs; when
                    // ArchivoAbierto reports it as open, the user is told and the export stops
                    // without deleting it.
                    if (File.Exists(exportView.FileName))
                    {
                        if (ArchivoAbierto(new FileInfo(exportView.FileName)))
                        {
                            MessageBox.Show("No se puede generar Documento Excel de exportación de Detalle de Documento, el Archivo se encuentra Abierto y no puede ser remplazado", "Excel Detalle", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        File.Delete(exportView.FileName);
                    }
                    Mouse.OverrideCursor = Cursors.Wait;
                    VisibilityProgress = Visibility.Visible;
                    IsIndeterminate = true;

                    // The selected export's Id is cast back to ModeExport to choose the generator;
                    // any other value falls through and produces no file.
                    switch ((SelectExport.ModeExport)exportView.SelectModeExport.Id)
                    {
                        case SelectExport.ModeExport.Detailed:
                            // Both generators get the current dates, cut-off date and grid list; a
                            // true result means the workbook was saved and closed, so it can be
                            // opened.
                            if (await GenerateExcelDetail(exportView.FileName, CancellationGlobalTokenSource, InitialDate, FinalDate, CutOffDate, DgvListOfDocuments))
                            {
                                if (MessageBox.Show("¿Deseas abrir el archivo?", "Abrir excel", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    // Opens the saved workbook with the program associated with
                                    // the file type.
                                    Process.Start(exportView.FileName);
                                }
                            }
                            break;
                        case SelectExport.ModeExport.GroupedByCustomer:
                            if (await GenerateExcelByCustomer(exportView.FileName, CancellationGlobalTokenSource, InitialDate, FinalDate, CutOffDate, DgvListOfDocuments))
                            {
                                if (MessageBox.Show("¿Deseas abrir el archivo?", "Abrir excel", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    Process.Start(exportView.FileName);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception ex)
            {
                // Exceptions returned by a generator through Task.FromException reach here when
                // awaited; the raw message is always shown first.
                MessageBox.Show(ex.Message);
                // Logging and the second error dialog are skipped when the export's token was
                // already cancelled.
                if (!CancellationGlobalTokenSource.Token.IsCancellationRequested)
                {
                    Configuracion.GuardarError("TrowIn: CollectionStatusViewModel.ExecuteExportCommand\tErrorMessage:" + ex.Message);
                    MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo", "Error en generación de excel", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                // Runs on every exit path, including the early return for an open file, so the
                // progress bar, cursor and busy flag never stay set.
                VisibilityProgress = Visibility.Collapsed;
                IsIndeterminate = false;
                ValueProgress = 0;
                DescriptionLabelProgress = "";
                Mouse.OverrideCursor = null;
                _isExecutingExportExcel = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }


        /// <summary>
        /// Builds the detailed report on a thread-pool task: one sheet row per document in grid
        /// order, written in a single array assignment, followed by a totals row and currency
        /// formatting.
        /// </summary>
        private Task<bool> GenerateExcelDetail(string filename, CancellationTokenSource cancellationTokenSource, DateTime initialDate, DateTime finalDate, DateTime cutoffDate, List<PendingBalanceDocument> listOfDocuments)
        {
            // The lambda returns a Task<bool>, so Task.Run unwraps it; a result from
            // Task.FromException then surfaces as a faulted task to the awaiting caller.
            return Task.Run(() =>
            {
                Microsoft.Office.Interop.Excel.Application excelApp = null;
                Workbook wb = null;
                Worksheet ws = null;
                try
                {
                    if (IsIndeterminate)
                    {
                        IsIndeterminate = true;
                    }
                    ValueProgress = 0;
                    DescriptionLabelProgress = "Iniciando instancia de Excel";
                    VisibilityProgress = Visibility.Visible;
                    // Starts a new Excel instance; the workbook and its first sheet are kept in
                    // locals so the finally block can release each COM reference.
                    excelApp = new Microsoft.Office.Interop.Excel.Application();
                    wb = excelApp.Workbooks.Add();
                    ws = wb.Worksheets[1];

                    DescriptionLabelProgress = "Insertando Títulos";

                    // TitlesMain fills the heading rows and returns where data starts plus the
                    // column layout; with the current header list that is row 8, 13 columns, and
                    // amount columns 11 to 13 (K to M).
                    var infoMain = TitlesMain(ws, initialDate, finalDate, cutoffDate);
                    int rowStart = infoMain.RowStart,
                        Columns = infoMain.Columns,
                        ColumnLeftImports = infoMain.ColumnLeftImports,
                        ColumnRightImports = infoMain.ColumnRightImports;

                    // One array row per document and one element per sheet column, so the whole
                    // block is sent to Excel in one COM call instead of cell by cell.
                    dynamic[,] values = new dynamic[listOfDocuments.Count, Columns];
                    int index = 0;
                    Action<PendingBalanceDocument, int> ProcessBuyAdd = null;
                    Action<int, int> SetTotal = null;
                    ProcessBuyAdd = (item, i) =>
                    {
                        // Column A stays empty and is later narrowed to width 1 as a left margin.
                        values[i, 0] = "";
                        values[i, 1] = item.Number;
                        values[i, 2] = item.CodeCustomer.NormaliceTextCodesForExcel();
                        values[i, 3] = item.NameCustomer;
                        values[i, 4] = item.CodeAgent.NormaliceTextCodesForExcel();
                        values[i, 5] = item.NameAgent;
                        // Dates are written as DATE formulas built from comma-separated year,
                        // month and day, so Excel stores real date values rather than text.
                        values[i, 6] = "=DATE(" + item.Date.ToString("yyyy,MM,dd") + ")";
                        values[i, 7] = item.Serie;
                        values[i, 8] = item.Invoice;
                        values[i, 9] = "=DATE(" + item.ExpirationDate.ToString("yyyy,MM,dd") + ")";
                        values[i, 10] = item.TOTAL;
                        values[i, 11] = item.Payment;
                        values[i, 12] = item.Outstanding;
                    };
                    // Writes the totals row one empty row below the last document: "Totales" in
                    // the column before the amounts, SUM formulas under the amounts, and borders
                    // and bold from that label to the last column.
                    SetTotal = (int RowfirstItem, int RowlastItem) =>
                    {
                        // With data in rows 8 to 10 the label goes to J12, since ColumnLeftImports
                        // - 1 is 10, column J.
                        Range RangeTotalTitle = ws.Range[UtilitiesForExcel.GetExcelColumnName(ColumnLeftImports - 1) + (RowlastItem + 2)];
                        if (RangeTotalTitle != null)
                        {
                            RangeTotalTitle.Value = "Totales";
                            Marshal.ReleaseComObject(RangeTotalTitle);
                        }
                        // The same formula text is assigned to the whole K:M range; its column
                        // letter is relative and its rows absolute, so each cell sums its own
                        // column, for example =SUM(K$8:K$10) in K12.
                        Range RangeTotalSum = ws.Range[UtilitiesForExcel.GetExcelColumnName(ColumnLeftImports) + (RowlastItem + 2) + ":" + UtilitiesForExcel.GetExcelColumnName(ColumnRightImports) + (RowlastItem + 2)];
                        if (RangeTotalSum != null)
                        {
                            string LetterColImport = UtilitiesForExcel.GetExcelColumnName(ColumnLeftImports);
                            RangeTotalSum.Value = "=SUM(" + LetterColImport + "$" + RowfirstItem + ":" + LetterColImport + "$" + RowlastItem + ")";
                            Marshal.ReleaseComObject(RangeTotalSum);
                        }

                        Range RangetRow = ws.Range[UtilitiesForExcel.GetExcelColumnName(ColumnLeftImports - 1) + (RowlastItem + 2) + ":" + UtilitiesForExcel.GetExcelColumnName(Columns) + (RowlastItem + 2)];
                        if (RangetRow != null)
                        {
                            RangetRow.Borders.LineStyle = XlLineStyle.xlContinuous;
                            RangetRow.Font.Bold = true;
                            Marshal.ReleaseComObject(RangetRow);
                        }
                    };

                    // The data loop has a known length, so the bar switches to determinate here
                    // and back to indeterminate for the formatting stage.
                    IsIndeterminate = false;
                    DescriptionLabelProgress = "Procesando Datos";

                    foreach (PendingBalanceDocument itemSorted in listOfDocuments)
                    {
                        ProcessBuyAdd(itemSorted, index);
                        index++;
                        // Progress is rounded to two decimals, so the dispatcher is called only
                        // when the rounded value changes, at most about a hundred times whatever
                        // the document count.
                        double valueprogress = Math.Round(index / (double)listOfDocuments.Count, 2, MidpointRounding.AwayFromZero);
                        if (ValueProgress != valueprogress)
                        {
                            // This loop runs on a thread-pool thread; the progress update is
                            // marshalled to the UI dispatcher and waited for.
                            System.Windows.Application.Current.Dispatcher.Invoke(() => ValueProgress = valueprogress);
                        }
                    }

                    IsIndeterminate = true;
                    DescriptionLabelProgress = "Aplicando Formatos Globales";

                    // With no documents the array has zero rows, so no totals, data or number
                    // format are written and the sheet keeps only the headings.
                    if (values.GetLength(0) > 0)
                    {

                        // First and last data rows: for three documents starting at row 8 this is
                        // SetTotal(8, 10).
                        SetTotal(rowStart, (rowStart + values.GetLength(0) - 1));

                        // The target range spans column A to the last column and exactly as many
                        // rows as the array, matching its shape for one assignment.
                        Range RangeResultValue = ws.Range["A" + rowStart + ":" + UtilitiesForExcel.GetExcelColumnName(Columns) + (rowStart + values.GetLength(0) - 1)];
                        if (RangeResultValue != null)
                        {
                            RangeResultValue.Value = values;
                            RangeResultValue.Borders.LineStyle = XlLineStyle.xlContinuous;
                            Marshal.ReleaseComObject(RangeResultValue);
                        }

                        // Currency format covers the amount columns from the first data row
                        // through the totals row, rowStart + count + 1; for three documents that
                        // is K8:M12.
                        Range RangeFormatNumbers = ws.Range[UtilitiesForExcel.GetExcelColumnName(ColumnLeftImports) + rowStart + ":" + UtilitiesForExcel.GetExcelColumnName(ColumnRightImports) + (rowStart + values.GetLength(0) + 1)];
                        if (RangeFormatNumbers != null)
                        {
                            RangeFormatNumbers.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                            Marshal.ReleaseComObject(RangeFormatNumbers);
                        }
                    }
                    // Drops the array reference so the filled buffer can be collected before the
                    // final layout steps.
                    values = null;

                    DescriptionLabelProgress = "Ajustes finales";
                    // Layout steps are optional: a COMException here is swallowed and the workbook
                    // is still saved.
                    try
                    {
                        ws.Columns.AutoFit();
                        ws.Activate();
                        // Narrowing column A runs after AutoFit so the auto-fit does not widen it
                        // again.
                        ws.Columns[1, Type.Missing].ColumnWidth = 1;
                        // Called after AutoFit, so the width change it applies to the last columns
                        // is not replaced by the auto-fit.
                        UtilitiesForExcel.IncrementColumnWidth(ref ws, Columns, Columns - 2, 2);
                        ws.Application.ActiveWindow.DisplayGridlines = false;
                        // Activate has made this sheet the active window's sheet; splitting at
                        // rowStart - 1, which is row 7, and freezing keeps the headings and column
                        // titles in view while scrolling.
                        ws.Application.ActiveWindow.SplitRow = rowStart - 1;
                        ws.Application.ActiveWindow.FreezePanes = true;
                    }
                    catch (COMException)
                    {
                    }
                    // Saves to the path chosen in the dialog; any existing file was deleted
                    // beforehand by ExecuteExportCommand.
                    wb.SaveAs(filename, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    wb.Close(true);
                    excelApp.Quit();

                    // A completed true result tells the caller the file exists and can be offered
                    // for opening.
                    return Task.FromResult(true);
                }
                catch (Exception ex)
                {
                    // On failure the workbook is closed without saving and Excel is asked to quit,
                    // each attempt ignoring COM errors so the original exception is the one
                    // returned.
                    try { wb?.Close(false); } catch (COMException) { }
                    try { excelApp?.Quit(); } catch (COMException) { }
                    return Task.FromException<bool>(ex);
                }
                finally
                {
                    // References are released sheet, then workbook, then application, on both the
                    // success and the failure path.
                    if (ws != null)
                    {
                        Marshal.ReleaseComObject(ws);
                    }
                    if (wb != null)
                    {
                        Marshal.ReleaseComObject(wb);
                    }
                    if (excelApp != null)
                    {
                        Marshal.ReleaseComObject(excelApp);
                    }
                }
            }, cancellationTokenSource?.Token ?? new CancellationTokenSource().Token /* Permite un Nullable*/);
        }

        /// <summary>
        /// Builds the grouped report: documents are grouped by customer id, each group gets code
        /// and name rows, its documents, a blank row and a totals row; all rows are collected first
        /// and written in one call.
        /// </summary>
        private Task<bool> GenerateExcelByCustomer(string filename, CancellationTokenSource cancellationTokenSource, DateTime initialDate, DateTime finalDate, DateTime cutoffDate, List<PendingBalanceDocument> listOfDocuments)
        {
            return Task.Run(() =>
            {
                Microsoft.Office.Interop.Excel.Application excelApp = null;
                Workbook wb = null;
                Worksheet ws = null;
                try
                {
                    if (IsIndeterminate)
                    {
                        IsIndeterminate = true;
                    }
                    ValueProgress = 0;
                    VisibilityProgress = Visibility.Visible;
                    DescriptionLabelProgress = "Iniciando instancia de Excel";
                    excelApp = new Microsoft.Office.Interop.Excel.Application();
                    wb = excelApp.Workbooks.Add();
                    ws = wb.Worksheets[1];

                    DescriptionLabelProgress = "Insertando Títulos";

                    var infoMain = TitlesMain(ws, initialDate, finalDate, cutoffDate);
                    int
                        rowStart = infoMain.RowStart,
                        Columns = infoMain.Columns,
                        ColumnLeftImports = infoMain.ColumnLeftImports,
                        ColumnRightImports = infoMain.ColumnRightImports;


                    // Produces one data row with the same thirteen-column layout as the detailed
                    // report, starting with the empty margin cell.
                    Func<PendingBalanceDocument, List<dynamic>> ProcessAdd = (item) =>
                    {
                        return new List<dynamic> {  "",
                            item.Number,
                            item.CodeCustomer.NormaliceTextCodesForExcel(),
                            item.NameCustomer,
                            item.CodeAgent.NormaliceTextCodesForExcel(),
                            item.NameAgent,
                            "=DATE(" + item.Date.ToString("yyyy,MM,dd") + ")",
                            item.Serie,
                            item.Invoice,
                            "=DATE(" + item.ExpirationDate.ToString("yyyy,MM,dd") + ")",
                            item.TOTAL,
                            item.Payment,
                            item.Outstanding};
                    };

                    // GroupBy keeps groups in the order each customer id first appears and
                    // documents in their original order within each group.
                    var resultGrouped = listOfDocuments.GroupBy(itemSingle => itemSingle.IdCustomer);
                    int positionSelectLoop = rowStart;
                    int counterItems = 0;

                    IsIndeterminate = false;
                    DescriptionLabelProgress = "Procesando Datos";

                    // Row ranges of each group's documents and the rows of each group's totals,
                    // collected so the styling passes can address them later.
                    List<(int init, int end)> ListRedifRows = new List<(int init, int end)>();
                    List<int> LisResultRows = new List<int>();
                    // Rows can have different lengths: header rows hold one cell and totals rows
                    // fourteen.
                    List<List<dynamic>> Rows = new List<List<dynamic>>();
                    foreach (var groupByCustomer in resultGrouped)
                    {
                        int counterByCustomer = 1;
                        // Code and name shown in a group's header rows come from its first
                        // document.
                        PendingBalanceDocument itemSingle = groupByCustomer.First();

                        // positionSelectLoop tracks the sheet row each entry will occupy; with
                        // rowStart 8 the first group's code row is 8 and its name row is 9.
                        Rows.Add(new List<dynamic> { "Código: " + itemSingle.CodeCustomer.Trim() });
                        positionSelectLoop++;

                        Rows.Add(new List<dynamic> { "Nombre: " + itemSingle.NameCustomer.Trim() });
                        positionSelectLoop++;

                        // First document row of the group, used as the start of its SUM ranges and
                        // of its bordered block.
                        int posRediff = positionSelectLoop;

                        foreach (PendingBalanceDocument item in groupByCustomer)
                        {
                            // Number is swapped for a counter that restarts at 1 per customer
                            // while the row is built, then restored so the grid keeps its overall
                            // numbering.
                            int Number = item.Number;
                            item.Number = counterByCustomer++;
                            Rows.Add(ProcessAdd(item));
                            item.Number = Number;
                            positionSelectLoop++;
                            counterItems++;
                            double valueprogress = Math.Round(counterItems / (double)listOfDocuments.Count, 2, MidpointRounding.AwayFromZero);
                            if (ValueProgress != valueprogress)
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(() => ValueProgress = valueprogress);
                            }
                        }
                        // For a first group with two documents this records rows 10 to 11; the
                        // blank row then takes 12 and the totals row 13, and the next group starts
                        // at 14.
                        ListRedifRows.Add((posRediff, positionSelectLoop - 1));
                        Rows.Add(new List<dynamic> { "" });
                        positionSelectLoop++;
                        // Nine empty cells put "Totales" in the tenth column, J, the column just
                        // before the amounts.
                        List<dynamic> ResultRow = new List<dynamic> { "", "", "", "", "", "", "", "", "", "Totales" };
                        for (int c = ColumnLeftImports; c <= ColumnRightImports; c++)
                        {
                            string letterCol = UtilitiesForExcel.GetExcelColumnName(c);
                            // Each amount column gets a SUM over the group's documents, ending at
                            // positionSelectLoop - 2 to skip the blank row; in the example above
                            // that is =SUM(K10:K11).
                            ResultRow.Add("=SUM(" + letterCol + posRediff + ":" + letterCol + (positionSelectLoop - 2) + ")");
                        }
                        Rows.Add(ResultRow);
                        // Position is recorded before the increment, so it is the sheet row of the
                        // totals just added.
                        LisResultRows.Add(positionSelectLoop);
                        positionSelectLoop++;
                    }
                    IsIndeterminate = true;
                    DescriptionLabelProgress = "Insertando Datos";
                    // Writes every collected row starting at rowStart; the recorded row positions
                    // rely on this call placing the list's entries on consecutive rows.
                    UtilitiesForExcel.InsertData(Rows, ws, rowStart);

                    string letterColLeftTotal = UtilitiesForExcel.GetExcelColumnName(ColumnLeftImports - 1);
                    string letterColRightTotal = UtilitiesForExcel.GetExcelColumnName(Columns);

                    // Parallel options for the styling helper; its token comes from the export's
                    // source, or from a fresh uncancelled source when none is given.
                    ParallelOptions settingsParallel = UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor();
                    settingsParallel.CancellationToken = cancellationTokenSource?.Token ?? new CancellationTokenSource().Token /* Permite un Nullable*/;

                    DescriptionLabelProgress = "Aplicando estilos a totales";
                    IsIndeterminate = false;
                    // Applies borders and bold to each totals row from the label column to the
                    // last column, building the address from the row number, for example J13:M13.
                    new UtilitiesForExcel().ApplicationStyleExcelByCoordinates<int>(RowTotal => $"{letterColLeftTotal}{RowTotal}:{letterColRightTotal}{RowTotal}",
                        "Estilo de totales en Estatus de cobranza", settingsParallel, LisResultRows,
                        range =>
                        {
                            range.Borders.LineStyle = XlLineStyle.xlContinuous;
                            range.Font.Bold = true;
                        }, (countProgressStyle1, MaxValueStyle1) =>
                        {
                            // Reported count and maximum are turned into a two-decimal fraction
                            // and stored only when it changes.
                            double valueprogress = Math.Round(countProgressStyle1 / MaxValueStyle1, 2, MidpointRounding.AwayFromZero);
                            if (ValueProgress != valueprogress)
                            {
                                ValueProgress = valueprogress;
                            }
                        }, 0, LisResultRows.Count, ws, null, null);

                    DescriptionLabelProgress = "Aplicando estilos a datos";
                    // Borders each group's document block from column B to the last column, such
                    // as B10:M11; this call also passes two key selectors, block size and first
                    // row, where the totals pass passes null.
                    new UtilitiesForExcel().ApplicationStyleExcelByCoordinates<(int init, int end)>(x => $"B{x.init}:{letterColRightTotal}{x.end}",
                    "Estilo de datos en Estatus de cobranza", settingsParallel, ListRedifRows, range =>
                    {
                        range.Borders.LineStyle = XlLineStyle.xlContinuous;
                    }, (countProgressStyle2, MaxValueStyle2) =>
                    {
                        double valueprogress = Math.Round(countProgressStyle2 / MaxValueStyle2, 2, MidpointRounding.AwayFromZero);
                        if (ValueProgress != valueprogress)
                        {
                            ValueProgress = valueprogress;
                        }
                    }, 0, ListRedifRows.Count, ws, OrBy => OrBy.end - OrBy.init, ThBy => ThBy.init);
                    IsIndeterminate = true;

                    try
                    {
                        DescriptionLabelProgress = "Aplicando Formatos Globales";
                        if (Rows.Count > 0)
                        {
                            // Currency format runs from the first data row through the last
                            // written row, covering every document and totals row.
                            Range RangeFormatNumbers = ws.Range[UtilitiesForExcel.GetExcelColumnName(ColumnLeftImports) + rowStart + ":" + UtilitiesForExcel.GetExcelColumnName(ColumnRightImports) + (rowStart + Rows.Count - 1)];
                            if (RangeFormatNumbers != null)
                            {
                                RangeFormatNumbers.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                                Marshal.ReleaseComObject(RangeFormatNumbers);
                            }
                        }

                        DescriptionLabelProgress = "Ajustes finales";
                        ws.Columns.AutoFit();
                        ws.Activate();
                        ws.Columns[1, Type.Missing].ColumnWidth = 1;
                        UtilitiesForExcel.IncrementColumnWidth(ref ws, Columns, Columns - 2, 2);
                        ws.Application.ActiveWindow.DisplayGridlines = false;
                        ws.Application.ActiveWindow.SplitRow = rowStart - 1;
                        ws.Application.ActiveWindow.FreezePanes = true;
                    }
                    catch (COMException)
                    {
                    }
                    // Saved, closed and quit in the same order as the detailed export; layout
                    // failures above do not prevent saving.
                    wb.SaveAs(filename, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    wb.Close(true);
                    excelApp.Quit();

                    // True signals the caller that the grouped workbook was written.
                    return Task.FromResult(true);
                }
                catch (Exception ex)
                {
                    try { wb?.Close(false); } catch (COMException) { }
                    try { excelApp?.Quit(); } catch (COMException) { }
                    return Task.FromException<bool>(ex);
                }
                finally
                {
                    if (ws != null)
                    {
                        Marshal.ReleaseComObject(ws);
                    }
                    if (wb != null)
                    {
                        Marshal.ReleaseComObject(wb);
                    }
                    if (excelApp != null)
                    {
                        Marshal.ReleaseComObject(excelApp);
                    }
                }
            }, cancellationTokenSource?.Token ?? new CancellationTokenSource().Token /* Permite un Nullable*/);
        }

        /// <summary>
        /// Writes the shared heading block and column titles and returns the first data row and
        /// column layout; both generators depend on these numbers matching the header list.
        /// </summary>
        private (int RowStart, int Columns, int ColumnLeftImports, int ColumnRightImports) TitlesMain(Worksheet worksheet, DateTime initialDate, DateTime finalDate, DateTime cutoffDate)
        {
            // Eleven headers up to "Total" make ColumnLeftImports 11, so "Total" is the first
            // amount column, K.
            List<dynamic> HeadColumnsTab = new List<dynamic> { "", "#", "Código", "Cliente", "Código", "Agente", "Fecha", "Serie", "Folio", "Fecha Vencimiento", "Total" };
            int ColumnLeftImports = HeadColumnsTab.Count;
            HeadColumnsTab.Add("Importe Abono");
            HeadColumnsTab.Add("Pendiente");
            // After the two added headers, ColumnRightImports and Columns are both 13, so amounts
            // span K to M and the sheet ends at M.
            int ColumnRightImports = HeadColumnsTab.Count;
            int Columns = HeadColumnsTab.Count;

            // Heading layout: row 1 version title and date, row 2 company name, row 3 subtitle,
            // row 4 period dates, row 5 report form and document state.
            int currentrow = 1;
            string finalcolumntitle = UtilitiesForExcel.GetExcelColumnName(Columns);
            // Only cell A1 is addressed, so Merge has nothing to join and the text stays
            // left-aligned in A1.
            Range rangeTitle = worksheet.Range[string.Format("A{0}", (currentrow))];
            if (rangeTitle != null)
            {
                rangeTitle.Merge();
                rangeTitle.Value = "Tablero Comercial v" + Domain.RuntimeEnvironment.Version;
                rangeTitle.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                rangeTitle.Font.Bold = true;
                Marshal.ReleaseComObject(rangeTitle);
            }
            // Today's date goes to the last header column of row 1, written as a DATE formula so
            // Excel treats it as a date.
            Range rangeTitleDate = worksheet.Range[string.Format("{0}{1}", finalcolumntitle, currentrow)];
            if (rangeTitleDate != null)
            {
                rangeTitleDate.Value = string.Format("=DATE({0:yyyy,MM,dd})", DateTime.Now);
                rangeTitleDate.Font.Bold = true;
                Marshal.ReleaseComObject(rangeTitleDate);
            }

            currentrow++;
            // Rows 2 to 5 are each merged across A to the last column so their centred text spans
            // the table width.
            Range rangeBusinessTitle = worksheet.Range[string.Format("A{0}:{1}{2}", (currentrow), finalcolumntitle, currentrow)];
            if (rangeBusinessTitle != null)
            {
                rangeBusinessTitle.Merge();
                rangeBusinessTitle.Value = Properties.Settings.Default.CompanyName ;
                Marshal.ReleaseComObject(rangeBusinessTitle);
            }

            currentrow++;
            Range rangeBusinessSubTitle = worksheet.Range[string.Format("A{0}:{1}{2}", (currentrow), finalcolumntitle, currentrow)];
            if (rangeBusinessSubTitle != null)
            {
                rangeBusinessSubTitle.Merge();
                rangeBusinessSubTitle.Value = "Estatus de cobranza";
                Marshal.ReleaseComObject(rangeBusinessSubTitle);
            }

            currentrow++;
            Range rangeInfoDateRanges = worksheet.Range[string.Format("A{0}:{1}{2}", (currentrow), finalcolumntitle, currentrow)];
            if (rangeInfoDateRanges != null)
            {
                rangeInfoDateRanges.Merge();
                rangeInfoDateRanges.Value = string.Format("Fecha Inicial: {0: dd/MM/yyyy} Fecha Final: {1: dd/MM/yyyy} Fecha de Corte: {2:dd/MM/yyyy}", initialDate, finalDate, cutoffDate);
                Marshal.ReleaseComObject(rangeInfoDateRanges);
            }
            currentrow++;
            Range rangeInfo = worksheet.Range[string.Format("A{0}:{1}{2}", (currentrow), finalcolumntitle, currentrow)];
            if (rangeInfo != null)
            {
                rangeInfo.Merge();
                // Document state text depends only on the dates: a cut-off on or before the
                // initial date selects the not-overdue wording, a later cut-off the overdue
                // wording.
                rangeInfo.Value = "Forma: Detallado, Estado de documentos: " + (cutoffDate <= initialDate ? "Documentos no vencidos" : "Documentos vencidos");
                Marshal.ReleaseComObject(rangeInfo);
            }
            // Centres and bolds rows 2 through the current row together after they are filled.
            Range rangeMain = worksheet.Range[string.Format("A2:{0}{1}", (finalcolumntitle), currentrow)];
            if (rangeMain != null)
            {
                rangeMain.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                rangeMain.Font.Bold = true;
                Marshal.ReleaseComObject(rangeMain);
            }

            //Cabecera tabla:
            currentrow += 2;
            // Column titles are written as a one-row array on row 7, two rows below the last
            // heading row.
            object[,] Values = new object[1, Columns];
            for (int c = 0; c < Columns; c++)
            {
                Values[0, c] = HeadColumnsTab[c];
            }
            Range rangeResultHeadTitle = worksheet.Range[string.Format("A{0}:{1}{2}", (currentrow), UtilitiesForExcel.GetExcelColumnName(Values.GetLength(1)), currentrow)];
            if (rangeResultHeadTitle != null)
            {
                // Title row gets a dark fill with white bold centred text.
                rangeResultHeadTitle.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#343A89");
                rangeResultHeadTitle.Font.Color = System.Drawing.Color.White;
                rangeResultHeadTitle.Value = Values;
                rangeResultHeadTitle.Font.Bold = true;
                rangeResultHeadTitle.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                // Turns on Excel's AutoFilter for the title row so each column can be filtered in
                // the sheet.
                rangeResultHeadTitle.AutoFilter(1, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, true);
                Marshal.ReleaseComObject(rangeResultHeadTitle);
            }
            currentrow++;
            // Returns the row after the titles, row 8 with this layout, as the first data row for
            // the callers.
            return (currentrow, Columns, ColumnLeftImports, ColumnRightImports);
        }
    }
}
