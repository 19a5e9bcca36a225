/*
 * Runs the stock maximum and minimum screen: it takes product and warehouse code ranges, a stock
 * date, a reorder date, a classification and a configuration status, then loads rows from
 * ProductRepository.GetMaxMinByWarehouse. Each row then gets a reorder quantity and cost against
 * the chosen maximum or minimum point and is filtered by range option, and the header totals are
 * refreshed. The calculate command stops after that step. The report command first asks for a file
 * path, then reruns the same step and writes DgvProductList to an Excel workbook through the
 * shared app, wb and ws interop fields. Both commands replace CancelTokenGlobal at the start, and
 * the query and the export loop read its token.
 */
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.ViewModelsBase;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.Properties;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Dialogs.SelectSorter;
using Tablero_Comercial.UI.Main;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.UI.Inventory.MaximusMinimous
{
    /// <summary>
    /// Screen view model; the progress, cancel, classification and range-check helpers it calls
    /// come from ProductViewModelBase.
    /// </summary>
    class MaximusMinimousViewModel : ProductViewModelBase
    {
        #region Properties

        #region ProductStatus
        /// <summary>
        /// Configuration filter choice; ActionsForDataProcess maps it to the repository filter
        /// flags and later uses it to decide which rows pass and which totals apply.
        /// </summary>
        public enum ProductStatus
        {
            Product_Configured,
            Product_NotConfigured,
            Product_All
        }

        /// <summary>
        /// Combo row pairing a ProductStatus value with its display text.
        /// </summary>
        public class ProductStatusComboBox
        {
            public ProductStatus ProductStatus { get; set; }
            public string Description { get; set; } = string.Empty;
        }

        /// <summary>
        /// Combo options in display order; LoadAsync selects the first one, so Product_Configured
        /// is the starting choice.
        /// </summary>
        private ObservableCollection<ProductStatusComboBox> _CollectionOf_ProductStatusCombo = new ObservableCollection<ProductStatusComboBox>()
        {
            {new ProductStatusComboBox() { ProductStatus = ProductStatus.Product_Configured, Description="Productos Configurados"} },
            { new ProductStatusComboBox() { ProductStatus = ProductStatus.Product_NotConfigured, Description = "Productos No Configurados" } },
            { new ProductStatusComboBox() { ProductStatus = ProductStatus.Product_All, Description = "Todos los productos" } },

        };

        public ObservableCollection<ProductStatusComboBox> CollectionOf_ProductStatusCombo
        {
            get => _CollectionOf_ProductStatusCombo;
            set
            {
                _CollectionOf_ProductStatusCombo = value;
                OnPropertyChanged(nameof(CollectionOf_ProductStatusCombo));
            }
        }


        private ProductStatusComboBox _ItemOf_ProductStatusCombo;

        /// <summary>
        /// Selected configuration status; CanCalculate needs it to be non-null, and
        /// ActionsForDataProcess switches on it twice.
        /// </summary>
        public ProductStatusComboBox ItemOf_ProductStatusCombo
        {
            get => _ItemOf_ProductStatusCombo;
            set
            {
                _ItemOf_ProductStatusCombo = value;
                OnPropertyChanged(nameof(ItemOf_ProductStatusCombo));
            }
        }


        #endregion


        #region ProductSearchAproximation
        /// <summary>
        /// Search context that supplies the product range; its initial and final Code values become
        /// the filter's product limits.
        /// </summary>
        private SearchAproximationViewModel _searchAproxProductContext = new SearchAproximationViewModel(new ProductRepository(), null, TypoProduc.Product);

        public SearchAproximationViewModel SearchAproxProductContext
        {
            get => _searchAproxProductContext;
            set
            {
                _searchAproxProductContext = value;
                OnPropertyChanged(nameof(SearchAproxProductContext));
            }
        }
        #endregion

        #region StoreSearchAproximation
        /// <summary>
        /// Search context that supplies the warehouse range, built with the user's level from
        /// RuntimeEnvironment.
        /// </summary>
        private SearchAproximationViewModel _searchAproxStoreContext = new SearchAproximationViewModel(new StoreRepository(), null, RuntimeEnvironment.LevelUser);

        public SearchAproximationViewModel SearchAproxStoreContext
        {
            get => _searchAproxStoreContext;
            set
            {
                _searchAproxStoreContext = value;
                OnPropertyChanged(nameof(SearchAproxStoreContext));
            }
        }
        #endregion

        #region Totals Header
        /// <summary>
        /// Backing fields for the header totals; SetterTotals or SetterTotalsNoConfig overwrites
        /// all four after every data load.
        /// </summary>
        private int _TotalRecords;
        private int _TotalProducts;
        private double _TotalReorder;
        private double _TotalCost;

        public int TotalRecords
        {
            get => _TotalRecords; set
            {
                _TotalRecords = value;
                OnPropertyChanged(nameof(TotalRecords));
            }
        }

        public int TotalProducts
        {
            get => _TotalProducts;
            set
            {
                _TotalProducts = value;
                OnPropertyChanged(nameof(TotalProducts));
            }
        }

        public double TotalReorder
        {
            get => _TotalReorder;
            set
            {
                _TotalReorder = value;
                OnPropertyChanged(nameof(TotalReorder));
            }
        }

        public double TotalCost
        {
            get => _TotalCost;

            set
            {
                _TotalCost = value;
                OnPropertyChanged(nameof(TotalCost));
            }
        }

        #endregion

        #region Visibility
        /// <summary>
        /// Hides cost columns in the view unless the user has sales utility access; the same flag
        /// decides whether the Excel export gets a cost column.
        /// </summary>
        public Visibility V_Cost
        {
            get
            {
                if (!RuntimeEnvironment.SalesUtilityAccess)
                    return Visibility.Collapsed;
                else return Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows the export control only when the user's authorization includes Excel for this
        /// screen.
        /// </summary>
        public Visibility V_Export
        {
            get
            {
                if (!Authorization.A_MaximusMinimous.Excel)
                    return Visibility.Collapsed;
                else return Visibility.Visible;
            }
            // The assigned value is ignored; setting the property only raises a change
            // notification so bindings read the getter again.
            set => OnPropertyChanged(nameof(V_Export));
        }
        #endregion

        #region DateControl
        /// <summary>
        /// Starts at today's date with the time part at midnight, so it compares cleanly with
        /// picker dates.
        /// </summary>
        private DateTime _StockDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

        public DateTime StockDate
        {
            get => _StockDate;
            // The change notification is raised even when the value is the same as before.
            set
            {
                if (_StockDate != value)
                {
                    _StockDate = value;
                }
                OnPropertyChanged(nameof(StockDate));
            }
        }

        private DateTime _ReorderDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

        /// <summary>
        /// Reorder date, passed as FinalDate to the query and checked with StockDate by
        /// IsValidRangeDate.
        /// </summary>
        public DateTime ReorderDate
        {
            get => _ReorderDate;
            set
            {
                if (_ReorderDate != value)
                {
                    _ReorderDate = value;
                }
                OnPropertyChanged(nameof(ReorderDate));
            }
        }
        #endregion

        #region ComboBox
        #region ComboBox Punto de reorden
        /// <summary>
        /// Reorder point option: Id 0 measures reorder quantity against the maximum and Id 1
        /// against the minimum.
        /// </summary>
        public class PointOfReorder
        {
            public int Id { get; set; }
            public string Description { get; set; } = string.Empty;
        }


        private List<PointOfReorder> _PointOfReorderList = new List<PointOfReorder>()
        {
            { new PointOfReorder() { Id = 0, Description = "Máximo" }},
            { new PointOfReorder() { Id = 1, Description = "Mínimo" } },
        };

        public List<PointOfReorder> PointOfReorderList
        {
            get => _PointOfReorderList; set
            {
                _PointOfReorderList = value;
                OnPropertyChanged(nameof(PointOfReorderList));
            }
        }


        /// <summary>
        /// This instance is not one of the list entries, so LoadAsync replaces it with the list's
        /// first element, letting a combo match the selection by reference.
        /// </summary>
        private PointOfReorder _PointOfReorderItem = new PointOfReorder() { Id = 0, Description = "Máximo" };

        public PointOfReorder PointOfReorderItem
        {
            get => _PointOfReorderItem;
            set
            {
                _PointOfReorderItem = value;
                OnPropertyChanged(nameof(PointOfReorderItem));
            }
        }
        #endregion

        #region ComboBox ProductosEnRango
        public class ProductComboBox
        {
            public int Id { get; set; }
            public string Description { get; set; } = string.Empty;
        }

        /// <summary>
        /// Range options; the Ids 0 to 4 are the case values in the Where filter of
        /// ActionsForDataProcess, and Id 4 also skips the reorder calculation.
        /// </summary>
        private List<ProductComboBox> _ProductComboList = new List<ProductComboBox>()
        {
            { new ProductComboBox() { Id = 0, Description = "Todos" }},
            { new ProductComboBox() { Id = 1, Description = "Por debajo del máximo" } },
            { new ProductComboBox() { Id = 2, Description = "Por debajo del mínimo" } },
            { new ProductComboBox() { Id = 3, Description = "Arriba del mínimo y debajo del máximo" } },
            { new ProductComboBox() { Id = 4, Description = "Arriba del máximo" } },
        };

        public List<ProductComboBox> ProductComboList
        {
            get => _ProductComboList; set
            {
                _ProductComboList = value;
                OnPropertyChanged(nameof(ProductComboList));
            }
        }


        private ProductComboBox _ProductComboItem = new ProductComboBox() { Id = 0, Description = "Todos" };

        public ProductComboBox ProductComboItem
        {
            get => _ProductComboItem;
            set
            {
                _ProductComboItem = value;
                OnPropertyChanged(nameof(ProductComboItem));
            }
        }
        #endregion
        #endregion

        #region DataGrid
        /// <summary>
        /// Rows shown in the grid; ActionsForDataProcess replaces the whole list, and the totals
        /// and the Excel export read it.
        /// </summary>
        private List<MaximumMinimum> _DgvProductList;

        public List<MaximumMinimum> DgvProductList
        {
            get => _DgvProductList;
            set
            {
                _DgvProductList = value;
                OnPropertyChanged(nameof(DgvProductList));
            }
        }
        private MaximumMinimum _DgvProductCurrent;

        public MaximumMinimum DgvProductCurrent
        {
            get => _DgvProductCurrent;
            set
            {
                _DgvProductCurrent = value;
                OnPropertyChanged(nameof(DgvProductCurrent));
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// ClaCommand opens the classification picker; CalculateCommand loads and shows the data
        /// without exporting.
        /// </summary>
        public ICommand ClaCommand { get; protected set; }
        public ICommand CalculateCommand { get; protected set; }

        #endregion
        #endregion

        #region Contructor
        /// <summary>
        /// Wires the commands to their handlers and can-execute checks, then starts loading the
        /// defaults.
        /// </summary>
        public MaximusMinimousViewModel() : base()
        {
            CalculateCommand = new ViewModelCommand(ExecuteCalculateCommandAsync, CanCalculate);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
            ClaCommand = new ViewModelCommand(ExecuteProductClaCommand);
            ExeReportCommand = new ViewModelCommand(ExecuteReportCommandAsync, CanExeReport);

            // LoadAsync is async void, so the constructor returns before the classification load
            // ends.
            LoadAsync();
        }
        #endregion

        #region OverrideMethods
        /// <summary>
        /// Picks the first entry of each combo list as the default selection, then waits for the
        /// base class to load the product classification.
        /// </summary>
        protected override async void LoadAsync()
        {
            ProductComboItem = ProductComboList.FirstOrDefault();
            PointOfReorderItem = PointOfReorderList.FirstOrDefault();
            ItemOf_ProductStatusCombo = CollectionOf_ProductStatusCombo.FirstOrDefault();
            await InitialicedClassificationProducto();
        }




        #region Calculate

        /// <summary>
        /// Enables Calculate only when the user has access, both product codes and both warehouse
        /// codes are non-empty, both dates are set, and the reorder point, range, classification
        /// and status are all chosen; any failed check returns false.
        /// </summary>
        private bool CanCalculate(object obj)
        {
            if (Authorization.A_MaximusMinimous?.Access ?? false)
                if (SearchAproxProductContext?.SearchSelectInitial?.Code?.Length > 0 && SearchAproxProductContext?.SearchSelectFinal?.Code?.Length > 0)
                    if (SearchAproxStoreContext?.SearchSelectInitial?.Code?.Length > 0 && SearchAproxStoreContext?.SearchSelectFinal?.Code?.Length > 0)
                        if (StockDate != default && ReorderDate != default)
                            if (PointOfReorderItem != null && ProductComboItem != null && ClassificationProduct != null)
                                if (CollectionOf_ProductStatusCombo?.Count > 0)
                                    if (ItemOf_ProductStatusCombo != null)
                                        return true;
            return false;
        }

        /// <summary>
        /// The command parameter is expected to be the invoking Button, which stays disabled while
        /// the work runs.
        /// </summary>
        private async void ExecuteCalculateCommandAsync(object obj)
        {

            // A new token source each run, so a cancel from an earlier run does not stop this one.
            CancelTokenGlobal = new CancellationTokenSource();
            IsCancelVisibility = Visibility.Visible;
            (obj as Button).IsEnabled = false;

            // Loads data only if validation passes; the UI reset below runs either way.
            if (await ValidateForm())
                await ActionsForDataProcess();


            (obj as Button).IsEnabled = true;
            // Hides the cancel and progress indicators and clears the wait cursor that a run may
            // have set.
            IsCancelVisibility = Visibility.Collapsed;
            VisibilityProgress = Visibility.Collapsed;
            DescriptionLabelProgress = "";
            Mouse.OverrideCursor = null;
        }
        #endregion

        #region Report
        /// <summary>
        /// Same checks as CanCalculate plus the Excel permission, but without the product status
        /// selection.
        /// </summary>
        protected override bool CanExeReport(object param)
        {
            if (Authorization.A_MaximusMinimous?.Access ?? false)
                if (Authorization.A_MaximusMinimous.Excel)
                    if (SearchAproxProductContext?.SearchSelectInitial?.Code?.Length > 0 && SearchAproxProductContext?.SearchSelectFinal?.Code?.Length > 0)
                        if (SearchAproxStoreContext?.SearchSelectInitial?.Code?.Length > 0 && SearchAproxStoreContext?.SearchSelectFinal?.Code?.Length > 0)
                            if (StockDate != default && ReorderDate != default)
                                if (PointOfReorderItem != null && ProductComboItem != null)
                                    if (ClassificationProduct != null)
                                        return true;
            return false;
        }

        /// <summary>
        /// Validates the form, asks for the destination file, reloads the data with the current
        /// filters, writes the workbook and opens it. If the dialog is cancelled or the file is
        /// open, nothing is loaded or written.
        /// </summary>
        protected override async void ExecuteReportCommandAsync(object obj)
        {
            CancelTokenGlobal = new CancellationTokenSource();
            IsCancelVisibility = Visibility.Visible;
            (obj as Button).IsEnabled = false;
            if (await ValidateForm())
            {
                // Item1 is the chosen path, and Item2 is true only when a file name was accepted
                // and any existing file at that path was deleted.
                var dialogResult = await Dialog();
                var path = dialogResult.Item1;
                if (dialogResult.Item2)
                {
                    // Reloads the grid data before exporting, so the workbook reflects the current
                    // filters and not an earlier Calculate.
                    await ActionsForDataProcess();
                    try
                    {
                        await GenerateExcel(path);
                        // Opens the saved workbook with the program the shell associates with
                        // .xlsx files.
                        Process.Start(path);
                    }
                    catch (Exception Ex)
                    {
                        MessageBox.Show(Ex.Message);
                        // The error is logged and Excel is quit only when the user did not cancel;
                        // a cancelled run only shows the first message.
                        if (!CancelTokenGlobal.IsCancellationRequested)
                        {
                            Configuracion.GuardarError("TrowIn: MaximusMinimousViewModel.ExecuteReportCommand" + "\t" + "ErrorMessage:" + Ex.Message);
                            MessageBox.Show("No se podrá concluir la generación del reporte, " + "Excepción lanzada en excel, intente de nuevo" + " \n " + Ex.Message, "Error en generación de excel");
                            app.Quit();
                        }
                    }
                    finally
                    {
                        // Releases the worksheet, workbook and application COM references in that
                        // order and clears the fields, whether the export succeeded or failed.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                        ws = null;
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
                        wb = null;
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
                        app = null;
                    }
                }
            }
            (obj as Button).IsEnabled = true;
            IsCancelVisibility = Visibility.Collapsed;
            VisibilityProgress = Visibility.Collapsed;
            DescriptionLabelProgress = "";
            Mouse.OverrideCursor = null;
        }
        #endregion

        #region ValueValidation
        /// <summary>
        /// Lets each search context correct its selection first, so the range checks see the final
        /// codes; it returns false at the first failing check of products, warehouses or dates.
        /// </summary>
        private async Task<bool> ValidateForm()
        {
            // Awaited in order because the code checks below read SearchSelectInitial and
            // SearchSelectFinal after the contexts may have replaced them.
            await SearchAproxProductContext.ValidateOrReplaceWithValidElement();
            await SearchAproxStoreContext.ValidateOrReplaceWithValidElement();
            if (!(IsValidRangeCode(SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code, "Productos")))
                return await Task.FromResult(false);
            if (!(IsValidRangeCode(SearchAproxStoreContext.SearchSelectInitial.Code, SearchAproxStoreContext.SearchSelectFinal.Code, "Almacenes")))
                return await Task.FromResult(false);
            // Checks StockDate against ReorderDate through the base class helper.
            if (!IsValidRangeDate(StockDate, ReorderDate))
                return await Task.FromResult(false);


            return await Task.FromResult(true);
        }
        #endregion

        #region ReportGeneration

        /// <summary>
        /// Builds the query filter from the form, loads the rows off the UI thread, works out
        /// reorder quantity and cost for each row, filters by status and range, and then refreshes
        /// the totals. Both the calculate and the report commands call it.
        /// </summary>
        private async Task ActionsForDataProcess()
        {
            // The stock date is sent as InitialDate and the reorder date as FinalDate; the
            // classification tree is flattened by ConvertToListArrayFromArrayClassfier with true
            // as its second argument.
            var Filter = new FilterMaxMin
            {
                InitialCode = SearchAproxProductContext.SearchSelectInitial.Code,
                FinalCode = SearchAproxProductContext.SearchSelectFinal.Code,
                InitialWareHouse = SearchAproxStoreContext.SearchSelectInitial.Code,
                FinalWareHouse = SearchAproxStoreContext.SearchSelectFinal.Code,
                InitialDate = StockDate,
                FinalDate = ReorderDate,
                ClassificationProduct = Entities.Domain.Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true)
            };

            // Each status sets a different pair of flags: Configured sends IsInner and
            // IsConfigured both true, NotConfigured sends both false, and All sends IsInner false
            // with IsConfigured true.
            switch (ItemOf_ProductStatusCombo.ProductStatus)
            {
                case ProductStatus.Product_Configured:
                    Filter.IsInner = true;
                    Filter.IsConfigured = true;
                    break;
                case ProductStatus.Product_NotConfigured:
                    Filter.IsInner = false;
                    Filter.IsConfigured = false;
                    break;
                case ProductStatus.Product_All:
                    Filter.IsInner = false;
                    Filter.IsConfigured = true;
                    break;
                default:
                    break;
            }


            // Empty default, so the Select below works on an empty list if the query returns
            // nothing new.
            List<MaximumMinimum> MaxMinList = new List<MaximumMinimum>();
            IsIndeterminate = true;
            VisibilityProgress = Visibility.Visible;
            DescriptionLabelProgress = "Consultando Base de datos";
            // The query runs on a worker thread with the run's cancellation token, while the
            // progress bar stays indeterminate.
            await Task.Run(async () =>
            {
                MaxMinList = await ProductRepository.GetMaxMinByWarehouse(Filter, CancelTokenGlobal.Token);
            });
            IsIndeterminate = false;

            // Counts the rows processed so far for the progress bar; ToList drives the Select and
            // Where one row at a time, so the count grows as the list is built.
            int countProcess = 0;
            DescriptionLabelProgress = "Procesando Datos";
            DgvProductList = MaxMinList
                .Select(item =>
                {
                    countProcess++;
                    // Reorder quantity is only computed for rows with both a nonzero minimum and a
                    // nonzero maximum, and never under range option 4; other rows keep the values
                    // the repository loaded.
                    if (ProductComboItem.Id != 4)
                        if (item.MinimumExistence != 0 && item.MaximumExistence != 0)
                        {
                            // Example for the maximum point: maximum 50 and existence 30 give a
                            // reorder of 20. When the minimum point is chosen together with range
                            // option 3, Reordering is left as loaded.
                            if (PointOfReorderItem.Id == 0) item.Reordering = item.MaximumExistence - item.ExistenceReordering;
                            else if (PointOfReorderItem.Id == 1 && ProductComboItem.Id != 3) item.Reordering = item.MinimumExistence - item.ExistenceReordering;
                            // Stock above the target would give a negative quantity, so it is
                            // clamped to zero; for example maximum 50 and existence 60 give -10,
                            // stored as 0.
                            item.Reordering = item.Reordering < 0 ? 0 : item.Reordering;
                            // Cost is quantity times unit cost, for example 20 units at 12.5 give
                            // 250; clamped rows therefore cost 0.
                            item.CostoReorden = item.Reordering * item.CostoProducto;
                        }
                    SetValueProgress(countProcess, MaxMinList.Count);
                    return item;


                }).Where(item =>
                {

                    // The status check runs first: NotConfigured keeps every row, and All keeps
                    // rows whose minimum and maximum are both zero before the range test. Every
                    // other row goes on to the range switch.
                    switch (ItemOf_ProductStatusCombo.ProductStatus)
                    {
                        case ProductStatus.Product_NotConfigured:
                            return true;

                        case ProductStatus.Product_All:
                            if (item.MinimumExistence == 0 && item.MaximumExistence == 0)
                                return true;
                            break;
                    }

                    // Compares ExistenceReordering with the row's limits. For example, with
                    // minimum 10 and maximum 50, an existence of 30 passes options 1 and 3, 5
                    // passes options 1 and 2, and 50 passes only option 4.
                    switch (ProductComboItem.Id)
                    {
                        case 0:
                            return true;
                        case 1:
                            return item.ExistenceReordering < item.MaximumExistence;
                        case 2:
                            return item.ExistenceReordering < item.MinimumExistence;
                        case 3:
                            return (item.MinimumExistence <= item.ExistenceReordering && item.ExistenceReordering < item.MaximumExistence);
                        case 4:
                            return item.MaximumExistence <= item.ExistenceReordering;
                        default:
                            return true;
                    }
                }).ToList();


            // NotConfigured rows get zero reorder and cost totals; every other status sums the
            // rows.
            VisibilityProgress = Visibility.Collapsed;
            if (ItemOf_ProductStatusCombo.ProductStatus == ProductStatus.Product_NotConfigured)
            {
                SetterTotalsNoConfig();
            }
            else
            {
                SetterTotals();
            }
        }

        #region Totals
        /// <summary>
        /// Sets the record count, the distinct product count, and the sum of reorder quantity and
        /// reorder cost over the current grid rows.
        /// </summary>
        private void SetterTotals()
        {
            TotalRecords = DgvProductList.Count;
            // Rows can repeat a product, so products are counted by distinct IdProduct; rows for
            // products A, A and B give 3 records and 2 products.
            TotalProducts = DgvProductList.Select(x => x.IdProduct).Distinct().Count();
            // Sums are kept in locals that hide the properties, so each property is set and
            // notified only once.
            double TotalReorder = 0, TotalCost = 0;
            DgvProductList.ForEach(row =>
            {
                TotalReorder += row.Reordering;
                TotalCost += row.CostoReorden;
            });

            this.TotalReorder = TotalReorder;
            this.TotalCost = TotalCost;
        }

        /// <summary>
        /// Sets the counts the same way as SetterTotals but forces reorder and cost totals to zero.
        /// </summary>
        private void SetterTotalsNoConfig()
        {
            TotalRecords = DgvProductList.Count;
            TotalProducts = DgvProductList.Select(x => x.IdProduct).Distinct().Count();
            TotalReorder = 0;
            TotalCost = 0;
        }

        #endregion

        /// <summary>
        /// Makes sure the report folder exists under the company route and asks for a save path
        /// with a default name built from the options. It returns the path with true, or an empty
        /// path with false when the user cancels or the existing file is open.
        /// </summary>
        private async Task<(string, bool)> Dialog()
        {
            var pathReport = Settings.Default.CompanyRoute + @"\Reportes Tablero";

            if (!Directory.Exists(pathReport))
            {
                Directory.CreateDirectory(pathReport);
            }

            string reportName = string.Empty;


            // Adds the reorder point to the default name, for example "_PuntoMaximo".
            switch (PointOfReorderItem.Id)
            {
                case 0:
                    reportName += "_PuntoMaximo";
                    break;
                case 1:
                    reportName += "_PuntoMinimo";
                    break;
                default:
                    break;
            }




            // Only options 1 and 2 get their own suffix; options 0, 3 and 4 are all named
            // "_Todos".
            switch (ProductComboItem.Id)
            {
                case 1:
                    reportName += "_PorDebajoDelMaximo";
                    break;
                case 2:
                    reportName += "_PorDebajoDelMinimo";
                    break;
                case 0:
                default:
                    reportName += "_Todos";
                    break;
            }








            // The default name joins the suffixes with both dates in dd-MM-yyyy form; reportName
            // already starts with an underscore, so the name contains a double underscore.
            FileDialog fileDialog = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = pathReport,
                DefaultExt = ".xlsx",
                Filter = "Libros de Excel (.xlsx)|*.xlsx",
                FileName = $"MaximosyMinimos_{reportName}_FechaInventario_{StockDate:dd-MM-yyyy}_FechaReorden_{ReorderDate:dd-MM-yyyy}"
            };

            // ShowDialog returns a nullable bool, and Value is true only when the user confirmed a
            // file name.
            if (fileDialog.ShowDialog().Value)
            {
                if (File.Exists(fileDialog.FileName))
                {
                    // An existing file that ArchivoAbierto reports as open cannot be replaced, so
                    // the export is refused with a warning.
                    if (ArchivoAbierto(new FileInfo(fileDialog.FileName)))
                    {
                        MessageBox.Show("No se puede generar Documento Excel de exportación, el Archivo se encuentra Abierto y no puede ser remplazado", "Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return await Task.FromResult(new ValueTuple<string, bool>("", false));
                    }
                    // The old file is deleted here so that SaveAs can later write to the same
                    // path.
                    File.Delete(fileDialog.FileName);
                }

                return await Task.FromResult(new ValueTuple<string, bool>(fileDialog.FileName, true));
            }
            return await Task.FromResult(new ValueTuple<string, bool>("", false));
        }

        /// <summary>
        /// Starts Excel, writes the title block and column headers, fills the data rows from
        /// DgvProductList, adds a totals row with subtotal formulas and number formats, freezes the
        /// header rows, saves to path and quits Excel. The caller releases the COM objects.
        /// </summary>
        private async Task GenerateExcel(string path)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Sets the shared fields that the caller's finally block later releases.
            app = new Excel.Application { };
            wb = app.Workbooks.Add(Type.Missing);
            ws = wb.Worksheets[1];
            Excel.Range xlRange = ws.UsedRange;
            string ProductIni = string.Empty;
            string ProductFin = string.Empty;
            string StoreIni = string.Empty;
            string StoreFin = string.Empty;
            // Column headers go on row 7 and data starts on row 8, below the title block written
            // by HeaderExportWorksheetBy.
            int RowInitialValues = 8;
            // Number of data columns, set from the header list: 8 without cost access and 9 with
            // it.
            int Columns = 0;
            // Header building runs on a worker thread against the interop objects created above.
            await Task.Run(() =>
            {
                IsIndeterminate = true;
                DescriptionLabelProgress = "Generando encabezados de excel";
                VisibilityProgress = Visibility.Visible;
                string Title = "Máximos y Mínimos";

                Title += $" Punto de reorden: ";
                switch (PointOfReorderItem.Id)
                {
                    case 0:
                        Title += "Máximo";
                        break;
                    case 1:
                        Title += "Mínimo";
                        break;
                    default:
                        break;
                }

                Title += $" Productos: ";




                switch (ProductComboItem.Id)
                {
                    case 1:
                        Title += "Por debajo del máximo";
                        break;
                    case 2:
                        Title += "Por debajo del mínimo";
                        break;
                    case 0:
                    default:
                        Title += "Todos";
                        break;
                }



                // Empty codes show as "(Ninguno)" for a start code and as nothing for an end code;
                // otherwise the end code gets an "Al:" prefix.
                ProductIni = string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectInitial.Code) ? "(Ninguno)" : SearchAproxProductContext.SearchSelectInitial.Code;
                ProductFin = string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectFinal.Code) ? "" : $"Al: {SearchAproxProductContext.SearchSelectFinal.Code}";
                StoreIni = string.IsNullOrEmpty(SearchAproxStoreContext.SearchSelectInitial.Code) ? "(Ninguno)" : SearchAproxStoreContext.SearchSelectInitial.Code;
                StoreFin = string.IsNullOrEmpty(SearchAproxStoreContext.SearchSelectFinal.Code) ? "" : $"Al: {SearchAproxStoreContext.SearchSelectFinal.Code}";




                // Title block settings for columns 1 to 10, using system name, version, company,
                // the built title and the date and range labels.
                var paramsHeaderExportWorksheet = new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderExportWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = 1,
                    LastColumn = 10,
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Settings.Default.CompanyName,
                    ExportTitle = Title,
                    DescriptionLabel1 = $"Fecha Inventario {StockDate:dd/MM/yyyy} Fecha Reorden {ReorderDate:dd/MM/yyyy}",
                    DescriptionLabel2 = $"Del Producto: {ProductIni} {ProductFin}   Del Almacén: {StoreIni} {StoreFin}"
                };
                Headers.HeaderExportWorksheetBy(paramsHeaderExportWorksheet);

                // Header order must match the column indexes used when filling dataInArray below.
                var columnHeaders = new List<object>
                {
                    "Código",
                    "Producto",
                    "Almacén",
                    "Existencia a fecha",
                    "Mínimo",
                    "Máximo",
                    "Existencia",
                    "Punto de reorden"
                };
                // The cost column is added only with sales utility access, the same flag that
                // later writes index 8.
                if (RuntimeEnvironment.SalesUtilityAccess)
                {
                    columnHeaders.Add("Costo de Reorden");
                }

                Columns = columnHeaders.Count;

                // Writes the headers on the row just above the data, with an auto filter and the
                // configured colors.
                var ParamsHeaderColumnsWorksheet = new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = columnHeaders.ToArray(),
                    Row = (uint)(RowInitialValues - 1),
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders
                };
                Headers.HeaderColumnsWorksheetBy(ParamsHeaderColumnsWorksheet);
            });
            // One array row per grid row; filling a two-dimensional array and assigning it to one
            // range lets Excel take all values in one call.
            object[,] dataInArray = new object[DgvProductList.Count, Columns];
            IsIndeterminate = false;
            await Task.Run(async () =>
            {
                // i counts the rows written and ends up as the number of data rows used for the
                // range addresses below.
                int i = 0;
                foreach (var dataOfDgv in DgvProductList)
                {
                    // On cancel the loop stops early, and i then covers only the rows already
                    // filled.
                    if (CancelTokenGlobal.IsCancellationRequested) break;
                    dataInArray[i, 0] = UtilitiesForExcel.NormaliceTextCodesForExcel(dataOfDgv.CodeProduct);
                    dataInArray[i, 1] = dataOfDgv.NameProduct ?? "";
                    dataInArray[i, 2] = dataOfDgv.NameStore ?? "";
                    dataInArray[i, 3] = string.Format("{0}", dataOfDgv.ExistenceDate);
                    dataInArray[i, 4] = string.Format("{0}", dataOfDgv.MinimumExistence);
                    dataInArray[i, 5] = string.Format("{0}", dataOfDgv.MaximumExistence);
                    dataInArray[i, 6] = string.Format("{0}", dataOfDgv.ExistenceReordering);
                    dataInArray[i, 7] = string.Format("{0}", dataOfDgv.Reordering);
                    if (RuntimeEnvironment.SalesUtilityAccess)
                        dataInArray[i, 8] = string.Format("{0}", dataOfDgv.CostoReorden);

                    // The progress bar moves with each row, measured against the full grid count.
                    await SetValueProgress(++i, DgvProductList.Count);
                }

                // RowTotals holds the letter that GetExcelColumnName returns for the last data
                // column, used as the right edge of the data and cost ranges.
                string RowTotals = GetExcelColumnName(Columns);
                // With no rows written, no data, totals row or formats are added.
                if (i > 0)
                {
                    IsIndeterminate = true;

                    // Example: 100 rows with cost access give the range A8:I107.
                    Excel.Range dataRange = xlRange.Range[$"A{RowInitialValues}:{RowTotals}{RowInitialValues + i - 1}"];
                    dataRange.Value = dataInArray;
                    dataRange.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;

                    // The totals row leaves one blank row after the data; with 100 rows the label
                    // goes in C109.
                    xlRange.Range[$"C{RowInitialValues + i + 1}"].Value = "Total";
                    if (RuntimeEnvironment.SalesUtilityAccess)
                    {

                        // One formula is set on D to I; the column letter is relative and the row
                        // bounds are absolute, so Excel shifts it per column and E109 sums
                        // E$8:E$107. FormulaLocal reads the function name in the user's Excel
                        // language.
                        xlRange.Range[$"D{RowInitialValues + i + 1}:I{RowInitialValues + i + 1}"].FormulaLocal = $"=SUBTOTALES(9, D${RowInitialValues}:D${RowInitialValues + i - 1})";
                        // Quantity columns D to H get a two-decimal format with negatives in red
                        // parentheses, down to the totals row.
                        xlRange.Range[$"D{RowInitialValues}:H{RowInitialValues + i + 1}"].NumberFormat = "#,##0.00_);[Red](#,##0.00)";
                        // The cost column gets the same pattern with a currency sign.
                        xlRange.Range[$"{RowTotals}{RowInitialValues}:{RowTotals}{RowInitialValues + i + 1}"].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";

                        Excel.Range end = xlRange.Range[$"C{RowInitialValues + i + 1}:I{RowInitialValues + i + 1}"];
                        if (end != null)
                        {
                            end.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                            end.Font.Bold = true;
                        }
                    }
                    else
                    {
                        // Without cost access the totals and formats stop at column H.
                        xlRange.Range[$"D{RowInitialValues + i + 1}:H{RowInitialValues + i + 1}"].FormulaLocal = $"=SUBTOTALES(9, D${RowInitialValues}:D${RowInitialValues + i - 1})";
                        xlRange.Range[$"D{RowInitialValues}:H{RowInitialValues + i + 1}"].NumberFormat = "#,##0.00_);[Red](#,##0.00)";

                        Excel.Range end = xlRange.Range[$"C{RowInitialValues + i + 1}:H{RowInitialValues + i + 1}"];
                        if (end != null)
                        {
                            end.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                            end.Font.Bold = true;
                        }
                    }
                    IsIndeterminate = false;
                }
                VisibilityProgress = Visibility.Collapsed;
            });

            // Layout errors here are ignored so that the workbook is still saved.
            try
            {
                ws.Columns.AutoFit();
                // Splits below row 7 and freezes it, so the title block and column headers stay
                // visible while scrolling.
                app.Application.ActiveWindow.SplitRow = 7;
                app.Application.ActiveWindow.FreezePanes = true;
            }
            catch (Exception)
            {

            }
            // Makes the first sheet active before saving, so the file opens on it.
            wb.Activate();
            ((Excel.Worksheet)wb.Worksheets[1]).Activate();
            ((Excel._Workbook)wb).SaveAs(path, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Excel.XlSaveAsAccessMode.xlNoChange,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            ((Excel._Workbook)wb).Close(true, Type.Missing, Type.Missing);

            // Quits the Excel process; the COM references are released by the caller.
            app.Quit();
            await Task.FromResult(Task.CompletedTask);
        }


        #endregion

        #region ClassificationProducto
        /// <summary>
        /// Opens the classification picker owned by the main window with the current selection, and
        /// replaces ClassificationProduct only when the dialog returns true.
        /// </summary>
        protected void ExecuteProductClaCommand(object obj)
        {
            var SelSort = new Dialogs.SelectSorter.SelectSorterView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), ClassificationProduct);
            if (SelSort.ShowDialog().Value)
            {
                ClassificationProduct = SelSort.ClassificationResponse;
            }
        }

        #endregion

        #endregion
    }
}
