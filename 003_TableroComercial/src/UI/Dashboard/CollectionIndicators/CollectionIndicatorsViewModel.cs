/*
 * Drives a WPF dashboard of collection indicators by building a query filter from the period,
 * cut-off date, aging range and concept selections bound to the view. It loads three data sets
 * from the document repository concurrently and hands each to a chart view model, and the
 * pending-balance set also feeds five summary cards. Calculate, concept and export commands depend
 * on the dashboard authorization and on two busy flags, while cancel depends only on the state of
 * the shared token source. That source is read by every load and chart update of a run and is
 * replaced at the start of each calculation. The constructor starts an initial load that applies
 * the saved period preference and calculates once if access is granted, and export reads the card
 * values and charts left by the last calculation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using static Tablero_Comercial.Domain.Authorization;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.Properties;
using Tablero_Comercial.UI.Dashboard.CollectionIndicators.Graphics;
using Tablero_Comercial.UI.Dialogs.SelectConcept;
using Tablero_Comercial.UI.Dialogs.SelectOrientation;
using Tablero_Comercial.UI.Main;

namespace Tablero_Comercial.UI.Dashboard.CollectionIndicators
{
    class CollectionIndicatorsViewModel : ViewModelBase
    {
        /// <summary>
        /// Read by all three loads, the card calculation and the chart updates. Calculation swaps
        /// in a new source, cancel signals it, and CanCancel reads it, so the cancel button stays
        /// enabled only until the current source has been cancelled.
        /// </summary>
        protected CancellationTokenSource CancelTokenGlobal;
        /// <summary>
        /// Results of the last repository reads: pending-balance documents feed the debtor chart
        /// and the cards, status-balance documents feed the period chart, and collection-analysis
        /// rows feed the status chart. Each list is replaced when its load finishes.
        /// </summary>
        private List<PendingBalanceDocument> ListOfPendingBalanceDocument;
        private List<CollectionAnalysi> ListOfCollectionAnalysis;
        private List<PendingBalanceDocument> ListOfStatusBalanceDocument;
        /// <summary>
        /// Concept choices edited in the concept dialog. Only entries with IsChecked set reach the
        /// filter, as a comma-separated id list.
        /// </summary>
        public List<SelectItem> ListOfConcepts { get; set; }
        /// <summary>
        /// True while a calculation runs. Together with _executingExport it disables the calculate,
        /// concept and export commands.
        /// </summary>
        private bool _executingCalculate;
        /// <summary>
        /// Built at the start of each calculation. The loads, the card totals and the chart updates
        /// of that run all read it.
        /// </summary>
        private FilterCollectionIndicator FilterCollectionIndicator;

        #region Filters


        /// <summary>
        /// Icon of the filter-card toggle. EyeOff pairs with collapsed filters and EyeOpen with
        /// visible ones, and the toggle recognizes only these two values.
        /// </summary>
        private PackIconKind _kindOfEye;
        public PackIconKind KindOfEye
        {
            get { return _kindOfEye; }
            set
            {
                _kindOfEye = value;
                OnPropertyChanged("KindOfEye");
            }
        }

        private Visibility _visibilityCardFilters;
        public Visibility VisibilityCardFilters
        {
            get { return _visibilityCardFilters; }
            set
            {
                _visibilityCardFilters = value;
                OnPropertyChanged("VisibilityCardFilters");
            }
        }


        /// <summary>
        /// The five card values from here on are also written through their backing fields by the
        /// card calculation, which raises no change notice. The calculation raises the notices
        /// itself after all loads finish.
        /// </summary>
        private double _amountToBeCollected;
        public double AmountToBeCollected
        {
            get { return _amountToBeCollected; }
            set
            {
                _amountToBeCollected = value;
                OnPropertyChanged("AmountToBeCollected");
            }
        }


        private double _amountDue;
        public double AmountDue
        {
            get { return _amountDue; }
            set
            {
                _amountDue = value;
                OnPropertyChanged("AmountDue");
            }
        }


        /// <summary>
        /// Held as a ratio of overdue to total outstanding, so 0.25 means a quarter. Export formats
        /// it with P2.
        /// </summary>
        private double _percentageOfAmountOverdue;
        public double PercentageOfAmountOverdue
        {
            get { return _percentageOfAmountOverdue; }
            set
            {
                _percentageOfAmountOverdue = value;
                OnPropertyChanged("PercentageOfAmountOverdue");
            }
        }


        private int _numberOfOverdueDocuments;
        public int NumberOfOverdueDocuments
        {
            get { return _numberOfOverdueDocuments; }
            set
            {
                _numberOfOverdueDocuments = value;
                OnPropertyChanged("NumberOfOverdueDocuments");
            }
        }


        private int _numberOfCustomers;
        public int NumberOfCustomers
        {
            get { return _numberOfCustomers; }
            set
            {
                _numberOfCustomers = value;
                OnPropertyChanged("NumberOfCustomers");
            }
        }


        /// <summary>
        /// Shown only while a calculation is running.
        /// </summary>
        private Visibility _visibilityCancelButton;
        public Visibility VisibilityCancelButton
        {
            get { return _visibilityCancelButton; }
            set
            {
                _visibilityCancelButton = value;
                OnPropertyChanged("VisibilityCancelButton");
            }
        }


        /// <summary>
        /// The custom date pickers apply only to the period with ID 7, and any other period or no
        /// period hides them. Because this value is computed, the ItemOfPeriod setter raises its
        /// change notice.
        /// </summary>
        public Visibility VisibilityDates => (ItemOfPeriod?.ID == 7) ? Visibility.Visible : Visibility.Hidden;


        /// <summary>
        /// Documents whose expiration date falls strictly before this date count as overdue in the
        /// cards.
        /// </summary>
        private DateTime _cutOffDate;
        public DateTime CutOffDate
        {
            get { return _cutOffDate; }
            set
            {
                _cutOffDate = value;
                OnPropertyChanged("CutOffDate");
            }
        }


        /// <summary>
        /// Used only for the custom period or when no period is selected. The other periods compute
        /// their own bounds.
        /// </summary>
        private DateTime _initialDate;
        public DateTime InitialDate
        {
            get { return _initialDate; }
            set
            {
                _initialDate = value;
                OnPropertyChanged("InitialDate");
            }
        }


        private DateTime _finalDate;
        public DateTime FinalDate
        {
            get { return _finalDate; }
            set
            {
                _finalDate = value;
                OnPropertyChanged("FinalDate");
            }
        }


        private List<ItemSimpleComboBox> _listOfPeriod;
        public List<ItemSimpleComboBox> ListOfPeriod
        {
            get { return _listOfPeriod; }
            set
            {
                _listOfPeriod = value;
                OnPropertyChanged("ListOfPeriod");
            }
        }


        private ItemSimpleComboBox _itemOfPeriod;
        public ItemSimpleComboBox ItemOfPeriod
        {
            get { return _itemOfPeriod; }
            set
            {
                _itemOfPeriod = value;
                OnPropertyChanged("ItemOfPeriod");
                // VisibilityDates has no setter of its own, so it is announced here whenever the
                // period changes.
                OnPropertyChanged("VisibilityDates");
            }
        }


        /// <summary>
        /// Text of the aging step in days. It is parsed into seven symmetric buckets, and text that
        /// is not an integer yields all zeros.
        /// </summary>
        private string _valueOfRange;
        public string ValueOfRange
        {
            get { return _valueOfRange; }
            set
            {
                _valueOfRange = value;
                OnPropertyChanged("ValueOfRange");
            }
        }
        #endregion



        #region Graphs

        /// <summary>
        /// Period chart, fed by status-balance documents. Each calculation replaces it with a new
        /// instance built from that run's filter.
        /// </summary>
        private Graphics.GraphCollectionOfThePeriodViewModel _graphCollectionOfThePeriodViewModel;
        public Graphics.GraphCollectionOfThePeriodViewModel GraphCollectionOfThePeriodViewModel
        {
            get { return _graphCollectionOfThePeriodViewModel; }
            set
            {
                _graphCollectionOfThePeriodViewModel = value;
                OnPropertyChanged("GraphCollectionOfThePeriodViewModel");
            }
        }


        /// <summary>
        /// Debtor customers chart, fed by pending-balance documents and replaced on each
        /// calculation.
        /// </summary>
        private Graphics.GraphDebtorCustomersViewModel _graphDebtorCustomersViewModel;
        public Graphics.GraphDebtorCustomersViewModel GraphDebtorCustomersViewModel
        {
            get { return _graphDebtorCustomersViewModel; }
            set
            {
                _graphDebtorCustomersViewModel = value;
                OnPropertyChanged("GraphDebtorCustomersViewModel");
            }
        }


        /// <summary>
        /// Collection status chart, fed by collection-analysis rows and replaced on each
        /// calculation.
        /// </summary>
        private Graphics.GraphCollectionStatusViewModel _graphCollectionStatusViewModel;
        public Graphics.GraphCollectionStatusViewModel GraphCollectionStatusViewModel
        {
            get { return _graphCollectionStatusViewModel; }
            set
            {
                _graphCollectionStatusViewModel = value;
                OnPropertyChanged("GraphCollectionStatusViewModel");
            }
        }


        #endregion

        #region Commands
        public ICommand AlterVisibilityCardFilters { get; private set; }
        public ICommand ConceptCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand CalculateCommand { get; private set; }
        public ICommand ExportPDFCommand { get; private set; }

        #endregion


        protected readonly ICompanyRepository CompanyRepository;
        protected readonly IConceptRepository ConceptRepository;
        protected readonly IPreferenceRepository _preferenceRepository;
        protected readonly IDocumentRepository _documentRepository;

        /// <summary>
        /// Método que se encarga de carga algun recursos usados por el view necesario al inicio de proceso.
        /// Carga los conceptos y ejecuta (automaticamente) el calculo de los indicadores.
        /// Los derechos se verifica en este método
        /// </summary>
        private async void LoadInitialResources()
        {
            // Concepts must be loaded before the first calculation because GetInterpretFilters
            // enumerates them. The saved period preference is applied next so that the first
            // calculation uses it. Being async void, this method is started from the constructor
            // without being awaited, so the view model is returned before the concepts arrive and
            // the caller does not see a failure here.
            ListOfConcepts = await ConceptRepository?.GetConceptsCollection(DocCredito.AllConcept);
            InitializeGraphicOnRenderingPeriod();

            // Without dashboard access nothing is calculated, and the cards stay at their initial
            // zero.
            if (A_Dash_CollectionIndicators.Access)
                await ExecuteCalculateCommandAsync(null);
        }


        /// <summary>
        /// Constructor de la clase, inicializa las propiedades y los comandos.
        /// </summary>
        public CollectionIndicatorsViewModel()
        {
            // A fresh, uncancelled source makes the cancel command available before any
            // calculation starts.
            CancelTokenGlobal = new CancellationTokenSource();

            KindOfEye = PackIconKind.EyeOff;
            VisibilityCardFilters = Visibility.Collapsed;

            CutOffDate = DateTime.Today.Date;

            // Defaults to the current month. For example, any day in February of a non-leap year
            // gives Feb 1 to Feb 28, because the last day is the first of the next month minus one
            // day.
            InitialDate = new DateTime(DateTime.Now.Year, DateTime.Today.Month, 1);
            var finalMonth = new DateTime(DateTime.Now.Year, DateTime.Today.Month, 1);
            finalMonth =  finalMonth.AddMonths(1);
            FinalDate = finalMonth.AddDays(-1);

            CompanyRepository = new CompanyRepository();
            ConceptRepository = new ConceptRepository();
            _preferenceRepository = new PreferenceRepository();
            _documentRepository = new DocumentRepository();

            // The default aging step of 15 days gives the buckets -45, -30, -15, 0, 15, 30, 45.
            ValueOfRange = "15";
            // These IDs are the keys GetInterpretFilters switches on and the values the saved
            // preference is matched against. ID 7 is the custom range.
            ListOfPeriod = new List<ItemSimpleComboBox>()
            {
                new ItemSimpleComboBox(){ID = 1, Description = "Día"},
                new ItemSimpleComboBox(){ID = 2, Description = "Semana"},
                new ItemSimpleComboBox(){ID = 3, Description = "Mes"},
                new ItemSimpleComboBox(){ID = 4, Description = "Bimestre"},
                new ItemSimpleComboBox(){ID = 5, Description = "Trimestre"},
                new ItemSimpleComboBox(){ID = 6, Description = "Anual"},
                new ItemSimpleComboBox(){ID = 7, Description = "Personalizado"}
            };
            // Month is the default until the saved preference replaces it in LoadInitialResources.
            ItemOfPeriod = ListOfPeriod?.Where(x => x.ID == 3).FirstOrDefault();

            // Calculate and export use the async command type so that their handlers return tasks.
            // The other commands run synchronously.
            AlterVisibilityCardFilters = new ViewModelCommand(ExecuteAlterVisibilityCardFilters, CanAlterVisibilityCardFilters);
            ConceptCommand = new ViewModelCommand(ExecuteConceptCommand, CanConceptCommand);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
            CalculateCommand = new ViewModelCommandAsync(ExecuteCalculateCommandAsync, CanCalculateCommand);
            ExportPDFCommand = new ViewModelCommandAsync(ExecuteExportPDFCommandAsync, CanExportPDFCommand);


            // The filter field has not been assigned at this point, so the period chart receives
            // it unset. Each calculation replaces all three charts with new instances.
            GraphCollectionStatusViewModel = new GraphCollectionStatusViewModel();
            GraphDebtorCustomersViewModel = new GraphDebtorCustomersViewModel();
            GraphCollectionOfThePeriodViewModel = new GraphCollectionOfThePeriodViewModel(FilterCollectionIndicator);

            var prueba_ = GraphCollectionOfThePeriodViewModel.OnDataClickCommand;

            // Started without await; the rest of the setup continues in LoadInitialResources.
            LoadInitialResources();
        }


        private bool CanAlterVisibilityCardFilters(object obj) => true;

        /// <summary>
        /// Export needs both dashboard access and the PDF right. It is blocked while either a
        /// calculation or another export runs.
        /// </summary>
        private bool CanExportPDFCommand(object obj)
        {
            if (A_Dash_CollectionIndicators?.Access is not true)
                return false;

            if (A_Dash_CollectionIndicators?.PDF is not true)
                return false;

            return  !_executingCalculate && !_executingExport;
        }

        /// <summary>
        /// Needs dashboard access and no running calculation or export.
        /// </summary>
        private bool CanCalculateCommand(object obj)
        {
            return  (A_Dash_CollectionIndicators?.Access is true)
               && (!_executingCalculate && !_executingExport);
        }

        /// <summary>
        /// Also needs at least one concept loaded, and concepts arrive asynchronously after
        /// construction.
        /// </summary>
        private bool CanConceptCommand(object obj)
        {
            return (A_Dash_CollectionIndicators?.Access is true)
               && (ListOfConcepts?.Any() is true)
               && (!_executingCalculate && !_executingExport);
        }

        /// <summary>
        /// Available until the current token source is cancelled. A calculation, or an export
        /// started after a cancel, creates a new source and enables it again.
        /// </summary>
        protected virtual bool CanCancel(object obj)
        {
            return CancelTokenGlobal.Token.IsCancellationRequested is false;
        }





        /// <summary>
        /// Set for the whole export so that the calculate, concept and export commands all report
        /// false. The finally block clears it on every exit, including the early returns.
        /// </summary>
        private bool _executingExport = false;
        private async Task ExecuteExportPDFCommandAsync(object obj)
        {
            try
            {
                _executingExport = true;
                // Asks WPF to re-evaluate CanExecute so the buttons disable at once.
                CommandManager.InvalidateRequerySuggested();
                // Replaces a cancelled source so the cancel command becomes available again. The
                // export itself never reads the token.
                if (CancelTokenGlobal.Token.IsCancellationRequested)
                    CancelTokenGlobal = new CancellationTokenSource();

                UseExportPdfChartsWithTable useExportPdfCharts = null;
                try
                {
                    // Asks the user for the target file. If the user declines, the method returns
                    // and the finally block resets the busy flag.
                    var (response, accepted) = UtilitiesForPdf.DialogBy("Graficas_de_indicadores_de_Cobranza");

                    if (!accepted)
                        return;

                    // The orientation chosen here is passed to the new document created below.
                    var dialog = new SelectOrientationView(RuntimeEnvironment.GetValidWindowForOwner<MainView>());
                    Nullable<bool> p = dialog.ShowDialog();
                    Domain.Enums.Orientation orientation;
                    if (p.Value)
                    {
                        orientation = dialog.OrientationResponse;
                    }
                    else 
                    {
                        _executingExport = false;
                        CommandManager.InvalidateRequerySuggested();
                        return;
                    }

                    // From this point the document is open, so any failure below closes it in the
                    // catch block. Errors are shown to the user in a message.
                    useExportPdfCharts = new UseExportPdfChartsWithTable(
                       UtilitiesForPdf.GetFileStreamCreateBy(response),
                       UtilitiesForPdf.GetNewDocument(null, 10, 10, 10, 10, orientation));

                    // Attached to the writer before any content is added, so its page events apply
                    // from the first page.
                    var pdfPageEventHelper = new ExportPdf_PdfPageEventHelperWithHeader()
                    {
                        TitleReport = "Indicadores de Cobranza",
                        DescriptionReport = ""
                    };

                    useExportPdfCharts.PDFWritterGlobal.PageEvent = pdfPageEventHelper;

                    // After the metadata, each graph view model supplies a PDF table built with
                    // this exporter and its chart. All of them come from the last calculation, and
                    // a null graph yields null values.
                    useExportPdfCharts.SetMetadata("", "Gráficas de indicadores de Cobranza");

                    //Obtenemos las tablas con los datos de la grafica
                    var tableOne = GraphCollectionOfThePeriodViewModel?.GetTablePdfForExport(useExportPdfCharts);
                    var tableTwo = GraphDebtorCustomersViewModel?.GetTablePdfForExport(useExportPdfCharts);
                    var tableThree = GraphCollectionStatusViewModel?.GetTablePdfForExport(useExportPdfCharts);

                    //Obtenemos las graficas
                    var chartOne = GraphCollectionOfThePeriodViewModel?.GetChart();
                    var chartTwo = GraphDebtorCustomersViewModel?.GetChart();
                    var chartThree = GraphCollectionStatusViewModel?.GetChart();

                    //Insertamos las tarjetas al principio del documento 
                    useExportPdfCharts.InsertCardsInTable(new Dictionary<string, string>()
                    {
                        { "A Cobrar", _amountToBeCollected.ToString($"C{RuntimeEnvironment.PriceDecimals}") },
                        { "Vencido", _amountDue.ToString($"C{RuntimeEnvironment.PriceDecimals}") },
                        { "Tasa de cartera vencida", _percentageOfAmountOverdue.ToString("P2") },
                        { "Documentos Vencidos", _numberOfOverdueDocuments.ToString("N0") },
                        { "Clientes", _numberOfCustomers.ToString("N0") },
                    });

                    //Añadimos las tablas y graficas al documento
                    await useExportPdfCharts.AddChartAndTableInTheSamePage(
                        table: tableOne,
                        chart: chartOne,
                        width: null,
                        header: GraphCollectionOfThePeriodViewModel?.TitleGraph ?? ""
                    );
                    // Only the period graph goes through AddChartAndTableInTheSamePage, while the
                    // debtor and status graphs use AddChartAndTable. The cards inserted earlier
                    // read the backing fields, so they match the last completed calculation, and
                    // money values use the configured price decimals.
                    await useExportPdfCharts.AddChartAndTable(
                        table: tableTwo,
                        chart: chartTwo,
                        width: null,
                        header: GraphDebtorCustomersViewModel?.TitleGraph ?? ""
                    );
                    await useExportPdfCharts.AddChartAndTable(
                        table: tableThree,
                        chart: chartThree,
                        width: null,
                        header: GraphCollectionStatusViewModel?.TitleGraph ?? ""
                    );

                    // The document is closed before it is opened in the default reader so that the
                    // file is complete when shown.
                    useExportPdfCharts.SetCloseDocument();

                    useExportPdfCharts.OpenThisPdfInDefReader();
                }
                catch (Exception ex)
                {
                    // Closes the partly written document. The null check covers failures that
                    // happen before the document exists, such as in the dialogs.
                    useExportPdfCharts?.SetCloseDocument();
                    MessageBox.Show(ex.Message, "Exportar PDF", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                // Runs on every exit path and re-enables the commands.
                _executingExport = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }


        private async Task ExecuteCalculateCommandAsync(object obj)
        {
            // Each run gets a new token source, so a cancel from an earlier run does not stop this
            // one. Every load below reads this source.
            CancelTokenGlobal = new CancellationTokenSource();
            _executingCalculate = true;
             // The AppStarting cursor signals background work while the UI stays usable.
             Mouse.OverrideCursor = Cursors.AppStarting;
            CommandManager.InvalidateRequerySuggested();
            try
            {

            // The filter is built on the dispatcher because it reads UI-bound properties. It is
            // stored before any load starts, since every load and chart update reads this field.
            FilterCollectionIndicator = await Application.Current.Dispatcher.InvokeAsync(GetInterpretFilters, DispatcherPriority.Background);

            // Zeroes the cards and shows the cancel button so that stale values are not displayed
            // during the run.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                VisibilityCancelButton = Visibility.Visible;
                AmountToBeCollected = 0;
                AmountDue = 0;
                PercentageOfAmountOverdue = 0;
                NumberOfOverdueDocuments = 0;
                NumberOfCustomers = 0;
            }, DispatcherPriority.DataBind);



            // New chart instances replace the old ones through their properties, so the view
            // rebinds to fresh charts. The period chart receives this run's filter.
            GraphCollectionOfThePeriodViewModel = new GraphCollectionOfThePeriodViewModel(FilterCollectionIndicator);
            GraphDebtorCustomersViewModel = new GraphDebtorCustomersViewModel();
            GraphCollectionStatusViewModel = new GraphCollectionStatusViewModel();
                // The three loads run concurrently and read the same CancelTokenGlobal. If any of
                // them is cancelled, awaiting WhenAll throws TaskCanceledException.
                await Task.WhenAll(
                    LoadPendingBalanceAndCards(),
                    LoadStatusBalanceAndChart(),
                    LoadCollectionAnalysisAndChart());

                // GetGenerateCardsTask writes the card backing fields without notifications, so
                // the values are announced here once all loads are done.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    OnPropertyChanged("AmountToBeCollected");
                    OnPropertyChanged("AmountDue");
                    OnPropertyChanged("PercentageOfAmountOverdue");
                    OnPropertyChanged("NumberOfOverdueDocuments");
                    OnPropertyChanged("NumberOfCustomers");
                }, DispatcherPriority.DataBind);

            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Cancellation is swallowed above, so a cancelled run ends silently and the
                // displayed cards keep the zeros set at the start, while other errors propagate.
                // Whatever the outcome, this block clears the busy flag, hides the cancel button,
                // restores the cursor and re-queries the commands.
                _executingCalculate = false;
                await Application.Current.Dispatcher.InvokeAsync(() => { VisibilityCancelButton = Visibility.Collapsed; }, DispatcherPriority.DataBind);

                Mouse.OverrideCursor = null;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Async void command handler. It hides the button passed as the command parameter, cancels
        /// the shared source, then re-queries the commands so that Cancel becomes disabled.
        /// </summary>
        protected async void ExecuteCancelCommand(object obj)
        {
            await Task.WhenAll(ExecuteTaskCancelCommandNoAsync(obj as Button), ExecuteTaskCancelCommandAsync());
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Completes synchronously. It returns a task only so that it can join Task.WhenAll.
        /// </summary>
        internal static Task ExecuteTaskCancelCommandNoAsync(Button Btn)
        {
            Btn.Visibility = Visibility.Hidden;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Cancels synchronously and returns a completed task for Task.WhenAll.
        /// </summary>
        Task ExecuteTaskCancelCommandAsync()
        {
            CancelGlobalToken();
            return Task.CompletedTask;
        }

        /// <summary>
        /// On acceptance, the dialog's items replace ListOfConcepts. The new checks take effect at
        /// the next calculation, when the filter is rebuilt.
        /// </summary>
        private void ExecuteConceptCommand(object obj)
        {
            var dialog = new DialogSelectConceptView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), ListOfConcepts, "Concepto");
            if (dialog.ShowDialog().Value)
            {
                ListOfConcepts = dialog.Items;
            }
        }

       

        /// <summary>
        /// Switches between hidden filters with EyeOff and visible filters with EyeOpen. Any other
        /// icon kind leaves both unchanged.
        /// </summary>
        private void ExecuteAlterVisibilityCardFilters(object obj)
        {
            if(KindOfEye == PackIconKind.EyeOff)
            {
                VisibilityCardFilters = Visibility.Visible;
                KindOfEye = PackIconKind.EyeOpen;
                return;
            }

            if(KindOfEye == PackIconKind.EyeOpen)
            {
                VisibilityCardFilters = Visibility.Collapsed;
                KindOfEye = PackIconKind.EyeOff;
                return;
            }
        }


        /// <summary>
        /// Signals every load and chart update holding this source's token. The source is not
        /// replaced here, so CanCancel stays false until the next calculation or export.
        /// </summary>
        internal void CancelGlobalToken() 
        {
            CancelTokenGlobal.Cancel();
        }



        //Todas las tasks asincronas constructoras de las cards
        Task GetGenerateCardsTask(ConcurrentBag<PendingBalanceDocument> bagOfPendingBalanceDocument, CancellationToken cancellationToken) 
        {
            // Computes the five card values in one pass over the pending-balance documents.
            // Sorting by customer groups equal ids, so counting each change of IdCustomer gives
            // the number of distinct customers. Example: customer 1 owes 100 due before the
            // cut-off and 50 due after, and customer 2 owes 50 due before. The result is 2
            // customers, 200 to collect, 150 due, 2 overdue documents and a ratio of 0.75.
            if (bagOfPendingBalanceDocument is null)
                throw new ArgumentNullException("bagOfPendingBalanceDocument", "No puede ser nulo");

            double amountToBeCollected = 0;
            double amountDue = 0;
            double percentageOfAmountDue = 0;
            int numberOfOverdueDocuments = 0;
            int numberOfCustomers = 0;
            // Starts at -1 so the first document always counts a customer, unless its IdCustomer
            // is -1.
            int lastID = -1;

            foreach (var pendingBalance in bagOfPendingBalanceDocument.OrderBy(x => x.IdCustomer))
            {
                // Checked before each document. The exception surfaces as cancellation in
                // ExecuteCalculateCommandAsync.
                if (cancellationToken.IsCancellationRequested)
                    throw new TaskCanceledException("Cancelación en procedimientos de calculo de tarjetas informativas");

                if (lastID != pendingBalance.IdCustomer) 
                {
                    lastID = pendingBalance.IdCustomer;
                    numberOfCustomers += 1;
                }

                // NaN balances count as zero.
                amountToBeCollected += double.IsNaN(pendingBalance.Outstanding) ? 0 : pendingBalance.Outstanding;
                // A document counts as overdue only when it expires strictly before the filter's
                // cut-off date, so one expiring on the cut-off date is not overdue.
                if (pendingBalance.ExpirationDate.CompareTo(FilterCollectionIndicator.CutOffDate) < 0)
                {
                    amountDue += double.IsNaN(pendingBalance.Outstanding) ? 0 : pendingBalance.Outstanding;
                    numberOfOverdueDocuments += 1;
                }
            }

            // A zero total yields 0 instead of the NaN from 0/0.
            percentageOfAmountDue = amountToBeCollected == 0 ? 0 : amountDue / amountToBeCollected;

            // Written to the backing fields without notifications, and the caller raises them
            // after all loads finish. The method runs synchronously, so the values are already set
            // when the completed task is returned.
            _amountToBeCollected = amountToBeCollected;
            _amountDue = amountDue;
            _percentageOfAmountOverdue = percentageOfAmountDue;
            _numberOfOverdueDocuments = numberOfOverdueDocuments;
            _numberOfCustomers = numberOfCustomers;

            return Task.CompletedTask;
        }


        /// <summary>
        /// Task para carga de datos de estado de balance para generar las graficas necesarias
        /// </summary>
        /// <returns></returns>
        /// <exception cref="TaskCanceledException"></exception>
        /// <exception cref="Exception"></exception>
        async Task GetDataLoadStatusBalanceDocument()
        {
            try
            {
                // Returns early only when no filter exists and the token source is cancelled or
                // absent. Otherwise the query runs with the current filter.
                if (FilterCollectionIndicator is null)
                {
                    if (CancelTokenGlobal?.IsCancellationRequested ?? true)
                        return;
                }

                Task<List<PendingBalanceDocument>> task = null;
                // The repository receives the shared token. If no task comes back, the previous
                // list is kept.
                task = _documentRepository?.GetDocumentsStatusBalance(FilterCollectionIndicator, CancelTokenGlobal.Token);
                if (task is not null)
                    ListOfStatusBalanceDocument = await task;

                // Each document adjusts its amounts for currency if needed, in parallel. This
                // finishes before the chart update reads the list.
                ListOfStatusBalanceDocument?.AsParallel()?.ForAll(p => { p.ModifyImportsIfRequireAlterCurrency(); });
            }
            catch (TaskCanceledException e)
            {
                // Rethrown as TaskCanceledException with the stage appended and the original kept
                // as the inner exception, so the caller's cancellation handling still applies.
                throw new TaskCanceledException(string.Concat(e.Message, "\nMomento: --Leyendo repositorio de datos para estado de balance--"), e);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Task para carga de datos de balance pendiente para generar las graficas necesarias.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="TaskCanceledException"></exception>
        /// <exception cref="Exception"></exception>
        async Task GetDataLoadPendingBalanceDocument()
        {
            try
            {
                if (FilterCollectionIndicator is null)
                {
                    if (CancelTokenGlobal?.IsCancellationRequested ?? true)
                        return;
                }

                Task<List<PendingBalanceDocument>> task = null;
                // Same flow as the status-balance load, but against the pending-balance query,
                // whose result also feeds the cards.
                task = _documentRepository?.GetDocumentsPendingBalance(FilterCollectionIndicator, CancelTokenGlobal.Token);
                if (task is not null)
                    ListOfPendingBalanceDocument = await task;

                ListOfPendingBalanceDocument?.AsParallel()?.ForAll(p => { p.ModifyImportsIfRequireAlterCurrency(); });
            }
            catch (TaskCanceledException e)
            {
                throw new TaskCanceledException(string.Concat(e.Message,"\nMomento: --Leyendo repositorio de datos para balance pendiente--"),e);
            }
            catch (Exception)
            {
                throw;
            }
        }


        async Task GetDataLoadCollectionAnalysis()
        {
            try
            {
                if (FilterCollectionIndicator is null)
                {
                    if (CancelTokenGlobal?.IsCancellationRequested ?? true)
                        return;
                }

                Task<List<CollectionAnalysi>> task = null;
                // Passes the system currency id to the query. Unlike the two balance loads, no
                // per-document currency adjustment follows.
                task = _documentRepository?.GetCollectionAnalysis(FilterCollectionIndicator, CancelTokenGlobal.Token, RuntimeEnvironment.IdCurrencySystem);

                if (task is not null)
                    ListOfCollectionAnalysis = await task;
            }
            catch (TaskCanceledException e)
            {
                throw new TaskCanceledException(string.Concat(e.Message, "\nMomento: --Leyendo repositorio de datos para balance pendiente--"), e);
            }
            catch (Exception)
            {
                throw;
            }
        }



        /// <summary>
        /// Construimos los filtros para la Query. 
        /// </summary>
        FilterCollectionIndicator GetInterpretFilters() 
        {
            // Example: checked concepts with ids 2 and 5 give "2,5". ListOfConcepts must already
            // be loaded, which is why the initial calculation waits for it.
            var idConceptDocument = string.Join(",", ListOfConcepts.Where(concept => concept.IsChecked).Select(concept => concept.Id));

            DateTime initialDate;
            DateTime finalDate;
            // Each period resolves to whole dates relative to today. Only the custom period and a
            // missing selection use the user's date pickers.
            if (ItemOfPeriod is not null)
            {
                switch (ItemOfPeriod.ID)
                {
                    case 1: initialDate = DateTime.Today.Date; finalDate = DateTime.Today.Date; break;
                    // Weeks run Monday to Sunday. For example, on a Wednesday the range runs from
                    // two days back to four days ahead, and on a Sunday from six days back to
                    // today.
                    case 2:
                        {
                            switch (DateTime.Today.DayOfWeek)
                            {
                                case DayOfWeek.Sunday: initialDate = DateTime.Today.Date.AddDays(-6); finalDate = DateTime.Today.Date; break;
                                case DayOfWeek.Monday: initialDate = DateTime.Today.Date; finalDate = DateTime.Today.Date.AddDays(6); break;
                                case DayOfWeek.Tuesday: initialDate = DateTime.Today.Date.AddDays(-1); finalDate = DateTime.Today.Date.AddDays(5); break;
                                case DayOfWeek.Wednesday: initialDate = DateTime.Today.Date.AddDays(-2); finalDate = DateTime.Today.Date.AddDays(4); break;
                                case DayOfWeek.Thursday: initialDate = DateTime.Today.Date.AddDays(-3); finalDate = DateTime.Today.Date.AddDays(3); break;
                                case DayOfWeek.Friday: initialDate = DateTime.Today.Date.AddDays(-4); finalDate = DateTime.Today.Date.AddDays(2); break;
                                case DayOfWeek.Saturday:
                                default: initialDate = DateTime.Today.Date.AddDays(-5); finalDate = DateTime.Today.Date.AddDays(1); break;
                            };
                        }; break;
                    // First to last day of the current month, computed as in the constructor.
                    case 3:
                        {
                            initialDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                            var finalMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                            finalMonth = finalMonth.AddMonths(1);
                            finalDate = finalMonth.AddDays(-1);
                        }; break;
                    // Bimesters pair January with February, March with April, and so on: an even
                    // month reaches back one month and an odd month forward one. For example,
                    // April gives March 1 to April 30, and May gives May 1 to June 30.
                    case 4:
                        {
                            if (DateTime.Today.Month % 2 == 0)
                            {
                                initialDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
                                var time = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                                time = time.AddMonths(1);
                                finalDate = time.AddDays(-1);
                            }
                            else
                            {
                                initialDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                                var time = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                                time = time.AddMonths(2);
                                finalDate = time.AddDays(-1);
                            }
                        }; break;
                    // more is the number of months to the quarter's closing month (3, 6, 9 or 12).
                    // The range starts two months before that month and ends on its last day. For
                    // example, May has more equal to 1, giving April 1 to June 30, and March has
                    // more equal to 0, giving January 1 to March 31.
                    case 5:
                        {
                            int more = 0;
                            for (; more <= 3; more++)
                            {
                                if ((DateTime.Today.Month + more) % 3 == 0)
                                    break;
                            }

                            var time = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                            var m = time.AddMonths(more - 2);
                            initialDate = m;
                            time = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                            time = time.AddMonths(more + 1);
                            finalDate = time.AddDays(-1);
                        }; break;
                    // The whole calendar year, January 1 to December 31.
                    case 6:
                        {
                            initialDate = new DateTime(DateTime.Today.Year, 1, 1);
                            var time = new DateTime(DateTime.Today.Year + 1, 1, 1);
                            finalDate = time.AddDays(-1);
                        }; break;
                    case 7:
                        {
                            initialDate = InitialDate.Date;
                            finalDate = FinalDate.Date;
                        }; break;
                    // Unknown ids fall back to today only.
                    default: initialDate = DateTime.Today.Date; finalDate = DateTime.Today.Date; break;
                };
            }
            else
            {
                initialDate = InitialDate.Date;
                finalDate = FinalDate.Date;
            }



            //tratando valores númericos
            var range = new int[7];
            // Seven aging buckets centred on zero, one step of valueRange apart. With 15 the array
            // is -45, -30, -15, 0, 15, 30, 45, and if parsing fails every entry stays 0.
            if (Int32.TryParse(ValueOfRange, out int valueRange))
            {
                for (int i = 0; i < range.Length; i++)
                {
                    range[i] = valueRange * (i - 3);
                }
            }


            // The cut-off date comes from the backing field with its time part dropped, and Rangue
            // carries the buckets.
            return new FilterCollectionIndicator()
            {
                CutOffDate = _cutOffDate.Date,
                InitialDate = initialDate,
                FinalDate = finalDate,
                IdConceptDocument = idConceptDocument,
                Rangue = range,
            };
        }

        /// <summary>
        /// Actualiza en el campo de preferencia elegido por el usuario para la gráfica que muestra la recuperación de cartera
        /// </summary>
        void InitializeGraphicOnRenderingPeriod()
        {
            // Matches the stored preference against the period ids. If none matches, the current
            // selection stays, which is Month by default.
            var ItemRanking = ListOfPeriod?.Where(x => Settings.Default.Preference_CollectionIndicators_Range == x.ID)?.FirstOrDefault();
            if (ItemRanking is not null)
                ItemOfPeriod = ItemRanking;
        }

        /// <summary>
        /// The pending-balance list feeds both the debtor chart and the cards, each through its own
        /// ConcurrentBag. Both start only after the load completes.
        /// </summary>
        async Task LoadPendingBalanceAndCards()
        {
            await GetDataLoadPendingBalanceDocument();
            await Task.WhenAll(
                GraphDebtorCustomersViewModel.UpdateChart(new ConcurrentBag<PendingBalanceDocument>(ListOfPendingBalanceDocument), FilterCollectionIndicator, CancelTokenGlobal.Token),
                GetGenerateCardsTask(new ConcurrentBag<PendingBalanceDocument>(ListOfPendingBalanceDocument), CancelTokenGlobal.Token));
        }

        /// <summary>
        /// Status-balance documents go to the period chart, which already holds this run's filter
        /// from its constructor, so only the token is passed.
        /// </summary>
        async Task LoadStatusBalanceAndChart()
        {
            await GetDataLoadStatusBalanceDocument();
            await GraphCollectionOfThePeriodViewModel.UpdateChart(new ConcurrentBag<PendingBalanceDocument>(ListOfStatusBalanceDocument), CancelTokenGlobal.Token);
        }

        /// <summary>
        /// Collection-analysis rows go to the status chart together with the filter and the shared
        /// token.
        /// </summary>
        async Task LoadCollectionAnalysisAndChart()
        {
            await GetDataLoadCollectionAnalysis();
            await GraphCollectionStatusViewModel.UpdateChart(new ConcurrentBag<CollectionAnalysi>(ListOfCollectionAnalysis), FilterCollectionIndicator, CancelTokenGlobal.Token);
        }
    }
}
