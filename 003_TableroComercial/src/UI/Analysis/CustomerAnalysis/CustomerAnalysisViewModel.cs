/*
 * Backs the general customer analysis screen. Calculate reads, for the customers of a code range
 * (optionally inactive ones, optionally narrowed by customer classifiers), the payment analysis
 * stored in BI_AnalisCliente_CSI and numbers the rows. Export writes those rows to a workbook
 * through Excel interop. The group analysis opens the assistance dialog over the listed customers,
 * which recomputes and stores their analysis, and then the list is read again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Microsoft.Win32;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.Properties;
using Tablero_Comercial.UI.Analysis.CustomerAnalysisGroup;
using Tablero_Comercial.UI.Components.ActionCancelButtons;
using Tablero_Comercial.UI.Components.ProgressBarWithDescriptionLabel;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Dialogs.SelectSorter;
using Tablero_Comercial.UI.Main;
using Excel = Microsoft.Office.Interop.Excel;
using Marshal = System.Runtime.InteropServices.Marshal;

namespace Tablero_Comercial.UI.Analysis.CustomerAnalysis
{
    /// <summary>
    /// ViewModel del análisis general de clientes (report 19).
    /// </summary>
    internal class CustomerAnalysisViewModel : ViewModelBase
    {
        #region Attributes
        /// <summary>
        /// One repository instance serves every calculation; GetCustomerAnalysis runs on a worker
        /// thread inside ExecuteCalculateCommand.
        /// </summary>
        private readonly IAnalisClienteRepository _analisClienteRepository = new AnalisClienteRepository();

        /// <summary>
        /// These two flags make calculate and export exclusive: every CanExecute in this class
        /// checks both, each run sets its flag before its first await and clears it in finally, and
        /// CommandManager.InvalidateRequerySuggested is called each time so the buttons refresh.
        /// </summary>
        private bool _executingCalculate;
        private bool _executingExport;
        /// <summary>
        /// Filter of the last calculation that ended well; the export header reads it, and it is
        /// cleared when a calculation fails or is discarded.
        /// </summary>
        private FilterCustomer _lastFilterCustomer;

        /// <summary>
        /// Rows of the last calculation, numbered from 1; null before the first run and after a
        /// failed or cancelled one, which disables export and group analysis.
        /// </summary>
        private List<Entities.Domain.CustomerAnalysis> _customers;
        private Entities.Domain.CustomerAnalysis _customerSelected;
        private bool _isCheckedIncludeInactive;
        /// <summary>
        /// Created in the field initializer because the constructor starts loading classifiers on
        /// it before any binding could replace it.
        /// </summary>
        private UseClassifiers _useClassifiersContext = new UseClassifiers();
        private SearchAproximationViewModel _searchAproxContext;
        /// <summary>
        /// One progress bar is shared by calculate and export; each resets it in its own finally
        /// block.
        /// </summary>
        private ProgressBarWithDescriptionLabelViewModel _progressBarContext = new ProgressBarWithDescriptionLabelViewModel();
        private ActionCancelButtonsViewModel _calculateCancelContext;
        private ActionCancelButtonsViewModel _exportCancelContext;
        #endregion

        #region Properties
        public List<Entities.Domain.CustomerAnalysis> Customers { get => _customers; set { _customers = value; OnPropertyChanged(); } }
        public Entities.Domain.CustomerAnalysis CustomerSelected { get => _customerSelected; set { _customerSelected = value; OnPropertyChanged(); } }
        public bool IsCheckedIncludeInactive { get => _isCheckedIncludeInactive; set { _isCheckedIncludeInactive = value; OnPropertyChanged(); } }
        public UseClassifiers UseClassifiersContext { get => _useClassifiersContext; set { _useClassifiersContext = value; OnPropertyChanged(); } }
        public SearchAproximationViewModel SearchAproxContext { get => _searchAproxContext; set { _searchAproxContext = value; OnPropertyChanged(); } }
        public ProgressBarWithDescriptionLabelViewModel ProgressBarContext { get => _progressBarContext; set { _progressBarContext = value; OnPropertyChanged(); } }
        public ActionCancelButtonsViewModel CalculateCancelContext { get => _calculateCancelContext; set { _calculateCancelContext = value; OnPropertyChanged(); } }
        public ActionCancelButtonsViewModel ExportCancelContext { get => _exportCancelContext; set { _exportCancelContext = value; OnPropertyChanged(); } }

        /// <summary>
        /// Opens the customer classifier selector; disabled until the classifiers have loaded.
        /// </summary>
        public ICommand ClassifiersCommand { get; }
        /// <summary>
        /// Opens the group assistance dialog that analyses and saves every listed customer.
        /// </summary>
        public ICommand GroupAnalysisCommand { get; }
        #endregion

        #region Constructor
        public CustomerAnalysisViewModel()
        {
            // Supplies the initial and final customer of the range; calculate validates it and
            // then reads SearchSelectInitial and SearchSelectFinal.
            SearchAproxContext = new SearchAproximationViewModel(new CustumerRepository(), null, TypeCustomerProvider.Custumer);
            // Each button pair owns a token source, and each run replaces it, so a cancel pressed
            // during an earlier run does not cancel the next one.
            CalculateCancelContext = new ActionCancelButtonsViewModel
            {
                CancelGlobalTokenSource = new CancellationTokenSource(),
                LeyendButtonAction = "Consultar",
                LeyendButtonCancel = "Cancelar"
            };
            ExportCancelContext = new ActionCancelButtonsViewModel
            {
                CancelGlobalTokenSource = new CancellationTokenSource(),
                LeyendButtonAction = "Exportar Excel",
                LeyendButtonCancel = "Cancelar"
            };

            // Calculate and export are set as the ActionCommand of their button contexts, so the
            // views bind them through those contexts.
            ClassifiersCommand = new ViewModelCommand(ExecuteClassifiersCommand, CanClassifiersCommand);
            GroupAnalysisCommand = new ViewModelCommand(ExecuteGroupAnalysisCommand, CanGroupAnalysisCommand);
            CalculateCancelContext.ActionCommand = new ViewModelCommand(ExecuteCalculateCommand, CanCalculateCommand);
            ExportCancelContext.ActionCommand = new ViewModelCommand(ExecuteExportCommand, CanExportCommand);

            // Last step, so the commands and contexts above already exist when the classifier load
            // completes.
            LoadInitialResources();
        }

        /// <summary>
        /// Not awaited by the constructor: until the customer classifiers are loaded the
        /// classifier and calculate commands stay disabled.
        /// </summary>
        private async void LoadInitialResources() => await UseClassifiersContext.InitialicedClassificationCustomer();
        #endregion

        #region Commands
        /// <summary>
        /// True only when the classifier array exists and none of its slots is null; one null slot,
        /// or a null context or classification, gives false.
        /// </summary>
        private bool IsClassificationLoaded => UseClassifiersContext?.ClassificationCustomer?.ArrayOfClassifier?.All(x => x != null) == true;

        private bool CanClassifiersCommand(object obj)
            => Authorization.A_CustomerAnalysis?.Access == true && IsClassificationLoaded && !_executingCalculate && !_executingExport;

        /// <summary>
        /// The dialog is owned by the main window; the chosen classification replaces the current
        /// one only when the dialog returns true, so cancelling keeps the previous choice.
        /// </summary>
        private void ExecuteClassifiersCommand(object obj)
        {
            SelectSorterView sorterView = new SelectSorterView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), UseClassifiersContext.ClassificationCustomer);
            if (sorterView.ShowDialog() == true)
                UseClassifiersContext.ClassificationCustomer = sorterView.ClassificationResponse;
        }

        /// <summary>
        /// Same conditions as the classifier command: access right, loaded classifiers and no run
        /// in progress.
        /// </summary>
        private bool CanCalculateCommand(object obj)
            => Authorization.A_CustomerAnalysis?.Access == true && IsClassificationLoaded && !_executingCalculate && !_executingExport;

        /// <summary>
        /// Validates the customer range, reads the stored analysis on a worker thread and numbers
        /// the rows 1, 2, 3… in the order the repository returns them.
        /// </summary>
        private async void ExecuteCalculateCommand(object obj)
        {
            // Records that an error message was already shown, so finally does not add the
            // empty-result warning to it.
            bool isThrowEx = false;
            try
            {
                // Set before the first await so a second click is refused while this run is
                // pending.
                _executingCalculate = true;
                CommandManager.InvalidateRequerySuggested();
                Mouse.OverrideCursor = Cursors.Wait;
                CalculateCancelContext.CancelGlobalTokenSource = new CancellationTokenSource();

                // Runs before the codes are read so the range check sees the elements that remain
                // selected after validation.
                await SearchAproxContext.ValidateOrReplaceWithValidElement();
                // An invalid range returns at once: the previous list and filter stay as they
                // were, and finally still restores the cursor and the buttons.
                if (!IsValidRangeCode(SearchAproxContext.SearchSelectInitial?.Code, SearchAproxContext.SearchSelectFinal?.Code, "Clientes"))
                    return;

                // The old rows are dropped before querying, so the grid empties and export and
                // group analysis are disabled while the query runs.
                Customers = null;
                CustomerSelected = null;
                ProgressBarContext.IsIndeterminate = true;
                ProgressBarContext.VisibilityProgress = Visibility.Visible;
                ProgressBarContext.DescriptionLabelProgress = "Consultando Repositorio";
                CalculateCancelContext.VisibilityCancel = Visibility.Visible;

                // Built only after the range check, which lets the code read both selections
                // without null checks.
                var filter = new FilterCustomer
                {
                    InitialCode = SearchAproxContext.SearchSelectInitial.Code,
                    FinalCode = SearchAproxContext.SearchSelectFinal.Code,
                    IncludeInactive = IsCheckedIncludeInactive,
                    ClassificationCustomer = Classification.ConvertToListArrayFromArrayClassfier(UseClassifiersContext.ClassificationCustomer.ArrayOfClassifier, true)
                };
                // The token only stops the task from starting; if it is already cancelled,
                // Task.Run throws TaskCanceledException, which the catch treats as a silent
                // cancel.
                var list = await Task.Run(() => _analisClienteRepository.GetCustomerAnalysis(filter), CalculateCancelContext.CancelGlobalTokenSource.Token);

                // The query cannot be stopped once sent; a cancel pressed meanwhile discards its
                // rows.
                if (CalculateCancelContext.CancelGlobalTokenSource.IsCancellationRequested)
                    throw new TaskCanceledException();

                // Numbers follow repository order: three rows get 1, 2 and 3; a null list leaves
                // Customers null.
                int number = 1;
                list?.ForEach(x => x.Number = number++);
                Customers = list;
                CustomerSelected = list?.FirstOrDefault();
                // Stored only after success, so export and the empty-result warning refer to a
                // completed calculation.
                _lastFilterCustomer = filter;
            }
            catch (Exception ex)
            {
                // Any failure or cancel leaves no partial state: list, selection and last filter
                // are all cleared.
                _lastFilterCustomer = null;
                Customers = null;
                CustomerSelected = null;
                // TaskCanceledException derives from OperationCanceledException, so both the
                // pre-start cancel and the discarded result end silently.
                if (ex is not OperationCanceledException)
                {
                    isThrowEx = true;
                    MessageBox.Show(ex.Message + "\nVuelva a Calcular Reporte", "Se ha producido una excepción", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Logged after the message box, with the class and method name, through
                    // Configuracion.GuardarError.
                    Configuracion.GuardarError($"TrowIn: {GetType().Name}.ExecuteCalculateCommand\tErrorMessage:{ex.Message}");
                }
            }
            finally
            {
                // Warns only after a completed run with no rows, for example an empty or null
                // result; early returns with no previous filter, cancels and errors all skip it
                // because the filter is null or isThrowEx is set.
                if (!isThrowEx && _lastFilterCustomer != null && Customers?.Any() != true)
                    MessageBox.Show("La generación del reporte no contiene resultados", "Resultado Vacío", MessageBoxButton.OK, MessageBoxImage.Warning);
                _executingCalculate = false;
                Mouse.OverrideCursor = null;
                ProgressBarContext.VisibilityProgress = Visibility.Collapsed;
                ProgressBarContext.IsIndeterminate = false;
                ProgressBarContext.DescriptionLabelProgress = "";
                CalculateCancelContext.VisibilityCancel = Visibility.Collapsed;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Besides the Excel right, export needs rows and the filter of a completed calculation,
        /// because the workbook header is built from that filter.
        /// </summary>
        private bool CanExportCommand(object obj)
            => Authorization.A_CustomerAnalysis?.Excel == true && Customers?.Any() == true && _lastFilterCustomer != null && !_executingCalculate && !_executingExport;

        private async void ExecuteExportCommand(object obj)
        {
            try
            {
                // Set first so calculate and a second export stay disabled while the save dialog
                // is open.
                _executingExport = true;
                CommandManager.InvalidateRequerySuggested();
                ExportCancelContext.CancelGlobalTokenSource = new CancellationTokenSource();
                ExportCancelContext.VisibilityCancel = Visibility.Visible;

                // Default folder below the company route, created on first use so the dialog can
                // open in it.
                string path = Settings.Default.CompanyRoute + @"\Reportes Tablero";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                // The default file name carries a timestamp down to the second, so repeated
                // exports do not propose the same name.
                var dialogSave = new SaveFileDialog
                {
                    InitialDirectory = path,
                    DefaultExt = ".xlsx",
                    Filter = "Libros de Excel (.xlsx)|*.xlsx",
                    FileName = $"Reporte_Analisis_De_Clientes_Generado_{DateTime.Now:dd-MM-yyyy-HH-mm-ss}"
                };
                // Closing the dialog without a file returns; finally still clears the flag and the
                // cancel button.
                if (dialogSave.ShowDialog() != true)
                    return;

                // An existing file is checked with ArchivoAbierto; if that reports it, export
                // stops with a message; otherwise it is deleted before Excel saves to that path.
                if (File.Exists(dialogSave.FileName))
                {
                    if (ArchivoAbierto(new FileInfo(dialogSave.FileName)))
                    {
                        MessageBox.Show("No se puede generar documento Excel de exportación, el archivo se encuentra abierto y no puede ser remplazado", "Excel", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    File.Delete(dialogSave.FileName);
                }

                // The wait cursor is set only after the dialogs, so the user does not see it while
                // choosing a file.
                Mouse.OverrideCursor = Cursors.Wait;
                // A fault inside CreateExcel is rethrown by this await and reaches the catch
                // below; the open prompt appears only when the task returns true.
                if (await CreateExcel(dialogSave.FileName, Customers, _lastFilterCustomer, ExportCancelContext.CancelGlobalTokenSource)
                    && MessageBoxResult.Yes == MessageBox.Show("¿Deseas abrir el archivo?", "Abrir excel", MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    // The workbook path is passed to Process.Start.
                    Process.Start(dialogSave.FileName);
                }
            }
            catch (Exception ex)
            {
                // Only TaskCanceledException is silent here, which is what CreateExcel's task
                // gives when cancelled before starting.
                if (ex is not TaskCanceledException)
                {
                    MessageBox.Show(ex.Message + "\nVuelva a Exportar Reporte", "Se ha producido una excepción", MessageBoxButton.OK, MessageBoxImage.Error);
                    Configuracion.GuardarError($"TrowIn: {GetType().Name}.ExecuteExportCommand\tErrorMessage:{ex.Message}");
                }
            }
            finally
            {
                // ValueProgress is reset as well, since export, unlike calculate, fills the bar
                // with per-row progress.
                _executingExport = false;
                Mouse.OverrideCursor = null;
                ProgressBarContext.VisibilityProgress = Visibility.Collapsed;
                ProgressBarContext.IsIndeterminate = false;
                ProgressBarContext.ValueProgress = 0;
                ProgressBarContext.DescriptionLabelProgress = "";
                ExportCancelContext.VisibilityCancel = Visibility.Collapsed;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Needs the global right 10 (process customer analysis) and a listed group of customers.
        /// </summary>
        private bool CanGroupAnalysisCommand(object obj)
            => RuntimeEnvironment.ProcessCustomerAnalysisAccess && Customers?.Any() == true && !_executingCalculate && !_executingExport;

        /// <summary>
        /// After the dialog saved the new analysis, the list is read again with the current
        /// filter so it shows the stored values.
        /// </summary>
        private void ExecuteGroupAnalysisCommand(object obj)
        {
            // The dialog receives the rows currently listed, not a fresh query, and is owned by
            // the main window.
            var dialog = new CustomerAnalysisGroupAssistanceDialogView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), Customers);
            // The refresh goes through the calculate command, so it reads the range and
            // classifiers now on screen, which can differ from the last calculated filter, and
            // does nothing if calculate cannot run.
            if (dialog.ShowDialog() == true && CalculateCancelContext.ActionCommand.CanExecute(null))
                CalculateCancelContext.ActionCommand.Execute(null);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Writes the report header, one row per customer from row 8 (dates as =DATE formulas so
        /// Excel keeps real dates), a SUBTOTAL row under the amount columns, then saves and quits
        /// Excel. A cancel before the work starts ends the task cancelled.
        /// </summary>
        internal Task<bool> CreateExcel(string filename, List<Entities.Domain.CustomerAnalysis> list, FilterCustomer filter, CancellationTokenSource cancellationTokenSource)
        {
            // The lambda returns a Task<bool>, so Task.Run unwraps it: the result completes with
            // true or faults with the caught exception.
            return Task.Run(() =>
            {
                // Declared outside the try so finally can release whichever COM objects were
                // created before a failure.
                Excel.Application excelApp = null;
                Excel.Workbook workbook = null;
                Excel.Worksheet worksheet = null;
                try
                {
                    ProgressBarContext.IsIndeterminate = true;
                    ProgressBarContext.DescriptionLabelProgress = "Inicializando Instancia de Excel";
                    ProgressBarContext.VisibilityProgress = Visibility.Visible;
                    // Starts an Excel instance, which the success and failure paths both quit.
                    excelApp = new Excel.Application();
                    workbook = excelApp.Workbooks.Add();
                    // Excel collections are 1-based: index 1 is the first sheet of the new
                    // workbook.
                    worksheet = (Excel.Worksheet)workbook.Worksheets[1];

                    object[] columnHeaders =
                    {
                        "#", "Código", "Razón Social", "Días de Crédito", "Límite de Crédito", "CP Cliente",
                        "Ventas Totales", "Pago a Tiempo", "Días Pago a Tiempo", "Pago Moratorio", "Días Pago Moratorio",
                        "Analizar Desde", "Última Actualización"
                    };
                    // Rows 1 to 6 hold the title block, row 7 the column titles and row 8 the
                    // first customer.
                    const int rowForData = 8;
                    Headers.HeaderExportWorksheetBy(new ParamsHeaderExportWorksheet
                    {
                        Workbook = workbook,
                        Worksheet = worksheet,
                        FirstColumn = 1,
                        LastColumn = (uint)columnHeaders.Length,
                        SystemName = RuntimeEnvironment.SystemName,
                        SystemVersion = RuntimeEnvironment.Version,
                        DTGeneration = DateTime.Now,
                        Company = Settings.Default.CompanyName,
                        ExportTitle = "Análisis General de Clientes",
                        DescriptionLabel1 = $"Cliente Inicial: {filter.InitialCode} a Cliente Final: {filter.FinalCode}",
                        DescriptionLabel2 = filter.IncludeInactive ? "Incluye Inactivos" : "No Incluye Inactivos"
                    });
                    // Column titles go in the row just above the data, with an autofilter over
                    // them.
                    Headers.HeaderColumnsWorksheetBy(new ParamsHeaderColumnsWorksheet
                    {
                        Workbook = workbook,
                        Worksheet = worksheet,
                        ColumnHeaders = columnHeaders,
                        Row = rowForData - 1,
                        LeftColumn = 1,
                        IsWithAutoFilter = true,
                        InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                        FontColor = RuntimeEnvironment.FontColorHeaders
                    });

                    ProgressBarContext.IsIndeterminate = false;
                    ProgressBarContext.DescriptionLabelProgress = "Procesando filas";
                    // Filled in memory and written with one Range.Value assignment, instead of one
                    // COM call per cell.
                    object[,] dataExcel = new object[list.Count, columnHeaders.Length];
                    for (int i = 0; i < list.Count; i++)
                    {
                        var item = list[i];
                        dataExcel[i, 0] = item.Number;
                        dataExcel[i, 1] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.Code);
                        dataExcel[i, 2] = item.Name;
                        dataExcel[i, 3] = item.CreditDays;
                        dataExcel[i, 4] = item.CreditLimit;
                        dataExcel[i, 5] = item.CPCustomer;
                        dataExcel[i, 6] = item.TotalSales;
                        dataExcel[i, 7] = item.PaymentTimeAmount;
                        dataExcel[i, 8] = item.PaymentTimeDay;
                        dataExcel[i, 9] = item.DelayPaymentAmount;
                        dataExcel[i, 10] = item.DelayPaymentDay;
                        // The format yyyy,MM,dd yields the comma-separated year, month and day
                        // arguments DATE expects, so the cell holds a formula whose result is a
                        // date.
                        dataExcel[i, 11] = $"=DATE({item.AnalyzeFrom:yyyy,MM,dd})";
                        dataExcel[i, 12] = $"=DATE({item.LastUpdate:yyyy,MM,dd})";
                        // Reports i + 1 of list.Count, so the bar reaches full after the last row.
                        ProgressBarContext.SetValueProgressConcurrent(i + 1, list.Count);
                    }

                    ProgressBarContext.IsIndeterminate = true;
                    ProgressBarContext.DescriptionLabelProgress = "Aplicando formatos y estilos";
                    // Assumes a non-empty list, which CanExportCommand guarantees: with three
                    // customers the data fills rows 8 to 10, lastRow is 10 and the totals go on
                    // row 11.
                    int lastRow = rowForData + list.Count - 1;
                    // With 13 headers this is column M, the same last column the date format below
                    // uses.
                    string lastColumn = UtilitiesForExcel.GetExcelColumnName(columnHeaders.Length);
                    Excel.Range range = worksheet.Range[$"A{rowForData}:{lastColumn}{lastRow}"];
                    range.Value = dataExcel;
                    range.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                    // Currency formats for credit limit (E), on-time payment (H) and late payment
                    // (J) reach lastRow + 1 so the totals row is formatted too.
                    worksheet.Range[$"E{rowForData}:E{lastRow + 1}"].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                    worksheet.Range[$"H{rowForData}:H{lastRow + 1}"].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                    worksheet.Range[$"J{rowForData}:J{lastRow + 1}"].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                    // The two date columns, L and M, cover the data rows only.
                    worksheet.Range[$"L{rowForData}:M{lastRow}"].NumberFormat = "dd/mm/yyyy";

                    // SUBTOTAL(9, …) sums the visible rows only, so the autofilter changes the totals.
                    Excel.Range totals = worksheet.Range[$"G{lastRow + 1}:J{lastRow + 1}"];
                    totals.Value = new object[]
                    {
                        "Total",
                        $"=SUBTOTAL(9, H{rowForData}:H{lastRow})",
                        "",
                        $"=SUBTOTAL(9, J{rowForData}:J{lastRow})"
                    };
                    totals.Font.Bold = true;

                    // Window and layout calls go through the active window, so their COM errors
                    // are caught apart from the save.
                    try
                    {
                        worksheet.Columns.AutoFit();
                        worksheet.Activate();
                        worksheet.Application.ActiveWindow.DisplayGridlines = false;
                        // Splitting at row 7 and freezing keeps the title block and column titles
                        // visible while scrolling.
                        worksheet.Application.ActiveWindow.SplitRow = rowForData - 1;
                        worksheet.Application.ActiveWindow.FreezePanes = true;
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        // Layout settings are optional; the file is still saved.
                    }

                    // Saved to the path the user chose, which was deleted beforehand if it already
                    // existed.
                    workbook.SaveAs(filename);
                    workbook.Close(true);
                    excelApp.Quit();
                    return Task.FromResult(true);
                }
                catch (Exception e)
                {
                    // On failure the workbook is closed unsaved and Excel quit, each in its own
                    // try, so a COM error there cannot replace the original exception e.
                    try { workbook?.Close(false); } catch (System.Runtime.InteropServices.COMException) { }
                    try { excelApp?.Quit(); } catch (System.Runtime.InteropServices.COMException) { }
                    return Task.FromException<bool>(e);
                }
                finally
                {
                    // The three tracked wrappers are released in reverse order of creation.
                    if (worksheet != null) Marshal.ReleaseComObject(worksheet);
                    if (workbook != null) Marshal.ReleaseComObject(workbook);
                    if (excelApp != null) Marshal.ReleaseComObject(excelApp);
                    // Intermediate COM objects (collections, borders, interiors, windows) are
                    // released by running the finalizers of their wrappers.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    // A second pass collects wrappers whose finalizers ran during the first pass.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }, cancellationTokenSource?.Token ?? new CancellationTokenSource().Token);
        }
        #endregion
    }
}
