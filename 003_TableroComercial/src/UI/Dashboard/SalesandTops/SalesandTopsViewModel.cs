/*
 * Drives a sales dashboard panel with four charts: sales-cost-utility (VCU), top customers, top
 * products and top agents, each optionally compared against a second fiscal year. The constructor
 * starts a background load of years, months, document models and concepts, picks defaults from
 * today's date, and then runs one calculation. A calculation goes through InterpretFilters to
 * build PrimaryFilter and an optional CompareFilter, then DataLoad fills PrimaryBag and
 * CompareBag, then the four child graph view models update their data and masks in parallel. The
 * flags _isCalculating, _isExporting and _isSelChangeModifyCalculateTops feed the CanExecute
 * checks, so while one of these operations runs the others stay disabled. CancelTokenGlobal is
 * shared with the child graphs and is replaced by a fresh source whenever a cancelled one is
 * found.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Dashboard.SalesandTops.Graphics;
using Tablero_Comercial.UI.Dialogs.SelectConcept;
using Tablero_Comercial.UI.Dialogs.SelectExport;
using Tablero_Comercial.UI.Main;
using PdfPTable = iTextSharp.text.pdf.PdfPTable;

namespace Tablero_Comercial.UI.Dashboard.SalesandTops
{
    /// <summary>
    /// Every bindable property below stores its value and raises OnPropertyChanged through
    /// ViewModelBase, so the view refreshes on each assignment, including assignments made from the
    /// background load.
    /// </summary>
    internal class SalesandTopsViewModel : ViewModelBase
    {
        #region Declaracion de Variables

        // Filtros Auxiliares
        internal CancellationTokenSource CancelTokenGlobal = new CancellationTokenSource();
        /// <summary>
        /// Rebuilt on every successful InterpretFilters call and handed to the repository and all
        /// four graphs; GenerateExportList also reads its dates to build export file names.
        /// </summary>
        internal FilterReport PrimaryFilter = new FilterReport();
        /// <summary>
        /// Starts as an empty filter, but InterpretFilters sets it to null when comparison is off.
        /// DataLoad and GenerateExportList both branch on that null to decide whether a comparison
        /// exists.
        /// </summary>
        internal FilterReport CompareFilter = new FilterReport();
        /// <summary>
        /// Captured from SelectReportIn only inside InterpretFilters, so later mask updates use the
        /// mode of the last calculation rather than the live combo selection.
        /// </summary>
        internal ModePresentation ModePresentation;

        // Variables para Determinar prioridad de manejo de DialogResult de Dialogs
        private bool _isCalculating, _isExporting, _isSelChangeModifyCalculateTops;
        /// <summary>
        /// Holds the enum taken from ItemCBCalculateForm at calculation time; only the VCU graph
        /// receives this enum, while the top graphs receive the whole ItemComboEnum.
        /// </summary>
        private CalculateFormTop CalculateFormTop;

        // Datos por Utilizar
        private ConcurrentBag<DocumentMovent> PrimaryBag, CompareBag;

        // ViewModel Graph X
        private GraphTopCustomer_ContrastAmountUnits_ComparativeExercise_ViewModel _topClientsViewModel
            = new GraphTopCustomer_ContrastAmountUnits_ComparativeExercise_ViewModel();
        /// <summary>
        /// CanExportCommand needs this child's CartesianChartClients to have a series, so export
        /// stays disabled until a calculation has drawn the chart.
        /// </summary>
        public GraphTopCustomer_ContrastAmountUnits_ComparativeExercise_ViewModel TopClientesViewModel
        {
            get { return _topClientsViewModel; }
            set { _topClientsViewModel = value; OnPropertyChanged(nameof(TopClientesViewModel)); }
        }

        private GraphTopProduct_ContrastAmountsUnits_ComparativeExercise_ViewModel _topProductsViewModel
            = new GraphTopProduct_ContrastAmountsUnits_ComparativeExercise_ViewModel();
        /// <summary>
        /// Top products graph; exported as the fourth section of the full report and on its own
        /// under export id 4.
        /// </summary>
        public GraphTopProduct_ContrastAmountsUnits_ComparativeExercise_ViewModel TopProductsViewModel
        {
            get { return _topProductsViewModel; }
            set { _topProductsViewModel = value; OnPropertyChanged(nameof(TopProductsViewModel)); }
        }

        private GraphTopAgent_ContrastAmountsUnits_ComparativeExercise_ViewModel _topAgentsViewModel
            = new GraphTopAgent_ContrastAmountsUnits_ComparativeExercise_ViewModel();
        /// <summary>
        /// Top agents graph; exported last in the full report and on its own under export id 5.
        /// </summary>
        public GraphTopAgent_ContrastAmountsUnits_ComparativeExercise_ViewModel TopAgentsViewModel
        {
            get { return _topAgentsViewModel; }
            set { _topAgentsViewModel = value; OnPropertyChanged(nameof(TopAgentsViewModel)); }
        }

        // ViewModel Graph VCU
        private GraphVCUViewModel _vcuViewModel = new GraphVCUViewModel();
        /// <summary>
        /// The VCU child is the only graph that takes a CalculateFormTop enum and a mask update
        /// without a title; it is exported first in the full report.
        /// </summary>
        public GraphVCUViewModel VCUViewModel
        {
            get { return _vcuViewModel; }
            set { _vcuViewModel = value; OnPropertyChanged(nameof(VCUViewModel)); }
        }

        #endregion

        #region Declaracion de Propiedades

        private Visibility _IsCancelVisibility = Visibility.Collapsed;
        public Visibility IsCancelVisibility
        {
            get { return _IsCancelVisibility; }
            set { _IsCancelVisibility = value; OnPropertyChanged(nameof(IsCancelVisibility)); }
        }

        /// <summary>
        /// Recomputed from the PDF permission on each read. The setter stores nothing and only
        /// raises the notification, which makes the binding read the getter again.
        /// </summary>
        public Visibility V_Export
        {
            get
            {
                if (Authorization.A_Dash_SalesAndTops.PDF)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set { OnPropertyChanged(nameof(V_Export)); }
        }
        /// <summary>
        /// Turned off by ExecuteSelectChangedReportInCommand whenever the report is shown in units.
        /// </summary>
        private bool _IsEnabledCheckDiscount = true;
        public bool IsEnabledCheckDiscount
        {
            get { return _IsEnabledCheckDiscount; }
            set { _IsEnabledCheckDiscount = value; OnPropertyChanged(nameof(IsEnabledCheckDiscount)); }
        }

        /// <summary>
        /// Built once when the view model is created. Without SalesUtilityAccess only the sales
        /// entry exists; with it, the utility and margin entries are also offered. A later change
        /// to the access flag is not reflected unless the list is replaced.
        /// </summary>
        private List<ItemComboEnum> _listOfCalculateForm = !RuntimeEnvironment.SalesUtilityAccess
            ? new List<ItemComboEnum>()
            {
                new ItemComboEnum { Id = 1, Description = "Ventas", EnumItem = CalculateFormTop.Import },
            }

            : new List<ItemComboEnum>()
                    {
                        new ItemComboEnum { Id = 1, Description = "Ventas", EnumItem = CalculateFormTop.Import },

                        new ItemComboEnum { Id = 2, Description = "Utilidad", EnumItem = CalculateFormTop.Utility },

                        new ItemComboEnum { Id = 3, Description = "Margen", EnumItem = CalculateFormTop.Margin },
                    }

; 
        /// <summary>
        /// The constructor selects the first entry, which is always the sales (Import) one.
        /// InterpretFilters casts its EnumItem to CalculateFormTop and falls back to Import when
        /// nothing is selected.
        /// </summary>
        public ItemComboEnum ItemCBCalculateForm
        {
            get { return _itemCBCalculateForm; }
            set { _itemCBCalculateForm = value; OnPropertyChanged(nameof(ItemCBCalculateForm)); }
        }

        private ItemComboEnum _itemCBCalculateForm;
        public List<ItemComboEnum> ListOfCalculateForm
        {
            get { return _listOfCalculateForm; }
            set { _listOfCalculateForm = value; OnPropertyChanged(nameof(ListOfCalculateForm)); }
        }

        private ModelDocument _modelDocumentItem;
        /// <summary>
        /// Its Value and Name go into PrimaryFilter. A selection change runs SelectChangedCommand,
        /// which reloads ConceptList for the new model.
        /// </summary>
        public ModelDocument ModelDocumentItem
        {
            get { return _modelDocumentItem; }
            set { _modelDocumentItem = value; OnPropertyChanged(nameof(ModelDocumentItem)); }
        }

        private List<ModelDocument> _modelDocumentList;
        public List<ModelDocument> ModelDocumentList
        {
            get { return _modelDocumentList; }
            set { _modelDocumentList = value; OnPropertyChanged(nameof(ModelDocumentList)); }
        }

        private AnnualExercise _SelectExercise;
        /// <summary>
        /// Supplies the year for both the initial and the final date, and its year is left out of
        /// ListExerciseCompare.
        /// </summary>
        public AnnualExercise SelectExercise
        {
            get { return _SelectExercise; }
            set { _SelectExercise = value; OnPropertyChanged(nameof(SelectExercise)); }
        }

        private List<AnnualExercise> _ListExercise;
        public List<AnnualExercise> ListExercise
        {
            get { return _ListExercise; }
            set { _ListExercise = value; OnPropertyChanged(nameof(ListExercise)); }
        }

        private PeriodMonth _SelectPeriodIni;
        /// <summary>
        /// The month's Id is used directly as the month number in the DateTime constructor, and
        /// LoadInitialResources matches it against DateTime.Now.Month, so Ids are expected to be 1
        /// to 12.
        /// </summary>
        public PeriodMonth SelectPeriodIni
        {
            get { return _SelectPeriodIni; }
            set { _SelectPeriodIni = value; OnPropertyChanged(nameof(SelectPeriodIni)); }
        }

        private List<PeriodMonth> _ListPeriodIni;
        public List<PeriodMonth> ListPeriodIni
        {
            get { return _ListPeriodIni; }
            set { _ListPeriodIni = value; OnPropertyChanged(nameof(ListPeriodIni)); }
        }

        private PeriodMonth _SelectPeriodFin;
        /// <summary>
        /// Read only when IsCheckedRango is true; CanCalculateCommand then requires it to be
        /// non-null.
        /// </summary>
        public PeriodMonth SelectPeriodFin
        {
            get { return _SelectPeriodFin; }
            set { _SelectPeriodFin = value; OnPropertyChanged(nameof(SelectPeriodFin)); }
        }

        private List<PeriodMonth> _ListPeriodFin;
        /// <summary>
        /// Holds only the months that follow SelectPeriodIni in ListPeriodIni order, so a range
        /// cannot end before it starts.
        /// </summary>
        public List<PeriodMonth> ListPeriodFin
        {
            get { return _ListPeriodFin; }
            set { _ListPeriodFin = value; OnPropertyChanged(nameof(ListPeriodFin)); }
        }

        private bool _IsEnabledPeriodFin;
        /// <summary>
        /// Mirrors IsCheckedRango through RadioRangeCommand.
        /// </summary>
        public bool IsEnabledPeriodFin
        {
            get { return _IsEnabledPeriodFin; }
            set { _IsEnabledPeriodFin = value; OnPropertyChanged(nameof(IsEnabledPeriodFin)); }
        }

        private bool _IsCheckedMensual = true;
        public bool IsCheckedMensual
        {
            get { return _IsCheckedMensual; }
            set { _IsCheckedMensual = value; OnPropertyChanged(nameof(IsCheckedMensual)); }
        }

        private bool _IsCheckedRango;
        /// <summary>
        /// When true, the end date is the last day of SelectPeriodFin's month; otherwise it is the
        /// last day of SelectPeriodIni's month.
        /// </summary>
        public bool IsCheckedRango
        {
            get { return _IsCheckedRango; }
            set { _IsCheckedRango = value; OnPropertyChanged(nameof(IsCheckedRango)); }
        }

        private AnnualExercise _SelectExerciseCompare;
        /// <summary>
        /// Supplies the year used by CompareFilter. With IsCheckedCompare set, calculation is
        /// blocked while this is null.
        /// </summary>
        public AnnualExercise SelectExerciseCompare
        {
            get { return _SelectExerciseCompare; }
            set { _SelectExerciseCompare = value; OnPropertyChanged(nameof(SelectExerciseCompare)); }
        }

        private List<AnnualExercise> _ListExerciseCompare;
        public List<AnnualExercise> ListExerciseCompare
        {
            get { return _ListExerciseCompare; }
            set { _ListExerciseCompare = value; OnPropertyChanged(nameof(ListExerciseCompare)); }
        }

        private bool _IsEnabledExerciseCompare;
        /// <summary>
        /// Mirrors IsCheckedCompare through CheckCompareCommand.
        /// </summary>
        public bool IsEnabledExerciseCompare
        {
            get { return _IsEnabledExerciseCompare; }
            set { _IsEnabledExerciseCompare = value; OnPropertyChanged(nameof(IsEnabledExerciseCompare)); }
        }

        private bool _IsCheckedIncludeDiscount;
        /// <summary>
        /// Copied into PrimaryFilter.IsItIncludeDiscounts, and through Clone into CompareFilter as
        /// well.
        /// </summary>
        public bool IsCheckedIncludeDiscount
        {
            get { return _IsCheckedIncludeDiscount; }
            set { _IsCheckedIncludeDiscount = value; OnPropertyChanged(nameof(IsCheckedIncludeDiscount)); }
        }

        private bool _IsCheckedCompare;
        public bool IsCheckedCompare
        {
            get { return _IsCheckedCompare; }
            set { _IsCheckedCompare = value; OnPropertyChanged(nameof(IsCheckedCompare)); }
        }

        /// <summary>
        /// Two presentation modes; the constructor selects the first (amounts), and
        /// InterpretFilters uses Imports when nothing is selected.
        /// </summary>
        private List<ReportIn> _ListReportIn = new List<ReportIn>() { new ReportIn() { Id = 1, Description = "Importes", Mode = ModePresentation.Imports }, new ReportIn() { Id = 2, Description = "Unidades", Mode = ModePresentation.Units } };
        public List<ReportIn> ListReportIn
        {
            get { return _ListReportIn; }
            set { _ListReportIn = value; OnPropertyChanged(nameof(ListReportIn)); }
        }

        private ReportIn _SelectReportIn;
        public ReportIn SelectReportIn
        {
            get { return _SelectReportIn; }
            set { _SelectReportIn = value; OnPropertyChanged(nameof(SelectReportIn)); }
        }

        private Visibility _VisibilityProgress = Visibility.Collapsed;
        public Visibility VisibilityProgress
        {
            get { return _VisibilityProgress; }
            set { _VisibilityProgress = value; OnPropertyChanged(nameof(VisibilityProgress)); }
        }

        private bool _IsIndeterminate;
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set { _IsIndeterminate = value; OnPropertyChanged(nameof(IsIndeterminate)); }
        }

        private double _ValueProgress;
        public double ValueProgress
        {
            get { return _ValueProgress; }
            set { _ValueProgress = value; OnPropertyChanged(nameof(ValueProgress)); }
        }

        private string _DescriptionLabelProgress = string.Empty;
        public string DescriptionLabelProgress
        {
            get { return _DescriptionLabelProgress; }
            set { _DescriptionLabelProgress = value; OnPropertyChanged(nameof(DescriptionLabelProgress)); }
        }

        #endregion

        #region Declaracion de Comandos

        /// <summary>
        /// Applies a new calculation form to the three top graphs by re-masking the data they
        /// already hold, without querying the repository again.
        /// </summary>
        public ICommand SelectChangedCalculateFormCommand { get; set; }

        /// <summary>
        /// Both are async commands wrapping Task-returning methods; their CanExecute checks read
        /// the busy flags.
        /// </summary>
        public ICommand CalculateCommand { get; protected set; }
        public ICommand ExportCommand { get; protected set; }

        public ICommand ConceptCommand { get; protected set; }
        /// <summary>
        /// Enabled only while the current token source has not been cancelled.
        /// </summary>
        public ICommand CancelCommand { get; protected set; }
        public ICommand CheckCompareCommand { get; protected set; }
        public ICommand SelectChangedPeriodCommand { get; protected set; }
        public ICommand SelectChangedYearCommand { get; protected set; }
        public ICommand MoveFocusNextCommand { get; protected set; }
        public ICommand SelectChangedCommand { get; protected set; }
        public ICommand SelectChangedReportInCommand { get; protected set; }
        public ICommand RadioRangeCommand { get; protected set; }

        #endregion

        #region Declaracion de Implementaciones Auxiliares

        /// <summary>
        /// All three are created in the constructor before LoadInitialResources starts, because
        /// that load uses them immediately.
        /// </summary>
        private readonly IDocumentRepository _documentRepository;
        private readonly ICompanyRepository _companyRepository;
        private readonly IConceptRepository _conceptRepository;

        #endregion

        #region Declaracion de logica automatica del panel

        /// <summary>
        /// Called without await from the constructor, so the constructor returns before the lists
        /// are filled. The combo setup runs on a thread-pool thread, and the first calculation
        /// starts only after all of it is done.
        /// </summary>
        private async void LoadInitialResources()
        {
            // Each step depends on the previous one: months follow the chosen year, final months
            // follow the initial month, and concepts follow the chosen model.
            await Task.Run(async () =>
            {
                // Carga Inicial de Años
                ListExercise = await _companyRepository?.GetYears();

                // Carga Inicial de Periodo Inicial
                ListPeriodIni = await _companyRepository?.GetPeriodMonths();

                // Selecciona el Año y Periodo Actual al cargar el Módulo
                SelectExercise = ListExercise?.Where(x => x.Year == DateTime.Now.Year)?.ToList()?.FirstOrDefault();
                // When today's year is not in the list, the last listed year and its last month
                // are used instead of the current month.
                if (SelectExercise == null)
                {
                    SelectExercise = ListExercise?.LastOrDefault();
                    SelectPeriodIni = ListPeriodIni?.LastOrDefault();
                }
                else
                {
                    // Matches the month Id against today's month; if no Id matches, the first
                    // month is used.
                    SelectPeriodIni = ListPeriodIni?.Where(x => x.Id == DateTime.Now.Month)?.ToList()?.FirstOrDefault();
                    if (SelectPeriodIni == null)
                        SelectPeriodIni = ListPeriodIni?.FirstOrDefault();
                }

                // Carga Inicial de Periodo Final
                ListPeriodFin = ListPeriodIni?.Skip(ListPeriodIni.IndexOf(SelectPeriodIni) + 1)?.ToList();
                // When the initial month is the last one, ListPeriodFin is empty and this stays
                // null. Calculation is still allowed because range mode is off by default.
                SelectPeriodFin = ListPeriodFin?.FirstOrDefault();

                // Carga Inicial de Periodo de Comparativa
                ListExerciseCompare = ListExercise?.Where(x => x.Year != SelectExercise.Year)?.ToList();
                // The compare year defaults to the last year in the list other than the selected
                // one.
                SelectExerciseCompare = ListExerciseCompare?.LastOrDefault();

                // Carga Inicial de Modelos
                ModelDocumentList = await _companyRepository?.GetModelDocuments();
                // The first model is selected so that concepts can be loaded for it on the next
                // line.
                ModelDocumentItem = ModelDocumentList?.FirstOrDefault();

                // Carga Inicial de Conceptos
                ConceptList = await _conceptRepository?.GetConceptsByModel(ModelDocumentItem);

            });

            // Draws the charts once with the defaults. Any exception is discarded, since nothing
            // awaits this method.
            try
            {
                // Carga Inicial de Gráficas
                await ExecuteCalculateCommand(null);
            }
            catch (Exception) { }
        }

        #endregion

        #region :: Funciones de Soporte

        /// <summary>
        /// A missing authorization object counts as no access, and re-masking is refused while a
        /// calculation, export or earlier re-mask is running.
        /// </summary>
        private bool CanSelectChangedCalculateFormCommand(ComboBox comboBox)
        {
            return ((Authorization.A_Dash_SalesAndTops?.Access ?? false) && !_isCalculating && !_isExporting && !_isSelChangeModifyCalculateTops);
        }

        /// <summary>
        /// Hides the cancel button passed in and returns an already completed task, so it can sit
        /// in Task.WhenAll next to PerformCancel.
        /// </summary>
        internal static Task Btn_ClickAsync(Button Btn)
        {
            Btn.Visibility = Visibility.Collapsed;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Wraps the synchronous cancel in a completed task for the same Task.WhenAll.
        /// </summary>
        private Task PerformCancel()
        {
            CancelGlobalToken();
            return Task.CompletedTask;
        }
           
        #endregion

        /// <summary>
        /// Defaults are selected before the commands are built, and the load runs last, because it
        /// ends by executing the calculation, which reads both.
        /// </summary>
        public SalesandTopsViewModel()
        {
            // Inicializando Instancias
            _documentRepository = new DocumentRepository();
            _companyRepository = new CompanyRepository();
            _conceptRepository = new ConceptRepository();

            // Selects amounts as the default presentation mode.
            SelectReportIn = ListReportIn?.FirstOrDefault(); // Representado En
            ItemCBCalculateForm = ListOfCalculateForm?.FirstOrDefault(); // Mode de Ventas

            // RelayCommand<T> passes the command parameter typed as T, such as the ComboBox that
            // raised the change.
            SelectChangedCalculateFormCommand = new RelayCommand<ComboBox>(ExecuteSelectChangedCalculateFormCommand, CanSelectChangedCalculateFormCommand);
            // ExecuteCalculateCommand returns a Task, so it needs the async command wrapper,
            // unlike the void handlers below.
            CalculateCommand = new ViewModelCommandAsync(ExecuteCalculateCommand, CanCalculateCommand);
            ExportCommand = new ViewModelCommandAsync(ExecuteExportCommand, CanExportCommand);
            ConceptCommand = new ViewModelCommand(ExecuteConceptCommand, CanConceptCommand);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancelCommand);
            CheckCompareCommand = new ViewModelCommand(ExecuteCheckCompareCommand);
            SelectChangedPeriodCommand = new RelayCommand<object>(ExecuteSelectChangedPeriodCommand, CanSelectChangedPeriod);
            SelectChangedYearCommand = new RelayCommand<object>(ExecuteSelectChangedYearCommand, CanSelectChangedYear);
            MoveFocusNextCommand = new RelayCommand<object>(ExecuteMoveFocusNextCommand);
            SelectChangedCommand = new RelayCommand<object>(ExecuteSelChangeCommand, CanSelChange);
            SelectChangedReportInCommand = new RelayCommand<object>(ExecuteSelectChangedReportInCommand);
            RadioRangeCommand = new ViewModelCommand(ExecuteRadioRangeCommand);

            // Fire-and-forget; see LoadInitialResources.
            LoadInitialResources();
        }

        #region Metodos de Comandos

        /// <summary>
        /// Every part must hold. Example: with comparison checked and no other year available,
        /// SelectExerciseCompare is null and the button stays disabled. A model, a presentation
        /// mode and an initial month are always required.
        /// </summary>
        private bool CanCalculateCommand(object obj)
        {
            return ((Authorization.A_Dash_SalesAndTops?.Access ?? false) && !_isCalculating && !_isExporting && !_isSelChangeModifyCalculateTops &&
                    !(IsCheckedCompare && SelectExerciseCompare == null) && !(IsCheckedRango && SelectPeriodFin == null) &&
                    ModelDocumentItem != null && SelectReportIn != null && SelectPeriodIni != null);
        }

        /// <summary>
        /// Besides the access and PDF permissions, all four charts must already have series, which
        /// first happens after a successful calculation.
        /// </summary>
        private bool CanExportCommand(object obj)
        {
            return ((Authorization.A_Dash_SalesAndTops?.Access ?? false) && (Authorization.A_Dash_SalesAndTops?.PDF ?? false) && !_isCalculating && !_isExporting && !_isSelChangeModifyCalculateTops &&
                    TopClientesViewModel?.ViewTeam?.CartesianChartClients?.Series != null && TopProductsViewModel?.ViewTeam?.CartesianChartProducts?.Series != null &&
                    TopAgentsViewModel?.ViewTeam?.CartesianChartAgents?.Series != null && VCUViewModel?.ViewTeam?.CartesianChartVCU?.Series != null);
        }

        /// <summary>
        /// The concept dialog needs both a model and the concept list loaded for it.
        /// </summary>
        private bool CanConceptCommand(object obj)
        {
            return (ModelDocumentItem != null && ConceptList != null);
        }

        /// <summary>
        /// A null source gives false. After a cancel this also stays false until a command replaces
        /// the source.
        /// </summary>
        private bool CanCancelCommand(object obj)
        {
            return (!CancelTokenGlobal?.Token.IsCancellationRequested ?? false);
        }

        /// <summary>
        /// Prevents rebuilding the final-month list before the background load has filled the
        /// initial months.
        /// </summary>
        private bool CanSelectChangedPeriod(object obj)
        {
            return (ListPeriodIni != null && SelectPeriodIni != null);
        }

        /// <summary>
        /// Same guard for the compare-year list, which filters on SelectExercise.Year.
        /// </summary>
        private bool CanSelectChangedYear(object obj)
        {
            return (ListExercise != null && SelectExercise != null);
        }

        protected virtual bool CanSelChange(object obj)
        {
            // A list that the asynchronous load has not filled yet counts as empty, so the
            // command stays disabled instead of throwing.
            return (ModelDocumentList?.Count ?? 0) > 0 && ModelDocumentItem != null;
        }

        /// <summary>
        /// Only the three top graphs are re-masked here; the VCU graph keeps its current mask. The
        /// mode passed is the one from the last calculation.
        /// </summary>
        private async void ExecuteSelectChangedCalculateFormCommand(ComboBox comboBox)
        {
            // The flag is raised before InvalidateRequerySuggested, so the re-query already sees
            // every guarded command as disabled.
            _isSelChangeModifyCalculateTops = true;

            // ProcessRenderMode is process-wide. It is switched to hardware rendering while charts
            // redraw and back to software only in the finally block.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.Default;
            Mouse.OverrideCursor = Cursors.Wait;
            CommandManager.InvalidateRequerySuggested();
            // A null source also counts as cancelled, because of the ?? true, and is replaced.
            if (CancelTokenGlobal?.IsCancellationRequested ?? true)
            {
                CancelTokenGlobal = new CancellationTokenSource();
            }

            try
            {
                await Task.WhenAll(new List<Task>
                {
                    TopClientesViewModel?.UpdateMaskGraph("Clientes", ModePresentation, ItemCBCalculateForm),
                    TopProductsViewModel?.UpdateMaskGraph("Productos", ModePresentation, ItemCBCalculateForm),
                    TopAgentsViewModel?.UpdateMaskGraph("Agentes", ModePresentation, ItemCBCalculateForm)
                });
            }
            catch (Exception) { }
            finally
            {
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                _isSelChangeModifyCalculateTops = false;

                CommandManager.InvalidateRequerySuggested();
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Sequence: set the busy flag, refresh a cancelled token, interpret filters, show the
        /// progress indicators, load data, then draw all graphs. The finally block undoes the busy
        /// state even after errors.
        /// </summary>
        private async Task ExecuteCalculateCommand(object arg)
        {
            _isCalculating = true;
            CommandManager.InvalidateRequerySuggested();
            // The graphs and DataLoad read CancelTokenGlobal, so a cancelled source must be
            // replaced before they start or they would stop at once.
            if (CancelTokenGlobal?.IsCancellationRequested ?? true)
            {
                CancelTokenGlobal = new CancellationTokenSource();
            }

            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.Default;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // If the range check fails, the previous filters are left in place and the
                // calculation goes on with them.
                InterpretFilters();
                // Each child gets an indeterminate progress bar before the query, because how long
                // the query takes is not known.
                if (VCUViewModel != null)
                {
                    VCUViewModel.IsIndeterminate = true;
                    VCUViewModel.VisibilityProgress = Visibility.Visible;
                }
                if (TopClientesViewModel != null)
                {
                    TopClientesViewModel.IsIndeterminate = true;
                    TopClientesViewModel.VisibilityProgress = Visibility.Visible;
                }
                if (TopProductsViewModel != null)
                {
                    TopProductsViewModel.IsIndeterminate = true;
                    TopProductsViewModel.VisibilityProgress = Visibility.Visible;

                }
                if (TopAgentsViewModel != null)
                {
                    TopAgentsViewModel.IsIndeterminate = true;
                    TopAgentsViewModel.VisibilityProgress = Visibility.Visible;
                }

                // DataLoad returns false on cancellation or on any repository error; the charts
                // are then not redrawn and keep their earlier content.
                if (await DataLoad())
                {
                    // The four graphs run concurrently and all read the same PrimaryBag and
                    // CompareBag; ConcurrentBag allows that shared reading.
                    await Task.WhenAll(new List<Task>
                    {
                        LoadGraphClientsAsync(ModePresentation, ItemCBCalculateForm, PrimaryFilter, CompareFilter),
                        LoadGraphProductsAsync(ModePresentation, ItemCBCalculateForm, PrimaryFilter, CompareFilter),
                        LoadGraphAgentsAsync(ModePresentation, ItemCBCalculateForm, PrimaryFilter, CompareFilter),
                        LoadGraphVCUAsync(ModePresentation, CalculateFormTop, PrimaryFilter, CompareFilter)
                    });
                }
            }
            catch (Exception) { }
            finally
            {
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                _isCalculating = false;
                CommandManager.InvalidateRequerySuggested();
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Lets the user pick an export and orientation, writes a PDF with charts and tables,
        /// closes it and opens it in the default reader. Errors are shown in a message box.
        /// </summary>
        private async Task ExecuteExportCommand(object arg)
        {
            _isExporting = true;
            // Declared outside the try so the catch can still close a document that was left open.
            UseExportPdfChartsWithTable ExportPDF = null;
            // Set just before the normal close, so the catch does not close the document a second
            // time.
            bool isDocumentClosed = false;
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.Default;
            CommandManager.InvalidateRequerySuggested();
            try
            {
                // Refreshes a cancelled token in case the graphs read it while building their
                // tables.
                if (CancelTokenGlobal?.IsCancellationRequested ?? true)
                {
                    CancelTokenGlobal = new CancellationTokenSource();
                }

                // ExportList is rebuilt from the current filters at this point, so the suggested
                // file names match the last calculation.
                var dialog_SelectedExport = new DialogSelectExportView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), ExportList);
                // ShowDialog returns a nullable bool; the export proceeds only when it is true and
                // the dialog also reports Status.
                if (dialog_SelectedExport.ShowDialog().Value && dialog_SelectedExport.Status)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Margins are 10 on every side. An orientation other than horizontal or
                    // vertical falls back to vertical.
                    ExportPDF = new UseExportPdfChartsWithTable(UtilitiesForPdf.GetFileStreamCreateBy(dialog_SelectedExport.FileName), UtilitiesForPdf.GetNewDocument(null, 10, 10, 10, 10, dialog_SelectedExport.SelectModeExport.OrientationGraph switch
                    {
                        Entities.Domain.OrientationGraph.Horizontal => Domain.Enums.Orientation.Horizontal,
                        Entities.Domain.OrientationGraph.Vertical => Domain.Enums.Orientation.Vertical,
                        _ => Domain.Enums.Orientation.Vertical
                    }));

                    // The page event helper draws the report title on each page.
                    var pdfHelper = new ExportPdf_PdfPageEventHelperWithHeader()
                    {
                        TitleReport = "Panel de ventas | Más destacados",
                        DescriptionReport = ""
                    };


                    ExportPDF.PDFWritterGlobal.PageEvent = pdfHelper;
                    ExportPDF.SetMetadata("", "Panel de ventas | Más destacados");
                    PdfPTable ContentTable;

                    // These ids match the ones produced by GenerateExportList; id 1 writes all
                    // four charts in the order VCU, clients, products, agents.
                    switch (dialog_SelectedExport.SelectModeExport.Id)
                    {
                        //Todas las gráficas
                        case 1:
                            // Each graph builds its table against the same ExportPDF before its
                            // chart and table are added, and sections are awaited one after
                            // another, so their order in the document is fixed.
                            await ExportPDF.AddChartAndTable(ContentTable = await VCUViewModel?.GetTablePdfForExport(ExportPDF), VCUViewModel?.GetChart(), VCUViewModel?.SeriesCollectionExport, VCUViewModel?.TitleGraph, false, false);
                            await ExportPDF.AddChartAndTable(ContentTable = await TopClientesViewModel?.GetTablePdfForExport(ExportPDF), TopClientesViewModel?.GetChart(), TopClientesViewModel?.SeriesCollectionExport, TopClientesViewModel?.TitleGraph, false, false);
                            await ExportPDF.AddChartAndTable(ContentTable = await TopProductsViewModel?.GetTablePdfForExport(ExportPDF), TopProductsViewModel?.GetChart(), TopProductsViewModel?.SeriesCollectionExport, TopProductsViewModel?.TitleGraph, false, false);
                            await ExportPDF.AddChartAndTable(ContentTable = await TopAgentsViewModel?.GetTablePdfForExport(ExportPDF), TopAgentsViewModel?.GetChart(), TopAgentsViewModel?.SeriesCollectionExport, TopAgentsViewModel?.TitleGraph, false, false);
                            break;
                        //Gráfica VCU
                        case 2:
                            await ExportPDF.AddChartAndTable(ContentTable = await VCUViewModel?.GetTablePdfForExport(ExportPDF), VCUViewModel?.GetChart(), VCUViewModel?.SeriesCollectionExport, VCUViewModel?.TitleGraph, false, false);
                            break;
                        //Gráfica Top Clientes
                        case 3:
                            await ExportPDF.AddChartAndTable(ContentTable = await TopClientesViewModel?.GetTablePdfForExport(ExportPDF), TopClientesViewModel?.GetChart(), TopClientesViewModel?.SeriesCollectionExport, TopClientesViewModel?.TitleGraph, false, false);
                            break;
                        //Gráfica Top Productos
                        case 4:
                            await ExportPDF.AddChartAndTable(ContentTable = await TopProductsViewModel?.GetTablePdfForExport(ExportPDF), TopProductsViewModel?.GetChart(), TopProductsViewModel?.SeriesCollectionExport, TopProductsViewModel?.TitleGraph, false, false);
                            break;
                        //Gráfica Top Agentes
                        case 5:
                            await ExportPDF.AddChartAndTable(ContentTable = await TopAgentsViewModel?.GetTablePdfForExport(ExportPDF), TopAgentsViewModel?.GetChart(), TopAgentsViewModel?.SeriesCollectionExport, TopAgentsViewModel?.TitleGraph, false, false);
                            break;
                    }

                    // Only reached after every section was added.
                    isDocumentClosed = true;
                    ExportPDF.SetCloseDocument();
                    ExportPDF.OpenThisPdfInDefReader();

                }
            }
            catch (Exception ex)
            {
                // Closes a half-written document before the error is shown.
                if (ExportPDF != null && !isDocumentClosed)
                {
                    try { ExportPDF.SetCloseDocument(); } catch (Exception) { }
                }
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on success, error or cancelled dialog, so the render mode, cursor and
                // export flag are always restored.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                Mouse.OverrideCursor = null;
                _isExporting = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Builds the five export choices with file names made from the panel name, chart,
        /// presentation mode and period. Example with an English culture: amounts for March to May
        /// 2024 compared with 2023 give
        /// Panel-de-ventas-Mas-destacados_Grafica_VCU_Representado-en_Importes_March-May-2024_Comparativo_2023.
        /// </summary>
        private List<Export> GenerateExportList()
        {
            var descripcion = "Panel-de-ventas-Mas-destacados";
            var periodo = string.Empty;
            var presentado = string.Empty;

            // The first else belongs to the inner month test and the second else to the
            // CompareFilter test. Month names follow the current culture, and a single month gives
            // a name such as March-2024.
            if (CompareFilter != null)
                if (PrimaryFilter.InitialDate.Month == PrimaryFilter.FinalDate.Month)
                    periodo = $"{PrimaryFilter.InitialDate:MMMM-yyyy}_Comparativo_{CompareFilter.InitialDate:yyyy}";
                else
                    periodo = $"{PrimaryFilter.InitialDate:MMMM}-{PrimaryFilter.FinalDate:MMMM-yyyy}_Comparativo_{CompareFilter.InitialDate:yyyy}";
            else
            {
                if (PrimaryFilter.InitialDate.Month == PrimaryFilter.FinalDate.Month)
                    periodo = $"{PrimaryFilter.InitialDate:MMMM-yyyy}";
                else
                    periodo = $"{PrimaryFilter.InitialDate:MMMM}-{PrimaryFilter.FinalDate:MMMM-yyyy}";
            }

            // Any mode other than these two leaves the presentation part empty.
            switch (ModePresentation)
            {
                case ModePresentation.Imports:
                    presentado = "Representado-en_Importes";
                    break;
                case ModePresentation.Units:
                    presentado = "Representado-en_Unidades";
                    break;
            }

            //Listado de reportes
            return new List<Export>
            {
                new() { Id = 1, Description = descripcion + "_Graficas_Todas_" + presentado + "_" + periodo, NameReportShort = "Todas las gráficas", OrientationGraph = Entities.Domain.OrientationGraph.Horizontal, IsVisibilityComboBoxOrientation = true },
                new() { Id = 2, Description = descripcion + "_Grafica_VCU_" + presentado + "_" + periodo, NameReportShort = "Gráfica Venta Costo Utilidad", OrientationGraph = Entities.Domain.OrientationGraph.Horizontal, IsVisibilityComboBoxOrientation = true },
                new() { Id = 3, Description = descripcion + "_Grafica_Top-Clientes_" + presentado + "_" + periodo, NameReportShort = "Gráfica Top Clientes", OrientationGraph = Entities.Domain.OrientationGraph.Horizontal, IsVisibilityComboBoxOrientation = true },
                new() { Id = 4, Description = descripcion + "_Grafica_Top-Productos_" + presentado + "_" + periodo, NameReportShort = "Gráfica Top Productos", OrientationGraph = Entities.Domain.OrientationGraph.Horizontal, IsVisibilityComboBoxOrientation = true },
                new() { Id = 5, Description = descripcion + "_Grafica_Top-Agentes_" + presentado + "_" + periodo, NameReportShort = "Gráfica Top Agentes", OrientationGraph = Entities.Domain.OrientationGraph.Horizontal, IsVisibilityComboBoxOrientation = true }
            };
        }

        /// <summary>
        /// Filled by the background loads and by the concept dialog; it has no change notification.
        /// Its checked items become the comma-separated IdConceptDocument.
        /// </summary>
        public List<SelectItem> ConceptList { get; set; }
        /// <summary>
        /// Recomputed on every read, so it always reflects the latest filters.
        /// </summary>
        public List<Export> ExportList => GenerateExportList();

        /// <summary>
        /// The list is replaced only when the dialog returns true; otherwise the earlier selection
        /// stays.
        /// </summary>
        private void ExecuteConceptCommand(object obj)
        {
            DialogSelectConceptView dialog_selectConcept = new DialogSelectConceptView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), ConceptList, "Concepto");
            if (dialog_selectConcept.ShowDialog().Value)
            {
                ConceptList = dialog_selectConcept.Items;
            }
        }

        /// <summary>
        /// Hides the button and cancels the shared token, then re-queries commands so Cancel turns
        /// disabled.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            await Task.WhenAll(new List<Task>
            {
                Btn_ClickAsync(obj as Button),
                PerformCancel()
            });
            CommandManager.InvalidateRequerySuggested();
        }

        private void ExecuteCheckCompareCommand(object obj)
        {
            //Cuando el checkbox esta marcado, habilita el ComboBox de Ejercicio comparar
            IsEnabledExerciseCompare = IsCheckedCompare;
        }

        private void ExecuteSelectChangedPeriodCommand(object obj)
        {
            //ComboBox Periodo Inicial: Cuando se elige un valor, automaticamente lista valores mayores al periodo inicial
            ListPeriodFin = ListPeriodIni.Skip(ListPeriodIni.IndexOf(SelectPeriodIni) + 1).ToList();

            // Example: if December is the initial month, nothing follows it, so December itself
            // becomes the only final month and the list is never empty.
            if (ListPeriodFin.Count == 0)
                ListPeriodFin.Add(ListPeriodIni.LastOrDefault());

            // An existing final month is left as it is; only a null one is set to the first entry
            // of the new list.
            if (SelectPeriodFin == null)
                SelectPeriodFin = ListPeriodFin.FirstOrDefault();
        }

        private void ExecuteSelectChangedYearCommand(object obj)
        {
            //ComboBox Ejercicio: Cuando se elige un valor, lista los ejercicios distintos para comparar
            ListExerciseCompare = ListExercise.Where(x => x.Year != this.SelectExercise.Year).ToList();

            // Selects the last remaining year, matching the default chosen during the initial
            // load.
            SelectExerciseCompare = ListExerciseCompare.LastOrDefault();
        }

        /// <summary>
        /// Moves keyboard focus to the next element; a parameter that is not a FrameworkElement is
        /// ignored.
        /// </summary>
        private void ExecuteMoveFocusNextCommand(object obj)
        {
            (obj as FrameworkElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Reloads concepts for the newly chosen model on a thread-pool thread, replacing the
        /// earlier list and its checked items.
        /// </summary>
        private async void ExecuteSelChangeCommand(object obj)
        {
            await Task.Run(async () =>
            {
                ConceptList = await _conceptRepository?.GetConceptsByModel(ModelDocumentItem);
            });
        }

        private void ExecuteSelectChangedReportInCommand(object obj)
        {
            // Discounts only make sense for amounts, so units disable the check; a null selection
            // leaves it enabled.
            IsEnabledCheckDiscount = SelectReportIn?.Mode != ModePresentation.Units;
        }

        private void ExecuteRadioRangeCommand(object obj)
        {
            // The final-month combo is usable only in range mode.
            IsEnabledPeriodFin = IsCheckedRango;
        }

        #endregion

        #region Metodos Logicos

        /// <summary>
        /// Turns the combo selections into the filters used by DataLoad and the graphs.
        /// CompareFilter is rebuilt only after a valid end date is found.
        /// </summary>
        private void InterpretFilters()
        {
            // Defaults to amounts and sales when nothing is selected.
            ModePresentation = SelectReportIn?.Mode ?? ModePresentation.Imports;
            CalculateFormTop = (CalculateFormTop)(ItemCBCalculateForm?.EnumItem ?? CalculateFormTop.Import);

            DateTime endDate;
            // Example: year 2024 with month Id 3 gives 2024-03-01.
            DateTime initDate = new DateTime(SelectExercise.Year, SelectPeriodIni.Id, 1);
            // Kept so that an invalid range can bring back the filter of the previous calculation.
            var previousFilter = PrimaryFilter;
            PrimaryFilter = new FilterReport
            {
                ModelDocument = ModelDocumentItem.Value,
                ModelName = ModelDocumentItem.Name,
                IdConceptDocument = string.Join(",", ConceptList.Where(item => item.IsChecked).Select(item => item.Id).ToList()),
                InitialDate = initDate,
                TypeReportValue = TypeReport.DocumentUtilityDate,
                IsItIncludeDiscounts = IsCheckedIncludeDiscount
            };

            if (IsCheckedRango)
            {
                // Last day of the final month: month Id 5 gives 2024-06-01, minus one day is
                // 2024-05-31.
                endDate = new DateTime(SelectExercise.Year, SelectPeriodFin.Id, 1).AddMonths(1).AddDays(-1);
                if (!IsValidRangeDate(initDate, endDate))
                {
                    // The returned state is the previous PrimaryFilter with CompareFilter
                    // untouched, and the caller still loads data with them.
                    PrimaryFilter = previousFilter;
                    return;
                }
            }
            else
            {
                // In single-month mode the range is that whole month; February 2024 gives
                // 2024-02-29.
                endDate = new DateTime(SelectExercise.Year, SelectPeriodIni.Id, 1).AddMonths(1).AddDays(-1);
            }
            PrimaryFilter.FinalDate = endDate;

            // Cleared first, so unchecking comparison removes any earlier comparison.
            CompareFilter = null;
            if (IsCheckedCompare)
            {
                // The clone keeps the model, concepts and discount setting; only the dates move to
                // the compare year.
                CompareFilter = (FilterReport)PrimaryFilter.Clone();
                CompareFilter.InitialDate = new DateTime(SelectExerciseCompare.Year, initDate.Month, 1);
                // Same months in the compare year: March to May 2024 against 2023 gives 2023-03-01
                // to 2023-05-31, and February 2024 against 2023 ends 2023-02-28.
                CompareFilter.FinalDate = new DateTime(SelectExerciseCompare.Year, endDate.Month, 1).AddMonths(1).AddDays(-1);
            }
        }

        /// <summary>
        /// The child graphs receive this same source, so cancelling it signals their work as well
        /// as DataLoad.
        /// </summary>
        internal void CancelGlobalToken()
        {
            // Cancelando 
            CancelTokenGlobal.Cancel();
        }

        /// <summary>
        /// Fetches document movements for the primary filter and, when set, the compare filter, and
        /// stores them in fresh bags. Returns false instead of throwing on cancellation or any
        /// error.
        /// </summary>
        private async Task<bool> DataLoad()
        {
            bool response = true;
            try
            {
                // Each child's progress label shows the query text while the repository call runs.
                if (VCUViewModel != null) VCUViewModel.DescriptionLabelProgress = "Consultando Repositorio de datos";
                if (TopClientesViewModel != null) TopClientesViewModel.DescriptionLabelProgress = "Consultando Repositorio de datos";
                if (TopProductsViewModel != null) TopProductsViewModel.DescriptionLabelProgress = "Consultando Repositorio de datos";
                if (TopAgentsViewModel != null) TopAgentsViewModel.DescriptionLabelProgress = "Consultando Repositorio de datos";

                // If the token is already cancelled, Task.Run does not start the work and throws
                // TaskCanceledException, which the outer catch turns into false.
                await Task.Run(async () =>
                {
                    try
                    {
                        // The query is limited by the user level and can be cancelled through the
                        // shared token.
                        var documentList = await _documentRepository?.GetDocument(PrimaryFilter, RuntimeEnvironment.LevelUser, CancelTokenGlobal.Token);
                        // A null result becomes an empty bag. The bags are replaced on each load,
                        // so the graphs never see old and new rows mixed.
                        PrimaryBag = documentList != null ? new ConcurrentBag<DocumentMovent>(documentList) : new ConcurrentBag<DocumentMovent>();

                        List<DocumentMovent> compareList = null;
                        // The compare query runs only when a comparison is set, and only after the
                        // primary query ends.
                        if (CompareFilter != null)
                        { var Response = await _documentRepository?.GetDocument(CompareFilter, RuntimeEnvironment.LevelUser, CancelTokenGlobal.Token); compareList = Response; }
                        // Without a comparison the graphs get an empty compare bag rather than
                        // null.
                        CompareBag = compareList != null ? new ConcurrentBag<DocumentMovent>(compareList) : new ConcurrentBag<DocumentMovent>();
                    }
                    catch (Exception)
                    {
                        // Errors inside the worker, including cancellation there, only flip the
                        // result.
                        response = false;
                    }
                }, CancelTokenGlobal.Token);
            }
            catch (TaskCanceledException TaskEx)
            {
                Console.WriteLine("DataLoad DocumentRepository: " + TaskEx.Message);
                response = false;
            }
            catch (Exception)
            {
                response = false;
            }

            // The labels are cleared whether the load succeeded or failed.
            if (VCUViewModel != null) VCUViewModel.DescriptionLabelProgress = "";
            if (TopClientesViewModel != null) TopClientesViewModel.DescriptionLabelProgress = "";
            if (TopProductsViewModel != null) TopProductsViewModel.DescriptionLabelProgress = "";
            if (TopAgentsViewModel != null) TopAgentsViewModel.DescriptionLabelProgress = "";

            return await Task.FromResult(response);
        }

        /// <summary>
        /// Loads the data first and then applies the mask. The parameters shadow the fields of the
        /// same name, while the bags are read from the fields DataLoad has just set.
        /// </summary>
        private async Task LoadGraphClientsAsync(ModePresentation Mode, ItemComboEnum calculate, FilterReport PrimaryFilter, FilterReport CompareFilter = null)
        {
            await TopClientesViewModel?.UpdateDataGraph(CancelTokenGlobal, PrimaryFilter, PrimaryBag, CompareFilter, CompareBag);
            await TopClientesViewModel?.UpdateMaskGraph("Clientes", Mode, calculate);
        }

        /// <summary>
        /// Same data-then-mask order for the products graph.
        /// </summary>
        private async Task LoadGraphProductsAsync(ModePresentation Mode, ItemComboEnum calculate, FilterReport PrimaryFilter, FilterReport CompareFilter = null)
        {
            await TopProductsViewModel?.UpdateDataGraph(CancelTokenGlobal, PrimaryFilter, PrimaryBag, CompareFilter, CompareBag);
            await TopProductsViewModel?.UpdateMaskGraph("Productos", Mode, calculate);
        }

        /// <summary>
        /// Same data-then-mask order for the agents graph.
        /// </summary>
        private async Task LoadGraphAgentsAsync(ModePresentation Mode, ItemComboEnum calculate, FilterReport PrimaryFilter, FilterReport CompareFilter = null)
        {
            await TopAgentsViewModel?.UpdateDataGraph(CancelTokenGlobal, PrimaryFilter, PrimaryBag, CompareFilter, CompareBag);
            await TopAgentsViewModel?.UpdateMaskGraph("Agentes", Mode, calculate);
        }

        /// <summary>
        /// The VCU mask depends only on the presentation mode.
        /// </summary>
        private async Task LoadGraphVCUAsync(ModePresentation Mode, CalculateFormTop calculate, FilterReport PrimaryFilter, FilterReport CompareFilter = null)
        {
            await VCUViewModel?.UpdateDataGraph(CancelTokenGlobal, PrimaryFilter, PrimaryBag, CompareFilter, CompareBag);
            await VCUViewModel?.UpdateMaskGraph(Mode);
        }


        #endregion
    }
}
