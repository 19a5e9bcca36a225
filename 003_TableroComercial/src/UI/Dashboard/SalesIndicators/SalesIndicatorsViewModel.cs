/*
 * Drives a WPF sales-indicators dashboard. It turns the filter combos into a FilterIndicators
 * object, loads sales/return lines and document movements from a document repository, and fills
 * five summary cards and three charts. A calculation runs both loads in parallel. Sales, returns,
 * ticket average and distinct customers come from the sales/return lines, while utility and the
 * interactive top chart come from the movements. Clicking an item in the interactive chart calls
 * back into UpdateDependingGraphs, which fills the product chart and the ring chart for that item.
 * All background work shares one CancellationTokenSource, four busy flags feed the commands'
 * CanExecute checks, and the current view can be exported to PDF.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using LiveCharts.Wpf;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.UI.Dashboard.SalesIndicators.Graphics;
using Tablero_Comercial.UI.Dialogs.SelectConcept;
using Tablero_Comercial.UI.Dialogs.SelectOrientation;
using Tablero_Comercial.UI.Main;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using Mouse = System.Windows.Input.Mouse;


namespace Tablero_Comercial.UI.Dashboard.SalesIndicators;

/// <summary>
/// View model for the sales indicators view. Its constructor builds the combo lists and commands,
/// then starts LoadInitialResources without awaiting it, so the first calculation can finish after
/// construction has returned.
/// </summary>
internal class SalesIndicatorsViewModel : ViewModelBase
{
    #region Miembros
    /// <summary>
    /// True from the start of ExecuteCalculateCommandAsync until its cleanup. While it is set, the
    /// calculate, concept and export predicates return false and GetCanChange reports false.
    /// </summary>
    private bool _executingCalculate;
    /// <summary>
    /// Set by UpdateDependingGraphs while a chart-click update runs. The command predicates check
    /// it, but GetCanChange does not.
    /// </summary>
    private bool _executingLoadDependingGraphs;
    /// <summary>
    /// Sales and return lines from the last GetSalesReturns call, replaced on each calculation. A
    /// presentation change requires this bag and BagOfDocumentMovement to be non-empty.
    /// </summary>
    private ConcurrentBag<SalesReturn> BagOfSalesReturns;
    /// <summary>
    /// Document movements from the last GetUtilityTop call. Each consumer gets its own
    /// ConcurrentBag built from this one before enumerating it.
    /// </summary>
    private ConcurrentBag<DocumentMovent> BagOfDocumentMovement;
    /// <summary>
    /// Classification taken from the saved preference and used wherever
    /// ItemOfPresentationClassifier is null. A value of 0 selects the column product chart; any
    /// other value selects the ring chart.
    /// </summary>
    protected ClassificatioProduct Classifier;
    /// <summary>
    /// Set as a side effect of GetInterpretFilters from the "Presentación en" combo and read by
    /// GenerateReport, so the filters must be interpreted before the interactive chart is updated.
    /// </summary>
    protected RepresentationAmounts RepresentationAmounts;
    /// <summary>
    /// Set by GetInterpretFilters from the "Presentación por" combo: ID 1 gives Agent and anything
    /// else Customer. GenerateReport passes it to the interactive chart.
    /// </summary>
    protected DataAbstractionEntity DataAbstractionEntity;
    /// <summary>
    /// Token source shared by every load and chart update, so cancelling it stops all of them. It
    /// is replaced when a calculation starts, when a presentation change starts, and when an export
    /// starts after a cancellation.
    /// </summary>
    protected CancellationTokenSource CancelTokenGlobal;
    /// <summary>
    /// Filters of the last calculation. A presentation change reuses its dates instead of
    /// recomputing the period.
    /// </summary>
    private FilterIndicators FilterIndicators;
    #endregion
    
    #region Propiedades
    public SalesIndicatorsView SalesIndicatorsView { private get; set; }
    public List<SelectItem> ListOfConcepts { get; set; }
    /// <summary>
    /// The utility card shows only with utility access, and the PDF export applies the same check
    /// to its Utilidad card.
    /// </summary>
    public Visibility VisibilityCardUtility => RuntimeEnvironment.SalesUtilityAccess ? Visibility.Visible : Visibility.Collapsed;
    private PackIconKind _kindOfEye = PackIconKind.EyeOffOutline;
    /// <summary>
    /// Icon of the filter toggle. ExecuteAlterVisibilityCardFilters flips it together with
    /// VisibilityCardFilters, so the open eye goes with a visible filter card.
    /// </summary>
    public PackIconKind KindOfEye
    {
        get => _kindOfEye;
        set
        {
            _kindOfEye = value;
            OnPropertyChanged(nameof(KindOfEye));
        }
    }
    private Visibility _visibilityCardFilters = Visibility.Collapsed;
    public Visibility VisibilityCardFilters
    {
        get => _visibilityCardFilters;
        set
        {
            _visibilityCardFilters = value;
            OnPropertyChanged(nameof(VisibilityCardFilters));
        }
    }
    #region Indicadores independientes
    /// <summary>
    /// The Generate methods write these card amounts' backing fields directly on the dispatcher
    /// without notification. The values appear only when the OnPropertyChanged calls after the
    /// loads run.
    /// </summary>
    private double _amountSales = 0;
    public double AmountSales
    {
        get => _amountSales;
        set
        {
            _amountSales = value;
            OnPropertyChanged(nameof(AmountSales));
        }
    }

    private double _amountReturns = 0;
    public double AmountReturns
    {
        get => _amountReturns;
        set
        {
            _amountReturns = value;
            OnPropertyChanged(nameof(AmountReturns));
        }
    }

    private double _amountUtility = 0;
    public double AmountUtility
    {
        get => _amountUtility;
        set
        {
            _amountUtility = value;
            OnPropertyChanged(nameof(AmountUtility));
        }
    }
    private double _amountTicketAvg = 0;
    public double AmountTicketAvg
    {
        get => _amountTicketAvg;
        set
        {
            _amountTicketAvg = value;
            OnPropertyChanged(nameof(AmountTicketAvg));
        }
    }
    private int _amountOperations = 0;
    public int AmountOperations
    {
        get => _amountOperations;
        set
        {
            _amountOperations = value;
            OnPropertyChanged(nameof(AmountOperations));
        }
    }

    #endregion
    private Visibility _visibilityCancelButton = Visibility.Collapsed;
    public Visibility VisibiltyCancelButton
    {
        get => _visibilityCancelButton;
        set
        {
            _visibilityCancelButton = value;
            OnPropertyChanged(nameof(VisibiltyCancelButton));
        }
    }
    /// <summary>
    /// The date pickers show only for period ID 7 (Personalizado), and ItemOfPeriod's setter raises
    /// this property so they follow the combo. Hidden keeps their layout space, unlike Collapsed.
    /// </summary>
    public Visibility VisibilityDates
    {
        get
        {
            if (ItemOfPeriod?.ID == 7)
            {
                return Visibility.Visible;
            }
            return Visibility.Hidden;
        }
    }
    /// <summary>
    /// Defaults to the first day of the current month, matching the month period preselected in the
    /// constructor.
    /// </summary>
    private DateTime _initialDate = new DateTime(DateTime.Now.Year, DateTime.Today.Month, 1);    
    public DateTime InitialDate
    {
        get => _initialDate; 
        set
        {
            _initialDate = value;
            OnPropertyChanged(nameof(InitialDate));
        }
    }
    /// <summary>
    /// Gives the last day of the current month as day 1 plus one month minus one day. For month 2
    /// of a non-leap year that is day 28 of month 2.
    /// </summary>
    private DateTime _finalDate = new DateTime(DateTime.Now.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);
    public DateTime FinalDate
    {
        get => _finalDate; 
        set
        {
            _finalDate = value;
            OnPropertyChanged(nameof(FinalDate));
        }
    }
    private List<ModelDocument> _listOfModelDocument;
    public List<ModelDocument> ListOfModelDocument
    {
        get => _listOfModelDocument;
        set
        {
            _listOfModelDocument = value;
            OnPropertyChanged(nameof(ListOfModelDocument));
        }
    }
    private ModelDocument _itemOfModelDocument;
    public ModelDocument ItemOfModelDocument
    {
        get => _itemOfModelDocument;
        set
        {
            _itemOfModelDocument = value;
            OnPropertyChanged(nameof(ItemOfModelDocument));
        }
    }

    private List<ItemSimpleComboBox> _listOfPeriod;
    public List<ItemSimpleComboBox> ListOfPeriod
    {
        get => _listOfPeriod;
        set
        {
            _listOfPeriod = value;
            OnPropertyChanged(nameof(ListOfPeriod));
        }
    }

    private ItemSimpleComboBox _itemOfPeriod;
    public ItemSimpleComboBox ItemOfPeriod
    {
        get => _itemOfPeriod;
        set
        {
            _itemOfPeriod = value;
            OnPropertyChanged(nameof(ItemOfPeriod));
            OnPropertyChanged(nameof(VisibilityDates));
        }
    }

    private List<ItemSimpleComboBox> _listOfPresentationBy;
    public List<ItemSimpleComboBox> ListOfPresentationBy
    {
        get => _listOfPresentationBy;
        set
        {
            _listOfPresentationBy = value;
            OnPropertyChanged(nameof(ListOfPresentationBy));
        }
    }

    private ItemSimpleComboBox _itemOfPresentationBy;
    public ItemSimpleComboBox ItemOfPresentationBy
    {
        get => _itemOfPresentationBy;
        set
        {
            _itemOfPresentationBy = value;
            OnPropertyChanged(nameof(ItemOfPresentationBy));
            // Clears the chart item chosen under the previous entity type, so the PDF header does
            // not pair the new "Presentación por" description with an item picked under the old
            // one.
            ItemGraphSelected = null;
        }
    }
    private ItemSimpleDataGraph _itemGraphSelected;
    public ItemSimpleDataGraph ItemGraphSelected
    {
        get => _itemGraphSelected;
        set
        {
            _itemGraphSelected = value;
            OnPropertyChanged(nameof(ItemGraphSelected));
        }
    }

    private List<ItemSimpleComboBox> _listOfPresentationIn;
    public List<ItemSimpleComboBox> ListOfPresentationIn
    {
        get => _listOfPresentationIn;
        set
        {
            _listOfPresentationIn = value;
            OnPropertyChanged(nameof(ListOfPresentationIn));
        }
    }

    private ItemSimpleComboBox _ItemOfpresentationIn;
    public ItemSimpleComboBox ItemOfPresentationIn
    {
        get => _ItemOfpresentationIn;
        set
        {
            _ItemOfpresentationIn = value;
            OnPropertyChanged(nameof(ItemOfPresentationIn));
        }
    }
    private List<ItemSimpleComboBox> _listOfPresentationPresentationClassifier;
    public List<ItemSimpleComboBox> ListOfPresentationClassifier
    {
        get => _listOfPresentationPresentationClassifier;
        set
        {
            _listOfPresentationPresentationClassifier = value;
            OnPropertyChanged(nameof(ListOfPresentationClassifier));
        }
    }

    private ItemSimpleComboBox _ItemOfPresentationClassifier;
    public ItemSimpleComboBox ItemOfPresentationClassifier
    {
        get => _ItemOfPresentationClassifier;
        set
        {
            _ItemOfPresentationClassifier = value;
            OnPropertyChanged(nameof(ItemOfPresentationClassifier));
        }
    }
    /// <summary>
    /// Computed from GetCanChange, so it never notifies by itself. Every method that changes a busy
    /// flag raises it explicitly through the dispatcher.
    /// </summary>
    public bool IsEnabledComboPresentation => GetCanChange();
    /// <summary>
    /// The ring and column properties are complements. A classification of 0, from the combo or
    /// else from Classifier, shows and enables the column chart; any other value does so for the
    /// ring chart. Because they are computed, callers raise all four after the classifier may have
    /// changed.
    /// </summary>
    public Visibility VisibilityRingGraph => (ItemOfPresentationClassifier?.ID ?? (int)Classifier) != 0 ? Visibility.Visible : Visibility.Collapsed;
    public bool TakeClickRingGraph => (ItemOfPresentationClassifier?.ID ?? (int)Classifier) != 0;
    public Visibility VisibilityColumnGraph => (ItemOfPresentationClassifier?.ID ?? (int)Classifier) == 0 ? Visibility.Visible : Visibility.Collapsed;
    public bool TakeClickColumnGraph => (ItemOfPresentationClassifier?.ID ?? (int)Classifier) == 0;
    /// <summary>
    /// Interactive top chart. Each instance is created with UpdateDependingGraphs as its click
    /// callback, so clicking an item refreshes the other two charts.
    /// </summary>
    private GraphInteractiveTopSalesByViewModel _graphInteractiveTopSalesByViewModel;
    public GraphInteractiveTopSalesByViewModel GraphInteractiveTopSalesByViewModel
    {
        get => _graphInteractiveTopSalesByViewModel;
        set
        {
            _graphInteractiveTopSalesByViewModel = value;
            OnPropertyChanged(nameof(GraphInteractiveTopSalesByViewModel));
        }
    }

    /// <summary>
    /// Product ring chart used when the classification is not 0. It is recreated on each
    /// calculation or presentation change and filled only by UpdateDependingGraphs.
    /// </summary>
    private GraphRingClasificationProductViewModel _graphRingClasificationProductViewModel;
    public GraphRingClasificationProductViewModel GraphRingClasificationProductViewModel
    {
        get => _graphRingClasificationProductViewModel;
        set
        {
            _graphRingClasificationProductViewModel = value;
            OnPropertyChanged(nameof(GraphRingClasificationProductViewModel));
        }
    }
    /// <summary>
    /// Ring chart that UpdateDependingGraphs fills for the clicked item, whatever the
    /// classification.
    /// </summary>
    private GraphRingTopByViewModel _GraphRingTopByViewModel;
    public GraphRingTopByViewModel GraphRingTopByViewModel
    {
        get => _GraphRingTopByViewModel;
        set
        {
            _GraphRingTopByViewModel = value;
            OnPropertyChanged(nameof(GraphRingTopByViewModel));
        }
    }

    /// <summary>
    /// Product column chart used when the classification is 0. It is filled only by
    /// UpdateDependingGraphs.
    /// </summary>
    private GraphTopProductCartesianViewModel _graphTopProductCartesianViewModel;
    public GraphTopProductCartesianViewModel GraphTopProductCartesianViewModel
    {
        get => _graphTopProductCartesianViewModel;
        set
        {
            _graphTopProductCartesianViewModel = value;
            OnPropertyChanged(nameof(GraphTopProductCartesianViewModel));
        }
    }





    public ICommand AlterVisibilityCardFilters { get; private set; }
    public ICommand ConceptCommand { get; private set; }
    public ICommand CancelCommand { get; private set; }
    public ICommand CalculateCommand { get; private set; }
    public ICommand SelectChangedCommand { get; private set; }
    public ICommand ExportPDFCommand { get; private set; }
    #endregion
    #region Repositorios
    /// <summary>
    /// The repositories are created directly in the constructor, not passed in.
    /// </summary>
    private readonly IClassificationRepository _classificationRepository;
    protected readonly ICompanyRepository _companyRepository;
    protected readonly IConceptRepository _conceptRepository;
    private readonly IDocumentRepository _documentRepository;
    #endregion
    /// <summary>
    /// Runs the startup steps in order. It names the classifier options, loads the model documents
    /// and picks the first, loads that model's concepts, and applies saved preferences. Then it
    /// creates the product chart for the chosen classification and, with access, runs the first
    /// calculation. The calculation reads the model document and concepts, which is why it comes
    /// last.
    /// </summary>
    private async void LoadInitialResources()
    {
        // Option 0 means no classification and selects the column chart. Options 25 to 30 are
        // classifications whose names come from the repository, one await per option.
        List<ItemSimpleComboBox> _listOfPresentationClassifier =

            [
                new ItemSimpleComboBox()  {  ID = 0                      },
                new ItemSimpleComboBox()  {  ID = 25                     },
                new ItemSimpleComboBox()  {  ID = 26                     },
                new ItemSimpleComboBox()  {  ID = 27                     },
                new ItemSimpleComboBox()  {  ID = 28                     },
                new ItemSimpleComboBox()  {  ID = 29                     },
                new ItemSimpleComboBox()  {  ID = 30                     }
            ];
        foreach (ItemSimpleComboBox item in _listOfPresentationClassifier)
        {
            item.Description = await _classificationRepository.GetNameClassification(item.ID);
        }
        ListOfModelDocument = await _companyRepository?.GetModelDocumentsInPair();
        ItemOfModelDocument = ListOfModelDocument?.FirstOrDefault();
        // Concepts are loaded only for the first model document. ConceptCommand later changes
        // which of them are checked.
        ListOfConcepts = await _conceptRepository?.GetConceptsByModel(ItemOfModelDocument);
        
        // Saved period and classifier preferences are applied before the classifier combo is set,
        // so the lookup below uses the stored Classifier. If that value matches none of the
        // options, the selection stays null and every check falls back to Classifier.
        DetermineInitialValuesComboBoxDefaultColumn();
        ListOfPresentationClassifier = _listOfPresentationClassifier;
        ItemOfPresentationClassifier = _listOfPresentationClassifier.FirstOrDefault(x => x.ID == (int)Classifier);
        // The visibility and click properties are computed, so they are raised after the
        // classifier selection changes.
        OnPropertyChanged(nameof(VisibilityColumnGraph));
        OnPropertyChanged(nameof(TakeClickColumnGraph));
        OnPropertyChanged(nameof(VisibilityRingGraph));
        OnPropertyChanged(nameof(TakeClickRingGraph));
        // Only the product chart that matches the classification is created here.
        if ((ItemOfPresentationClassifier?.ID ?? (int)Classifier) == 0)
        {
            GraphTopProductCartesianViewModel = new GraphTopProductCartesianViewModel();
        }
        else
        {
            GraphRingClasificationProductViewModel = new GraphRingClasificationProductViewModel();
        }
        // Without dashboard access the lists load but no data is calculated.
        if (Authorization.A_Dash_SalesIndicators.Access)
        {
            await ExecuteCalculateCommandAsync(null);
        }
    }

    /// <summary>
    /// Builds the graph view models, the fixed combo lists and the commands before
    /// LoadInitialResources runs, so bindings have values while the repository calls are pending.
    /// </summary>
    public SalesIndicatorsViewModel()
    {
        // A fresh, uncancelled source, so CanCancel is true from the start.
        CancelTokenGlobal = new CancellationTokenSource();
        #region Instancias de dependencias
        _classificationRepository = new ClassificationRepository();
        _companyRepository = new CompanyRepository();
        _conceptRepository = new ConceptRepository();
        _documentRepository = new DocumentRepository();
        
        #endregion
        GraphInteractiveTopSalesByViewModel = new GraphInteractiveTopSalesByViewModel()
        {
            ActionsLaterDataClick = UpdateDependingGraphs,
            IsShowLabelsAxisX    = true
        };
        
        GraphRingTopByViewModel = new GraphRingTopByViewModel();
        // GetInterpretFilters maps ID 0 to Customer and ID 1 to Agent.
        ListOfPresentationBy    = new List<ItemSimpleComboBox>
        {
            new() { ID = 0, Description = "Cliente" },
            new() { ID = 1, Description = "Agente"  }
        };
        ItemOfPresentationBy = ListOfPresentationBy?.FirstOrDefault();
        // GetInterpretFilters maps ID 0 to Imports and ID 1 to Units.
        ListOfPresentationIn = new List<ItemSimpleComboBox>
        {
            new() { ID = 0, Description = "Importes" },
            new() { ID = 1, Description = "Unidades" }
        };
        ItemOfPresentationIn = ListOfPresentationIn?.FirstOrDefault();
        // These IDs are the cases of the period switch in GetInterpretFilters. ID 7 is the custom
        // range that uses the date pickers.
        ListOfPeriod         = new List<ItemSimpleComboBox>
        {
            new() { ID = 1, Description = "Día"         },
            new() { ID = 2, Description = "Semana"      },
            new() { ID = 3, Description = "Mes"         },
            new() { ID = 4, Description = "Bimestre"    },
            new() { ID = 5, Description = "Trimestre"   },
            new() { ID = 6, Description = "Anual"       },
            new() { ID = 7, Description = "Personalizado" }
        };
        // Month is the default until DetermineInitialValuesComboBoxDefaultColumn applies a saved
        // preference.
        ItemOfPeriod = ListOfPeriod?.Where(x => x.ID == 3)?.FirstOrDefault();
        AlterVisibilityCardFilters = new ViewModelCommand(ExecuteAlterVisibilityCardFilters, CanAlterVisibilityCardFilters);
        ConceptCommand = new ViewModelCommand(ExecuteConceptCommand, CanConceptCommand);
        CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
        CalculateCommand = new ViewModelCommandAsync(ExecuteCalculateCommandAsync, CanCalculateCommand);
        SelectChangedCommand = new RelayCommandAsync<object>(ExecuteSelectChangedCommandAsync, CanSelectChangedCommand);
        ExportPDFCommand = new ViewModelCommandAsync(ExecuteExportPDFCommandAsync, CanExportPDFCommand);
        // Called last, because it relies on the commands and lists created above.
        LoadInitialResources();
    }
    private bool _isExporting = false;
    private bool _isExecutingSelectChange = false;
    /// <summary>
    /// Export needs both access and the PDF right. It is blocked while any of the four busy flags
    /// is set.
    /// </summary>
    private bool CanExportPDFCommand(object obj)
    {
        if (Authorization.A_Dash_SalesIndicators?.Access ?? false)
        {
            if (Authorization.A_Dash_SalesIndicators?.PDF ?? false)
            {
                return !_executingCalculate && !_isExporting && !_isExecutingSelectChange && !_executingLoadDependingGraphs;
            }
        }
        return false;
    }

    /// <summary>
    /// Asks for an orientation and a file name, writes the cards and three charts to a PDF, and
    /// opens it. The finally block clears _isExporting on every path, including the early return
    /// when the file dialog is declined.
    /// </summary>
    private async Task ExecuteExportPDFCommandAsync(object arg)
    {
        _isExporting = true;
        CommandManager.InvalidateRequerySuggested();
        Application.Current.Dispatcher.Invoke(() => { OnPropertyChanged(nameof(IsEnabledComboPresentation)); });
        // A token cancelled earlier is replaced so the export's chart work does not start already
        // cancelled.
        if (CancelTokenGlobal.Token.IsCancellationRequested)
        {
            CancelTokenGlobal = new CancellationTokenSource();
        }

        try
        {
            SelectOrientationView ConvertToPdfOrientation = new(RuntimeEnvironment.GetValidWindowForOwner<MainView>());
            Orientation OrientationReport;
            // ShowDialog returns a nullable bool, and both null and false count as declined.
            if (ConvertToPdfOrientation.ShowDialog() ?? false)
            {
                OrientationReport = ConvertToPdfOrientation.OrientationResponse;
            }
            else
            {
                // This return leaves the try, so the finally block repeats the same reset and
                // notifications.
                _isExporting = false;
                Application.Current.Dispatcher.Invoke(() => { OnPropertyChanged(nameof(IsEnabledComboPresentation)); });
                CommandManager.InvalidateRequerySuggested();
                return;
            }
            (string nameForPdf, bool isAccept) = UtilitiesForPdf.DialogBy($"Indicadores-de-ventas_Presentación-por_{ItemOfPresentationBy.Description}_Presentación-en_{ItemOfPresentationIn.Description}_Presentación-de-clasificación_{ItemOfPresentationClassifier.Description}_Orientacion_{ConvertToPdfOrientation.OrientationResponse}_Creado_{DateTime.Now:yyyy-MM-ddTHH-mm-ss}");

            // Declining the file-name dialog ends the export, and the finally block still resets
            // the flag.
            if (!isAccept)
            {
                return;
            }
            using FileStream FileStreamDestiny = UtilitiesForPdf.GetFileStreamCreateBy(nameForPdf);
            // The document uses the chosen orientation and writes into the file stream opened
            // above. The using declaration closes that stream when the method ends.
            UseExportPdfChartsWithTable ExportPDF = new(FileStreamDestiny, UtilitiesForPdf.GetNewDocument(null,orientation: OrientationReport));

            // Each page header carries the report title, the current "Presentación por"
            // description and the clicked chart item's name, if any.
            ExportPdf_PdfPageEventHelperWithHeader PageEventHelper = new()
            {
                TitleReport       = "Indicadores de Venta",
                DescriptionReport = ItemOfPresentationBy?.Description + " " + ItemGraphSelected?.Name
            };
            ExportPDF.PDFWritterGlobal.PageEvent = PageEventHelper;
            ExportPDF.SetMetadata(Title: "Gráficas de indicadores de venta");
            // The Utilidad card follows the same access rule as VisibilityCardUtility. Amounts use
            // currency format with the configured decimals: with 2 price decimals, 1234.5 prints
            // with two decimals in the current culture. The customer count uses N0, which gives
            // group separators and no decimals.
            if (RuntimeEnvironment.SalesUtilityAccess)
            {
                ExportPDF.InsertCardsInTable(new Dictionary<string, string> {
                        { "Ventas",         _amountSales   .ToString($"C{RuntimeEnvironment.PriceDecimals}")},
                        { "Devoluciones",   _amountReturns .ToString($"C{RuntimeEnvironment.PriceDecimals}")},
                        { "Utilidad",       _amountUtility .ToString($"C{RuntimeEnvironment.CostDecimals }")},
                        { "Ticket Promedio",_amountTicketAvg.ToString($"C{RuntimeEnvironment.PriceDecimals}")},
                        { "Clientes",       _amountOperations.ToString("N0")}
                    });
            }
            else
            {
                ExportPDF.InsertCardsInTable(new Dictionary<string, string> {
                        { "Ventas",         _amountSales   .ToString($"C{RuntimeEnvironment.PriceDecimals}")},
                        { "Devoluciones",   _amountReturns .ToString($"C{RuntimeEnvironment.PriceDecimals}")},
                        { "Ticket Promedio",_amountTicketAvg.ToString($"C{RuntimeEnvironment.PriceDecimals}")},
                        { "Clientes",       _amountOperations.ToString("N0")}
                    });
            }

            // The first section is always the interactive top chart with its table.
            PdfPTable? TopProductsTable = GraphInteractiveTopSalesByViewModel?.GetTablePdfForExport(ExportPDF);
            await ExportPDF.AddChartAndTable<CartesianChart>(TopProductsTable, GraphInteractiveTopSalesByViewModel.GetChart(), GraphInteractiveTopSalesByViewModel.SeriesCollectionExport, GraphInteractiveTopSalesByViewModel.TitleGraph, false, false);
            // The product section uses the chart visible on screen: column for classification 0,
            // ring otherwise.
            if ((ItemOfPresentationClassifier?.ID ?? (int)Classifier) == 0)
            {
                PdfPTable? TopProductsTableBy = GraphTopProductCartesianViewModel?.GetTablePdfForExport(ExportPDF);
                await ExportPDF.AddChartAndTable<CartesianChart>(TopProductsTableBy, GraphTopProductCartesianViewModel.GetChart(), GraphTopProductCartesianViewModel.SeriesCollectionExport, GraphTopProductCartesianViewModel.TitleGraph, false, false);
            }
            else
            {
                PdfPTable? TopProductsByCatTable = GraphRingClasificationProductViewModel?.GetTablePdfForExport(ExportPDF);
                await ExportPDF.AddChartAndTable<PieChart>(TopProductsByCatTable, GraphRingClasificationProductViewModel.GetChart(), GraphRingClasificationProductViewModel.SeriesCollectionExport, GraphRingClasificationProductViewModel.TitleGraph, false, false);
            }
            PdfPTable? TopPerAgent = GraphRingTopByViewModel?.GetTablePdfForExport(ExportPDF);
            await ExportPDF.AddChartAndTable<PieChart>(TopPerAgent, GraphRingTopByViewModel.GetChart(), GraphRingTopByViewModel.SeriesCollectionExport, GraphRingTopByViewModel.TitleGraph, false, false);
            ExportPDF.SetCloseDocument();
            ExportPDF.OpenThisPdfInDefReader();
        }
        catch (Exception ex)
        {
            // Any export failure is shown in a message box instead of being rethrown.
            MessageBox.Show(ex.Message, "Error al exportar PDF", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            _isExporting = false;
            Application.Current.Dispatcher.Invoke(() => { OnPropertyChanged(nameof(IsEnabledComboPresentation)); });
            CommandManager.InvalidateRequerySuggested();
        }
    }

    private bool CanAlterVisibilityCardFilters(object obj)
    {
        return true;
    }

    /// <summary>
    /// Switches between the two eye states. Any other icon value is left unchanged.
    /// </summary>
    private void ExecuteAlterVisibilityCardFilters(object obj)
    {
        if (KindOfEye == PackIconKind.EyeOffOutline)
        {
            VisibilityCardFilters = Visibility.Visible;
            KindOfEye             = PackIconKind.EyeOutline;
        }
        else if (KindOfEye == PackIconKind.EyeOutline)
        {
            VisibilityCardFilters = Visibility.Collapsed;
            KindOfEye             = PackIconKind.EyeOffOutline;
        }
    }
    /// <summary>
    /// The concept dialog needs access, a model document and at least one concept. It is blocked
    /// while any busy flag is set.
    /// </summary>
    private bool CanConceptCommand(object obj)
    {
        if ((Authorization.A_Dash_SalesIndicators?.Access ?? false) && ItemOfModelDocument != null && ListOfConcepts?.Any() == true)
        {
            return !_executingCalculate && !_isExporting && !_isExecutingSelectChange && !_executingLoadDependingGraphs;
        }
        return false;
    }

    private void ExecuteConceptCommand(object obj)
    {
        DialogSelectConceptView NewDialog = new(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), ListOfConcepts, "Concepto");
        if (NewDialog.ShowDialog().Value)
        {
            // Accepting replaces the concept list with the dialog's items. Their IsChecked marks
            // decide which concept IDs GetInterpretFilters sends.
            ListOfConcepts = NewDialog.Items;
        }
    }

    /// <summary>
    /// Enabled until the shared token is cancelled. A calculation or a presentation change installs
    /// a new source and enables it again.
    /// </summary>
    protected virtual bool CanCancel(object obj)
    {
        return !CancelTokenGlobal.Token.IsCancellationRequested;
    }

    /// <summary>
    /// Hides the clicked button and cancels the shared token, which stops every load and chart
    /// update holding it. Both local tasks complete synchronously, and the commands are then
    /// re-queried.
    /// </summary>
    protected async void ExecuteCancelCommand(object obj)
    {
        await Task.WhenAll(
            HideButton(obj as System.Windows.Controls.Button),
            CancelToken());
        CommandManager.InvalidateRequerySuggested();

        static Task HideButton(System.Windows.Controls.Button Btn)
        {
            Btn.Visibility = Visibility.Collapsed;
            return Task.CompletedTask;
        }

        Task CancelToken()
        {
            CancelGlobalToken();
            return Task.CompletedTask;
        }
    }

    #region SelectChanged
    /// <summary>
    /// A presentation change needs data from a previous calculation in both bags, and no
    /// calculation, export or other presentation change in progress.
    /// </summary>
    private bool CanSelectChangedCommand(object obj)
    {
        if (BagOfDocumentMovement?.Any() ?? false)
        {
            if (BagOfSalesReturns?.Any() ?? false)
            {
                return GetCanChange();
            }
        }
        return false;
    }

    /// <summary>
    /// Re-renders for the current presentation combos without reloading sales and returns. It
    /// cancels running work, re-reads the filters but keeps the last calculation's dates, reloads
    /// the document movements, and rebuilds the charts. The card amounts keep the last
    /// calculation's values; the notifications near the end only re-publish them.
    /// </summary>
    private async Task ExecuteSelectChangedCommandAsync(object obj)
    {
        _isExecutingSelectChange = true;
        CommandManager.InvalidateRequerySuggested();
        Application.Current.Dispatcher.Invoke(() => { OnPropertyChanged(nameof(IsEnabledComboPresentation)); });

        // Cancelo reporte en proceso y cualquier tarea relacionada a esto. 
        if (!CancelTokenGlobal.Token.IsCancellationRequested)
        {
            CancelGlobalToken();
        }
        // The new source must exist before the loads below, because they read
        // CancelTokenGlobal.Token when they start.
        CancelTokenGlobal = new CancellationTokenSource();
        // Interpreting the filters also updates DataAbstractionEntity and RepresentationAmounts,
        // which GenerateReport reads.
        FilterIndicators filterIndicators = await Application.Current.Dispatcher.InvokeAsync(GetInterpretFilters);
        // The period combo may have changed since the last calculation. Copying that calculation's
        // dates keeps the chart on the range the cards were computed for.
        if (FilterIndicators != null)
        {
            filterIndicators.InitialDate = FilterIndicators.InitialDate;
            filterIndicators.FinalDate   = FilterIndicators.FinalDate;
        }
        // A new interactive chart replaces the old one, again wired to UpdateDependingGraphs.
        GraphInteractiveTopSalesByViewModel = new GraphInteractiveTopSalesByViewModel()
        {
            ActionsLaterDataClick = UpdateDependingGraphs,
            IsShowLabelsAxisX = true
        };

        // Shows an indeterminate progress indicator on the new chart until its data arrives.
        await Application.Current.Dispatcher.InvokeAsync(() => { GraphInteractiveTopSalesByViewModel.ValueProgress           = 0;                     });
        await Application.Current.Dispatcher.InvokeAsync(() => { GraphInteractiveTopSalesByViewModel.IsIndeterminate         = true;                  });
        await Application.Current.Dispatcher.InvokeAsync(() => { GraphInteractiveTopSalesByViewModel.VisibilityProgress     = Visibility.Visible;    });
        OnPropertyChanged(nameof(VisibilityColumnGraph));
        OnPropertyChanged(nameof(TakeClickColumnGraph));
        OnPropertyChanged(nameof(VisibilityRingGraph));
        OnPropertyChanged(nameof(TakeClickRingGraph));


        try
        {
            await DataLoadUtilityTop(filterIndicators);

            // The product chart for the new classification and the ring chart are recreated empty.
            // They fill again only when an item of the interactive chart is clicked.
            if (filterIndicators.Classification == 0)
            {
                GraphTopProductCartesianViewModel = new GraphTopProductCartesianViewModel();
            }
            else
            {
                GraphRingClasificationProductViewModel = new GraphRingClasificationProductViewModel();
            }
            GraphRingTopByViewModel = new GraphRingTopByViewModel();

            // The chart update runs on the thread pool with its own bag of the movements and the
            // new token.
            await Task.Run(async () => await GenerateReport(new ConcurrentBag<DocumentMovent>(BagOfDocumentMovement), CancelTokenGlobal.Token));
            await Application.Current.Dispatcher.InvokeAsync(() => { OnPropertyChanged(nameof(AmountSales));     });
            await Application.Current.Dispatcher.InvokeAsync(() => { OnPropertyChanged(nameof(AmountReturns));   });
            await Application.Current.Dispatcher.InvokeAsync(() => { OnPropertyChanged(nameof(AmountUtility));   });
            await Application.Current.Dispatcher.InvokeAsync(() => { OnPropertyChanged(nameof(AmountTicketAvg)); });
            await Application.Current.Dispatcher.InvokeAsync(() => { OnPropertyChanged(nameof(AmountOperations)); });
        }
        catch (TaskCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Errors other than cancellation are shown instead of being rethrown, so the reset
            // below is reached.
            MessageBox.Show(ex.Message, "Error al cambiar la presentación", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        // Unlike the export path, this is not in a finally block. The catches above handle every
        // exception, so this reset is still reached.
        _isExecutingSelectChange = false;
        CommandManager.InvalidateRequerySuggested();
        Application.Current.Dispatcher.Invoke(() => { OnPropertyChanged(nameof(IsEnabledComboPresentation)); });
    }
    #endregion

    #region Calculo
    /// <summary>
    /// Calculation needs access and is blocked while any of the four busy flags is set.
    /// </summary>
    private bool CanCalculateCommand(object obj)
    {
        if (Authorization.A_Dash_SalesIndicators?.Access ?? false)
        {
            return !_executingCalculate && !_isExporting && !_isExecutingSelectChange && !_executingLoadDependingGraphs;
        }
        return false;
    }
    /// <summary>
    /// Runs a full recalculation. It resets the cards and charts, interprets the filters, checks
    /// the date range, then loads sales/returns and movements in parallel and publishes the card
    /// amounts. Cancellation is swallowed and other errors are shown. Afterwards the cancel button
    /// is hidden, the cursor restored and _executingCalculate cleared.
    /// </summary>
    private async Task ExecuteCalculateCommandAsync(object arg)
    {
        // A new source lets work run again after an earlier cancel and enables the cancel command
        // again.
        CancelTokenGlobal = new CancellationTokenSource();
        _executingCalculate = true;
        // AppStarting while preparing; it switches to Wait once the loads begin and is cleared at
        // the end.
        Mouse.OverrideCursor = Cursors.AppStarting;
        CommandManager.InvalidateRequerySuggested();

        Application.Current.Dispatcher.Invoke(() => { OnPropertyChanged(nameof(IsEnabledComboPresentation)); });
        // Each reset goes through the property setter on the dispatcher, so the cards show 0 while
        // loading.
        await Application.Current.Dispatcher.InvokeAsync(() => VisibiltyCancelButton = Visibility.Visible);
        await Application.Current.Dispatcher.InvokeAsync(() => AmountSales = 0);
        await Application.Current.Dispatcher.InvokeAsync(() => AmountReturns = 0);
        await Application.Current.Dispatcher.InvokeAsync(() => AmountUtility = 0);
        await Application.Current.Dispatcher.InvokeAsync(() => AmountTicketAvg = 0);
        await Application.Current.Dispatcher.InvokeAsync(() => AmountOperations = 0);
        // The chart view models are replaced before the loads so that no chart keeps data from the
        // previous filters.
        GraphInteractiveTopSalesByViewModel = new GraphInteractiveTopSalesByViewModel()
        {
            ActionsLaterDataClick = UpdateDependingGraphs,
            IsShowLabelsAxisX     = true
        };

        await Application.Current.Dispatcher.InvokeAsync(() => { GraphInteractiveTopSalesByViewModel.ValueProgress       = 0;                  });
        await Application.Current.Dispatcher.InvokeAsync(() => { GraphInteractiveTopSalesByViewModel.IsIndeterminate     = true;               });
        await Application.Current.Dispatcher.InvokeAsync(() => { GraphInteractiveTopSalesByViewModel.VisibilityProgress = Visibility.Visible; });

        if ((ItemOfPresentationClassifier?.ID ?? (int)Classifier) == 0)
        {
            GraphTopProductCartesianViewModel = new GraphTopProductCartesianViewModel();
        }
        else
        {
            GraphRingClasificationProductViewModel = new GraphRingClasificationProductViewModel();
        }
        GraphRingTopByViewModel = new GraphRingTopByViewModel();
        
        try
        {
        // GetInterpretFilters throws while the model document or the concepts are not loaded yet;
        // inside the try, that failure is shown and the busy flag below is still reset.
        FilterIndicators = await Application.Current.Dispatcher.InvokeAsync(GetInterpretFilters);
        // When the date range is invalid, the flag is cleared and the calculation stops here.
        if (!IsValidRangeDate(FilterIndicators.InitialDate, FilterIndicators.FinalDate))
        {
            await Application.Current.Dispatcher.InvokeAsync(() => { VisibiltyCancelButton = Visibility.Collapsed; });
            Mouse.OverrideCursor = null;
            _executingCalculate = false;
            CommandManager.InvalidateRequerySuggested();
            Application.Current.Dispatcher.Invoke(() => { OnPropertyChanged(nameof(IsEnabledComboPresentation)); });
            return;
        }

            // The two load chains are independent. SalesReturnData fills the sales, returns,
            // ticket and customer cards; UtilityData fills the utility card and the interactive
            // chart. They share the filters and the token, so one cancel stops both.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            await Task.WhenAll(
                SalesReturnData(),
                UtilityData()
            );
            // The Generate methods wrote only backing fields, so these notifications are what make
            // the new amounts visible.
            await Application.Current.Dispatcher.InvokeAsync(() => { OnPropertyChanged(nameof(AmountSales));     });
            await Application.Current.Dispatcher.InvokeAsync(() => { OnPropertyChanged(nameof(AmountReturns));   });
            await Application.Current.Dispatcher.InvokeAsync(() => { OnPropertyChanged(nameof(AmountUtility));   });
            await Application.Current.Dispatcher.InvokeAsync(() => { OnPropertyChanged(nameof(AmountTicketAvg)); });
            await Application.Current.Dispatcher.InvokeAsync(() => { OnPropertyChanged(nameof(AmountOperations)); });
        }
        catch (TaskCanceledException)
        {

        }
        catch (Exception ex)
        {
            // Non-cancel exceptions are shown to the user, and the cursor and busy flag below are
            // still reset when a load fails.
            MessageBox.Show(ex.Message, "Error al calcular indicadores", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        // Reached after success, cancellation or a shown error.
        await Application.Current.Dispatcher.InvokeAsync(() => { VisibiltyCancelButton = Visibility.Collapsed; });
        System.Windows.Input.Mouse.OverrideCursor = null;

        _executingCalculate = false;
        CommandManager.InvalidateRequerySuggested();
        Application.Current.Dispatcher.Invoke(() => { OnPropertyChanged(nameof(IsEnabledComboPresentation)); });
    }

    /// <summary>
    /// Loads the movements first because both consumers need them. The interactive report and the
    /// utility total then run concurrently, each on its own bag built from the loaded movements.
    /// </summary>
    private async Task UtilityData()
    {
        await DataLoadUtilityTop(FilterIndicators);
        await Task.WhenAll(
            GenerateReport(new ConcurrentBag<DocumentMovent>(BagOfDocumentMovement), CancelTokenGlobal.Token),
            GenerateCardsInDataUtility(new ConcurrentBag<DocumentMovent>(BagOfDocumentMovement), CancelTokenGlobal.Token)
        );
    }

    /// <summary>
    /// The cards are computed from the stored bag itself, so ModifyImportsForCardsSalesIndicators
    /// acts on the items held in BagOfSalesReturns.
    /// </summary>
    private async Task SalesReturnData()
    {
        await DataLoadSalesReturn(FilterIndicators);
        await GenerateCardsInDataSalesReturn(BagOfSalesReturns, CancelTokenGlobal.Token);
    }
    #endregion

    /// <summary>
    /// Cancels the shared source. Used by the cancel command and by a presentation change.
    /// </summary>
    internal void CancelGlobalToken()
    {
        CancelTokenGlobal.Cancel();
    }

    /// <summary>
    /// True when no calculation, export or presentation change is running. Unlike the command
    /// predicates it ignores _executingLoadDependingGraphs, so the presentation combos stay enabled
    /// while the dependent charts load.
    /// </summary>
    public bool GetCanChange()
    {
        return !_executingCalculate && !_isExporting && !_isExecutingSelectChange;
    }

    /// <summary>
    /// Builds the repository filter from the combos and date pickers; callers run it on the UI
    /// thread. It resolves the period to a range relative to today and joins the checked concept
    /// IDs with commas, so IDs 3 and 7 give "3,7". As a side effect it sets DataAbstractionEntity
    /// and RepresentationAmounts, and the report type is always DocumentUtility.
    /// </summary>
    private FilterIndicators GetInterpretFilters()
    {
        // An unselected combo counts as ID 0, which the switches below map to Customer and
        // Imports.
        int valueBy = ItemOfPresentationBy?.ID ?? default;
        int valueIn = ItemOfPresentationIn?.ID ?? default;
        string textModelDocument = ItemOfModelDocument.Value;
        string IdConceptDocument = string.Join(",", ListOfConcepts.Where(concept => concept.IsChecked).Select(concept => concept.Id));
        DateTime NewInitialDate;
        DateTime NewFinalDate;
        if (ItemOfPeriod is not null)
        {
            switch (ItemOfPeriod.ID)
            {
                // Day: today only, with no time part.
                case 1: // Día
                    NewInitialDate = DateTime.Today.Date;
                    NewFinalDate = DateTime.Today.Date;
                    break;
                // The week runs Monday to Sunday around today. On a Wednesday it starts two days
                // back and ends four days ahead; on a Sunday it covers the six days before plus
                // today.
                case 2: // Semana
                    switch (DateTime.Today.DayOfWeek)
                    {
                        // Domingo                                        
                        case DayOfWeek.Sunday:
                            NewInitialDate = DateTime.Today.Date.AddDays(-6);
                            NewFinalDate = DateTime.Today.Date;
                            break;
                        // Lunes
                        case DayOfWeek.Monday:
                            NewInitialDate = DateTime.Today.Date;
                            NewFinalDate = DateTime.Today.Date.AddDays(6);
                            break;
                        // Martes                                                               
                        case DayOfWeek.Tuesday:
                            NewInitialDate = DateTime.Today.Date.AddDays(-1);
                            NewFinalDate = DateTime.Today.Date.AddDays(5);
                            break;
                        // Miercoles
                        case DayOfWeek.Wednesday:
                            NewInitialDate = DateTime.Today.Date.AddDays(-2);
                            NewFinalDate = DateTime.Today.Date.AddDays(4);
                            break;
                        // Jueves
                        case DayOfWeek.Thursday:
                            NewInitialDate = DateTime.Today.Date.AddDays(-3);
                            NewFinalDate = DateTime.Today.Date.AddDays(3);
                            break;
                        // Viernes
                        case DayOfWeek.Friday:
                            NewInitialDate = DateTime.Today.Date.AddDays(-4);
                            NewFinalDate = DateTime.Today.Date.AddDays(2);
                            break;
                        // Sábado
                        case DayOfWeek.Saturday:
                        // Saturday and any other value land here: five days back to one day ahead.
                        default:
                            NewInitialDate = DateTime.Today.Date.AddDays(-5);
                            NewFinalDate = DateTime.Today.Date.AddDays(1);
                            break;

                    }
                    break;
                // Month runs from day 1 to the last day. In month 4 the end is day 1 of month 5
                // minus one day, which is day 30.
                case 3: // Mes
                    NewInitialDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    NewFinalDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);
                    break;
                // Two-month blocks pair months 1-2, 3-4, 5-6 and so on. In even month 4 the range
                // is month 3 day 1 to the end of month 4; in odd month 5 it is month 5 day 1 to
                // the end of month 6.
                case 4: // Bimestre
                    if (DateTime.Today.Month % 2 == 0)
                    {
                        NewInitialDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
                        NewFinalDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);
                    }
                    else
                    {
                        NewInitialDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                        NewFinalDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(2).AddDays(-1);
                    }
                    break;
                // For the quarter, _m counts the months from the current month to the quarter's
                // last month. In month 5, _m is 1 because 5 + 1 = 6 divides by 3. The range then
                // starts at month 5 moved by 1 - 2 = -1, day 1 of month 4, and ends at month 5
                // plus two months minus a day, the end of month 6. One of three consecutive months
                // always divides by 3, so _m stays between 0 and 2.
                case 5: // Trimestre
                    int _m;
                    for (_m = 0; _m <= 3; _m++)
                    {
                        if ((DateTime.Today.Month + _m) % 3 == 0)
                        {
                            break;
                        }
                    }
                    DateTime val = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    NewInitialDate = val.AddMonths(_m - 2);
                    NewFinalDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(_m + 1).AddDays(-1);
                    break;
                // Year: the first to the last day of the current calendar year.
                case 6: // Anual
                    NewInitialDate = new DateTime(DateTime.Today.Year, 1, 1);
                    NewFinalDate = new DateTime(DateTime.Today.Year + 1, 1, 1).AddDays(-1);
                    break;
                // Custom range: the picker values with the time part dropped.
                case 7: // Personalizado                    
                    NewInitialDate = InitialDate.Date;
                    NewFinalDate = FinalDate.Date;
                    break;
                // IDs outside 1 to 7 fall back to today.
                default:
                    NewInitialDate = DateTime.Today.Date;
                    NewFinalDate = DateTime.Today.Date;
                    break;
            }
        }
        else
        {
            // With no period selected, the picker values are used as they are, time part included.
            NewInitialDate = InitialDate;
            NewFinalDate = FinalDate;
        }
        switch (valueBy)
        {
            case 0:
            default:
                DataAbstractionEntity = DataAbstractionEntity.Customer;
                break;
            case 1:
                DataAbstractionEntity = DataAbstractionEntity.Agent;
                break;
        }

        switch (valueIn)
        {
            case 0:
            default:
                RepresentationAmounts = RepresentationAmounts.Imports;
                break;
            case 1:
                RepresentationAmounts = RepresentationAmounts.Units;
                break;
        }
        // Classification falls back to the stored Classifier when the combo has no selection.
        return new FilterIndicators
        {
            ModelDocument = textModelDocument,
            IdConceptDocument= IdConceptDocument,
            InitialDate = NewInitialDate,
            FinalDate = NewFinalDate,
            TypeReportValue = TypeReport.DocumentUtility,
            Classification = (ClassificatioProduct)(ItemOfPresentationClassifier?.ID ?? (int)Classifier),
        };
    }
    /// <summary>
    /// Replaces BagOfDocumentMovement with the movements for the filters at the user's level, using
    /// the shared token. Cancellation is rethrown as a new TaskCanceledException whose message adds
    /// this stage, so the message chain records where the work stopped; other errors pass through
    /// unchanged.
    /// </summary>
    private async Task DataLoadUtilityTop(FilterIndicators filterIndicators)
    {
        try
        {
            BagOfDocumentMovement = await _documentRepository.GetUtilityTop(filterIndicators, CancelTokenGlobal.Token, RuntimeEnvironment.LevelUser);
        }
        catch (TaskCanceledException ex)
        {
            throw new TaskCanceledException(ex.Message + $"\nMomento: --Leyendo repositorio de datos para utilidad--", ex);
        }
        catch (Exception)
        {
            throw;
        }
    }
    /// <summary>
    /// Same pattern for sales and return lines, replacing BagOfSalesReturns.
    /// </summary>
    private async Task DataLoadSalesReturn(FilterIndicators filterIndicators)
    {
        try
        {
            BagOfSalesReturns = await _documentRepository.GetSalesReturns(filterIndicators, CancelTokenGlobal.Token, RuntimeEnvironment.LevelUser);
        }
        catch (TaskCanceledException ex)
        {
            throw new TaskCanceledException(ex.Message + $"\nMomento: --Leyendo repositorio de datos para ventas y devoluciones--", ex);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// ID = 0  Cliente
    /// ID = 1  Agente
    /// </summary>
    /// <param name="item"></param>
    /// <param name="dataEntity"></param>
    /// <param name="representation"></param>
    /// <returns></returns>
    private async Task UpdateDependingGraphs(ItemSimpleDataGraph item, DataAbstractionEntity dataEntity, RepresentationAmounts representation)
    {
        // Runs when an item of the interactive chart is clicked. It stores a clone of the item for
        // the PDF header, sets _executingLoadDependingGraphs, and updates the product chart and
        // the ring chart in parallel. Each chart gets its own bag of the movements and the shared
        // token; classification 0 uses the column chart, any other value the ring chart with that
        // classification. Cancellation ends quietly, other errors are shown, and the finally block
        // clears the flag on every path, including the early returns.
        ItemGraphSelected  = (ItemSimpleDataGraph)item.Clone();
        _executingLoadDependingGraphs = true;
        CommandManager.InvalidateRequerySuggested();
        try
        { 
            Task updateProducts; 
            if ((ItemOfPresentationClassifier?.ID ?? (int)Classifier) == 0)
            {
                updateProducts = GraphTopProductCartesianViewModel?.UpdateChart(dataEntity, representation, new ConcurrentBag<DocumentMovent>(BagOfDocumentMovement), CancelTokenGlobal.Token, item);
            }
            else
            {
                updateProducts = GraphRingClasificationProductViewModel?.UpdateChart(dataEntity, representation, new ConcurrentBag<DocumentMovent>(BagOfDocumentMovement), (ClassificatioProduct)(ItemOfPresentationClassifier?.ID ?? (int)Classifier), CancelTokenGlobal.Token, item);
            }
            Task updateRing = GraphRingTopByViewModel?.UpdateChart(dataEntity, representation, new ConcurrentBag<DocumentMovent>(BagOfDocumentMovement), CancelTokenGlobal.Token, item);

            // Both updates must finish before the flag is cleared.
            await Task.WhenAll(updateProducts, updateRing);
        }
        catch (TaskCanceledException)
        {
            return;
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Excepción no controlada en carga de gráficas dependientes", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            _executingLoadDependingGraphs = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }
    /// <summary>
    /// Computes the utility card. Each movement is cloned, converted to the required currency on
    /// the clone, and transformed by a movement-record processor in summarized by-document mode for
    /// model documents 3 to 6; the UtilityHidden values of the non-null results are summed. An
    /// empty or null bag gives 0, and only the backing field is written, so the calculation raises
    /// the notification later.
    /// </summary>
    private async Task GenerateCardsInDataUtility(ConcurrentBag<DocumentMovent> bagOfDocumentMovement, CancellationToken cancellationToken)
    {
        double utility = 0;
        if (bagOfDocumentMovement?.Any() ?? false)
        {
            UseMovementRecordsProcessor movementRecordsProcessor = new();
            UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor().CancellationToken = cancellationToken;
            Exception exception = null;
            try
            {
                // Exceptions are captured inside the worker and rethrown after the await, with
                // cancellation wrapped to name the stage. The outer catch wraps it once more, so a
                // cancel message lists both stages.
                await Task.Run(() =>
                {
                    try
                    {
                        // PLINQ with a degree of parallelism of one, which checks the token while
                        // it enumerates.
                        utility = bagOfDocumentMovement.AsParallel().WithDegreeOfParallelism(degreeOfParallelism: 1).WithCancellation(cancellationToken).Select(item => {
                            DocumentMovent itemUtility = (DocumentMovent)item.Clone();
                            itemUtility?.AjustInCurrencyIfRequire();
                            return movementRecordsProcessor.TransformItemByWay(new FilterReport() { ModelDocument = "3,4,5,6" }, itemUtility, Domain.ViewModelsBase.ModeReportGeneration.summarized, Domain.ViewModelsBase.ByWay.Document);
                        }).Where(static item => item is not null).Sum(itemTransformed => itemTransformed.UtilityHidden == 0 ? 0 : itemTransformed.UtilityHidden);
                    }
                    catch (OperationCanceledException ex)
                    {
                        exception = new TaskCanceledException(ex.Message + $"\nMomento: --Calculando Utilidad--", ex);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }
                });
                if (exception != null)
                {
                    throw exception;
                }
            }
            catch (TaskCanceledException ex)
            {
                throw new TaskCanceledException(ex.Message + $"\nMomento: --Evaluando importes de utilidad--", ex);
            }
            catch (Exception)
            {
                throw;
            }
        }
        await Application.Current.Dispatcher.InvokeAsync(() => { _amountUtility = utility; });
    }
    /// <summary>
    /// Computes four cards from the sales and return lines in three passes: the sales and returns
    /// totals, the distinct customers, and the average ticket. Each pass runs on the thread pool
    /// with one worker and the shared token. Errors are captured inside a pass and rethrown before
    /// the next one starts, with cancellation wrapped to name the stage. An empty or null bag
    /// leaves all four values at 0.
    /// </summary>
    private async Task GenerateCardsInDataSalesReturn(ConcurrentBag<SalesReturn> bagOfSalesReturns, CancellationToken cancellationToken)
    {
        double sales = 0;
        double returns = 0;
        double ticketAvg = 0;
        int interactionsDistinctCustomer = 0;
        if (bagOfSalesReturns?.Any() ?? false)
        {            
            // MaxDegreeOfParallelism 1 limits the loop to one worker at a time, which the shared
            // += on sales and returns below relies on.
            ParallelOptions options = new()
            {
                MaxDegreeOfParallelism = 1,
                CancellationToken      = cancellationToken
            };
            Exception exception = null;
            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        Parallel.ForEach(bagOfSalesReturns, options, item =>
                        {
                            // Adjusts each line in place before its amounts are read.
                            item.ModifyImportsForCardsSalesIndicators();
                            // Model documents 3 and 4 add their net amount to sales, 5 and 6 add
                            // it to returns, and others add to neither. For example, a model-3
                            // line with SalesAmount 100 and Discount 10 adds 90 to sales.
                            switch (item.ModelDocument)
                            {
                                case 3:
                                case 4:
                                    sales += item.SalesAmount - item.Discount;
                                    break;
                                case 5:
                                case 6:
                                    returns += item.SalesAmount - item.Discount;
                                    break;
                                default:
                                    break;
                            }
                        });
                    }
                    catch (OperationCanceledException ex)
                    {                        
                        exception =  new TaskCanceledException(ex.Message + $"\nMomento: --Evaluando importes de ventas y devoluciones--", ex);
                    }
                    catch (Exception ex)
                    {                        
                        exception =  ex;
                    }
                });
                if (exception != null)
                {
                    throw exception;
                }
                await Task.Run(() =>
                {
                    try
                    {
                        // Counts distinct IdCustumer values over every line whose model document
                        // is not 5 or 6. This is the value the PDF labels Clientes.
                        interactionsDistinctCustomer = bagOfSalesReturns.AsParallel().WithDegreeOfParallelism(degreeOfParallelism: 1).WithCancellation(cancellationToken).Where(item => item.ModelDocument != 5 && item.ModelDocument != 6).Select(item => item.IdCustumer)?.Distinct()?.Count() ?? 0;
                    }
                    catch (OperationCanceledException ex)
                    {                        
                        exception = new TaskCanceledException(ex.Message + $"\nMomento: --Calculando interacciones--", ex);
                    }
                    catch (Exception ex)
                    {                        
                        exception = ex;
                    }         
                    });
                if (exception != null)
                {
                    throw exception;
                }
                await Task.Run(() =>
                {
                    try
                    {
                        ticketAvg = bagOfSalesReturns.AsParallel().WithDegreeOfParallelism(degreeOfParallelism: 1).WithCancellation(cancellationToken).Where(item => item.ModelDocument != 5 && item.ModelDocument != 6).GroupBy(itemSingle => itemSingle.IdDocument)?.Select(itemGroup => itemGroup.Sum(itemSingle => itemSingle.SalesAmount - itemSingle.Discount))?.DefaultIfEmpty()?.Average() ?? 0;
                    }
                    catch (OperationCanceledException ex)
                    {                        
                        exception = new TaskCanceledException(ex.Message + $"\nMomento: --Calculando Ticket Promedio--", ex);
                    }
                    catch (Exception ex)
                    {                        
                        exception = ex;
                    }
                });
                if (exception != null)
                {
                    throw exception;
                }
            }
            catch (TaskCanceledException ex)
            {                
                throw new TaskCanceledException(ex.Message + $"\nMomento: --Generando tarjetas informativas--", ex);
            }
            catch (Exception)
            {                
                throw;
            }
        }

        // Written to backing fields on the dispatcher without notification.
        // ExecuteCalculateCommandAsync publishes them after both load chains finish.
        await Application.Current.Dispatcher.InvokeAsync(() =>
        {                
            _amountSales = sales;
        });
        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            _amountReturns = returns;
        });
        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            _amountTicketAvg = ticketAvg;
        });
        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            _amountOperations = interactionsDistinctCustomer;
        });
    }

    /// <summary>
    /// Hands the movements to the interactive chart on the thread pool, using the entity and
    /// representation last set by GetInterpretFilters. Cancellation is wrapped to name this stage.
    /// </summary>
    private async Task GenerateReport(ConcurrentBag<DocumentMovent> bagOfDocumentMovement, CancellationToken cancellationToken)
    {
        try
        {
            await Task.Run(() => GraphInteractiveTopSalesByViewModel.UpdateChart(DataAbstractionEntity, RepresentationAmounts, true, bagOfDocumentMovement, cancellationToken));
        }
        catch (TaskCanceledException ex)
        {
            throw new TaskCanceledException(ex.Message + $"\nMomento: --Generando reporte--", ex);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Applies saved preferences. The period is applied only when the stored value matches one of
    /// the period IDs, and the classifier is a cast of the stored integer. This runs before the
    /// classifier combo is filled, and the combo then selects the matching option.
    /// </summary>
    private void DetermineInitialValuesComboBoxDefaultColumn()
    {
        ItemSimpleComboBox itemPeriod = ListOfPeriod?.Where(x => x.ID == Properties.Settings.Default.Preference_SalesIndicators_Range)?.FirstOrDefault();
        if (itemPeriod != null)
        {
            ItemOfPeriod = itemPeriod;
        }

        try
        {
            Classifier = (ClassificatioProduct)Properties.Settings.Default.Preference_SalesIndicators_Classifier;
        }
        catch (Exception)
        {
        }
    }
}
