/*
 * A WPF view model that suggests a minimum and maximum stock for each product and warehouse pair
 * from the movements of a date range. It also shows those suggestions next to the limits now
 * stored, writes the checked rows back through a product repository, and exports the grid to an
 * Excel workbook. Three ActionCancelButtons contexts carry the calculate, apply and export
 * commands. Each Execute method raises its own busy flag, and every one of the three CanExecute
 * checks tests all three flags, so only one operation runs at a time. Calculation must succeed
 * first: it fills DgvList and stores the filter it used, and export reads both. All three
 * operations report through one shared ProgressBarContext.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Collections.Concurrent;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Globalization;
using MathNet.Numerics;
using MathNet.Numerics.Statistics;
using Tablero_Comercial.UI.Dashboard.SalesandTops;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.UI.Components.ActionCancelButtons;
using Tablero_Comercial.UI.Main;
using Tablero_Comercial.UI.Dialogs.SelectConcept;
using Tablero_Comercial.UI.Dialogs.SelectSorter;
using System.Windows.Input;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Tablero_Comercial.UI.Components.ProgressBarWithDescriptionLabel;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.Enums;

namespace Tablero_Comercial.UI.Analysis.MaxMinInventoryAnalysis
{
    /// <summary>
    /// The three operations share the progress bar and the cursor, so each one resets them in its
    /// finally block and requeries the commands.
    /// </summary>
    class MaxMinInventoryAnalysisViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised while the calculate command runs. Together with the next two flags it keeps
        /// calculate, apply and export from overlapping.
        /// </summary>
        private bool _isExecutingCalculate;
        private bool _isExecutingAplicate;
        private bool _isExecutingExport;
        /// <summary>
        /// The filter from the last calculation. It is set inside the calculation task before the
        /// sales query and set back to null when the calculation fails. Export needs it for the
        /// file name and the sheet header, and CanExportCommand refuses to export while it is null.
        /// </summary>
        private FilterAnalisisMaxMin _lastFilterAnalisisMaxMin;

        private readonly IStoreRepository _storeRepository;
        private readonly IAnalisRepository _analysisRepository;
        private readonly IProductRepository _productRepository;

        /// <summary>
        /// Raising no change notification, this list is filled asynchronously at startup and
        /// replaced by the warehouse dialog. Its checked items become the comma-separated
        /// IdWarehouse value of the filter.
        /// </summary>
        public List<SelectItem> WarehouseList { get; set; }

        /// <summary>
        /// Holds the product classification that both the classifier dialog and the calculation
        /// read.
        /// </summary>
        private UseClassifiers _useClassifiersContext;
        public UseClassifiers UseClassifiersContext
        {
            get { return _useClassifiersContext; }
            set
            {
                _useClassifiersContext = value;
                OnPropertyChanged("UseClassifiersContext");
            }
        }

        /// <summary>
        /// Shared by calculate, apply and export. Its properties are written from background tasks
        /// as well as from the UI thread.
        /// </summary>
        private ProgressBarWithDescriptionLabelViewModel _progressBarContext;
        public ProgressBarWithDescriptionLabelViewModel ProgressBarContext
        {
            get { return _progressBarContext; }
            set
            {
                _progressBarContext = value;
                OnPropertyChanged("ProgressBarContext");
            }
        }

        /// <summary>
        /// Supplies the initial and final product codes of the range. It searches every product
        /// type.
        /// </summary>
        private SearchAproximationViewModel _searchAproxContext;
        public SearchAproximationViewModel SearchAproxContext
        {
            get { return _searchAproxContext; }
            set
            {
                _searchAproxContext = value;
                OnPropertyChanged("SearchAproxContext");
            }
        }

        /// <summary>
        /// Gets a new CancellationTokenSource at the start of each calculation, so a cancellation
        /// from an earlier run does not carry over.
        /// </summary>
        private ActionCancelButtonsViewModel _calculateCancelContext;
        public ActionCancelButtonsViewModel CalculateCancelContext
        {
            get { return _calculateCancelContext; }
            set
            {
                _calculateCancelContext = value;
                OnPropertyChanged("CalculateCancelContext");
            }
        }

        private ActionCancelButtonsViewModel _aplicationValuesCancelContext;
        public ActionCancelButtonsViewModel AplicationValuesCancelContext
        {
            get { return _aplicationValuesCancelContext; }
            set
            {
                _aplicationValuesCancelContext = value;
                OnPropertyChanged("AplicationValuesCancelContext");
            }
        }

        private ActionCancelButtonsViewModel _exportCancelContext;
        public ActionCancelButtonsViewModel ExportCancelContext
        {
            get { return _exportCancelContext; }
            set
            {
                _exportCancelContext = value;
                OnPropertyChanged("ExportCancelContext");
            }
        }

        /// <summary>
        /// First day of the range. The constructor sets it to the first day of the current month.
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

        /// <summary>
        /// Last day of the range. It is included in the period count, because the count adds one
        /// day to the difference.
        /// </summary>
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

        /// <summary>
        /// Lead time in days. It is added to TimeSecurity and then converted into periods of the
        /// chosen grouping. It starts at 0.
        /// </summary>
        private double _timeDelivery;
        public double TimeDelivery
        {
            get { return _timeDelivery; }
            set
            {
                _timeDelivery = value;
                OnPropertyChanged("TimeDelivery");
            }
        }

        /// <summary>
        /// Safety time in days, added to TimeDelivery. The constructor sets it to 1.
        /// </summary>
        private double _timeSecurity;
        public double TimeSecurity
        {
            get { return _timeSecurity; }
            set
            {
                _timeSecurity = value;
                OnPropertyChanged("TimeSecurity");
            }
        }

        /// <summary>
        /// Service level as a percentage. Calculation accepts only values strictly between 0 and
        /// 100 and divides the value by 100 to get the probability for the inverse normal
        /// distribution.
        /// </summary>
        private double _levelOfService;
        public double LevelOfService
        {
            get { return _levelOfService; }
            set
            {
                _levelOfService = value;
                OnPropertyChanged("LevelOfService");
            }
        }

        /// <summary>
        /// Only weekly and monthly grouping are offered. The Day and Year branches of the static
        /// helpers are reached only as defaults.
        /// </summary>
        private List<ItemComboEnum> _listOfTimeRepresentation;
        public List<ItemComboEnum> ListOfTimeRepresentation
        {
            get { return _listOfTimeRepresentation; }
            set
            {
                _listOfTimeRepresentation = value;
                OnPropertyChanged("ListOfTimeRepresentation");
            }
        }

        /// <summary>
        /// Its EnumItem is cast to PeriodTime. A null selection would fall back to Day, but
        /// CanCalculateCommand rejects null first.
        /// </summary>
        private ItemComboEnum _timeRepresentacion;
        public ItemComboEnum TimeRepresentation
        {
            get { return _timeRepresentacion; }
            set
            {
                _timeRepresentacion = value;
                OnPropertyChanged("TimeRepresentation");
            }
        }

        /// <summary>
        /// Counts of distinct products, distinct warehouses and rows in the last result. They are
        /// reset to 0 before and after a failed calculation.
        /// </summary>
        private double _totalProducts;
        public double TotalProducts
        {
            get { return _totalProducts; }
            set
            {
                _totalProducts = value;
                OnPropertyChanged("TotalProducts");
            }
        }

        private double _totalWarehouses;
        public double TotalWarehouses
        {
            get { return _totalWarehouses; }
            set
            {
                _totalWarehouses = value;
                OnPropertyChanged("TotalWarehouses");
            }
        }

        private double _totalRecords;
        public double TotalRecords
        {
            get { return _totalRecords; }
            set
            {
                _totalRecords = value;
                OnPropertyChanged("TotalRecords");
            }
        }

        /// <summary>
        /// Always replaced as a whole, never changed in place, so each calculation rebinds the
        /// grid. Apply and export read it afterwards.
        /// </summary>
        private List<SelectProductWHInventoryMaxMin> _dgvList;
        public List<SelectProductWHInventoryMaxMin> DgvList
        {
            get { return _dgvList; }
            set
            {
                _dgvList = value;
                OnPropertyChanged("DgvList");
            }
        }

        private SelectProductWHInventoryMaxMin _dgvSelItem;
        public SelectProductWHInventoryMaxMin DgvSelItem
        {
            get { return _dgvSelItem; }
            set
            {
                _dgvSelItem = value;
                OnPropertyChanged("DgvSelItem");
            }
        }

        /// <summary>
        /// True when every row is checked. ExecuteCompCheckCommand recomputes it.
        /// </summary>
        private bool _isSelectedAll;
        public bool IsSelectedAll
        {
            get { return _isSelectedAll; }
            set
            {
                _isSelectedAll = value;
                OnPropertyChanged("IsSelectedAll");
            }
        }

        public ICommand WarehouseCommand { get; private set; }
        public ICommand ClassifiersCommand { get; private set; }
        public ICommand SelectAllCommand { get; }
        public ICommand ComprobateCheckCommand { get; }

        /// <summary>
        /// Started from the constructor without being awaited, so WarehouseList and the
        /// classification may still be empty when the constructor returns. The warehouse,
        /// classifier and calculate commands stay disabled until they are filled. The store with Id
        /// 2 is left out, matching the calculation, which drops movements of warehouse 2.
        /// </summary>
        private async void LoadInitialResources()
        {
            WarehouseList = (await _storeRepository.GetStoreAll(RuntimeEnvironment.LevelUser))?.Where(x => x.Id != 2)?.OrderBy(x => x.Code)?.ToList();
            // Loads the classification whose classifier array must be fully non-null before the
            // classifier and calculate commands are enabled.
            await UseClassifiersContext.InitialicedClassificationProduct();
        }

        public MaxMinInventoryAnalysisViewModel()
        {
            this.UseClassifiersContext = new UseClassifiers();
            this.ProgressBarContext = new ProgressBarWithDescriptionLabelViewModel();
            this.SearchAproxContext = new SearchAproximationViewModel(new Data.Repositories.ProductRepository(), null, TypoProduc.AllProduc);

            this.CalculateCancelContext = new ActionCancelButtonsViewModel()
            {
                CancelGlobalTokenSource = new CancellationTokenSource(),
                LeyendButtonAction = "Calcular",
                LeyendButtonCancel = "Cancelar Proceso"
            };

            this.AplicationValuesCancelContext = new ActionCancelButtonsViewModel()
            {
                CancelGlobalTokenSource = new CancellationTokenSource(),
                LeyendButtonAction = "Aplicar Valores",
                LeyendButtonCancel = "Cancelar"
            };

            this.ExportCancelContext = new ActionCancelButtonsViewModel()
            {
                CancelGlobalTokenSource = new CancellationTokenSource(),
                LeyendButtonAction = "Exportar Productos",
                LeyendButtonCancel = "Cancelar"
            };

            // The default range is the whole current month. For a 30-day month it runs from day 1
            // to day 30: the first of next month minus one day.
            this.InitialDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            this.FinalDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);

            this.TimeSecurity = 1;
            // An 84 percent service level gives a normal quantile of about 0.99.
            this.LevelOfService = 84;

            this.ListOfTimeRepresentation = new List<ItemComboEnum>()
            {
              new ItemComboEnum {Id = 1, Description = "Semanal", EnumItem = PeriodTime.Week},
              new ItemComboEnum {Id = 2, Description = "Mensual", EnumItem = PeriodTime.Month},
            };

            // The repositories are created before LoadInitialResources runs, because it calls
            // _storeRepository right away.
            _storeRepository = new StoreRepository();
            _analysisRepository = new AnalisisRepository();
            _productRepository = new ProductRepository();

            LoadInitialResources();

            // Defaults to the first entry, weekly grouping.
            this.TimeRepresentation = ListOfTimeRepresentation?.FirstOrDefault();

            //Commands
            this.WarehouseCommand = new ViewModelCommand(ExecuteWarehouseCommand, CanWarehouseCommand);
            this.ClassifiersCommand = new ViewModelCommand(ExecuteClassifiersCommand, CanClassifiersCommand);
            this.SelectAllCommand = new ViewModelCommand(p => ExecuteSelectAllCommand(p));
            this.ComprobateCheckCommand = new RelayCommand<object>(ExecuteCompCheckCommand);

            // The action commands are attached only after the three contexts exist.
            this.CalculateCancelContext.ActionCommand = new ViewModelCommand(ExecuteCalculateCommand, CanCalculateCommand);
            this.ExportCancelContext.ActionCommand = new ViewModelCommand(ExecuteExportCommand, CanExportCommand);
            this.AplicationValuesCancelContext.ActionCommand = new ViewModelCommand(ExecuteAplicationValuesCommand, CanAplicationValuesCommand);
        }

        private bool CanWarehouseCommand(object obj)
        {
            // Requires access to this analysis and a loaded warehouse list.
            return Authorization.A_MaxMinInventoryAnalysis?.Access == true && WarehouseList?.Count > 0;
        }

        private bool CanClassifiersCommand(object obj)
        {
            if (Authorization.A_MaxMinInventoryAnalysis?.Access == true)
            {
                // Maps each classifier to "is not null" and ANDs the results. An empty array
                // aggregates to true.
                return UseClassifiersContext?.ClassificationProduct?.ArrayOfClassifier?.Select(x => x != null)?.Aggregate(true, (acc, x) => acc & x) == true;
            }
            return false;
        }

        private void ExecuteWarehouseCommand(object obj)
        {
            // The dialog receives the current list. The list is replaced only when the dialog
            // returns true, so cancelling keeps the previous selection.
            DialogSelectConceptView viewD = new DialogSelectConceptView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), WarehouseList, "Almacén");
            bool response = viewD.ShowDialog() ?? false;
            if (response)
            {
                WarehouseList = viewD.Items;
            }
        }

        private void ExecuteClassifiersCommand(object obj)
        {
            // The classification is replaced only when the dialog returns true.
            SelectSorterView sorterView = new SelectSorterView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), UseClassifiersContext.ClassificationProduct);
            bool? response = sorterView.ShowDialog();
            if (response == true)
            {
                UseClassifiersContext.ClassificationProduct = sorterView.ClassificationResponse;
            }
        }

        private void ExecuteSelectAllCommand(object param)
        {
            // The parameter is expected to be the header CheckBox. Any other value, or an
            // unchecked box, unchecks every row.
            bool isChecked = (param as CheckBox)?.IsChecked ?? false;
            if (DgvList?.Any() == true)
            {
                foreach (var item in DgvList)
                {
                    item.IsChecked = isChecked;
                }
            }
        }

        private void ExecuteCompCheckCommand(object obj)
        {
            var list = DgvList;
            // A null list gives false. An empty list aggregates to true, so IsSelectedAll becomes
            // true when there are no rows.
            IsSelectedAll = list?.Select(x => x?.IsChecked == true)?.Aggregate(true, (acc, x) => acc & x) == true;
        }

        private bool CanCalculateCommand(object obj)
        {
            // Requires, in order: access, a non-empty warehouse list, a classifier array with no
            // null entries, non-empty initial and final codes, a grouping, valid numeric times and
            // service level, and no operation in progress.
            if (Authorization.A_MaxMinInventoryAnalysis?.Access == true)
            {
                if (WarehouseList?.Any() == true)
                {
                    if (UseClassifiersContext?.ClassificationProduct?.ArrayOfClassifier?.Aggregate(true, (acc, x) => acc && x != null) == true)
                    {
                        if (!string.IsNullOrEmpty(SearchAproxContext?.SearchSelectInitial?.Code))
                        {
                            if (!string.IsNullOrEmpty(SearchAproxContext?.SearchSelectFinal?.Code))
                            {
                                if (TimeRepresentation != null)
                                {
                                    // NaN is rejected and the service level must lie strictly
                                    // between 0 and 100; zero or negative times pass this check.
                                    if (!double.IsNaN(TimeDelivery) && !double.IsNaN(TimeSecurity) && !double.IsNaN(LevelOfService) && LevelOfService > 0 && LevelOfService < 100)
                                    {
                                        // Returns false while calculate, apply or export is
                                        // running, so the button stays disabled until the finally
                                        // block of that operation requeries.
                                        return !_isExecutingCalculate && !_isExecutingAplicate && !_isExecutingExport;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        private async void ExecuteCalculateCommand(object obj)
        {
            // Set only on the error path, so the finally block does not add the empty-result
            // warning after an error message.
            bool _isThrowEx = false;
            try
            {
                _isExecutingCalculate = true;
                // Makes WPF re-evaluate every CanExecute now that the busy flag is set, so the
                // other buttons disable.
                CommandManager.InvalidateRequerySuggested();

                Mouse.OverrideCursor = Cursors.Wait;
                CalculateCancelContext.CancelGlobalTokenSource = new CancellationTokenSource();

                // Awaited before the codes are read, since it can replace the selected search
                // elements.
                await SearchAproxContext.ValidateOrReplaceWithValidElement();

                // When a range check fails the method returns here. The finally block still clears
                // the busy flag, the cursor and the progress bar.
                if (!IsValidRangeDate(InitialDate, FinalDate)) return;
                if (!IsValidRangeCode(SearchAproxContext.SearchSelectInitial.Code, SearchAproxContext.SearchSelectFinal.Code, "Productos")) return;

                // Old results are cleared before the background work starts, so the grid is empty
                // during the calculation.
                DgvSelItem = null;
                DgvList = null;
                TotalProducts = 0;
                TotalRecords = 0;
                TotalWarehouses = 0;

                // The token passed here only stops the task if it is cancelled before the task
                // starts. Once it is running, cancellation works through the repository call and
                // the WithCancellation of the parallel query.
                await Task.Run(async () =>
                {
                    ProgressBarContext.IsIndeterminate = true;
                    ProgressBarContext.VisibilityProgress = Visibility.Visible;
                    ProgressBarContext.DescriptionLabelProgress = "Obteniendo valores iniciales";
                    CalculateCancelContext.VisibilityCancel = Visibility.Visible;

                    // An 84 percent service level becomes 0.84.
                    double levelService = LevelOfService / 100;
                    double timeDeliveryAndSecurityInDays = TimeDelivery + TimeSecurity;
                    // If the selection were null this would default to Day, whose key is year plus
                    // day of year.
                    PeriodTime periodAgruped = (PeriodTime)(TimeRepresentation?.EnumItem ?? PeriodTime.Day);
                    // Number of periods the selected range touches, counting a partial first or
                    // last period, so periods without movements can be counted as zero demand.
                    int periodCount = Enumerable.Range(0, (FinalDate.Date - InitialDate.Date).Days + 1).Select(day => GetPeriodKeySelector(periodAgruped)(new AnalysisMaxMin { Date = InitialDate.Date.AddDays(day) })).Distinct().Count();
                    // The standard normal quantile for the service level. For 0.84 it is about
                    // 0.99, so the safety stock is close to one standard deviation of demand,
                    // scaled by the lead time.
                    double valueZ = MathNet.Numerics.Distributions.Normal.InvCDF(0, 1, levelService);

                    // The same filter object is passed to both repositories and kept for export.
                    // If no warehouse is checked, IdWarehouse is an empty string.
                    _lastFilterAnalisisMaxMin = new FilterAnalisisMaxMin()
                    {
                        InitialDate = InitialDate,
                        FinalDate = FinalDate,
                        InitialCode = SearchAproxContext.SearchSelectInitial.Code,
                        FinalCode = SearchAproxContext.SearchSelectFinal.Code,
                        IdWarehouse = string.Join(",", WarehouseList?.Where(x => x.IsChecked)?.Select(x => x.Id)),
                        ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(UseClassifiersContext.ClassificationProduct.ArrayOfClassifier, true),
                    };

                    ProgressBarContext.DescriptionLabelProgress = "Consultando Repositorio de datos de ventas";
                    var dataAnalisis = await _analysisRepository.GetAnalysisMaxMin(_lastFilterAnalisisMaxMin, CalculateCancelContext.CancelGlobalTokenSource.Token);

                    ProgressBarContext.DescriptionLabelProgress = "Generando Análisis de máximos y mínimos";
                    // This parallel query is deferred. Nothing here runs until the Join below
                    // enumerates it, so its cancellation and its errors surface there. When the
                    // current-limits list is null, the Join is never called and this query never
                    // runs. Document models 3 and 4 keep the sign of Units, models 5 and 6 negate
                    // it, and any other model throws. Within the query, the movements are grouped
                    // first by product and then by warehouse.
                    var calculatedData = dataAnalisis?.AsParallel()
                        .WithDegreeOfParallelism(UtilitiesForParallelism.GetDegreeOfParallelismFromPercentProcessor())
                        .WithCancellation(CalculateCancelContext.CancelGlobalTokenSource.Token)
                        .Where(x => x != null && x.IDWarehouse != 2)
                        .Select(x => x.ModelDocument switch
                        {
                            3 or 4 => new AnalysisMaxMin()
                            {
                                IDWarehouse = x.IDWarehouse,
                                IdProduct = x.IdProduct,
                                Date = x.Date,
                                Units = x.Units
                            },
                            5 or 6 => new AnalysisMaxMin()
                            {
                                IDWarehouse = x.IDWarehouse,
                                IdProduct = x.IdProduct,
                                Date = x.Date,
                                Units = -x.Units
                            },
                            _ => throw new ArgumentOutOfRangeException("Documento modelo no admitido del objeto " + x.GetType().Name)
                        })
                        .GroupBy(itemSingle => itemSingle.IdProduct)
                        .SelectMany(ItemGroupProduct => ItemGroupProduct
                            .GroupBy(ItemSingleProduct => ItemSingleProduct.IDWarehouse)
                            .Select(ItemGroupProductWarehouse =>
                            {
                                // Units are summed per period. Only periods with at least one
                                // movement produce a sum, so the series is padded with a zero for
                                // each period of the range without movements.
                                IEnumerable<double> promedios = ItemGroupProductWarehouse
                                    .GroupBy(GetPeriodKeySelector(periodAgruped))
                                    .Select(ItemGroupPeriod => ItemGroupPeriod.Sum(ItemSingle => ItemSingle.Units)).ToList();
                                // Example: weekly grouping over five touched weeks, with movements
                                // in two of them summing to 10 and 20, gives the series 10, 20, 0,
                                // 0, 0 and a mean of 6. Math.Max keeps the padding count from
                                // going negative when the data holds more periods than the range
                                // counts.
                                promedios = promedios.Concat(Enumerable.Repeat(0d, Math.Max(0, periodCount - promedios.Count())));

                                // Seven days in total give 1 period with weekly grouping. With
                                // monthly grouping they give 7 divided by 30.436875, about 0.23 of
                                // a period.
                                double timeDeliveryAndSecurityFromSubPeroid = ConvertDaysToPeriod(timeDeliveryAndSecurityInDays, periodAgruped);
                                // MathNet returns the sample standard deviation, which is NaN for
                                // a series of one value. The next line turns NaN or infinity into
                                // 0.
                                double standardDesviation = MathNet.Numerics.Statistics.Statistics.StandardDeviation(promedios);
                                // The square-root factor is never below 1. With a z of 0.99, a
                                // deviation of 10 and 0.23 periods, the safety stock is 0.99 × 10
                                // × 1 = 9.9.
                                double stdSecurity = valueZ * (double.IsNaN(standardDesviation) || double.IsInfinity(standardDesviation) ? 0 : standardDesviation) * Math.Sqrt(timeDeliveryAndSecurityFromSubPeroid > 1 ? timeDeliveryAndSecurityFromSubPeroid : 1);
                                double mean = MathNet.Numerics.Statistics.Statistics.Mean(promedios);

                                // The suggested minimum is the mean demand over the lead and
                                // safety time, without the floor of one period. With a mean of 6
                                // and 0.23 periods it is 1.38.
                                double toPorHoldingTime = mean * timeDeliveryAndSecurityFromSubPeroid;
                                // The suggested maximum uses at least one full period and adds the
                                // safety stock. With a mean of 6, a floor of 1 and a safety stock
                                // of 9.9, it is 15.9.
                                double requerimietoSmooth = mean * (timeDeliveryAndSecurityFromSubPeroid > 1 ? timeDeliveryAndSecurityFromSubPeroid : 1) + stdSecurity;

                                return new
                                {
                                    IdProduct = ItemGroupProductWarehouse?.FirstOrDefault()?.IdProduct ?? -1,
                                    IdWarehouse = ItemGroupProductWarehouse?.FirstOrDefault()?.IDWarehouse ?? -1,
                                    StdSecurity = stdSecurity,
                                    InventoryMin = toPorHoldingTime,
                                    InventoryMax = requerimietoSmooth
                                };
                            })
                        );

                    ProgressBarContext.DescriptionLabelProgress = "Consultando repositorio de máximos y mínimos actuales";
                    // Reads the limits stored now, using the same filter. No cancellation token is
                    // passed here.
                    var maxMinActual = await _productRepository.GetProductMaxMin(_lastFilterAnalisisMaxMin);

                    ProgressBarContext.DescriptionLabelProgress = "Unificando información actual con calculada";
                    // An inner join on the product and warehouse pair. Pairs with stored limits
                    // but no movements in the range are dropped, and so are calculated pairs with
                    // no stored record. Ceiling rounds the suggestions up: 1.38 becomes 2 and 15.9
                    // becomes 16.
                    DgvList = maxMinActual?.Join(
                            inner: calculatedData,
                            outerKeySelector: original => new { original.IdProduct, original.IdWarehouse },
                            innerKeySelector: calculated => new { calculated.IdProduct, calculated.IdWarehouse },
                            resultSelector: (original, calculated) => new SelectProductWHInventoryMaxMin()
                            {
                                IdProduct = original.IdProduct,
                                CodeProduct = original.CodeProduct,
                                NameProduct = original.NameProduct,
                                IdWarehouse = original.IdWarehouse,
                                CodeWarehoouse = original.CodeWarehouse,
                                NameWarehouse = original.NameWarehouse,
                                MinInventory = original.MinimumStock,
                                MaxInventory = original.MaximumStock,
                                MinInventorySuggested = Math.Ceiling(calculated.InventoryMin),
                                MaxInventorySuggested = Math.Ceiling(calculated.InventoryMax)
                            })
                        ?.ToList();

                    DgvSelItem = DgvList?.FirstOrDefault();
                    TotalRecords = DgvList?.Count() ?? 0;
                    // The totals are distinct counts taken over the joined rows.
                    TotalProducts = DgvList?.Select(x => x.IdProduct)?.Distinct()?.Count() ?? 0;
                    TotalWarehouses = DgvList?.Select(x => x.IdWarehouse)?.Distinct()?.Count() ?? 0;
                    return;
                }, CalculateCancelContext.CancelGlobalTokenSource.Token);
                return;
            }
            catch (Exception ex)
            {
                // Any failure, including a cancellation, discards the stored filter and all
                // results, which also disables export.
                _lastFilterAnalisisMaxMin = null;

                TotalRecords = 0;
                TotalProducts = 0;
                TotalWarehouses = 0;
                DgvList = null;
                DgvSelItem = null;
                // OperationCanceledException covers TaskCanceledException too, so a cancelled run
                // shows no error and writes nothing to the error log.
                if (!(ex is OperationCanceledException))
                {
                    _isThrowEx = true;
                    MessageBox.Show(ex.Message + "\nVuelva a Calcular Reporte", "Se ha producido una excepción", MessageBoxButton.OK, MessageBoxImage.Error);
                    Configuracion.GuardarError("TrowIn: " + GetType().Name + ".ExecuteCalculateCommand" + "\tErrorMessage:" + ex.Message);
                }
            }
            finally
            {
                // The empty-result warning appears whenever no error message was shown and the
                // grid is empty. That includes a cancelled run, which leaves _isThrowEx false and
                // clears DgvList.
                if (!_isThrowEx && DgvList?.Any() != true)
                {
                    MessageBox.Show("La generación del reporte no contiene resultados", "Resultado Vacío", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                _isExecutingCalculate = false;
                Mouse.OverrideCursor = null;
                ProgressBarContext.VisibilityProgress = Visibility.Collapsed;
                ProgressBarContext.IsIndeterminate = false;
                ProgressBarContext.ValueProgress = 0;
                ProgressBarContext.DescriptionLabelProgress = "";
                CalculateCancelContext.VisibilityCancel = Visibility.Collapsed;
                // Requeries so the action buttons enable again now that the flag is clear.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private bool CanExportCommand(object obj)
        {
            // Export needs both general access and the separate Excel permission, a non-empty
            // result, and the filter from that calculation.
            if (Authorization.A_MaxMinInventoryAnalysis?.Access == true)
            {
                if (Authorization.A_MaxMinInventoryAnalysis?.Excel == true)
                {
                    if (DgvList?.Any() == true && _lastFilterAnalisisMaxMin != null)
                    {
                        return !_isExecutingCalculate && !_isExecutingAplicate && !_isExecutingExport;
                    }
                }
            }
            return false;
        }

        private async void ExecuteExportCommand(object obj)
        {
            try
            {
                _isExecutingExport = true;
                CommandManager.InvalidateRequerySuggested();
                // A new token source for each export. Its token is passed to CreateExcel.
                ExportCancelContext.CancelGlobalTokenSource = new CancellationTokenSource();
                ExportCancelContext.VisibilityCancel = Visibility.Visible;
                // Reports go to a subfolder of the configured company route, which is created when
                // it does not exist.
                string carpeta = Properties.Settings.Default.CompanyRoute + "\\Reportes Tablero";

                if (!Directory.Exists(carpeta))
                {
                    Directory.CreateDirectory(carpeta);
                }

                // Configurar el diálogo de guardar archivo
                Microsoft.Win32.FileDialog dialogSave = new Microsoft.Win32.SaveFileDialog()
                {
                    InitialDirectory = carpeta,
                    DefaultExt = ".xlsx",
                    Filter = "Libros de Excel (.xlsx)|*.xlsx",
                    FileName = $"Reporte_Analisis_Maximos_Minimos_{_lastFilterAnalisisMaxMin.InitialDate:dd-MM-yyyy}_al_{_lastFilterAnalisisMaxMin.FinalDate:dd-MM-yyyy}_Generado_{DateTime.Now:dd-MM-yyyy-HH-mm-ss}"
                };

                var response = dialogSave.ShowDialog();

                // ShowDialog returns a nullable bool. Value is read directly.
                if (response.Value)
                {
                    // An existing file is deleted before writing. When ArchivoAbierto returns
                    // true, the user is told the file is open and the export stops without
                    // deleting anything.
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

                    //Crear el archivo Excel
                    bool result = await CreateExcel(dialogSave.FileName, DgvList, ExportCancelContext.CancelGlobalTokenSource);

                    if (result)
                    {
                        //Preguntar si se desea abrir el archivo
                        var resp = MessageBox.Show("¿Deseas abrir el archivo?", "Abrir excel", MessageBoxButton.YesNo, MessageBoxImage.Question);

                        if (resp == MessageBoxResult.Yes)
                        {
                            //Abrir archivo
                            Process.Start(dialogSave.FileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only a TaskCanceledException is silenced. This happens when the token is
                // cancelled before CreateExcel's task starts.
                if (!(ex is TaskCanceledException))
                {
                    MessageBox.Show(ex.Message + "\nVuelva a Exportar Reporte", "Se ha producido una excepción", MessageBoxButton.OK, MessageBoxImage.Error);
                    Configuracion.GuardarError("TrowIn: " + GetType().Name + ".ExecuteExportCommand" + "\tErrorMessage:" + ex.Message);
                }
            }
            finally
            {
                // Resets the same progress bar state that CreateExcel set from its background
                // thread.
                _isExecutingExport = false;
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
        /// Builds the workbook on a thread-pool thread. The lambda returns a Task, which Task.Run
        /// unwraps: success yields true, and failure yields a faulted task carrying the original
        /// exception. The token is checked only before the task starts. Once running, all rows are
        /// written and the file is saved.
        /// </summary>
        protected Task<bool> CreateExcel(string filename, List<SelectProductWHInventoryMaxMin> list, CancellationTokenSource cancellationTokenSource)
        {
            return Task.Run<bool>(() =>
            {
                Excel.Application excel_app = null;
                Excel.Workbook wb = null;
                Excel.Worksheet ws = null;

                try
                {
                    //Activamos el cursor de trabajo.
                    Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);

                    //Mostramos el progressbar
                    ProgressBarContext.IsIndeterminate = true;
                    ProgressBarContext.ValueProgress = 0;
                    ProgressBarContext.DescriptionLabelProgress = "Inicializando Instancia de Excel";
                    ProgressBarContext.VisibilityProgress = Visibility.Visible;

                    //Iniciamos una instancia de excel usando interoperabilidad
                    excel_app = (Excel.Application)Activator.CreateInstance(System.Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                    wb = excel_app.Workbooks.Add();
                    // Worksheet indexes in Excel interop start at 1.
                    ws = wb.Worksheets[1];

                    ProgressBarContext.DescriptionLabelProgress = "Insertando encabezado de exportación";
                    // The first column is left blank and is later narrowed to a width of 1.
                    // firstInsert is 6, the first of the four numeric columns, and columns is 9,
                    // so data spans columns A to I.
                    List<object> headers = new List<object>() { "", "Código", "Producto", "Código", "Almacén" };
                    int firstInsert = headers.Count + 1;
                    headers.Add("Mínimo");
                    headers.Add("Máximo");
                    headers.Add("Mínimo Sugerido");
                    headers.Add("Máximo Sugerido");
                    int columns = headers.Count;
                    // Data starts at row 8. The column headers go on row 7, and the report header
                    // written by HeaderExportWorksheetBy sits above them.
                    int initRow = 8;

                    //Exportamos el Header del Reporte
                    ParamsHeaderExportWorksheet paramsHeader = new ParamsHeaderExportWorksheet();
                    paramsHeader.Workbook = wb;
                    paramsHeader.Worksheet = ws;
                    paramsHeader.FirstColumn = 1;
                    paramsHeader.LastColumn = 10;
                    paramsHeader.SystemName = RuntimeEnvironment.SystemName;
                    paramsHeader.SystemVersion = RuntimeEnvironment.Version;
                    paramsHeader.DTGeneration = DateTime.Now;
                    paramsHeader.Company = Properties.Settings.Default.CompanyName;
                    paramsHeader.ExportTitle = "Análisis de máximos y mínimos";
                    paramsHeader.DescriptionLabel1 = $"Producto Inicial: {_lastFilterAnalisisMaxMin.InitialCode} a Producto Final: {_lastFilterAnalisisMaxMin.FinalCode}";
                    paramsHeader.DescriptionLabel2 = $"Fecha Inicial: {_lastFilterAnalisisMaxMin.InitialDate:dd/MM/yyyy} a  Fecha Final: {_lastFilterAnalisisMaxMin.FinalDate:dd/MM/yyyy}";
                    ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(paramsHeader);

                    //Exportamos los headers de las columnas
                    ParamsHeaderColumnsWorksheet paramsCols = new ParamsHeaderColumnsWorksheet();
                    paramsCols.Workbook = wb;
                    paramsCols.Worksheet = ws;
                    paramsCols.ColumnHeaders = headers.ToArray();
                    paramsCols.Row = (uint)initRow - 1;
                    paramsCols.LeftColumn = 1;
                    paramsCols.IsWithAutoFilter = true;
                    paramsCols.InteriorCellColor = Domain.RuntimeEnvironment.InteriorColorHeaders;
                    paramsCols.FontColor = Domain.RuntimeEnvironment.FontColorHeaders;
                    ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderColumnsWorksheetBy(paramsCols);

                    //Insertamos los datos
                    object[,] resultsData = new object[list.Count, columns];
                    ProgressBarContext.IsIndeterminate = false;
                    ProgressBarContext.DescriptionLabelProgress = "Procesando filas";

                    int countRows = 0;
                    foreach (SelectProductWHInventoryMaxMin itemData in list)
                    {
                        //Obtenemos la linea a deplegar de la lista.
                        resultsData[countRows, 0] = "";
                        // Codes go through NormaliceTextCodesForExcel before being written.
                        resultsData[countRows, 1] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(itemData.CodeProduct);
                        resultsData[countRows, 2] = itemData.NameProduct;
                        resultsData[countRows, 3] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(itemData.CodeWarehoouse);
                        resultsData[countRows, 4] = itemData.NameWarehouse;
                        resultsData[countRows, 5] = itemData.MinInventory;
                        resultsData[countRows, 6] = itemData.MaxInventory;
                        resultsData[countRows, 7] = itemData.MinInventorySuggested;
                        resultsData[countRows, 8] = itemData.MaxInventorySuggested;

                        //Incrementamos las filas
                        countRows++;

                        ProgressBarContext.SetValueProgressNonConcurrent(countRows, list.Count);
                    }

                    ProgressBarContext.DescriptionLabelProgress = "Aplicando formatos y estilos";
                    ProgressBarContext.IsIndeterminate = true;
                    // Insertamos elementos del array en el Excel
                    Excel.Range range = ws.Range[$"A{initRow}:{UtilitiesForExcel.GetExcelColumnName(columns)}{initRow + resultsData.GetLength(0) - 1}"];
                    if (range != null)
                    {
                        range.Value = resultsData;

                        // Establecer los bordes de celda con línea continua
                        range.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
                    }

                    // Aplicar formato de miles a las columnas de valores
                    Excel.Range numberRange = ws.Range[$"{UtilitiesForExcel.GetExcelColumnName(firstInsert)}{initRow}:{UtilitiesForExcel.GetExcelColumnName(columns)}{initRow + resultsData.GetLength(0) - 1}"];
                    if (numberRange != null)
                    {
                        numberRange.NumberFormat = "#,##0.00_);[Red](#,##0.00)";
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(numberRange);
                    }

                    // Layout steps sit in their own try, so a COM failure while sizing or freezing
                    // does not stop the workbook from being saved.
                    try
                    {
                        // Ajusta el ancho de las columnas
                        ws.Columns.AutoFit();
                        ws.Activate();
                        //Columna inicial vacía
                        ws.Columns[1, Type.Missing].ColumnWidth = 1;
                        // Fijar las filas del encabezado
                        ws.Application.ActiveWindow.DisplayGridlines = false;
                        // Splitting at row 7 and freezing keeps the report header and column
                        // headers visible while scrolling.
                        ws.Application.ActiveWindow.SplitRow = initRow - 1;
                        ws.Application.ActiveWindow.FreezePanes = true;
                        UtilitiesForExcel.IncrementColumnWidth(ref ws, columns, columns - 3, 2);
                    }
                    catch (System.Runtime.InteropServices.COMException) { }

                    // Liberamos los recursos.
                    wb.Application.ScreenUpdating = true;
                    wb.Application.EnableEvents = true;
                    wb.Application.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                    // Alerts are switched off so SaveAs does not stop on a prompt.
                    excel_app.DisplayAlerts = false;
                    wb.SaveAs(filename);
                    wb.Close(true);
                    // Quit runs before the finally block releases the COM references. On failure
                    // the catch block closes the workbook and quits before the references are released.
                    excel_app.Quit();
                    return Task.FromResult<bool>(true);
                }
                catch (Exception ex)
                {
                    // On failure the workbook is closed without saving. Each cleanup call has its
                    // own try, so a COM error in Close does not skip Quit.
                    try { wb?.Close(false); } catch (System.Runtime.InteropServices.COMException) { }
                    try { excel_app?.Quit(); } catch (System.Runtime.InteropServices.COMException) { }
                    // Returns a faulted task instead of throwing, so the exception reaches the
                    // awaiting caller through the unwrapped task.
                    return Task.FromException<bool>(ex);
                }
                finally
                {
                    // Releases the sheet, then the workbook, then the application. Nothing is
                    // released when the application was never created.
                    if (excel_app != null)
                    {
                        if (ws != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                        if (wb != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(excel_app);
                    }
                    // Intermediate COM objects (collections, borders, interiors, windows) are
                    // released by running the finalizers of their wrappers.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }, cancellationTokenSource?.Token ?? new CancellationTokenSource().Token);
        }

        private bool CanAplicationValuesCommand(object obj)
        {
            if (Authorization.A_MaxMinInventoryAnalysis?.Access == true)
            {
                // Applying needs at least one checked row and, like calculate and export, no
                // operation in progress.
                return DgvList?.Where(x => x.IsChecked == true)?.Any() == true && !_isExecutingCalculate && !_isExecutingAplicate && !_isExecutingExport;
            }
            return false;
        }

        private async void ExecuteAplicationValuesCommand(object obj)
        {
            try
            {
                _isExecutingAplicate = true;
                CommandManager.InvalidateRequerySuggested();

                // Establece el cursor en modo de espera
                Mouse.OverrideCursor = Cursors.Wait;
                // A new source for each run, so an earlier cancel does not stop this one.
                AplicationValuesCancelContext.CancelGlobalTokenSource = new CancellationTokenSource();
                AplicationValuesCancelContext.VisibilityCancel = Visibility.Visible;
                // Written inside the background task and read after the await completes.
                int failedRows = 0;
                await Task.Run(async () =>
                {
                    ProgressBarContext.ValueProgress = 0;
                    ProgressBarContext.IsIndeterminate = false;
                    ProgressBarContext.DescriptionLabelProgress = "Insertando Valores";
                    ProgressBarContext.VisibilityProgress = Visibility.Visible;
                    // A deferred filter over DgvList. It is enumerated twice: once for the count
                    // and once by the loop.
                    var tuplas = DgvList.Where(x => x.IsChecked);
                    int maxProgress = tuplas?.Count() ?? 0;
                    int countProgress = 0;
                    // Rows are written through a repository created for this run, not through
                    // _productRepository.
                    IProductRepository productRepo = new ProductRepository();
                    foreach (var item in tuplas)
                    {
                        // Cancellation is checked before each row. Rows after the stop are neither
                        // written nor counted as failures.
                        if (AplicationValuesCancelContext?.CancelGlobalTokenSource?.IsCancellationRequested == true)
                        {
                            break;
                        }
                        // Each row is tried up to 101 times while the repository returns false.
                        // After that the loop counts the failure and moves on to the next row,
                        // and progress still advances.
                        int countTry = 0;
                        bool inserted;
                        // Attempts run one after another with no delay between them. A
                        // cancellation during the retries leaves inserted false, so that row
                        // counts as failed.
                        while (!(inserted = await productRepo.InsertOrUpdateMaxMin(item)))
                        {
                            if (AplicationValuesCancelContext?.CancelGlobalTokenSource?.IsCancellationRequested == true) break;
                            if (countTry++ >= 100) break;
                        }
                        if (!inserted) failedRows++;
                        ProgressBarContext.SetValueProgressNonConcurrent(++countProgress, maxProgress);
                    }
                });
                // Only rows whose attempts all returned false are counted here. An exception from
                // the repository ends the whole run and goes to the catch block instead.
                if (failedRows > 0)
                {
                    MessageBox.Show($"No se pudieron aplicar los valores de {failedRows} registro(s)", "Aplicar Valores", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\nVuelva a Aplicar Valores", "Se ha producido una excepción", MessageBoxButton.OK, MessageBoxImage.Error);
                Configuracion.GuardarError("TrowIn: " + GetType().Name + ".ExecuteAplicationValuesCommand" + "\tErrorMessage:" + ex.Message);
            }
            finally
            {
                _isExecutingAplicate = false;
                // Restablece el cursor a su estado normal
                Mouse.OverrideCursor = null;
                ProgressBarContext.VisibilityProgress = Visibility.Collapsed;
                ProgressBarContext.IsIndeterminate = false;
                ProgressBarContext.ValueProgress = 0;
                ProgressBarContext.DescriptionLabelProgress = "";
                AplicationValuesCancelContext.VisibilityCancel = Visibility.Collapsed;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Builds the grouping key used both to count the periods of the range and to group
        /// movements, so both sides count periods the same way. Keys combine the year with the day
        /// of year, week or month. Weeks come from the current culture's calendar, start on Sunday
        /// and restart at week 1 on January 1. A week that spans the turn of the year therefore
        /// gives two keys, one under each year.
        /// </summary>
        internal static Func<AnalysisMaxMin, string> GetPeriodKeySelector(PeriodTime tipoAgrupamiento)
        {
            return tipoAgrupamiento switch
            {
                PeriodTime.Day => ((AnalysisMaxMin x) => string.Format("{0}_{1}", (object)x.Date.Year, (object)x.Date.DayOfYear)),
                PeriodTime.Week => ((AnalysisMaxMin x) => string.Format("{0}_{1}", (object)x.Date.Year, (object)CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(x.Date, CalendarWeekRule.FirstDay, DayOfWeek.Sunday))),
                PeriodTime.Month => ((AnalysisMaxMin x) => string.Format("{0}_{1}", (object)x.Date.Year, (object)x.Date.Month)),
                PeriodTime.Year => ((AnalysisMaxMin x) => string.Format("{0}", (object)x.Date.Year)),
                _ => ((AnalysisMaxMin x) => string.Format("{0}_{1}", (object)x.Date.Year, (object)x.Date.DayOfYear)),
            };
        }

        /// <summary>
        /// Converts days into the units of the grouping. 30.436875 is 365.2425 divided by 12, the
        /// average Gregorian month. 14 days give 2 weeks, and 30 days give about 0.99 of a month.
        /// </summary>
        internal static double ConvertDaysToPeriod(double timeDeliveryAndSecurityInDays, PeriodTime tipoAgrupamiento)
        {
            return tipoAgrupamiento switch
            {
                PeriodTime.Day => timeDeliveryAndSecurityInDays,
                PeriodTime.Week => (timeDeliveryAndSecurityInDays / 7),
                PeriodTime.Month => (timeDeliveryAndSecurityInDays / 30.436875),
                PeriodTime.Year => (timeDeliveryAndSecurityInDays / 365.2425),
                _ => timeDeliveryAndSecurityInDays,
            };
        }
    }
}
