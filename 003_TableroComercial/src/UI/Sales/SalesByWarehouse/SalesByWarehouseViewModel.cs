/*
 * A WPF view model for a sales-by-warehouse report, covering its grid, totals bar, Excel export
 * and chart. The constructor starts an unawaited load of the warehouse list and product
 * classification, and the report command stays disabled until both exist. The report command
 * snapshots the screen choices and builds a FilterWarehouseSale from the checked warehouses. It
 * then fetches one row per product, in amounts or in units, computes per-warehouse shares in
 * parallel and publishes the rows and totals. Export and graph work only on those published
 * results, so they also read the snapshot fields (FilterWS, TypeProductSelect,
 * ListOf_Warehouse_Select, the key lists) that the report set. The busy flags and the shared
 * CancelTokenGlobal keep report and export from overlapping and let either be cancelled.
 */
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using LiveCharts;
using LiveCharts.Wpf;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.Properties;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Dialogs.SelectConcept;
using Tablero_Comercial.UI.Dialogs.SelectSorter;
using Tablero_Comercial.UI.Main;
using Tablero_Comercial.UI.Sales.SalesByWarehouse.Graph;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;
using RuntimeEnvironment = Tablero_Comercial.Domain.RuntimeEnvironment;
using Window = System.Windows.Window;

namespace Tablero_Comercial.UI.Sales.SalesByWarehouse
{

    /// <summary>
    /// Members such as InitialDate, FinalDate, ClassificationProduct, ProductRepository,
    /// CancelTokenGlobal, ExeReportCommand and the progress properties are used here without being
    /// declared in this class, so they are inherited from Doc_Prod_ViewModelBase.
    /// </summary>
    internal class SalesByWarehouseViewModel : Doc_Prod_ViewModelBase
    {
        #region ATRIBUTOS
        /// <summary>
        /// Every warehouse the user level may see, each carrying an IsChecked flag. LoadAsync fills
        /// it and the warehouse dialog replaces it. Only the checked entries take part in a report.
        /// While it is null or empty, the report, export and warehouse commands report that they
        /// cannot run.
        /// </summary>
        private List<SelectItem> ListOf_Warehouse; // Almacén

        /// <summary>
        /// Set while the export runs, and checked by every CanExecute here, so that a report and an
        /// export never run at the same time.
        /// </summary>
        private bool ExecutingExport;
        /// <summary>
        /// Set by ExecuteReportCommandAsync for the whole background calculation. It blocks another
        /// report, the export and the graph until the run finishes.
        /// </summary>
        private bool ExecutingReport;
        /// <summary>
        /// Cleared at the start of each export and set only by the general catch. The final step
        /// reads it to decide whether to open the saved file.
        /// </summary>
        private bool IsExceptionProduced;

        /// <summary>
        /// Both cancel-button visibilities start collapsed and are shown only while their own
        /// operation runs.
        /// </summary>
        private Visibility _IsCancelExcelVisibility = Visibility.Collapsed;
        private Visibility _IsCancelCalculateVisibility = Visibility.Collapsed;

        /// <summary>
        /// The published report rows. A non-empty collection is what enables export and graph.
        /// </summary>
        private ObservableCollection<ProductWarehouse> _CollectionOf_ProductWithSales;
        private ProductWarehouse _ItemOf_ProductWithSales;

        /// <summary>
        /// The grand total per warehouse, keyed by warehouse name.
        /// SetVisualContentElementsInTotalsBar turns it into the totals bar entries.
        /// </summary>
        private Dictionary<string, double> _DictionaryOf_Totals;
        private List<TextBlockContentTotal> _ListOf_TextBlockContentTotal;

        private Visibility _V_Graph;
        private Visibility _V_Export;

        private bool _IsEnabledIncludeDiscount;
        private bool _IsCheckedIncludeDiscount;

        /// <summary>
        /// Representation IDs drive the whole flow. ID 1 (amounts) selects
        /// ProductsWarehouseAmounts, currency formats and the discount option. ID 2 (units) selects
        /// ProductsWarehouseUnits and plain number formats.
        /// </summary>
        private List<ItemSimpleComboBox> _ListOf_RepresentationComboBox = new List<ItemSimpleComboBox>
        {
            new ItemSimpleComboBox(){ID=1, Description="Importes"},
            new ItemSimpleComboBox(){ID=2, Description="Unidades"},
        };
        /// <summary>
        /// Its setter decides whether the discount checkbox is enabled.
        /// </summary>
        private ItemSimpleComboBox _ItemOf_RepresentationComboBox;

        /// <summary>
        /// Product type choices. The selected TypoProduc filters the product search and becomes the
        /// filter's TypeProduct text.
        /// </summary>
        private List<TypeProduct> _ListOf_TypeProductComboBox = new List<TypeProduct>
        {
            new TypeProduct() {TypoProduc = TypoProduc.AllProduc, Name = "Todos" },
            new TypeProduct() {TypoProduc = TypoProduc.Product, Name = "Productos" },
            new TypeProduct() {TypoProduc = TypoProduc.Packages, Name = "Paquetes" },
            new TypeProduct() {TypoProduc = TypoProduc.ProductPackages, Name = "Productos y Paquetes" },
            new TypeProduct() {TypoProduc = TypoProduc.Service, Name = "Servicios" }
        };
        private TypeProduct _ItemOf_TypeProductComboBox;

        private SearchAproximationViewModel _searchAproxContext = new SearchAproximationViewModel(new ProductRepository(), null, new object[] { TypoProduc.AllProduc });

        /// <summary>
        /// Count of the published rows, shown as the "Registros" entry of the totals bar.
        /// </summary>
        private int _TotalRecords;
        #endregion

        #region Binding
        public ObservableCollection<ProductWarehouse> CollectionOf_ProductWithSales
        {
            get => _CollectionOf_ProductWithSales;
            set
            {
                _CollectionOf_ProductWithSales = value;
                OnPropertyChanged(nameof(CollectionOf_ProductWithSales));
            }
        }

        public ProductWarehouse ItemOf_ProductWithSales
        {
            get => _ItemOf_ProductWithSales;
            set
            {
                _ItemOf_ProductWithSales = value;
                OnPropertyChanged(nameof(ItemOf_ProductWithSales));
            }
        }

        public Dictionary<string, double> DictionaryOf_Totals
        {
            get => _DictionaryOf_Totals;
            set
            {
                _DictionaryOf_Totals = value;
                OnPropertyChanged(nameof(DictionaryOf_Totals));
            }
        }

        public List<TextBlockContentTotal> ListOf_TextBlockContentTotal
        {
            get => _ListOf_TextBlockContentTotal;
            set
            {
                _ListOf_TextBlockContentTotal = value;
                OnPropertyChanged(nameof(ListOf_TextBlockContentTotal));
            }
        }

        public Visibility V_Graph
        {
            get => _V_Graph;
            set
            {
                _V_Graph = value;
                OnPropertyChanged(nameof(V_Graph));
            }
        }

        public Visibility V_Export
        {
            get => _V_Export;
            set
            {
                _V_Export = value;
                OnPropertyChanged(nameof(V_Export));
            }
        }

        public Visibility IsCancelExcelVisibility
        {
            get => _IsCancelExcelVisibility;
            set
            {
                _IsCancelExcelVisibility = value;
                OnPropertyChanged(nameof(IsCancelExcelVisibility));
            }
        }

        public Visibility IsCancelCalculateVisibility
        {
            get => _IsCancelCalculateVisibility;
            set
            {
                _IsCancelCalculateVisibility = value;
                OnPropertyChanged(nameof(IsCancelCalculateVisibility));
            }
        }

        /// <summary>
        /// Disabling the option also unchecks it. For example, choosing "Unidades" disables and
        /// clears the discount, so the filter later sends false for IsIncludeDiscount.
        /// </summary>
        public bool IsEnabledIncludeDiscount
        {
            get => _IsEnabledIncludeDiscount;
            set
            {
                _IsEnabledIncludeDiscount = value;
                if (!value)
                {
                    IsCheckedIncludeDiscount = false;
                }
                OnPropertyChanged(nameof(IsEnabledIncludeDiscount));
            }
        }

        /// <summary>
        /// Only matters while IsEnabledIncludeDiscount is true; CalculateReport ignores it
        /// otherwise.
        /// </summary>
        public bool IsCheckedIncludeDiscount
        {
            get => _IsCheckedIncludeDiscount;
            set
            {
                _IsCheckedIncludeDiscount = value;
                OnPropertyChanged(nameof(IsCheckedIncludeDiscount));
            }
        }

        public List<ItemSimpleComboBox> ListOf_RepresentationComboBox
        {
            get => _ListOf_RepresentationComboBox;
            set
            {
                _ListOf_RepresentationComboBox = value;
                OnPropertyChanged(nameof(ListOf_RepresentationComboBox));
            }
        }

        /// <summary>
        /// ID 1 enables the discount option, and any other ID or a null selection disables it.
        /// Enabling does not re-check the box, so going from "Unidades" back to "Importes" leaves
        /// the discount unchecked until the user ticks it again.
        /// </summary>
        public ItemSimpleComboBox ItemOf_RepresentationComboBox
        {
            get => _ItemOf_RepresentationComboBox;
            set
            {
                _ItemOf_RepresentationComboBox = value;
                if (value != null && ListOf_RepresentationComboBox?.Any() == true)
                {
                    if (value.ID == 1)
                    {
                        IsEnabledIncludeDiscount = true;
                    }
                    else
                    {
                        IsEnabledIncludeDiscount = false;
                    }
                }
                else
                {
                    IsEnabledIncludeDiscount = false;
                }
                OnPropertyChanged(nameof(ItemOf_RepresentationComboBox));
            }
        }

        public List<TypeProduct> ListOf_TypeProductComboBox
        {
            get => _ListOf_TypeProductComboBox;
            set
            {
                _ListOf_TypeProductComboBox = value;
                OnPropertyChanged(nameof(ListOf_TypeProductComboBox));
            }

        }

        /// <summary>
        /// After notifying, the setter pushes the new type into the search context, so the product
        /// code search is limited to the chosen kind of product.
        /// </summary>
        public TypeProduct ItemOf_TypeProductComboBox
        {
            get => _ItemOf_TypeProductComboBox;
            set
            {
                _ItemOf_TypeProductComboBox = value;
                OnPropertyChanged(nameof(ItemOf_TypeProductComboBox));
                TypeProductComboBox_SelectionChanged(value);
            }

        }

        /// <summary>
        /// Set on the UI thread right after the rows are published. The totals bar reads it when it
        /// is rebuilt.
        /// </summary>
        public int TotalRecords
        {
            get => _TotalRecords;
            set
            {
                _TotalRecords = value;
                OnPropertyChanged(nameof(TotalRecords));
            }
        }

        /// <summary>
        /// Replaced once in the constructor. Its initial and final selections provide the product
        /// code range of the filter.
        /// </summary>
        public SearchAproximationViewModel SearchAproxContext
        {
            get => _searchAproxContext;
            set
            {
                _searchAproxContext = value;
                OnPropertyChanged(nameof(SearchAproxContext));
            }
        }
        /// <summary>
        /// A null selection falls back to TypoProduc.AllProduc, so the search is never left without
        /// a type parameter.
        /// </summary>
        public void TypeProductComboBox_SelectionChanged(TypeProduct typeProductSelect)
        {
            if (SearchAproxContext != null)
            {
                SearchAproxContext.ParametersData = new object[] { typeProductSelect?.TypoProduc ?? TypoProduc.AllProduc };
            }
        }
        #endregion

        #region COMMANDS
        //Ejecuta la visualización de la gráfica
        public ICommand GraphCommand { get; set; }

        //Clasificación filtro
        public ICommand ClaCommand { get; protected set; }

        //Selección de almacenes
        public ICommand WarehouseCommand { get; protected set; }


        //Exportar reporte
        public ICommand ExportReportCommand { get; set; }
        #endregion

        private readonly IStoreRepository StoreRepository = new StoreRepository();

        /// <summary>
        /// Order matters here. Setting the type at 304 feeds the initializer's search context.
        /// Setting "Importes" at 305 enables the discount. The collection is still null at 306, so
        /// the selected row starts as null. Commands are created before LoadAsync so bindings find
        /// them at once.
        /// </summary>
        public SalesByWarehouseViewModel()
        {
            ExecutingExport = false;
            ExecutingReport = false;
            IsEnabledIncludeDiscount = true;
            IsCheckedIncludeDiscount = true;

            ItemOf_TypeProductComboBox = ListOf_TypeProductComboBox?.FirstOrDefault();
            ItemOf_RepresentationComboBox = ListOf_RepresentationComboBox?.FirstOrDefault();
            ItemOf_ProductWithSales = CollectionOf_ProductWithSales?.FirstOrDefault();

            // The search context is recreated with the type chosen just above, falling back to
            // AllProduc.
            SearchAproxContext = new SearchAproximationViewModel(new ProductRepository(), null, new object[] { ItemOf_TypeProductComboBox?.TypoProduc ?? TypoProduc.AllProduc });

            // CancelCommand, ExecuteCancelCommand and CanCancel are inherited. The other handlers
            // are defined below in this class.
            ExeReportCommand = new ViewModelCommand(ExecuteReportCommandAsync, CanExeReport);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
            GraphCommand = new ViewModelCommand(ExecuteGraphCommand, CanGraphCommand);
            ClaCommand = new ViewModelCommand(ExecuteClaCommand, CanClaCommand);
            WarehouseCommand = new ViewModelCommand(ExecuteWarehouseCommand, CanWarehouseCommand);
            ExportReportCommand = new ViewModelCommand(ExecuteExportReportCommand, CanExportReportCommand);

            // Not awaited, because a constructor cannot await. Until the load finishes,
            // CanExeReport stays false because the warehouses and classifier are still missing.
            LoadAsync();
        }

        #region FUNCTIONS
        /// <summary>
        /// The warehouses are fetched for RuntimeEnvironment.LevelUser first, then the product
        /// classification is prepared; both must be non-empty before a report can run.
        /// </summary>
        protected override async void LoadAsync()
        {
            // Replaces the whole list, so any earlier checks are lost.
            ListOf_Warehouse = await StoreRepository.GetStoreAll(RuntimeEnvironment.LevelUser);

            await InitialicedClassificationProducto();
        }

        /// <summary>
        /// The representation captured at report time. Export formats, the graph and the totals bar
        /// use this value, so changing the combo box after a run does not change how existing
        /// results are presented.
        /// </summary>
        public int ID_Representation_InCurrentInstanceOfReport { get; set; }
        /// <summary>
        /// The checked warehouses captured at report time. Every per-warehouse loop after the fetch
        /// iterates this list, not ListOf_Warehouse.
        /// </summary>
        public List<SelectItem> ListOf_Warehouse_Select { get; set; }

        /// <summary>
        /// One warehouse name per selected warehouse, in selection order. Names are the keys of
        /// each product's DictionaryOf_SalesWareHouse, and only these keys are summed into a
        /// product's Total.
        /// </summary>
        public List<string> ListOf_Keys_Amount { get; set; } = new List<string>();

        /// <summary>
        /// The matching percentage keys, which are each warehouse name followed by " %". The export
        /// pairs them index by index with ListOf_Keys_Amount.
        /// </summary>
        public List<string> ListOf_Keys_Percentage { get; set; } = new List<string>();

        /// <summary>
        /// Filter Model
        /// </summary>
        public FilterWarehouseSale FilterWS { get; set; }

        /// <summary>
        /// TypeProduct Selected
        /// </summary>
        public TypeProduct TypeProductSelect { get; set; }
        #endregion

        #region CAN - CHANGE_PROPERTY
        /// <summary>
        /// Realiza la evaluación de CanExecute de  Base y agrega verificaciónes de expecificas de contextos
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected override bool CanExeReport(object param)
        {
            // Report runs only with module access, a loaded classifier, a loaded warehouse list
            // and a chosen representation, and only while neither a report nor an export is
            // running.
            if (Authorization.A_SalesByWarehouse?.Access == true)
            {
                if (this.ClassificationProduct?.ArrayOfClassifier?.Any() == true)
                {
                    if (ListOf_Warehouse?.Any() == true)
                    {
                        if (this.ItemOf_RepresentationComboBox?.ID != null)
                        {
                            if (!ExecutingReport)
                            {
                                if (!ExecutingExport)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Crea Task en background
        /// </summary>
        /// <param name="param"></param>
        protected override async void ExecuteReportCommandAsync(object param)
        {
            // The cancel button is shown and the busy flag is set before the background work
            // starts. InvalidateRequerySuggested makes WPF re-evaluate every CanExecute, so the
            // buttons disable at once.
            IsCancelCalculateVisibility = Visibility.Visible;
            ExecutingReport = true;
            CommandManager.InvalidateRequerySuggested();

            // A new token source for each run, so a cancel from an earlier run or export does not
            // stop this one.
            CancelTokenGlobal = new CancellationTokenSource();
            await Task.Run(CalculateReport);

            // The flag is cleared only after CalculateReport has completed, including its finally
            // block.
            ExecutingReport = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Carga la interfaz de usuario de datos obtenidos
        /// </summary>
        /// <returns></returns>
        private async Task CalculateReport()
        {
            // Runs synchronously on the UI thread. It clears the previous results and copies every
            // bound selection that the background code needs. A `?.Any() != false` test is true
            // for null or non-empty, so each list ends as a fresh empty one.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (this.CollectionOf_ProductWithSales?.Any() != false)
                {
                    this.CollectionOf_ProductWithSales = new ObservableCollection<ProductWarehouse>();
                }

                if (this.ListOf_TextBlockContentTotal?.Any() != false)
                {
                    this.ListOf_TextBlockContentTotal = new List<TextBlockContentTotal>();
                }

                DescriptionLabelProgress = "Obteniendo datos del repositorio";
                IsIndeterminate = true;
                VisibilityProgress = Visibility.Visible;

                if (ListOf_Keys_Amount?.Any() != false)
                {
                    ListOf_Keys_Amount = new List<string>();
                }

                if (ListOf_Keys_Percentage?.Any() != false)
                {
                    ListOf_Keys_Percentage = new List<string>();
                }

                if (ListOf_Warehouse != null)
                {
                    // Unchecked warehouses are dropped here. Their columns then appear nowhere in
                    // the results, totals, export or chart.
                    ListOf_Warehouse_Select = ListOf_Warehouse.Where(x => x.IsChecked).ToList();
                }
                else
                {
                    ListOf_Warehouse_Select = new List<SelectItem>();
                }

                // A copy of the chosen type, used later for the export title and file name.
                TypeProductSelect = new TypeProduct()
                {
                    TypoProduc = ItemOf_TypeProductComboBox.TypoProduc,
                    Name = ItemOf_TypeProductComboBox.Name
                };
                ID_Representation_InCurrentInstanceOfReport = ItemOf_RepresentationComboBox.ID;
            });

            // Builds the filter, partly as text fragments. For selected warehouses 3 "Centro" and
            // 7 "Norte", IDWarehouse is "3,7" and InItem is "[3],[7]". The first SelectItem part
            // is "ISNULL([3], 0.0) AS [Centro], 0.0 [Centro %]".
            FilterWS = new FilterWarehouseSale()
            {
                InitialDate = this.InitialDate,
                FinalDate = this.FinalDate,
                InitialCode = this.SearchAproxContext.SearchSelectInitial?.Code,
                FinalCode = this.SearchAproxContext.SearchSelectFinal?.Code,
                IsIncludeDiscount = IsEnabledIncludeDiscount ? IsCheckedIncludeDiscount : IsEnabledIncludeDiscount,
                ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true),
                TypeProduct = this.TypeProductSelect.TypoProduc.ToFriendlyString(),
                IDWarehouse = string.Join(",", ListOf_Warehouse_Select.Select(x => x.Id)),
                InItem = string.Join(",", ListOf_Warehouse_Select.Select(x => string.Format("[{0}]", x.Id))),
                SelectItem = string.Join(",", ListOf_Warehouse_Select.Select(x => string.Format("ISNULL([{0}], 0.0) AS [{1}], 0.0 [{2} %]", x.Id, x.Name?.Replace("]", "]]"), x.Name?.Replace("]", "]]")))) ?? ""
            };

            // The search selections are validated first, because the range checks right after read
            // SearchSelectInitial and SearchSelectFinal directly.
            await SearchAproxContext.ValidateOrReplaceWithValidElement();
            // On an invalid date or code range the UI is reset and the run ends. The grid was
            // already emptied, so ThreadAttributeEnd also shows the "no results" message.
            if (!IsValidRangeDate(InitialDate, FinalDate) || !IsValidRangeCode(SearchAproxContext.SearchSelectInitial.Code, SearchAproxContext.SearchSelectFinal.Code, "Productos"))
            {
                ThreadAttributeEnd();
                return;
            }
            // The codes are copied again after the awaited validation, so the filter carries
            // whatever selection the search context holds now.
            FilterWS.InitialCode = this.SearchAproxContext.SearchSelectInitial?.Code;
            FilterWS.FinalCode = this.SearchAproxContext.SearchSelectFinal?.Code;

            List<ProductWarehouse> ListOf_ProductWarehouse = null;
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    DescriptionLabelProgress = "Obteniendo datos del repositorio";
                    IsIndeterminate = true;
                    VisibilityProgress = Visibility.Visible;
                });
                try
                {
                    // Fetched on a pool thread with the run's token. A cancellation is swallowed
                    // here and leaves the list null.
                    List<ProductWarehouse> localList = await Task.Run(ExecProductsWarehouseReport, CancelTokenGlobal.Token);
                    ListOf_ProductWarehouse = localList;
                }
                catch (TaskCanceledException) { }

                // A null or empty fetch (cancelled, no data, or an unknown representation) ends
                // the run. The finally block then resets the UI and reports no results.
                if (ListOf_ProductWarehouse?.Any() != true)
                {
                    return;
                }

                // Keys are built only once data exists. A null warehouse name becomes "" as an
                // amount key, and " %" as a percentage key.
                ListOf_Warehouse_Select.ForEach((item) =>
                {
                    ListOf_Keys_Amount.Add(item.Name ?? "");
                    ListOf_Keys_Percentage.Add(item.Name + " %");
                });

                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsIndeterminate = false;
                    DescriptionLabelProgress = "Procesando Resultados";
                });

                // Shared progress counter across the parallel workers, advanced with Interlocked.
                int indexAvance = 0;
                List<ProductWarehouse> Intemediario = new List<ProductWarehouse>();
                #region Calcular Totales y porcenteajes
                try
                {
                    // Each product is processed independently in parallel, and each worker writes
                    // only into that product's own dictionary. The degree of parallelism comes
                    // from UtilitiesForParallelism, and the token allows cancelling midway.
                    Intemediario = ListOf_ProductWarehouse.AsParallel().WithDegreeOfParallelism(UtilitiesForParallelism.GetDegreeOfParallelismFromPercentProcessor()).WithCancellation(CancelTokenGlobal.Token).Select(itemPW =>
                    {
                        // Total sums only the warehouse amount keys, so percentage entries already
                        // in the dictionary are never added. For example, Centro 30 and Norte 70
                        // give a Total of 100.
                        itemPW.Total = itemPW.DictionaryOf_SalesWareHouse.Where(x => ListOf_Keys_Amount.Contains(x.Key)).Sum(x => x.Value);

                        foreach (var itemSI in ListOf_Warehouse_Select)
                        {
                            if (itemPW.DictionaryOf_SalesWareHouse.TryGetValue(itemSI.Name ?? "", out double value))
                            {
                                // Writes the share of the product's total under "name %".
                                // Continuing the example, "Centro %" is 0.3 and "Norte %" is 0.7.
                                // A NaN or zero value or total gives 0 instead of a division.
                                itemPW.DictionaryOf_SalesWareHouse[itemSI.Name + " %"] = ((!double.IsNaN(value) && !double.IsNaN(itemPW.Total)) && value != 0 && itemPW.Total != 0) ? value / itemPW.Total : 0;
                            }
                        }

                        int currentAvance = Interlocked.Increment(ref indexAvance);
                        // Each item blocks on a synchronous dispatcher call, so the progress bar
                        // advances one step per product.
                        Application.Current.Dispatcher.Invoke(() => { CalculateAndSetValueProgress(currentAvance, ListOf_ProductWarehouse.Count); });
                        return itemPW;
                    }).ToList();
                }
                catch (OperationCanceledException) { }

                Dictionary<string, double> DictionaryOf_Totals = new Dictionary<string, double>();
                foreach (var itemSI in ListOf_Warehouse_Select)
                {
                    // The per-warehouse grand totals feed the totals bar. Adding the same name
                    // twice would throw, and the outer catch would end the report with an error message.
                    DictionaryOf_Totals.Add(itemSI.Name ?? "", Intemediario.AsParallel().Sum(x => x.DictionaryOf_SalesWareHouse.TryGetValue(itemSI.Name ?? "", out double s) ? s : 0));
                }
                #endregion

                // Publishing happens in one UI-thread step, so the grid, record count and totals
                // change together.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CollectionOf_ProductWithSales = new ObservableCollection<ProductWarehouse>(Intemediario);
                    TotalRecords = CollectionOf_ProductWithSales.Count;
                    this.DictionaryOf_Totals = DictionaryOf_Totals;
                });

                // Called from the background thread. The method dispatches its own reads of the
                // bound collections.
                SetVisualContentElementsInTotalsBar(ID_Representation_InCurrentInstanceOfReport);

            }
            catch (Exception ex)
            {
                // The failure is logged and shown. The finally block still runs, so the progress
                // UI is always reset.
                Configuracion.GuardarError(string.Format("TrowIn: SalesByWarehouse.CalculateReport\tMessage: {0}\tSource: {1}\tType: {2}\tBase: {3}", ex.Message, ex.Source, ex.GetType(), ex.GetBaseException()));
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(string.Format("<---Excepción--->\nMessage: {0}\nSource: {1}\nType: {2}", ex.Message, ex.Source, ex.GetType()), "Error en cálculo de reporte", MessageBoxButton.OK, MessageBoxImage.Error);
                });
            }
            finally
            {
                ThreadAttributeEnd();
            }

            // Hides the cancel button and progress display on the UI thread. It shows the "no
            // results" message whenever the published collection is null or empty, so early exits
            // and cancellations end with that message too.
            void ThreadAttributeEnd()
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsCancelCalculateVisibility = Visibility.Collapsed;
                    VisibilityProgress = Visibility.Collapsed;
                    DescriptionLabelProgress = "";
                    IsIndeterminate = false;

                    if (CollectionOf_ProductWithSales?.Any() != true)
                    {
                        MessageBox.Show("No se encontraron resultados", "Reporte calculado vacío", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                });
            }

            // Obtiene lista de productos por almacén
            Task<List<ProductWarehouse>> ExecProductsWarehouseReport()
            {
                // Representation 1 asks for amounts in the system currency and 2 asks for units.
                // Any other ID, or a missing repository, returns an already completed empty list,
                // which CalculateReport treats as no results.
                if (ProductRepository != null)
                {
                    switch (ID_Representation_InCurrentInstanceOfReport)
                    {
                        case 1:
                            return ProductRepository.ProductsWarehouseAmounts(FilterWS, RuntimeEnvironment.IdCurrencySystem);
                        case 2:
                            return ProductRepository.ProductsWarehouseUnits(FilterWS);
                    }
                }

                return Task.FromResult(new List<ProductWarehouse>());
            }
        }

        /// <summary>
        /// Builds the totals bar as "Registros" formatted "N0", then one entry per warehouse total,
        /// then "Total General". For warehouses totalling 100 and 50, the bar shows those two
        /// values and 150. The format parameter is "Price" for amounts, "Units" for units, and
        /// empty for any other ID.
        /// </summary>
        private void SetVisualContentElementsInTotalsBar(int ID_Representation)
        {
            string formatParameter = string.Empty;
            switch (ID_Representation)
            {
                case 1:
                    formatParameter = "Price";
                    break;
                case 2:
                    formatParameter = "Units";
                    break;
            }

            List<TextBlockContentTotal> ListOf_TextBlockContentTotal = new List<TextBlockContentTotal>
            {
                new TextBlockContentTotal(){Label="Registros", Value = TotalRecords, ConverterParam = "N0" }
            };

            // The list is filled inside the dispatcher call because it reads DictionaryOf_Totals
            // and CollectionOf_ProductWithSales, which the UI thread publishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (var item in DictionaryOf_Totals)
                {
                    ListOf_TextBlockContentTotal.Add(new TextBlockContentTotal() { Label = item.Key, Value = item.Value, ConverterParam = formatParameter });
                }

                // The grand total is the sum of each product's Total, that is, of its selected
                // warehouse amounts only.
                var TotalGeneralSales = CollectionOf_ProductWithSales.Sum(x => x.Total);
                ListOf_TextBlockContentTotal.Add(new TextBlockContentTotal() { Label = "Total General", Value = TotalGeneralSales, ConverterParam = formatParameter });

                this.ListOf_TextBlockContentTotal = ListOf_TextBlockContentTotal;
            });
        }

        #region CAN - CHANGE_PROPERTY
        /// <summary>
        /// Realiza la evaluación de CanExecute para ExportReportCommand 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanExportReportCommand(object obj)
        {
            // Export additionally needs the Excel permission and a non-empty published result, so
            // it can only follow a successful report run.
            if (Authorization.A_SalesByWarehouse?.Access == true)
            {
                if (Authorization.A_SalesByWarehouse?.Excel == true)
                {
                    if (this.CollectionOf_ProductWithSales?.Any() == true)
                    {
                        if (this.ClassificationProduct?.ArrayOfClassifier?.Any() == true)
                        {
                            if (ListOf_Warehouse?.Any() == true)
                            {
                                if (this.ItemOf_RepresentationComboBox?.ID != null)
                                {
                                    if (!ExecutingReport)
                                    {
                                        if (!ExecutingExport)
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

        /// <summary>
        /// The flag is set before the save dialog opens, so the report cannot start while the user
        /// is choosing a file name.
        /// </summary>
        private async void ExecuteExportReportCommand(object obj)
        {
            ExecutingExport = true;
            CommandManager.InvalidateRequerySuggested();

            (string path, bool result) = Dialog(2);
            if (result)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // The token source is replaced only when it is null or already cancelled. An
                // earlier cancel does not stop the export immediately, and a token that is still
                // live is reused.
                if (CancelTokenGlobal?.IsCancellationRequested != false)
                {
                    CancelTokenGlobal = new CancellationTokenSource();
                }

                // The whole export is awaited. If the dialog was cancelled, the flags and the
                // cursor are simply restored.
                await Task.Run(() => ExportExcel(path));
            }
            ExecutingExport = false;
            Mouse.OverrideCursor = null;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Builds the workbook in four ordered stages that share the captured locals Rows, Columns,
        /// RowInitialValues and RowIteration. The header stage sets the column count and the first
        /// data row (8). The row stage adds one row per product and advances RowIteration. The
        /// insert stage writes the rows in one block, and the style stage puts totals below the
        /// data.
        /// </summary>
        private async Task ExportExcel(string path)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsExceptionProduced = false;
                IsCancelExcelVisibility = Visibility.Visible;
                IsIndeterminate = true;
                VisibilityProgress = Visibility.Visible;
                DescriptionLabelProgress = "Inicializando Excel";
            });

            List<List<object>> Rows = null;
            int RowInitialValues = 1;
            int RowIteration = 1;
            int Columns = 1;
            Microsoft.Office.Interop.Excel.Application application = null;
            Workbook workbook = null;
            Worksheet worksheet = null;
            await Task.Run(() =>
            {
                // A COM instance is created from the class id and cast to the interop Application.
                // A new workbook is added, and its first worksheet receives everything.
                application = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                workbook = application.Workbooks.Add(Type.Missing);
                worksheet = workbook.Worksheets[1];
            });

            UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor().CancellationToken = CancelTokenGlobal.Token;
            try
            {
                #region Insertar encabezados y títulos
                // The header stage. It saves the current progress label and mode, shows its own,
                // and restores them when done. If the header step throws, the restore is skipped.
                async Task IndeterminateAndDescription()
                {
                    string preview_LabelLocal = DescriptionLabelProgress;
                    bool preview_IndeterminateLocal = IsIndeterminate;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsIndeterminate = true;
                        DescriptionLabelProgress = "Generando e Insertando Títulos";
                    });

                    try
                    {
                        // Column layout: a blank first column, then code, name, an amount and
                        // percentage pair per warehouse, and Total. Two warehouses give 3 + 4 + 1
                        // = 8 columns.
                        List<object> titlesRow = new List<object>
                        {
                            "",
                            "Código Producto",
                            "Nombre Producto"
                        };

                        for (int i = 0; i < ListOf_Keys_Amount.Count && i < ListOf_Keys_Percentage.Count; i++)
                        {
                            titlesRow.Add(ListOf_Keys_Amount[i] ?? "");
                            titlesRow.Add(ListOf_Keys_Percentage[i] ?? "");
                        }

                        titlesRow.Add("Total");

                        // Columns feeds the later styling, totals and column widths.
                        Columns = titlesRow.Count;

                        //---------Titulos----------
                        string InitialCode = string.IsNullOrEmpty(FilterWS.InitialCode) ? "(Ninguno)" : FilterWS.InitialCode;
                        string FinalCode = string.IsNullOrEmpty(FilterWS.FinalCode) ? "" : "Al: " + FilterWS.FinalCode;

                        //Bloque de orden (sirve como sufijo en Parametros de Descripción)
                        string BlockI = "";

                        // Builds a description of the options, e.g. amounts with discount and all
                        // types gives "Representación en importes_Incluye descuento_Todos
                        // (Productos, Servicios, Paquetes)". It is shown in parentheses as the
                        // first description line.
                        switch (ID_Representation_InCurrentInstanceOfReport)
                        {
                            case 1:
                                BlockI += "Representación en importes";
                                if (FilterWS.IsIncludeDiscount)
                                {
                                    BlockI += "_Incluye descuento";
                                }
                                else
                                {
                                    BlockI += "_No incluye descuento";
                                }
                                break;

                            case 2:
                                BlockI += "Representación en unidades";
                                break;
                        }

                        switch (TypeProductSelect.TypoProduc)
                        {
                            case TypoProduc.Product:
                                BlockI += "_Solo productos";
                                break;
                            case TypoProduc.AllProduc:
                                BlockI += "_Todos (Productos, Servicios, Paquetes)";
                                break;
                            case TypoProduc.Packages:
                                BlockI += "_Solo paquetes";
                                break;
                            case TypoProduc.ProductPackages:
                                BlockI += "_Productos y paquetes";
                                break;
                            case TypoProduc.Service:
                                BlockI += "_Solo Servicios";
                                break;
                        }

                        // The report header block always spans columns 1 to 9, whatever the data
                        // width.
                        ParamsHeaderExportWorksheet headerSheet = new ParamsHeaderExportWorksheet()
                        {
                            Workbook = workbook,
                            Worksheet = worksheet,
                            FirstColumn = 1,
                            LastColumn = 9,
                            SystemName = RuntimeEnvironment.SystemName,
                            SystemVersion = RuntimeEnvironment.Version,
                            DTGeneration = DateTime.Now,
                            Company = Settings.Default.CompanyName,
                            ExportTitle = "VENTAS POR ALMACÉN",
                            DescriptionLabel1 = string.Format("({0})", BlockI),
                            DescriptionLabel2 = string.Format("Del {0:dd/MM/yyyy} Al {1:dd/MM/yyyy} Del Producto: {2} {3}", FilterWS.InitialDate, FilterWS.FinalDate, InitialCode, FinalCode),
                        };
                        Headers.HeaderExportWorksheetBy(headerSheet);

                        //---------Columnas---------
                        ParamsHeaderColumnsWorksheet paramsHeaderColumns = new ParamsHeaderColumnsWorksheet()
                        {
                            Workbook = workbook,
                            Worksheet = worksheet,
                            ColumnHeaders = titlesRow.ToArray(),
                            Row = 7,
                            LeftColumn = 1,
                            IsWithAutoFilter = true,
                            InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                            FontColor = RuntimeEnvironment.FontColorHeaders
                        };
                        // Column titles go on row 7 with an autofilter.
                        Headers.HeaderColumnsWorksheetBy(paramsHeaderColumns);

                        //Inicializar el rango de las filas a insertar
                        RowInitialValues = 8;
                        RowIteration = 8;
                    }
                    catch (TaskCanceledException ex)
                    {
                        // The cancellation is rethrown with the stage name appended, so the outer
                        // handler's message says where it stopped.
                        throw new TaskCanceledException(ex.Message + "\n Momento: --Insertando encabezados de documento--", ex);
                    }

                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        IsIndeterminate = preview_IndeterminateLocal;
                        DescriptionLabelProgress = preview_LabelLocal;
                    });
                }

                // The insert stage. It copies Rows into a rectangular matrix as wide as the
                // longest row and releases the list. It then assigns the matrix to one range in a
                // single COM call. For 100 products starting at row 8, the range covers rows 8 to
                // 107.
                async Task Excel_InsertData()
                {
                    if (Rows?.Any() == true)
                    {
                        var Stopwatch = new Stopwatch();

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            IsIndeterminate = true;
                            DescriptionLabelProgress = "Insertando Datos";
                        });

                        int ColumnLeft = 1;
                        // A COM failure is captured inside the pool task and thrown only from the
                        // finally block after it. It then reaches the general catch, which marks
                        // the export as failed.
                        COMException comExEnglobed = null;
                        try
                        {
                            await Task.Run(() =>
                            {
                                Stopwatch.Start();
                                var result = Rows.OrderByDescending(x => x.Count).First().Count;
                                object[,] dataMatrix = new object[Rows.Count, result];

                                for (int row = 0; row < dataMatrix.GetLength(0); row++)
                                {
                                    for (int column = 0; column < Rows[row].Count && column < result; column++)
                                    {
                                        dataMatrix[row, column] = Rows[row][column];
                                    }
                                }
                                // Rows is cleared and nulled once copied, so the rows are held
                                // only in the matrix during the write.
                                Rows.Clear();
                                Rows = null;

                                var ColumnValue_L_Excel = GetExcelColumnName(ColumnLeft);
                                var ColumnValue_R_Excel = GetExcelColumnName(ColumnLeft + result - 1);
                                try
                                {
                                    Range range = worksheet.Range[string.Format("{0}{1}:{2}{3}", ColumnValue_L_Excel, RowInitialValues, ColumnValue_R_Excel, RowInitialValues + dataMatrix.GetLength(0) - 1)];
                                    if (range != null)
                                    {
                                        range.Value = dataMatrix;
                                        Marshal.ReleaseComObject(range);
                                    }
                                }
                                catch (COMException comEx)
                                {
                                    comExEnglobed = new COMException(comEx.Message + string.Format("\nDescontrol en: Irregularidad en la inserccion de la matriz de datos de la hoja {0}", 1), comEx);
                                }
                                finally
                                {
                                    dataMatrix = null;
                                }

                                Stopwatch.Stop();
                                Console.WriteLine("Duración Transformar Matrix e Insertar:" + Stopwatch.ElapsedMilliseconds.ToString("N0"));
                            }, CancelTokenGlobal.Token);
                        }
                        catch (TaskCanceledException ex)
                        {
                            throw new TaskCanceledException(ex.Message + "\nMomento: --Insertando Datos--", ex);
                        }
                        finally
                        {
                            if (comExEnglobed != null)
                            {
                                throw comExEnglobed;
                            }
                        }
                    }
                }

                // The style stage runs only when at least one data row was written. It borders the
                // data area and writes a totals row at RowIteration + 1, which leaves one blank
                // row. With 100 rows, data ends at 107 and the totals are on 109.
                Task Excel_ApplyStylesAndTotal()
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsIndeterminate = true;
                        DescriptionLabelProgress = "Aplicando Estilos y Totales";
                    });

                    //Estilos
                    if (RowInitialValues <= RowIteration - 1)
                    {
                        // Despite its name, this holds the name of the last column (Total), since
                        // Columns is the full column count.
                        var LetraDespuesUltimaExcel = GetExcelColumnName(Columns);

                        Range columnRangeLine = worksheet.Range[string.Format("A{0}:{1}{2}", RowInitialValues, LetraDespuesUltimaExcel, RowIteration - 1)];
                        if (columnRangeLine != null)
                        {
                            columnRangeLine.Borders.LineStyle = XlLineStyle.xlContinuous;

                            Marshal.ReleaseComObject(columnRangeLine);
                        }

                        //Totales:
                        int countDInicioSbI = 4;
                        // The totals row starts at column C, so "Total" sits under the names. The
                        // list then holds one sum and share per warehouse and finally the grand
                        // total, exactly filling C to the last column.
                        List<object> ListOf_sum = new List<object>
                        {
                            "Total",
                        };


                        //Formatos y sumatoria en SbI
                        foreach (var itemSbI in ListOf_Warehouse_Select)
                        {
                            //Columna monto
                            var LetraInSbI = GetExcelColumnName(countDInicioSbI);

                            // SUBTOTAL with function 9 sums the data range and skips rows hidden
                            // by the autofilter, so the totals follow the filtering.
                            ListOf_sum.Add(string.Format("=SUBTOTAL(9, {0}{1}:{2}{3})", LetraInSbI, RowInitialValues, LetraInSbI, RowIteration - 1));

                            // The number format range reaches RowIteration + 1, so the totals row
                            // gets the same format as the data.
                            Range columnRange_TotalCentro = worksheet.Range[string.Format("{0}{1}:{2}{3}", LetraInSbI, RowInitialValues, LetraInSbI, RowIteration + 1)];

                            if (columnRange_TotalCentro != null)
                            {
                                switch (ID_Representation_InCurrentInstanceOfReport)
                                {
                                    case 1:
                                        columnRange_TotalCentro.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                                        break;
                                    case 2:
                                        columnRange_TotalCentro.NumberFormat = "#,##0.00_);[Red](#,##0.00)";
                                        break;
                                }

                                Marshal.ReleaseComObject(columnRange_TotalCentro);
                            }

                            // The warehouse's percentage in the totals row is that warehouse's
                            // total divided by the grand total cell on the same row.
                            ListOf_sum.Add(string.Format("={0}{1}/{2}{3}", LetraInSbI, RowIteration + 1, LetraDespuesUltimaExcel, RowIteration + 1));

                            countDInicioSbI++;

                            //Columna porcentaje
                            LetraInSbI = GetExcelColumnName(countDInicioSbI);

                            Range columnRangePorcentaje_TotalCentro = worksheet.Range[string.Format("{0}{1}:{2}{3}", LetraInSbI, RowInitialValues, LetraInSbI, RowIteration + 1)];

                            if (columnRangePorcentaje_TotalCentro != null)
                            {
                                columnRangePorcentaje_TotalCentro.NumberFormat = "0.00%_);[Red](0.00%)";

                                Marshal.ReleaseComObject(columnRangePorcentaje_TotalCentro);
                            }

                            countDInicioSbI++;
                        }

                        ListOf_sum.Add(string.Format("=SUBTOTAL(9, {0}{1}:{2}{3})", LetraDespuesUltimaExcel, RowInitialValues, LetraDespuesUltimaExcel, RowIteration - 1));

                        Range columnRange_TotalRight = worksheet.Range[string.Format("{0}{1}:{2}{3}", LetraDespuesUltimaExcel, RowInitialValues, LetraDespuesUltimaExcel, RowIteration + 1)];

                        if (columnRange_TotalRight != null)
                        {
                            switch (ID_Representation_InCurrentInstanceOfReport)
                            {
                                case 1:
                                    columnRange_TotalRight.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                                    break;
                                case 2:
                                    columnRange_TotalRight.NumberFormat = "#,##0.00_);[Red](#,##0.00)";
                                    break;
                            }

                            Marshal.ReleaseComObject(columnRange_TotalRight);
                        }

                        //Totales
                        Range rangeTotales = worksheet.Range[string.Format("C{0}:{1}{2}", RowIteration + 1, LetraDespuesUltimaExcel, RowIteration + 1)];

                        if (rangeTotales != null)
                        {
                            rangeTotales.Value = ListOf_sum.ToArray();
                            rangeTotales.Font.Bold = true;
                            rangeTotales.Borders.LineStyle = XlLineStyle.xlContinuous;

                            Marshal.ReleaseComObject(rangeTotales);
                        }
                    }

                    return Task.CompletedTask;
                }

                // The row stage. One row per published product: a blank cell, then the code and
                // name passed through NormaliceTextCodesForExcel. Then come the amount and
                // percentage for each selected warehouse, with "" where a key is missing, and the
                // numeric Total.
                Task Excel_CalculateLoopCollectionForInsert()
                {
                    //Rows initial values
                    if (Rows?.Any() != false)
                    {
                        Rows = new List<List<object>>();
                    }

                    int currentCount = 0;
                    int MaxValueProgress = CollectionOf_ProductWithSales.Count;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsIndeterminate = false;
                        DescriptionLabelProgress = "Procesando Datos y generando filas";
                    });
                    foreach (var item in CollectionOf_ProductWithSales)
                    {
                        // A cancel stops adding rows. The rows built so far are still inserted and
                        // styled by the later stages.
                        if (CancelTokenGlobal.Token.IsCancellationRequested)
                        {
                            break;
                        }

                        List<object> ListOf_Row = new List<object>()
                            {
                                "",//Columna positiva
                                UtilitiesForExcel.NormaliceTextCodesForExcel(item.Code_Product), //Codigo del producto.
                                UtilitiesForExcel.NormaliceTextCodesForExcel(item.Name_Product) //Nombre del producto.
                            };
                        foreach (var sbItem in ListOf_Warehouse_Select)
                        {
                            if (item.DictionaryOf_SalesWareHouse.TryGetValue(sbItem.Name ?? "", out double valueOut))
                            {
                                ListOf_Row.Add(string.Format("{0}", valueOut));
                            }
                            else
                            {
                                ListOf_Row.Add("");
                            }

                            if (item.DictionaryOf_SalesWareHouse.TryGetValue(sbItem.Name + " %", out double valueOutPercet))
                            {
                                ListOf_Row.Add(string.Format("{0}", valueOutPercet));
                            }
                            else
                            {
                                ListOf_Row.Add("");
                            }
                        }

                        ListOf_Row.Add(item.Total);

                        //---------Valores---------

                        //Añadir filas
                        Rows.Add(ListOf_Row);

                        currentCount++;
                        // RowIteration ends one past the last data row, which the style stage
                        // relies on.
                        RowIteration++;
                        Application.Current.Dispatcher.Invoke(() => { CalculateAndSetValueProgress(currentCount, MaxValueProgress); });
                    }

                    //Formatos y totales al último
                    return Task.CompletedTask;
                }
                #endregion

                // Order is required. Titles set Columns and the start row, then rows are built,
                // then inserted, then styled. Each stage runs on a pool thread and the next waits
                // for it.
                await Task.Run(IndeterminateAndDescription);//Preparar Encabezados y títulos de documento
                await Task.Run(Excel_CalculateLoopCollectionForInsert);//Recorre la filas e itera una a una, insertando datos producidos por los resultados
                await Task.Run(Excel_InsertData);//Inserta la matriz de datos
                await Task.Run(Excel_ApplyStylesAndTotal);//Estilos && TOTALES EN EXCEL
            }
            catch (TaskCanceledException ex)
            {
                // A cancellation does not set IsExceptionProduced, so the partial workbook is
                // still saved and opened.
                MessageBox.Show(string.Format("<---Detalle de cancelación--->\nMessage: {0}\nSource: {1}\nType: {2}", ex.Message, ex.Source, ex.GetType()), "Cancelación", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any other failure marks the export as failed. The file is still saved but is not
                // opened.
                IsExceptionProduced = true;
                MessageBox.Show(string.Format("<---Excepción--->\nMessage: {0}\nSource: {1}\nType: {2}", ex.Message, ex.Source, ex.GetType()), "Error en generación de excel", MessageBoxButton.OK, MessageBoxImage.Error);
                Configuracion.GuardarError(string.Format("TrowIn: InventoryByWarehouse.GenerateExcel\tMessage: {0}\tSource: {1}\tType: {2}\tBase: {3}", ex.Message, ex.Source, ex.GetType(), ex.GetBaseException()));
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsIndeterminate = true;
                    DescriptionLabelProgress = "Finalizando exportación...";
                });

                // Columns are autofitted and then widened by the helper. The first, blank column
                // is narrowed to width 1 as a margin.
                if (worksheet != null)
                {
                    worksheet.Columns.AutoFit();

                    //CellWidth
                    UtilitiesForExcel.IncrementColumnWidth(ref worksheet, Columns, 3, 2);
                    worksheet.Columns[1, Type.Missing].ColumnWidth = 1;
                }

                worksheet?.Activate();
                if (worksheet?.Application?.ActiveWindow != null)
                {
                    worksheet.Application.ActiveWindow.DisplayGridlines = false;
                    // Freezes everything above the first data row, that is, rows 1 to 7 after a
                    // normal header stage.
                    worksheet.Application.ActiveWindow.SplitRow = RowInitialValues - 1;
                    worksheet.Application.ActiveWindow.FreezePanes = true;
                }

                // The workbook is saved to the chosen path, closed and Excel quits. The COM
                // references are then released: worksheet, then workbook, then application.
                workbook?.SaveAs(path, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                workbook?.Close(true, Type.Missing, Type.Missing);
                application?.Quit();

                if (worksheet != null) Marshal.ReleaseComObject(worksheet);
                worksheet = null;
                if (workbook != null) Marshal.ReleaseComObject(workbook);
                workbook = null;
                if (application != null) Marshal.ReleaseComObject(application);
                application = null;

                Application.Current.Dispatcher.Invoke(() => { DescriptionLabelProgress = "Solicitando al sistema la apertura de excel..."; });
                if (IsExceptionProduced == false)
                {
                    // The saved file is opened through the shell's default handler only when no
                    // error occurred.
                    Process.Start(path);
                }

                // The progress display and the cancel button are reset on every path.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsCancelExcelVisibility = Visibility.Collapsed;
                    VisibilityProgress = Visibility.Collapsed;
                    IsIndeterminate = false;
                    DescriptionLabelProgress = string.Empty;
                    ValueProgress = 0;
                });
            }
        }

        /// <summary>
        /// Devuelve TupleResult ((string_Path, bool_Result) para Dialogos de usuario
        /// </summary>
        /// <param name="ModeExport"></param>
        /// <returns></returns>
        private (string string_Path, bool bool_Result) Dialog(int ModeExport)
        {
            // A "Reportes Tablero" folder under the company route is created when missing and used
            // as the dialog's start folder.
            string PathInitialReportes = Settings.Default.CompanyRoute + "\\Reportes Tablero";
            if (Directory.Exists(PathInitialReportes) == false)
            {
                Directory.CreateDirectory(PathInitialReportes);
            }

            // Mode 1 asks for a PDF path and mode 2 for an Excel path. Every other mode, and a
            // cancelled dialog, return ("", false).
            switch (ModeExport)
            {
                case 1:
                    {
                        // Create a Save As dialog
                        Microsoft.Win32.FileDialog sfd = new Microsoft.Win32.SaveFileDialog
                        {
                            // Configure save file dialog box properties
                            InitialDirectory = PathInitialReportes,
                            DefaultExt = ".pdf",
                            Filter = "PDF (.pdf)|*.pdf",
                            FileName = string.Format("Preparado para un pdf{0:dd-MM-yyyy}", DateTime.Now),
                        };

                        Window owner = null;
                        // The loop keeps the last visible MainView it finds as the dialog's owner.
                        foreach (var item in Application.Current.Windows)
                        {
                            if (item is MainView mainView && mainView.IsVisible)
                            {
                                owner = mainView;
                            }
                        }
                        Nullable<bool> result = sfd.ShowDialog(owner);

                        //Cuando el resultado es satisfactorio
                        if (result == true)
                        {
                            // An existing file is checked with ArchivoAbierto, and if that returns
                            // true the user is warned and nothing is returned. Otherwise the old
                            // file is deleted before the path is returned.
                            if (File.Exists(sfd.FileName))
                            {
                                FileInfo file = new FileInfo(sfd.FileName);
                                if (ArchivoAbierto(file))
                                {
                                    MessageBox.Show("No se puede generar documento PDF de exportación, el archivo se encuentra abierto y no puede ser remplazado", "PDF", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    return ("", false);
                                }
                                File.Delete(sfd.FileName);
                            }

                            return (sfd.FileName, true);
                        }
                    }
                    break;
                case 2:
                    {
                        // Create a Save As dialog
                        Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog
                        {
                            // Configure save file dialog box properties
                            InitialDirectory = PathInitialReportes,
                            DefaultExt = ".xlsx",
                            Filter = "Libros de Excel (.xlsx)|*.xlsx",
                            FileName = string.Format("VentasPorAlmacen__Generado_{0:dd-MM-yyyy}__Tipo_{1}__ProductoInicial_{2}__ProductoFinal_{3}", DateTime.Now, TypeProductSelect.Name, FilterWS.InitialCode, FilterWS.FinalCode)
                            + string.Format("__FechaInicial_{0:dd-MM-yyyy}__FechaFinal_{1:dd-MM-yyyy}", FilterWS.InitialDate, FilterWS.FinalDate)
                        };

                        // The Excel dialog is shown without an explicit owner.
                        Nullable<bool> result = sfd.ShowDialog();

                        //Cuando el resultado es satisfactorio
                        if (result == true)
                        {
                            // Same rule as the PDF branch. A file that ArchivoAbierto reports as
                            // open cancels the export, and any other existing file is deleted
                            // first.
                            if (File.Exists(sfd.FileName))
                            {
                                FileInfo file = new FileInfo(sfd.FileName);
                                if (ArchivoAbierto(file))
                                {
                                    MessageBox.Show("No se puede generar documento Excel de exportación, el archivo se encuentra abierto y no puede ser remplazado", "Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    return ("", false);
                                }
                                File.Delete(sfd.FileName);
                            }

                            return (sfd.FileName, true);
                        }
                    }
                    break;
            }
            return ("", false);
        }

        #region CAN - CHANGE_PROPERTY
        /// <summary>
        /// Graphing needs access, the Graph permission and published results, and is blocked while
        /// a report or export runs.
        /// </summary>
        private bool CanGraphCommand(object obj)
        {
            if (Authorization.A_SalesByWarehouse?.Access == true)
            {
                if (Authorization.A_SalesByWarehouse?.Graph == true)
                {
                    if (this.CollectionOf_ProductWithSales?.Any() == true)
                    {
                        if (!ExecutingExport)
                        {
                            if (!ExecutingReport)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        private void ExecuteGraphCommand(object obj)
        {
            // The check uses the report-time warehouse snapshot, not the current checkboxes.
            if (ListOf_Warehouse_Select?.Any() == true)
            {
                Window owner = null;
                // Unlike the dialog helper, this loop stops at the first visible MainView.
                foreach (Window item in Application.Current.Windows)
                {
                    if (item is MainView mainView && mainView.IsVisible)
                    {
                        owner = mainView;
                        break;
                    }
                }

                // The chart gets the report-time representation and warehouses and a copy of the
                // rows. It also receives the PDF permission, the owner and the constant 10.
                // ShowDialog blocks until the chart window closes.
                GraphPanel_MultiTopProductByStore_View GraphView = new GraphPanel_MultiTopProductByStore_View(ID_Representation_InCurrentInstanceOfReport, ListOf_Warehouse_Select, CollectionOf_ProductWithSales.ToList(), Authorization.A_SalesByWarehouse.PDF, owner, 10);
                GraphView.ShowDialog();
            }
            else
            {
                MessageBox.Show("No existen almacenes seleccionados", "Graficar imposible", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #region CAN - CHANGE_PROPERTY
        /// <summary>
        /// The warehouse dialog needs module access and a loaded warehouse list.
        /// </summary>
        private bool CanWarehouseCommand(object obj)
        {
            if (Authorization.A_SalesByWarehouse?.Access == true)
            {
                return ListOf_Warehouse?.Any() ?? false;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Only on OK is the list replaced by the dialog's Items. The new checks take effect at the
        /// next report run, since existing results use the snapshot.
        /// </summary>
        private void ExecuteWarehouseCommand(object obj)
        {
            var owner = RuntimeEnvironment.GetValidWindowForOwner<MainView>();
            DialogSelectConceptView selectConceptView = new DialogSelectConceptView(owner, ListOf_Warehouse, "Almacén");
            if (selectConceptView.ShowDialog() == true)
            {
                this.ListOf_Warehouse = selectConceptView.Items;
            }
        }

        #region CAN - CHANGE_PROPERTY
        /// <summary>
        /// The classifier dialog is available once access is granted and a classifier with entries
        /// is loaded.
        /// </summary>
        private bool CanClaCommand(object obj)
        {
            if (Authorization.A_SalesByWarehouse?.Access == true)
            {
                return this.ClassificationProduct?.ArrayOfClassifier?.Any() == true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// On OK the returned classification replaces the current one, and the next report converts
        /// it into the filter's ClassificationProduct.
        /// </summary>
        private void ExecuteClaCommand(object obj)
        {
            var owner = RuntimeEnvironment.GetValidWindowForOwner<MainView>();
            SelectSorterView selectSorterView = new SelectSorterView(owner, this.ClassificationProduct);
            if (selectSorterView.ShowDialog() == true)
            {
                this.ClassificationProduct = selectSorterView.ClassificationResponse;
            }
        }
    }
}
