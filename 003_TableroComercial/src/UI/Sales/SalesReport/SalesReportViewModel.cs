/*
 * Backs the sales report screen. It holds the grouping, form, classifier and filter switches, the
 * product, customer and agent range searches, and the concept and warehouse pickers, and it
 * decides when the report command may run. Setting a grouping switch cascades through other
 * setters on the UI dispatcher, so one click can enable or check several dependent options. The
 * window constructor starts LoadAsync, which fills the classifier sorters, the four concept lists
 * and the warehouse list one await after another. CanExeReport reads the switches and range
 * selections to gate ExeReportCommand, and Dispose cancels the shared token before releasing the
 * sorters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentConcept;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentSorter;
using Tablero_Comercial.UI.Components.ProgressBarWithDescriptionLabel;
using Tablero_Comercial.UI.Components.SearchAproximation;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    internal partial class SalesReportViewModel : DocumentViewModelBase
    {
        #region [ SECUNDARIOS ]
        /// <summary>
        /// Created in the constructor, so it is not null after construction unless it is replaced
        /// through the property.
        /// </summary>
        private ProgressBarWithDescriptionLabelViewModel _progressBarContext;
        #endregion
        #region [ SECUNDARIOS ]
        /// <summary>
        /// Holds one concept picker per document model, indexed 0 to 3 in the order LoadAsync fills
        /// it. It stays null until that load reaches it.
        /// </summary>
        private ContentConceptViewModel[] _conceptArrayContentViewModel;
        /// <summary>
        /// Filled by LoadAsync from the stores available at the current user level, and null until
        /// then.
        /// </summary>
        private ContentConceptViewModel _warehousesContentViewModel;
        #endregion
        #region [ REG PROPERTY's ]
        public bool RequireCloseAfterProcess { get; set; }
        public int MaxRangesByExcelRange { get; } = 15;
        /// <summary>
        /// Only this class sets it. While it is true, CanExeReport returns false, so the report
        /// command stays disabled.
        /// </summary>
        public bool IsExecutingReport { get; private set; }

        public ProgressBarWithDescriptionLabelViewModel ProgressBarContext
        {
            get => _progressBarContext;
            set
            {
                _progressBarContext = value;
                OnPropertyChanged(nameof(ProgressBarContext));
            }
        }
        public ContentConceptViewModel[] ConceptArrayContentViewModel
        {
            get 
            {
                return _conceptArrayContentViewModel;
            }
            set 
            {
                _conceptArrayContentViewModel = value;
                OnPropertyChanged(nameof(ConceptArrayContentViewModel));  
            }
        }
        public ContentConceptViewModel WarehousesContentViewModel
        {
            get
            {
                return _warehousesContentViewModel;
            }
            set
            {
                _warehousesContentViewModel = value;
                OnPropertyChanged(nameof(WarehousesContentViewModel));
            }
        }


        /// <summary>
        /// Extra document-level fields the user can tick, with Ids 1 to 5, and every entry starts
        /// unchecked. Replacing the whole list through the property raises a change, but ticking an
        /// item inside it does not go through this setter.
        /// </summary>
        private List<SelectItem> _listOfDocumentPlus = new List<SelectItem>()
        {
            new SelectItem(){Id = 1, Name = "Referencia de documento", IsChecked = false},
            new SelectItem(){Id = 2, Name = "Observación de documento", IsChecked = false},
            new SelectItem(){Id = 3, Name = "Texto extra 1", IsChecked = false},
            new SelectItem(){Id = 4, Name = "Texto extra 2", IsChecked = false},
            new SelectItem(){Id = 5, Name = "Texto extra 3", IsChecked = false}            
        };
        public List<SelectItem> ListOfDocumentPlus
        {
            get => _listOfDocumentPlus;
            set
            {
                _listOfDocumentPlus = value;
                OnPropertyChanged(nameof(ListOfDocumentPlus));
            }
        }
        /// <summary>
        /// Movement-level counterpart with Ids 1 to 6, again all unchecked at start. Unlike the
        /// document list, its first entry is the warehouse of the movement.
        /// </summary>
        private List<SelectItem> _listOfMovementPlus = new List<SelectItem>()
        {
            new SelectItem(){Id = 1, Name = "Almacén del movimiento", IsChecked = false},
            new SelectItem(){Id = 2, Name = "Referencia de movimiento", IsChecked = false},
            new SelectItem(){Id = 3, Name = "Observación de movimiento", IsChecked = false},
            new SelectItem(){Id = 4, Name = "Texto extra 1", IsChecked = false},
            new SelectItem(){Id = 5, Name = "Texto extra 2", IsChecked = false},
            new SelectItem(){Id = 6, Name = "Texto extra 3", IsChecked = false}
        };
        public List<SelectItem> ListOfMovementPlus
        {
            get => _listOfMovementPlus;
            set
            {
                _listOfMovementPlus = value;
                OnPropertyChanged(nameof(ListOfMovementPlus));
            }
        }

        #region [ GROUPED ]
        private bool _IsChecked_Grouped_Customer = false;
        /// <summary>
        /// Also recomputes whether the customer range search is enabled: it is on if this grouping
        /// or the all-filters switch is on. Example: with all filters off, checking this enables
        /// the search and unchecking it disables the search. With all filters on, the search stays
        /// enabled either way.
        /// </summary>
        public bool IsChecked_Grouped_Customer
        {
            get => _IsChecked_Grouped_Customer;
            set
            {
                _IsChecked_Grouped_Customer = value;
                OnPropertyChanged(nameof(IsChecked_Grouped_Customer));
                // Dispatcher.Invoke runs the update on the UI thread and waits for it, so the
                // dependent flag is already set when the setter returns.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    IsEnabledAproxSearchCustomer = IsCheckedActiveAllFilters || value;
                });         
            }
        }
        private bool _IsChecked_Grouped_Agent = false;
        /// <summary>
        /// Mirrors the customer grouping for agents: the agent range search is enabled while this
        /// grouping or the all-filters switch is on.
        /// </summary>
        public bool IsChecked_Grouped_Agent
        {
            get => _IsChecked_Grouped_Agent;
            set
            {
                _IsChecked_Grouped_Agent = value;
                OnPropertyChanged(nameof(IsChecked_Grouped_Agent));
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    IsEnabledAproxSearchAgent = IsCheckedActiveAllFilters || value;
                });         
            }
        }
        private bool _isChecked_GroupedTable = false;
        /// <summary>
        /// Switches the screen between table grouping and form grouping. Turning it on disables
        /// form selection and enables the classifiers, which checks all three classifier boxes
        /// through that setter. It also enables and checks all filters, which enables both the
        /// customer and agent range searches. Turning it off reverses each of these, so the
        /// classifier boxes and all-filters end unchecked.
        /// </summary>
        public bool IsCheckedGroupedTable
        {
            get
            {
                return _isChecked_GroupedTable;
            }
            set
            {
                _isChecked_GroupedTable = value;
                OnPropertyChanged(nameof(IsCheckedGroupedTable));
                if (!value)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsEnabledSelForms = true;
                        IsEnabledSelClassifiers = false;
                        IsEnabledActiveAllFilters = false;
                        // Unchecking here runs the all-filters setter, which then leaves the
                        // customer and agent searches enabled only if their own grouping is
                        // checked.
                        IsCheckedActiveAllFilters = false;
                    });
                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsEnabledSelForms = false;
                        IsEnabledSelClassifiers = true;
                        IsEnabledActiveAllFilters = true;
                        IsCheckedActiveAllFilters = true;
                    });
                }
            }
        }

        #endregion
        #region [ ACTIVE FOR FILTERS ]

        private bool _isCheckedActiveAllFilters = false;

        /// <summary>
        /// Keeps the customer and agent range searches enabled whenever either this switch or the
        /// matching grouping is on. The grouping setters apply the same OR from the other side, so
        /// the result does not depend on which switch was set last.
        /// </summary>
        public bool IsCheckedActiveAllFilters
        {
            get
            {
                return _isCheckedActiveAllFilters;
            }
            set
            {
                _isCheckedActiveAllFilters = value; 
                OnPropertyChanged(nameof(IsCheckedActiveAllFilters));
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    IsEnabledAproxSearchCustomer = IsChecked_Grouped_Customer || value;
                    IsEnabledAproxSearchAgent = IsChecked_Grouped_Agent || value;
                });
            }
        }
        #endregion
        #region [ APROXIMATES ]
        /// <summary>
        /// Product range search across all product types. CanExeReport requires both its initial
        /// and final codes in every case.
        /// </summary>
        private SearchAproximationViewModel _searchAproxProductContext = new SearchAproximationViewModel(new ProductRepository(), null, TypoProduc.AllProduc);
        public SearchAproximationViewModel SearchAproxProductContext
        {
            get => _searchAproxProductContext;
            set
            {
                _searchAproxProductContext = value;
                OnPropertyChanged(nameof(SearchAproxProductContext));
            }
        }

        /// <summary>
        /// Customer range search. Its codes are required only while grouping by customer or while
        /// its search is enabled.
        /// </summary>
        private SearchAproximationViewModel _searchAproxCustomerContext = new SearchAproximationViewModel(new CustumerRepository(), null, TypeCustomerProvider.Custumer);
        public SearchAproximationViewModel SearchAproxCustomerContext
        {
            get => _searchAproxCustomerContext;
            set
            {
                _searchAproxCustomerContext = value;
                OnPropertyChanged(nameof(SearchAproxCustomerContext));
            }
        }

        /// <summary>
        /// Agent range search, built without the type argument the product and customer searches
        /// pass. Its codes are required under the same rule as the customer codes.
        /// </summary>
        private SearchAproximationViewModel _searchAproxAgentContext = new SearchAproximationViewModel(new AgentRepository(), null);
        public SearchAproximationViewModel SearchAproxAgentContext
        {
            get => _searchAproxAgentContext;
            set
            {
                _searchAproxAgentContext = value;
                OnPropertyChanged(nameof(SearchAproxAgentContext));
            }
        }
        #endregion
        #region [ ENABLED CONTROLLER ELEMENT ]
        private bool _isEnabledSelForms = true;
        public bool IsEnabledSelForms
        {
            get => _isEnabledSelForms;
            set
            {
                _isEnabledSelForms = value;
                OnPropertyChanged(nameof(IsEnabledSelForms));
            }
        }

        private bool _isEnabledActiveAllFilters = false;
        public bool IsEnabledActiveAllFilters
        {
            get => _isEnabledActiveAllFilters;
            set
            {
                _isEnabledActiveAllFilters = value;
                OnPropertyChanged(nameof(IsEnabledActiveAllFilters));
            }
        }

        #region [ CLASSIFIERS ]
        private bool _isEnabledSelClassifiers = false;
        /// <summary>
        /// Enabling or disabling the classifiers also checks or unchecks all three classifier boxes
        /// together. After this setter, their checked state matches the enabled state.
        /// </summary>
        public bool IsEnabledSelClassifiers
        {
            get => _isEnabledSelClassifiers;
            set
            {
                _isEnabledSelClassifiers = value;
                OnPropertyChanged(nameof(IsEnabledSelClassifiers));
                if (!value)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsCheckedClaAgent = false;
                        IsCheckedClaCustomer = false;
                        IsCheckedClaProduct = false;
                    });
                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsCheckedClaAgent = true;
                        IsCheckedClaCustomer = true;
                        IsCheckedClaProduct = true;
                    });
                }
            }
        }
        private bool _isEnabledAproxSearchCustomer = false;
        public bool IsEnabledAproxSearchCustomer
        {
            get => _isEnabledAproxSearchCustomer;
            set
            {
                _isEnabledAproxSearchCustomer = value;
                OnPropertyChanged(nameof(IsEnabledAproxSearchCustomer));
            }
        }
        private bool _isEnabledAproxSearchAgent = false;
        public bool IsEnabledAproxSearchAgent
        {
            get => _isEnabledAproxSearchAgent;
            set
            {
                _isEnabledAproxSearchAgent = value;
                OnPropertyChanged(nameof(IsEnabledAproxSearchAgent));
            }
        }
        #endregion
        private bool _isCheckedClaAgent;
        public bool IsCheckedClaAgent
        {
            get => _isCheckedClaAgent;
            set
            {
                _isCheckedClaAgent = value;
                OnPropertyChanged(nameof(IsCheckedClaAgent));
            }
        }
        private bool _isCheckedClaCustomer;
        public bool IsCheckedClaCustomer
        {
            get => _isCheckedClaCustomer;
            set
            {
                _isCheckedClaCustomer = value;
                OnPropertyChanged(nameof(IsCheckedClaCustomer));
            }
        }
        private bool _isCheckedClaProduct;
        public bool IsCheckedClaProduct
        {
            get => _isCheckedClaProduct;
            set
            {
                _isCheckedClaProduct = value;
                OnPropertyChanged(nameof(IsCheckedClaProduct));
            }
        }
        #endregion
        #region [ SELECT ORDERS ]
        private ContentSorterViewModel _contentVMClassifierProduct;
        public ContentSorterViewModel ContentVMClassifierProduct
        {
            get => _contentVMClassifierProduct;
            set
            {
                _contentVMClassifierProduct = value;
                OnPropertyChanged(nameof(ContentVMClassifierProduct));
            }
        }

        private ContentSorterViewModel _contentVMClassifierCustomer;
        public ContentSorterViewModel ContentVMClassifierCustomer
        {
            get => _contentVMClassifierCustomer;
            set
            {
                _contentVMClassifierCustomer = value;
                OnPropertyChanged(nameof(ContentVMClassifierCustomer));
            }
        }

        private ContentSorterViewModel _contentVMClassifierAgent;
        public ContentSorterViewModel ContentVMClassifierAgent
        {
            get => _contentVMClassifierAgent;
            set
            {
                _contentVMClassifierAgent = value;
                OnPropertyChanged(nameof(ContentVMClassifierAgent));
            }
        }
        #endregion
        protected readonly IAgentRepository AgentRepository = new AgentRepository();
        #endregion
        #region [ PRIVATES ]
        private readonly IStoreRepository storeRepository = new StoreRepository();
        private readonly IMovementRepository movementRepository = new MovementRepository();
        #endregion
        #region contructor
        public SalesReportViewModel() : base()
        {            
            // The default selection is product grouping with the detailed form. Product alone
            // makes the four-way XOR in CanExeReport true.
            IsChecked_Grouped_Product = true;
            IsChecked_Form_Detailed = true;
            IsExecutingReport = false;
            ProgressBarContext = new ProgressBarWithDescriptionLabelViewModel();
            // The report command asks CanExeReport whether it may run; the cancel command has its
            // own guard.
            ExeReportCommand = new ViewModelCommand(ExecuteReportCommand, CanExeReport);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
        }

        /// <summary>
        /// Keeps the owning window and starts loading. LoadAsync returns void, so the constructor
        /// returns as soon as the first await yields, and the pickers fill in afterwards.
        /// </summary>
        internal SalesReportViewModel(Window WinTeam) : this()
        {
            this.WinTeam = WinTeam;
            LoadAsync();
        }

        /// <summary>
        /// Awaits each source in turn rather than in parallel. Each classifier sorter is created
        /// only after its classification has been initialised, and the concept and warehouse lists
        /// load one after another.
        /// </summary>
        protected override async void LoadAsync()
        {
            #region [ CLASSIFICATIONS ]
            await InitialicedClassificationProducto();
            ContentVMClassifierProduct = new ContentSorterViewModel(ClassificationProduct);

            await InitialicedClassificationCustomer();
            ContentVMClassifierCustomer = new ContentSorterViewModel(ClassificationCustomer);

            await InitialicedClassificationAgent();
            ContentVMClassifierAgent = new ContentSorterViewModel(ClassificationAgent);
            #endregion

            // The single concept picker starts with empty available and selected lists.
            ConceptContentViewModel = new ContentConceptViewModel(
                                                                new List<Search>(), 
                                                                new List<Search>(), 
                                                                "Conceptos");
            // The array is assigned while all four slots are null. Filling the slots afterwards
            // does not pass through the property setter, so no further change notification is
            // raised for them.
            ConceptArrayContentViewModel = new ContentConceptViewModel[4];

            #region [ CONCEPTS ]
            // Slot order is fixed: 0 Factura, 1 DevolucionFactura, 2 Remision, 3
            // DevolucionRemision. Each slot takes the concepts of that document model with nothing
            // selected.
            ConceptArrayContentViewModel[0] = new ContentConceptViewModel(
                                                    (await ConceptRepository
                                                            .GetConceptsByDocumentModel(
                                                                        DocumentModel.Factura))
                                                    .ToList(), 
                                                    new List<Search>(),
                                                    "Conceptos");

            ConceptArrayContentViewModel[1] = new ContentConceptViewModel(
                                                    (await ConceptRepository
                                                            .GetConceptsByDocumentModel(
                                                                        DocumentModel.DevolucionFactura))
                                                    .ToList(),
                                                    new List<Search>(), 
                                                    "Conceptos");

            ConceptArrayContentViewModel[2] = new ContentConceptViewModel(
                                                    (await ConceptRepository
                                                            .GetConceptsByDocumentModel(
                                                                        DocumentModel.Remision))
                                                    .ToList(), 
                                                    new List<Search>(),
                                                    "Conceptos");
            
            ConceptArrayContentViewModel[3] = new ContentConceptViewModel(
                                                    (await ConceptRepository
                                                            .GetConceptsByDocumentModel(
                                                                        DocumentModel.DevolucionRemision))
                                                    .ToList(),
                                                    new List<Search>(),
                                                    "Conceptos");
            #endregion

            // Stores are filtered by RuntimeEnvironment.LevelUser and mapped to Search items, with
            // none preselected.
            WarehousesContentViewModel = new ContentConceptViewModel(
                                    (await storeRepository.GetStoreAll(RuntimeEnvironment.LevelUser))
                                    .Select(x => x.ToSearch())
                                    .ToList(),
                                    new List<Search>(),
                                    "Almacenes");
        }
        #endregion

        /// <summary>
        /// Cancels the shared token first. It then disposes the three sorters if LoadAsync got far
        /// enough to create them and clears their references. Finally it lets the base class
        /// release its own state and forces a garbage collection.
        /// </summary>
        public override void Dispose()
        {
            CancelGlobalToken();

            ContentVMClassifierProduct?.Dispose();
            ContentVMClassifierProduct = null;
            ContentVMClassifierCustomer?.Dispose();
            ContentVMClassifierCustomer = null;
            ContentVMClassifierAgent?.Dispose();
            ContentVMClassifierAgent = null;

            base.Dispose();
            GC.Collect();
        }

        #region [ VALIDATE FORM ]
        /// <summary>
        /// Walks a chain of nested checks and returns true only if every one passes; any failed
        /// check falls through to false.
        /// </summary>
        protected override bool CanExeReport(object param)
        {
            if(!IsExecutingReport)
            {
                // A missing permission object counts as no access.
                if(Authorization.A_SalesReport?.Access ?? false)
                {
                    // XOR over the four groupings is true when an odd number of them are checked.
                    // Example: product alone gives true, product and customer gives false, and
                    // product, customer and agent gives true again. Excel permission is required
                    // as well.
                    if((Authorization.A_SalesReport?.Excel ?? false) && 
                       ((IsChecked_Grouped_Product ^ IsChecked_Grouped_Customer ^ IsChecked_Grouped_Agent ^ IsCheckedGroupedTable) == true))
                    {
                        // The form choice matters only when a product, customer or agent grouping
                        // is checked; then exactly one of summarized and detailed must be checked.
                        // With only the grouped table checked, this test passes whatever the form
                        // switches hold.
                        if(!(IsChecked_Grouped_Product || IsChecked_Grouped_Customer || IsChecked_Grouped_Agent) || (IsChecked_Form_Summarized ^ IsChecked_Form_Detailed) == true)
                        {
                            // Both dates must have been set to something other than
                            // default(DateTime).
                            if(InitialDate != default(DateTime) && FinalDate != default(DateTime))
                            {
                                // A null anywhere in the chain makes the comparison false, so both
                                // product codes must exist and be non-empty.
                                if(SearchAproxProductContext?.SearchSelectInitial?.Code?.Length > 0 &&
                                    SearchAproxProductContext?.SearchSelectFinal?.Code?.Length > 0)
                                {
                                    // The customer range is required while grouping by customer or
                                    // while its search is enabled; otherwise it is skipped.
                                    // Example: turning the grouped table on turns all filters on,
                                    // which enables the customer search, so customer codes are
                                    // then required.
                                    if(((IsChecked_Grouped_Customer || IsEnabledAproxSearchCustomer) && SearchAproxCustomerContext?.SearchSelectInitial?.Code?.Length > 0
                                        && SearchAproxCustomerContext?.SearchSelectFinal?.Code?.Length > 0) || !(IsChecked_Grouped_Customer || IsEnabledAproxSearchCustomer))
                                    {
                                        // Same rule for agents. Because && binds tighter than ||,
                                        // this reads as "required and both codes present" or "not
                                        // required".
                                        if((IsChecked_Grouped_Agent || IsEnabledAproxSearchAgent) && SearchAproxAgentContext?.SearchSelectInitial?.Code?.Length > 0
                                        && SearchAproxAgentContext?.SearchSelectFinal?.Code?.Length > 0 || !(IsChecked_Grouped_Agent || IsEnabledAproxSearchAgent))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
