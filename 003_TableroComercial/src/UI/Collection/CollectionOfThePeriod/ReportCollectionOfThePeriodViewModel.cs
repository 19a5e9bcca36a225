/*
 * Builds a collection-of-the-period report. It queries the documents that match a customer code
 * range, a date range, customer classifiers and document concepts, numbers and totals them for a
 * grid, and exports them to an Excel workbook through COM interop. The constructor creates the
 * child view models, the repositories and the commands, then starts an unawaited load of
 * classifiers and concepts. Calculate stays disabled until that load finishes. Calculate stores
 * its filter in LastCalculateFilter, and Export reuses it for the file name and sheet headers, so
 * Export needs a calculation that did not fail. The _executingCalculate and _executingExport flags
 * gate the commands, and CommandManager.InvalidateRequerySuggested re-evaluates them when each run
 * starts and ends.
 */
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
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
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.Properties;
using Tablero_Comercial.UI.Components.ActionCancelButtons;
using Tablero_Comercial.UI.Components.ProgressBarWithDescriptionLabel;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Documents.DocumentDetail;
using Tablero_Comercial.UI.Dialogs.SelectConcept;
using Tablero_Comercial.UI.Dialogs.SelectSorter;
using Tablero_Comercial.UI.Main;
using Application = System.Windows.Application;
using RuntimeEnvironment = Tablero_Comercial.Domain.RuntimeEnvironment;
using Window = System.Windows.Window;

namespace Tablero_Comercial.UI.Collection.CollectionOfThePeriod
{
    internal class ReportCollectionOfThePeriodViewModel : ViewModelBase
    {
        //Global
        #region ATRIBUTES

        //Attributes of data
        private Classification ClassificationCustomer;
        /// <summary>
        /// Null until LoadInitialResources completes, which keeps Calculate and Concept disabled.
        /// Each item's IsChecked decides whether its Id joins the comma-separated IdConceptDocument
        /// of the filter.
        /// </summary>
        public List<SelectItem> ListOfConcepts { get; set; }

        //General Behaviour
        private bool _executingCalculate = false;
        /// <summary>
        /// Like _executingCalculate, this is true while an operation runs, and every CanExecute
        /// except the grid click then returns false. Each Execute method resets its flag in a
        /// finally block, so an early return or an exception cannot leave the buttons disabled.
        /// </summary>
        private bool _executingExport = false;
        /// <summary>
        /// Filter of the last calculation that did not fail. Any exception in Calculate, including
        /// a user-confirmed cancellation, sets it back to null, which disables Export. Export reads
        /// its codes and dates for the file name and the worksheet header lines.
        /// </summary>
        private FilterCustomer LastCalculateFilter = null;

        //───────────────────────────────────
        private ProgressBarWithDescriptionLabelViewModel _progressBarContext;
        /// <summary>
        /// Shared by Calculate and Export. Both finally blocks hide it and reset its value,
        /// description and indeterminate state, so one run never leaves progress shown for the
        /// next.
        /// </summary>
        public ProgressBarWithDescriptionLabelViewModel ProgressBarContext
        {
            get { return _progressBarContext; }
            set { _progressBarContext = value; OnPropertyChanged("ProgressBarContext"); }
        }

        //───────────────────────────────────
        private SearchAproximationViewModel _searchAproxContext;
        /// <summary>
        /// Supplies the initial and final customer codes that bound the query. Calculate awaits its
        /// validation before reading SearchSelectInitial and SearchSelectFinal.
        /// </summary>
        public SearchAproximationViewModel SearchAproxContext
        {
            get { return _searchAproxContext; }
            set { _searchAproxContext = value; OnPropertyChanged("SearchAproxContext"); }
        }

        //───────────────────────────────────
        private ActionCancelButtonsViewModel _calculateCancelContext;
        /// <summary>
        /// Its ActionCommand is assigned in the constructor. Calculate replaces its
        /// CancelGlobalTokenSource on every run, so a cancel from an earlier run cannot carry into
        /// a new query.
        /// </summary>
        public ActionCancelButtonsViewModel CalculateCancelContext
        {
            get { return _calculateCancelContext; }
            set { _calculateCancelContext = value; OnPropertyChanged("CalculateCancelContext"); }
        }

        //───────────────────────────────────
        private ActionCancelButtonsViewModel _exportCancelContext;
        /// <summary>
        /// Export replaces its CancelGlobalTokenSource on every run. That token reaches CreateExcel
        /// only as the Task.Run start token.
        /// </summary>
        public ActionCancelButtonsViewModel ExportCancelContext
        {
            get { return _exportCancelContext; }
            set { _exportCancelContext = value; OnPropertyChanged("ExportCancelContext"); }
        }

        //───────────────────────────────────
        private DateTime _initialDate;
        /// <summary>
        /// Defaults to the first day of the current month; it is the lower date bound copied into
        /// the filter.
        /// </summary>
        public DateTime InitialDate
        {
            get { return _initialDate; }
            set
            {
                _initialDate = value;
                OnPropertyChanged("InitialDate");
            }
        }

        //───────────────────────────────────
        private DateTime _finalDate;
        /// <summary>
        /// Defaults to the last day of the current month; it is the upper date bound copied into
        /// the filter.
        /// </summary>
        public DateTime FinalDate
        {
            get { return _finalDate; }
            set
            {
                _finalDate = value;
                OnPropertyChanged("FinalDate");
            }
        }

        //───────────────────────────────────
        private List<PendingBalanceDocument> _dgvList = null;
        /// <summary>
        /// Grid rows, replaced as a whole list after each calculation and set to null when a
        /// calculation fails. CanExport and CanClickDgv both require it to be non-empty.
        /// </summary>
        public List<PendingBalanceDocument> DgvList
        {
            get { return _dgvList; }
            set
            {
                _dgvList = value;
                OnPropertyChanged("DgvList");
            }
        }

        //───────────────────────────────────
        private PendingBalanceDocument _dgvSelItem = null;
        /// <summary>
        /// Row selected in the grid. Its IdDocument opens the detail dialog, and it is cleared when
        /// a calculation fails.
        /// </summary>
        public PendingBalanceDocument DgvSelItem
        {
            get { return _dgvSelItem; }
            set
            {
                _dgvSelItem = value;
                OnPropertyChanged("DgvSelItem");
            }
        }

        //───────────────────────────────────
        private int _totalRecords = 0;
        /// <summary>
        /// Row count of the last calculation, or 0 when DgvList is null.
        /// </summary>
        public int TotalRecords
        {
            get { return _totalRecords; }
            set { _totalRecords = value; OnPropertyChanged("TotalRecords"); }
        }

        //───────────────────────────────────
        private double _total = 0;
        /// <summary>
        /// Sum of TOTAL over all rows returned by the last calculation.
        /// </summary>
        public double Total
        {
            get { return _total; }
            set { _total = value; OnPropertyChanged("Total"); }
        }

        //───────────────────────────────────
        private double _totalPayment = 0;
        /// <summary>
        /// Sum of Payment over all rows returned by the last calculation.
        /// </summary>
        public double TotalPayment
        {
            get { return _totalPayment; }
            set { _totalPayment = value; OnPropertyChanged("TotalPayment"); }
        }

        //───────────────────────────────────
        private double _totalOutstading = 0;
        /// <summary>
        /// Sum of Outstanding over all rows returned by the last calculation.
        /// </summary>
        public double TotalOutstading
        {
            get { return _totalOutstading; }
            set { _totalOutstading = value; OnPropertyChanged("TotalOutstading"); }
        }

        //Repositories
        private readonly IDocumentRepository documentRepository;
        /// <summary>
        /// Used only at startup, by GetClassificationAsync, to read classifier names and values.
        /// </summary>
        private readonly IClassificationRepository classificationRepository;
        private readonly IConceptRepository conceptRepository;

        #endregion

        #region CONSTRUCTORS

        //Commands
        public ICommand ClassifiersCommand { get; protected set; }
        public ICommand ConceptCommand { get; protected set; }
        public ICommand ClickDgvCommand { get; protected set; }

        /// <summary>
        /// Runs as async void from the constructor, so the constructor returns before data arrives.
        /// Classifiers load first, then concepts. Until both are assigned, CanCalculateCommand
        /// returns false.
        /// </summary>
        private async void LoadInitialResources()
        {
            await InitialicedClassificationCustomer();
            ListOfConcepts = await conceptRepository.GetConceptsCollection(DocCredito.AllConcept);
        }

        /// <summary>
        /// The repositories are created before LoadInitialResources is called at the end, because
        /// that method uses them at once. The child button contexts must exist before their
        /// ActionCommand properties are set.
        /// </summary>
        public ReportCollectionOfThePeriodViewModel()
        {
            //Initialiced Context
            ProgressBarContext = new ProgressBarWithDescriptionLabelViewModel(); ;
            // Customer range search. The action and cancel buttons of each operation live in
            // separate ActionCancelButtonsViewModel instances with their own token sources.
            SearchAproxContext = new SearchAproximationViewModel(new CustumerRepository(), null, TypeCustomerProvider.Custumer);
            CalculateCancelContext = new ActionCancelButtonsViewModel()
            {
                CancelGlobalTokenSource = new CancellationTokenSource(),
                LeyendButtonAction = "Calcular",
                LeyendButtonCancel = "Cancelar"
            };
            ExportCancelContext = new ActionCancelButtonsViewModel()
            {
                CancelGlobalTokenSource = new CancellationTokenSource(),
                LeyendButtonAction = "Exportar Excel",
                LeyendButtonCancel = "Cancelar"
            };

            //Define Initial Date
            this.InitialDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // First day of this month, plus one month, minus one day, gives this month's last day.
            // For a 30-day month that is the 30th; for a 31-day month it is the 31st.
            this.FinalDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);

            //Buid Repositories
            documentRepository = new DocumentRepository();
            // Concrete repositories are created here rather than injected, so this view model
            // always uses these implementations.
            classificationRepository = new ClassificationRepository();
            conceptRepository = new ConceptRepository();

            //Propiedades de los botones
            ClassifiersCommand = new ViewModelCommand(ExecuteClassifiersCommand, CanClassifiersCommand);
            ConceptCommand = new ViewModelCommand(ExecuteConceptCommand, CanConceptCommand);
            ClickDgvCommand = new ViewModelCommand(ExecuteClickDgvCommand, CanClickDgvCommand);
            // Calculate and Export are bound through the child button contexts, so each child's
            // action button runs them and their CanExecute methods decide whether it is enabled.
            CalculateCancelContext.ActionCommand = new ViewModelCommand(ExecuteCalculateCommand, CanCalculateCommand);
            ExportCancelContext.ActionCommand = new ViewModelCommand(ExecuteExportCommand, CanExportCommand);

            //Initialiced Main Elements
            LoadInitialResources();
        }
        #endregion

        #region COMMAND'S
        //──────────────────────CanExecute───────────────────────
        bool CanClassifiersCommand(object obj)
        {
            // A missing authorization entry counts as no access.
            bool valueResult = (Authorization.A_ReportCollectionOfThePeriod?.Access) ?? false;
            if (valueResult)
            {
                // Select maps each classifier slot to "is not null", and Aggregate with seed true
                // ANDs the results, so one null slot disables the command. An empty array yields
                // true, and a null classification or array yields false through the ?? fallback.
                bool checkAllClassisIsGreatorThanZero = ClassificationCustomer?.ArrayOfClassifier?.Select(x => (x != null))?.Aggregate(true, (acc, x) => acc && x) ?? false;
                if (checkAllClassisIsGreatorThanZero
                    && !_executingCalculate && !_executingExport)
                {
                    return true;
                }
            }
            return false;
        }
        bool CanConceptCommand(object obj)
        {
            bool valueResult = (Authorization.A_ReportCollectionOfThePeriod?.Access) ?? false;
            // Requires the concepts to have loaded and to contain at least one item.
            if (valueResult && (ListOfConcepts?.Any() ?? false)
                && !_executingCalculate && !_executingExport)
            {
                return true;
            }
            return false;
        }
        bool CanClickDgvCommand(object obj)
        {
            bool valueResult = (Authorization.A_ReportCollectionOfThePeriod?.Access) ?? false;
            // Unlike the other commands, this one ignores the executing flags, so the detail
            // dialog can open during a calculation or an export.
            if (valueResult && (DgvList?.Any() ?? false) && (DgvSelItem != null))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Needs both startup loads done: ClassificationCustomer and ListOfConcepts must be
        /// non-null.
        /// </summary>
        bool CanCalculateCommand(object obj) => ((Authorization.A_ReportCollectionOfThePeriod?.Access) ?? false) && (ClassificationCustomer != null) && (ListOfConcepts != null) && !_executingCalculate && !_executingExport;
        bool CanExportCommand(object obj)
        {
            bool valueResult = (Authorization.A_ReportCollectionOfThePeriod?.Access) ?? false;
            // Export requires displayed rows plus the filter that produced them, because
            // CreateExcel writes that filter into the file name and headers.
            if (valueResult && (DgvList?.Any() ?? false) && (LastCalculateFilter != null) && !_executingCalculate && !_executingExport)
            {
                return true;
            }
            return false;
        }

        //──────────────────────Execute───────────────────────
        private void ExecuteClassifiersCommand(object obj)
        {
            // The dialog receives the current classification and is owned by the main window. The
            // result replaces it only when the dialog returns true, so cancelling keeps the
            // previous selection.
            SelectSorterView dialogSelectSorterView = new SelectSorterView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), ClassificationCustomer);
            if (dialogSelectSorterView.ShowDialog() ?? false)
            {
                this.ClassificationCustomer = dialogSelectSorterView.ClassificationResponse;
            }
        }
        private void ExecuteConceptCommand(object obj)
        {
            // The dialog edits the concept list; only a confirmed dialog swaps in its Items, whose
            // IsChecked values later build the concept filter.
            DialogSelectConceptView dialogSelectConceptView = new DialogSelectConceptView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), ListOfConcepts, "Concepto");
            if (dialogSelectConceptView.ShowDialog() ?? false)
            {
                ListOfConcepts = dialogSelectConceptView.Items;
            }
        }
        private void ExecuteClickDgvCommand(object obj)
        {
            Window currentWindow = null;
            // Uses the first visible MainView as the dialog owner; currentWindow stays null when
            // none is visible.
            foreach (Window item in Application.Current.Windows)
            {
                if (item is MainView && item.IsVisible)
                {
                    currentWindow = item;
                    break;
                }
            }
            // With no selection, -1 is passed as the document id. The Excel permission of the same
            // authorization entry is forwarded to the detail view.
            DocumentDetailView dialogDocDetailView = new DocumentDetailView(currentWindow, DgvSelItem?.IdDocument ?? -1, Authorization.A_ReportCollectionOfThePeriod?.Excel ?? false);
            dialogDocDetailView.ShowDialog();
        }
        /// <summary>
        /// Flow: lock the commands, validate the ranges, build and keep the filter, query with a
        /// cancellation token, then number the rows and accumulate totals. Any exception clears all
        /// results, and the finally block unlocks everything.
        /// </summary>
        private async void ExecuteCalculateCommand(object obj)
        {
            // Marks a real error. The finally block then skips the empty-result warning, so the
            // user sees only the error message. A cancellation leaves it false, so after a cancel
            // the empty-result warning still appears, because DgvList was cleared.
            bool _isThrowEx = false;
            try
            {
                _executingCalculate = true;
                // Setting the flag and then requerying disables every gated button before the
                // first await.
                CommandManager.InvalidateRequerySuggested();
                Mouse.OverrideCursor = Cursors.Wait;
                // A fresh source per run. The token is passed to GetDocumentsPeriod and checked
                // after that call returns.
                CalculateCancelContext.CancelGlobalTokenSource = new CancellationTokenSource();

                // The query and the row processing run on a pool thread inside Task.Run. Only the
                // message boxes and the cursor reset in catch and finally run after the await.
                await Task.Run(async () =>
                {
                    // Awaited first, so the codes read on the next line come from the validated
                    // search selections.
                    await SearchAproxContext.ValidateOrReplaceWithValidElement();
                    // When either range check fails, the whole body is skipped. DgvList keeps its
                    // earlier value, and the finally block warns only if that value is empty.
                    if (IsValidRangeDate(InitialDate, FinalDate) && IsValidRangeCode(SearchAproxContext.SearchSelectInitial.Code, SearchAproxContext.SearchSelectFinal.Code, "Clientes"))
                    {
                        //Global Utilities
                        ProgressBarContext.IsIndeterminate = true;
                        ProgressBarContext.VisibilityProgress = Visibility.Visible;
                        ProgressBarContext.DescriptionLabelProgress = "Consultando Repositorio";
                        // The cancel button appears only once querying starts. The filter built
                        // next is stored so Export reproduces exactly these parameters. Checked
                        // concept Ids are comma-joined: checked Ids 3 and 7 give "3,7".
                        CalculateCancelContext.VisibilityCancel = Visibility.Visible;

                        //Restore Filter
                        LastCalculateFilter = new FilterCustomer
                        {
                            InitialCode = SearchAproxContext.SearchSelectInitial.Code,
                            FinalCode = SearchAproxContext.SearchSelectFinal.Code,
                            IncludeInactive = false,
                            InitialDate = InitialDate,
                            FinalDate = FinalDate,
                            IdConceptDocument = string.Join(",", ListOfConcepts.Where(concept => concept.IsChecked).Select(concept => concept.Id)),
                            ClassificationCustomer = Classification.ConvertToListArrayFromArrayClassfier(ClassificationCustomer.ArrayOfClassifier, true)
                        };

                        //Generate Report Async
                        var listDataRepository = await documentRepository.GetDocumentsPeriod(LastCalculateFilter, CalculateCancelContext.CancelGlobalTokenSource.Token);

                        //Calculate report int UI
                        ProgressBarContext.DescriptionLabelProgress = "";
                        // After a cancel, the returned list may be partial. Answering No throws
                        // TaskCanceledException, which takes the catch path and clears everything
                        // silently. Answering Yes goes on to process what came back.
                        if (CalculateCancelContext.CancelGlobalTokenSource.Token.IsCancellationRequested
                            && MessageBoxResult.Yes != MessageBox.Show("¿Desea Mostrar la información consultada hasta el momento?", "Cancelación Detectada", MessageBoxButton.YesNo, MessageBoxImage.Warning))
                        {
                            throw new TaskCanceledException();
                        }
                        ProgressBarContext.DescriptionLabelProgress = "Procesando Registros";
                        ProgressBarContext.ValueProgress = 0;
                        ProgressBarContext.IsIndeterminate = false;
                        // Row numbers start at 1.
                        int number = 1;
                        double acuTotal = 0;
                        double acuPayment = 0;
                        double acuOutstading = 0;
                        // The Select lambda has side effects. ToList enumerates it once, so
                        // numbering and accumulation happen once per row, in order. Rows with
                        // TOTAL 100, 50 and 25 become numbers 1, 2 and 3, and Total ends at 175.
                        // Progress is reported with number - 1 before the increment, so the first
                        // row reports 0 of Count.
                        DgvList = listDataRepository?.Select(x =>
                        {
                            ProgressBarContext.SetValueProgressNonConcurrent(number - 1, listDataRepository.Count);
                            acuTotal += x.TOTAL;
                            acuOutstading += x.Outstanding;
                            acuPayment += x.Payment;
                            x.Number = number++;
                            return x;
                        })?.ToList();
                        // Count is taken from the built list; a null repository result gives 0.
                        TotalRecords = DgvList?.Count() ?? 0;
                        Total = acuTotal;
                        TotalOutstading = acuOutstading;
                        TotalPayment = acuPayment;
                    }
                });
            }
            catch (Exception ex)
            {
                // Resetting everything, including LastCalculateFilter, keeps the grid, the totals
                // and Export consistent after a failed or cancelled run.
                LastCalculateFilter = null;
                TotalRecords = 0;
                Total = 0;
                TotalOutstading = 0;
                TotalPayment = 0;
                DgvList = null;
                DgvSelItem = null;
                // Cancellation is silent. Other errors are shown and logged by
                // Configuracion.GuardarError with the class and method name.
                if (!(ex is TaskCanceledException))
                {
                    _isThrowEx = true;
                    MessageBox.Show(ex.Message + "\nVuelva a Calcular Reporte", "Se ha producido una excepción", MessageBoxButton.OK, MessageBoxImage.Error);
                    Configuracion.GuardarError("TrowIn: " + this.GetType().Name + ".ExecuteCalculateCommand" + "\tErrorMessage:" + ex.Message);
                }
            }
            finally
            {
                // Runs on every path. The "no results" warning shows when there was no error and
                // the grid is empty, which includes cancellation and a skipped query with no
                // earlier rows.
                if ((!_isThrowEx) && !(DgvList?.Any() ?? false))
                {
                    MessageBox.Show("La generación del reporte no contiene resultados", "Resultado Vacío", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                // Flags are reset before the final requery, so CanExecute sees the operation as
                // finished.
                _executingCalculate = false;
                Mouse.OverrideCursor = null;
                ProgressBarContext.VisibilityProgress = Visibility.Collapsed;
                ProgressBarContext.IsIndeterminate = false;
                ProgressBarContext.ValueProgress = 0;
                ProgressBarContext.DescriptionLabelProgress = "";
                CalculateCancelContext.VisibilityCancel = Visibility.Collapsed;
                CommandManager.InvalidateRequerySuggested();
            }
        }
        /// <summary>
        /// Asks for a target .xlsx path, refuses to overwrite a file that ArchivoAbierto reports as
        /// open, writes DgvList through CreateExcel, then offers to open the result. The finally
        /// block restores the flag, cursor and progress even on the early return.
        /// </summary>
        private async void ExecuteExportCommand(object obj)
        {
            try
            {
                // Global Behaviour Commands
                _executingExport = true;
                CommandManager.InvalidateRequerySuggested();
                // A new source per export. The token is passed to CreateExcel.
                ExportCancelContext.CancelGlobalTokenSource = new CancellationTokenSource();
                ExportCancelContext.VisibilityCancel = Visibility.Visible;

                // The default folder sits under the configured company route and is created if
                // missing; CreateDirectory also builds missing parent folders.
                string path = Properties.Settings.Default.CompanyRoute + "\\Reportes Tablero";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // The default name embeds the filter's initial and final dates in dd-MM-yyyy and
                // the current time down to seconds, so repeated exports of one period get distinct
                // names.
                FileDialog dialogSave = new SaveFileDialog()
                {
                    InitialDirectory = path,
                    DefaultExt = ".xlsx",
                    Filter = "Libros de Excel (.xlsx)|*.xlsx",
                    FileName = string.Format("Reporte_Cobranza_De_Periodos_{0:dd-MM-yyyy}_al_{1:dd-MM-yyyy}_Generado_{2:dd-MM-yyyy-HH-mm-ss}", LastCalculateFilter.InitialDate, LastCalculateFilter.FinalDate, DateTime.Now)
                };
                if (dialogSave.ShowDialog() ?? false)
                {
                    // An existing file is deleted before writing, unless ArchivoAbierto reports it
                    // open. In that case the method returns after a message, and the finally block
                    // still resets state.
                    if (File.Exists(dialogSave.FileName))
                    {
                        if (ArchivoAbierto(new FileInfo(dialogSave.FileName)))
                        {
                            MessageBox.Show("No se puede generar documento Excel de exportación, el archivo se encuentra abierto y no puede ser remplazado", "Excel", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        else
                        {
                            File.Delete(dialogSave.FileName);
                        }
                    }

                    // CreateExcel resolves to true on success. A failure arrives as the exception
                    // of its faulted task, which the await rethrows into the catch below. The open
                    // prompt appears only on success.
                    if ((await CreateExcel(dialogSave.FileName, DgvList, ExportCancelContext.CancelGlobalTokenSource))
                        && MessageBoxResult.Yes == MessageBox.Show("¿Deseas abrir el archivo?", "Abrir excel", MessageBoxButton.YesNo, MessageBoxImage.Question))
                    {
                        Process.Start(dialogSave.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancellation is silent. Other errors are shown and logged like in Calculate.
                if (!(ex is TaskCanceledException))
                {
                    MessageBox.Show(ex.Message + "\nVuelva a Exportar Reporte", "Se ha producido una excepción", MessageBoxButton.OK, MessageBoxImage.Error);
                    Configuracion.GuardarError("TrowIn: " + this.GetType().Name + ".ExecuteExportCommand" + "\tErrorMessage:" + ex.Message);
                }
            }
            finally
            {
                // Remove Global Behaviour Commands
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
        #endregion

        //Methods
        #region METHODS

        protected async Task InitialicedClassificationCustomer()
        {
            // Loads classifications 7 through 12 into ClassificationCustomer; until this finishes,
            // Classifiers and Calculate stay disabled.
            ClassificationCustomer = await GetClassificationAsync(7, 12);
        }

        /// <summary>
        /// index and i advance together. For min 7 and max 12, i runs 7 to 12 while index runs 0 to
        /// 5, filling six classifier slots, so ArrayOfClassifier needs at least max - min + 1
        /// slots. Each name and value list is awaited in sequence, and ValuesSelect starts empty.
        /// </summary>
        private async Task<Classification> GetClassificationAsync(int min, int max)
        {
            Classification classification = new Classification();
            for (int index = 0, i = min; i <= max; index++, i++)
            {
                classification.ArrayOfClassifier[index] = new Classifier()
                {
                    Name = await classificationRepository.GetNameClassification(i),
                    ValuesNotSelect = await classificationRepository.GetValuesClasification(i),
                    ValuesSelect = new List<ClassificationValue>()
                };
            }
            return classification;
        }

        /// <summary>
        /// Runs the whole Excel build on a pool thread. The inner Task&lt;bool&gt; is unwrapped by
        /// Task.Run, so callers see true or the original exception. The token only stops the work
        /// from starting; when no source is given, a fresh, never-cancelled token is used.
        /// </summary>
        protected Task<bool> CreateExcel(string filename, List<PendingBalanceDocument> list, CancellationTokenSource cancellationTokenSource)
        {
            return Task.Run(() =>
            {
                Microsoft.Office.Interop.Excel.Application excel = null;
                Workbook workbook = null;
                Worksheet worksheet = null;
                try
                {
                    //Intialiced Local Context
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    });
                    if (!ProgressBarContext.IsIndeterminate)
                    {
                        ProgressBarContext.IsIndeterminate = true;
                    }
                    ProgressBarContext.ValueProgress = 0;
                    ProgressBarContext.DescriptionLabelProgress = "Inicializando Instancia de Excel";
                    ProgressBarContext.VisibilityProgress = Visibility.Visible;
                    // Creates the COM object for the fixed CLSID and casts it to the Excel
                    // Application interface. A new workbook is added, and its first sheet is taken
                    // with index 1 because COM collections are 1-based.
                    excel = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                    workbook = (Workbook)(excel.Workbooks.Add());
                    worksheet = (Worksheet)workbook.Worksheets[1];

                    //Export data
                    var headersWorksheet = CreateHeadersWorksheet(workbook, worksheet);
                    // The header helper fixes the layout: ten data columns, money columns starting
                    // at 8, and data starting at row 8.
                    var columnsWithData = headersWorksheet.columnsWithData;
                    var rowForData = headersWorksheet.rowForData;
                    var columnTitle = headersWorksheet.columnTitle;
                    // One row per document and one column per header; the whole matrix is written
                    // in a single COM call below.
                    object[,] dataExcel = new object[list.Count, columnsWithData];

                    //Convert PendingBalanceDocument To matriz object in dataExcel
                    ProgressBarContext.IsIndeterminate = false;
                    ProgressBarContext.DescriptionLabelProgress = "Procesando filas";
                    int i = 0;
                    foreach (var item in list)
                    {
                        // The column order here must match the header list in
                        // CreateHeadersWorksheet.
                        dataExcel[i, 0] = item.Number;
                        dataExcel[i, 1] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeCustomer);
                        dataExcel[i, 2] = item.NameCustomer;
                        // Dates are written as =DATE(year,month,day) formula text, so Excel stores
                        // a real date value independent of locale parsing.
                        dataExcel[i, 3] = string.Format("=DATE({0:yyyy,MM,dd})", item.Date);
                        dataExcel[i, 4] = item.Serie;
                        dataExcel[i, 5] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.Invoice.ToString());
                        dataExcel[i, 6] = string.Format("=DATE({0:yyyy,MM,dd})", item.ExpirationDate);
                        dataExcel[i, 7] = item.TOTAL;
                        dataExcel[i, 8] = item.Payment;
                        dataExcel[i, 9] = item.Outstanding;
                        ++i;
                        ProgressBarContext.SetValueProgressNonConcurrent(i, list.Count);
                    }

                    //Apply Format Cells
                    ProgressBarContext.DescriptionLabelProgress = "Aplicando formatos y estilos";
                    ProgressBarContext.IsIndeterminate = true;

                    //Insert Data from RangeName "a1"
                    var aux = worksheet.Range[string.Format("A{0}:{1}{2}", rowForData, UtilitiesForExcel.GetExcelColumnName(columnsWithData), (rowForData + dataExcel.GetLength(0) - 1))];
                    // The target spans column A to the column for columnsWithData, from rowForData
                    // to rowForData + count - 1; with 3 documents that is rows 8 to 10.
                    if (aux != null)
                    {
                        // Assigning the 2D array sets every cell in one round trip. Strings
                        // beginning with "=" are taken as formulas.
                        aux.Value = dataExcel;
                        aux.Borders.LineStyle = XlLineStyle.xlContinuous;
                        Marshal.ReleaseComObject(aux);
                    }

                    // Format Number
                    aux = worksheet.Range[string.Format("{0}{1}:{2}{3}", UtilitiesForExcel.GetExcelColumnName(columnTitle), rowForData, UtilitiesForExcel.GetExcelColumnName(columnsWithData), (rowForData + dataExcel.GetLength(0) + 1))];
                    // The currency format covers the money columns from the first data row to
                    // rowForData + count + 1, which reaches the totals row. With 3 documents that
                    // is rows 8 to 12.
                    if (aux != null)
                    {
                        aux.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                        Marshal.ReleaseComObject(aux);
                    }

                    // Format cells for total
                    aux = worksheet.Range[string.Format("{0}{1}", UtilitiesForExcel.GetExcelColumnName(columnTitle - 1), (rowForData + dataExcel.GetLength(0) + 1))
                            + string.Format(":{0}{1}", UtilitiesForExcel.GetExcelColumnName(columnsWithData), (rowForData + dataExcel.GetLength(0) + 1))];
                    // Totals row at rowForData + count + 1, leaving one blank row after the data.
                    // It spans from the column before columnTitle to the last column: four cells
                    // holding the label and three sums.
                    if (aux != null)
                    {
                        string currentColumn = UtilitiesForExcel.GetExcelColumnName(columnTitle);
                        string nextOneColumn = UtilitiesForExcel.GetExcelColumnName(columnTitle + 1);
                        string nextTwoColumn = UtilitiesForExcel.GetExcelColumnName(columnTitle + 2);
                        int endRow = rowForData + dataExcel.GetLength(0) - 1;
                        // A one-dimensional array fills the one-row range left to right. SUBTOTAL
                        // with function 9 sums while ignoring rows hidden by the header
                        // autofilter, so the totals follow the active filter.
                        aux.Value = new object[] { "Total", string.Format("=SUBTOTAL(9, {0}{1}:{2}{3})", currentColumn, rowForData, currentColumn, endRow),
                                                                    string.Format("=SUBTOTAL(9, {0}{1}:{2}{3})", nextOneColumn, rowForData, nextOneColumn, endRow),
                                                                    string.Format("=SUBTOTAL(9, {0}{1}:{2}{3})", nextTwoColumn, rowForData, nextTwoColumn, endRow) };
                        aux.Borders.LineStyle = XlLineStyle.xlContinuous;
                        aux.Font.Bold = true;
                    }

                    //Release variable
                    dataExcel = null;

                    //Format view Sheet
                    try
                    {
                        // Cosmetic layout only. Its COMException is swallowed so a view or window
                        // failure never prevents saving. Columns 4 and 7 hold the two dates and
                        // get a fixed width after AutoFit.
                        worksheet.Columns.AutoFit();
                        worksheet.Columns[4].ColumnWidth = 13;
                        worksheet.Columns[7].ColumnWidth = 13;
                        worksheet.Activate();
                        worksheet.Application.ActiveWindow.DisplayGridlines = false;
                        // Freezes the rows above the data, so the header and column titles stay
                        // visible while scrolling.
                        worksheet.Application.ActiveWindow.SplitRow = rowForData - 1;
                        worksheet.Application.ActiveWindow.FreezePanes = true;

                        //Increment 2 columnsWithData withData
                        UtilitiesForExcel.IncrementColumnWidth(ref worksheet, columnsWithData, columnsWithData - 2, 2);
                    }
                    catch (COMException)
                    {
                        //No ejecutar ninguna linea de codigo
                    }

                    //Save Excel
                    workbook.SaveAs(filename, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    // The file is already written by SaveAs; Close and Quit end the Excel
                    // process's work before the references are released.
                    workbook.Close(true, Type.Missing, Type.Missing);
                    excel.Quit();
                    // Returned inside Task.Run, so the outer task resolves to true.
                    return Task.FromResult(true);
                }
                catch (Exception e)
                {
                    // Each cleanup call has its own try, so a COM error while closing the workbook
                    // still lets Quit run. The original exception is kept and returned as a
                    // faulted task.
                    try
                    {
                        workbook?.Close(false, Type.Missing, Type.Missing);
                    }
                    catch (COMException)
                    {
                    }
                    try
                    {
                        excel?.Quit();
                    }
                    catch (COMException)
                    {
                    }
                    return Task.FromException<bool>(e);
                }
                finally
                {
                    // Releases the wrappers in reverse order of creation. The null checks cover
                    // failures that happen before an object exists.
                    if (worksheet != null)
                    {
                        Marshal.ReleaseComObject(worksheet);
                    }
                    if (workbook != null)
                    {
                        Marshal.ReleaseComObject(workbook);
                    }
                    if (excel != null)
                    {
                        Marshal.ReleaseComObject(excel);
                    }
                    // Intermediate COM objects (collections, borders, interiors, windows) are
                    // released by running the finalizers of their wrappers.
                    GC.Collect();
                    // The second Collect and wait pass picks up wrappers whose finalizers only
                    // became collectable during the first pass.
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }, cancellationTokenSource?.Token ?? (new CancellationTokenSource().Token));

            (int columnsWithData, int columnTitle, int rowForData, int columnForData) CreateHeadersWorksheet(Workbook workbook, Worksheet worksheet)
            {
                // Both values are set after the generic header is drawn; columnForData is returned
                // alongside the other layout values.
                int rowForData = 0;
                int columnForData = 0;

                List<object> columnHeaders = new List<object>()
                {
                    "#",
                    "Código",
                    "Razón Social",
                    "Fecha",
                    "Serie",
                    "Folio",
                    "Vencimiento"
                };
                // Seven descriptive headers make columnTitle 8, the position of "Total". Adding
                // the three money headers makes columnsWithData 10.
                int columnTitle = columnHeaders.Count + 1;
                columnHeaders.Add("Total");
                columnHeaders.Add("Abonado");
                columnHeaders.Add("Pendiente");
                int columnsWithData = columnHeaders.Count;

                //Create header generic
                ParamsHeaderExportWorksheet paramsHeaderExportWorksheet = new ParamsHeaderExportWorksheet()
                {
                    Workbook = workbook,
                    Worksheet = worksheet,
                    FirstColumn = 1,
                    LastColumn = (uint)columnHeaders.Count,
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Settings.Default.CompanyName,
                    ExportTitle = "Cobranza Del Periodo",
                    DescriptionLabel1 = "Cliente Inicial: " + LastCalculateFilter.InitialCode + " a Cliente Final: " + LastCalculateFilter.FinalCode,
                    DescriptionLabel2 = string.Format("Fecha Inicial: {0:dd/MM/yyyy} a  Fecha Final: {1:dd/MM/yyyy}", LastCalculateFilter.InitialDate, LastCalculateFilter.FinalDate)
                };
                // Draws the generic block across columns 1 to 10: title, company, system name and
                // version, generation time, and two lines with the filter's code and date ranges.
                ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(paramsHeaderExportWorksheet);

                // Column titles go on row 7 (Row = rowForData - 1) and data starts on row 8; the
                // freeze split uses the same value.
                rowForData = 8;
                columnForData = 8;

                //Create header special
                ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet paramsHeaderColumnsWorksheet = new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet()
                {
                    Workbook = workbook,
                    Worksheet = worksheet,
                    ColumnHeaders = columnHeaders.ToArray(),
                    Row = (uint)(rowForData - 1),
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders
                };
                // Adds an autofilter on the title row, which is why the totals row uses SUBTOTAL
                // rather than a plain sum.
                ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderColumnsWorksheetBy(paramsHeaderColumnsWorksheet);
                return (columnsWithData, columnTitle, rowForData, columnForData);
            }
        }
        #endregion
    }
}
