/*
 * Builds a WPF chart of the ten leading products for one business year, optionally set against a
 * second year. One measure is drawn as columns on the first Y axis and a contrasting measure as
 * lines on the second. UpdateDataGraph must run first: it stores both filters and, on a worker
 * thread, folds each bag of document movements into per-product totals kept in two lists.
 * UpdateMaskGraph then reads those lists and filters, picks measures, axis formats and titles,
 * ranks each year's top ten and fills a displayed series collection and an export one.
 * GetTablePdfForExport turns the export collection into a PDF table, and clicking a point opens
 * that product's documents for the point's year.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using iTextSharp.text;
using iTextSharp.text.pdf;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Interfaces;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Documents.DocumentsOfProduct;

namespace Tablero_Comercial.UI.Dashboard.SalesandTops.Graphics
{
    /// <summary>
    /// The fields PrimaryFilter, CompareFilter, both processed lists, ModePresentation and
    /// CalculateForm are written by the two update methods and read later by the click handler and
    /// the PDF export. Those readers therefore see whatever the most recent updates left behind.
    /// </summary>
    internal class GraphTopProduct_ContrastAmountsUnits_ComparativeExercise_ViewModel : ViewModelBase, IGraphLoadAndExportExternal<CartesianChart, GraphTopProduct_ContrastAmountsUnits_ComparativeExercise_View>
    {
        /// <summary>
        /// Color de relleno o de borde
        /// </summary>
        readonly Dictionary<string, Color> ColorsStroke;
        /// <summary>
        /// ModePresentation and CalculateForm are set by UpdateMaskGraph and later read by
        /// GetTablePdfForExport to pick the table headers and cell formats. Before the first
        /// UpdateMaskGraph they hold their enum defaults.
        /// </summary>
        private ModePresentation ModePresentation;
        private CalculateFormTop CalculateForm;
        /// <summary>
        /// Copied from PrimaryFilter in UpdateMaskGraph. When true, every sales value shown in
        /// series and table is SalesAmount minus Discount, for both years.
        /// </summary>
        public bool IsIncludeDiscount { get; set; }
        /// <summary>
        /// Supplies the chart read by GetChart and GetTablePdfForExport. GetChart returns null
        /// while this is unset.
        /// </summary>
        public GraphTopProduct_ContrastAmountsUnits_ComparativeExercise_View ViewTeam { get; set; }
        /// <summary>
        /// Label format for the column axis (axis 0). It starts as currency with PriceDecimals, and
        /// UpdateMaskGraph replaces it per measure, for example with "P" when margins are drawn as
        /// columns.
        /// </summary>
        private Func<double, string> _FormatterAxisY_Columns = value => value.ToString($"C{RuntimeEnvironment.PriceDecimals}");
        public Func<double, string> FormatterAxisY_Columns
        {
            get { return _FormatterAxisY_Columns; }
            set
            {
                _FormatterAxisY_Columns = value;
                OnPropertyChanged(nameof(FormatterAxisY_Columns));
            }
        }


        /// <summary>
        /// Label format for the line axis (axis 1). It starts as a plain number with UnitsDecimals
        /// and is replaced by UpdateMaskGraph according to the measure the lines show.
        /// </summary>
        private Func<double, string> _FormatterAxisY_Lines = value => value.ToString($"N{RuntimeEnvironment.UnitsDecimals}");
        public Func<double, string> FormatterAxisY_Lines
        {
            get { return _FormatterAxisY_Lines; }
            set
            {
                _FormatterAxisY_Lines = value;
                OnPropertyChanged(nameof(FormatterAxisY_Lines));
            }
        }

        private string _titleAxisY_Lines = string.Empty;
        public string TitleAxisY_Lines
        {
            get { return _titleAxisY_Lines; }
            set
            {
                _titleAxisY_Lines = value;
                OnPropertyChanged(nameof(TitleAxisY_Lines));
            }
        }

        private string _titleAxisY_Columns = string.Empty;
        public string TitleAxisY_Columns
        {
            get { return _titleAxisY_Columns; }
            set
            {
                _titleAxisY_Columns = value;
                OnPropertyChanged(nameof(TitleAxisY_Columns));
            }
        }

        /// <summary>
        /// UpdateMaskGraph sets this to red when any ranked value of either year is negative, and
        /// back to black otherwise.
        /// </summary>
        private Brush _Foreground_Y = Brushes.Black;

        public Brush Foreground_Y
        {
            get { return _Foreground_Y; }
            set
            {
                _Foreground_Y = value;
                OnPropertyChanged(nameof(Foreground_Y));
            }
        }

        private string _titleGraph = string.Empty;
        public string TitleGraph
        {
            get { return _titleGraph; }
            set
            {
                _titleGraph = value;
                OnPropertyChanged(nameof(TitleGraph));
            }
        }

        /// <summary>
        /// Collection bound to the displayed chart. UpdateMaskGraph creates it only once and
        /// afterwards clears and refills the same instance, so the view keeps the object it is
        /// bound to.
        /// </summary>
        private SeriesCollection _seriesCollectionView;

        public SeriesCollection SeriesCollectionView
        {
            get { return _seriesCollectionView; }
            set
            {
                _seriesCollectionView = value;
                OnPropertyChanged(nameof(SeriesCollectionView));
            }
        }

        /// <summary>
        /// Rebuilt as a new collection on each UpdateMaskGraph. It holds the same series in the
        /// same order: primary column, comparison column if any, primary line, comparison line if
        /// any. GetTablePdfForExport picks series by those positions.
        /// </summary>
        public SeriesCollection SeriesCollectionExport { get; set; }

        /// <summary>
        /// Together with IsIndeterminate, ValueProgress and DescriptionLabelProgress this drives a
        /// progress indicator. Each update method shows it while working and hides and resets it
        /// when done.
        /// </summary>
        private Visibility _VisibilityProgress = Visibility.Collapsed;
        public Visibility VisibilityProgress
        {
            get { return _VisibilityProgress; }
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged(nameof(VisibilityProgress));
            }
        }

        private bool _IsIndeterminate;

        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged(nameof(IsIndeterminate));
            }
        }

        /// <summary>
        /// Holds a fraction from 0 to 1 rounded to two decimals by SetValueProgress, not a
        /// percentage.
        /// </summary>
        private double _ValueProgress = 0;

        public double ValueProgress
        {
            get { return _ValueProgress; }
            set
            {
                _ValueProgress = value;
                OnPropertyChanged(nameof(ValueProgress));
            }
        }

        private string _DescriptionLabelProgress = string.Empty;

        public string DescriptionLabelProgress
        {
            get { return _DescriptionLabelProgress; }
            set
            {
                _DescriptionLabelProgress = value;
                OnPropertyChanged(nameof(DescriptionLabelProgress));
            }
        }

        /// <summary>
        /// Receives the clicked chart point; it is enabled only when the Graph authorization flag
        /// is set.
        /// </summary>
        public ICommand OnDataClickCommand { get; protected set; }


        /// <summary>
        /// PrimaryFilter starts as an empty FilterReport, so its dates can be read before the first
        /// update. A null CompareFilter means no comparison year, which each branch below checks.
        /// </summary>
        FilterReport PrimaryFilter = new FilterReport();
        FilterReport CompareFilter;

        /// <summary>
        /// Per-product totals produced by ProcessingData and replaced on each UpdateDataGraph.
        /// ProcessingData sets a list to null when its filter or bag is null, so readers use
        /// null-conditional access.
        /// </summary>
        List<Product> ListOfProcessedDataPrimary = new List<Product>();
        List<Product> ListOfProcessedDataCompare = new List<Product>();

        public GraphTopProduct_ContrastAmountsUnits_ComparativeExercise_ViewModel()
        {
            // Two colors per year: a darker one for columns and a lighter one for lines.
            ColorsStroke = new Dictionary<string, Color>
            {
                { "EJ1_Column", (Color)ColorConverter.ConvertFromString("#542A82") },
                { "EJ1_Line", (Color)ColorConverter.ConvertFromString("#9C4DF0") },

                { "EJ2_Column", (Color)ColorConverter.ConvertFromString("#0540f2") },
                { "EJ2_Line", (Color)ColorConverter.ConvertFromString("#53C0DB") },
            };
            OnDataClickCommand = new RelayCommand<ChartPoint>(ExecuteOnDataClickCommand, CanOnDataClickCommand);
        }
        /// <summary>
        /// A missing authorization section or a null Graph flag yields false, which keeps point
        /// clicks disabled.
        /// </summary>
        bool CanOnDataClickCommand(ChartPoint obj) => Authorization.A_Dash_SalesAndTops?.Graph ?? false;
        /// <summary>
        /// The point's instance is a Product whose Date was set by UpdateMaskGraph to the
        /// InitialDate of the year it was ranked in, and that year selects which filter to reuse.
        /// </summary>
        void ExecuteOnDataClickCommand(ChartPoint chartPoint)
        {
            FilterReport filter;
            var itemPoint = chartPoint.Instance as Product;

            // The point's year is checked against the primary filter first. If both filters start
            // in the same year, every click uses the primary filter, and a point matching neither
            // year does nothing.
            if (CompareFilter != null)
            {
                if (itemPoint.Date.Year == PrimaryFilter.InitialDate.Year)
                {
                    filter = (FilterReport)PrimaryFilter.Clone();
                }
                else if (itemPoint.Date.Year == CompareFilter.InitialDate.Year)
                {
                    filter = (FilterReport)CompareFilter.Clone();
                }
                else
                {
                    return;
                }
            }
            else
            {
                filter = (FilterReport)PrimaryFilter.Clone();
            }
            // The product id and report type are written on the object Clone returned, narrowing
            // that filter to the clicked product's document report.
            filter.IdProduct = itemPoint.Id;
            filter.TypeReportValue = TypeReport.DocumentProduct;

            // The first open window of type Main.MainView becomes the dialog's owner. It stays
            // null if no such window is open.
            var viewMainView = default(Window);
            foreach (var itemWindow in Application.Current.Windows)
            {
                if (itemWindow is Main.MainView)
                {
                    viewMainView = (Window)itemWindow;
                    break;
                }

            }
            // The Excel authorization flag is passed along with the narrowed filter. ShowDialog
            // blocks here until the document window closes.
            var newDoc = new DocumentsOfProductView(viewMainView, Authorization.A_Dash_SalesAndTops.Excel, filter);
            newDoc.ShowDialog();
        }

        /// <summary>
        /// Folds one bag into per-product totals and keeps the union of four top-ten rankings. A
        /// null filter or bag returns a null list and leaves count unchanged, which is how an
        /// absent comparison year is skipped. count is a progress counter shared across calls, and
        /// maxCount is the total for both bags.
        /// </summary>
        void ProcessingData(FilterReport filter, ConcurrentBag<DocumentMovent> Bag, out List<Product> ListOfProcessed, CancellationTokenSource tokenSource, ref int count, int maxCount)
        {
            if (filter == null || Bag == null)
            {
                ListOfProcessed = null;
                return;
            }
            if (!IsIndeterminate)
            {
                IsIndeterminate = true;
            }

            // Works on a local copy because a ref parameter cannot be captured by the lambdas
            // below. The copy is written back at the end.
            var countProgres = count;


            var useMovementRecordsProcessor = new UseMovementRecordsProcessor();

            // A new bag is built from Bag's items for the query. The degree of parallelism of one
            // runs the Select for one item at a time. Cancelling the token throws
            // OperationCanceledException out of this method, and UpdateDataGraph catches it.
            // Without a tokenSource, a fresh token that nothing cancels is used.
            var result = new ConcurrentBag<DocumentMovent>(Bag)?
                .AsParallel()
                .WithDegreeOfParallelism(1)
                .WithCancellation(tokenSource?.Token ?? new CancellationTokenSource().Token)
                .Select(item =>
                {
                    // Each movement is cloned before its currency adjustment, and the adjusted
                    // object is transformed in summarized form by product. Results that come back
                    // null are dropped, and the rest are grouped by IdProduct.
                    var aux = (DocumentMovent)item.Clone();
                    aux?.AjustInCurrencyIfRequire();
                    return useMovementRecordsProcessor.TransformItemByWay(filter ?? new FilterReport { ModelDocument = "3,4,5,6" }, aux, ModeReportGeneration.summarized, ByWay.Product);
                })
                .Where(item => item != null)
                .GroupBy(itemSingle => itemSingle.IdProduct)?
                .ToList();

            // Once at least one product group exists, the bar switches from indeterminate to
            // showing the ValueProgress fraction.
            if (IsIndeterminate && result != null && result.Any())
            {
                IsIndeterminate = false;
            }
            // Each group is folded into five running sums, and the sums become one Product.
            var ResultEnd = result?.Select(itemGroup =>
            {
                var processed = itemGroup.Aggregate(new
                {
                    UnitsHidden = 0d,
                    SalesAmountHidden = 0d,
                    DiscountHidden = 0d,
                    AmountCostHidden = 0d,
                    UtilityHidden = 0d
                }, (acc, x) =>
                {
                    // Progress advances once per grouped item, so rows transformed to null are
                    // never counted. With 500 rows in the bags and 100 dropped, the bar ends near
                    // 0.8. Dispatcher.Invoke makes the worker wait for the UI thread at Render
                    // priority on every item.
                    countProgres++;
                    System.Windows.Application.Current.Dispatcher.Invoke(async () =>
                    {
                        await SetValueProgress(countProgres, maxCount);
                    }, System.Windows.Threading.DispatcherPriority.Render);
                    return new
                    {
                        UnitsHidden = acc.UnitsHidden + x.UnitsHidden,
                        SalesAmountHidden = acc.SalesAmountHidden + x.SalesAmountHidden,
                        DiscountHidden = acc.DiscountHidden + x.DiscountHidden,
                        AmountCostHidden = acc.AmountCostHidden + x.AmountCostHidden,
                        UtilityHidden = acc.UtilityHidden + x.UtilityHidden,
                    };
                });
                // Margin is Utility divided by sales net of discount, or 0 when that net is zero.
                // For example, sales 1000, discount 200 and utility 160 give 160 / 800 = 0.2.
                // Discount is subtracted here whatever IsIncludeDiscount says.
                var auxMargin = (processed.SalesAmountHidden - processed.DiscountHidden) != 0 ? processed.UtilityHidden / (processed.SalesAmountHidden - processed.DiscountHidden) : 0;
                // Code and Name come from the group's first movement.
                return new Product
                {
                    Id = itemGroup.Key,
                    Code = itemGroup.FirstOrDefault()?.CodeProduct,
                    Name = itemGroup.FirstOrDefault()?.NameProduct,
                    Units = processed.UnitsHidden,
                    SalesAmount = processed.SalesAmountHidden,
                    Discount = processed.DiscountHidden,
                    AmountCost = processed.AmountCostHidden,
                    Utility = processed.UtilityHidden,
                    Margin = auxMargin
                };
            })?.ToList();
            // Four top-ten lists are taken, by sales, profit, margin and units, and merged, so
            // that any later ranking choice can still find its top ten here without reprocessing.
            // They rank on the totals set just above: SalesAmount, Utility, Margin and Units.
            var FirstDefinition = ResultEnd?.OrderByDescending(x => x.SalesAmount).Take(10);
            var SecondDefinition = ResultEnd?.OrderByDescending(x => x.Utility).Take(10);
            var ThreeDefinition = ResultEnd?.OrderByDescending(x => x.Margin).Take(10);
            var FourDefinition = ResultEnd?.OrderByDescending(x => x.Units).Take(10) as IEnumerable<Product>;


            // At most 40 entries are concatenated. A product that ranks in several lists appears
            // as the same instance each time, and Distinct keeps one, so a product leading in both
            // sales and units is listed once.
            ListOfProcessed = FirstDefinition?.Concat(SecondDefinition)?.Concat(ThreeDefinition)?.Concat(FourDefinition)?.Distinct()?.ToList() ?? new List<Product>(); ;
            // Written back so the next call continues counting. With 300 primary and 200
            // comparison items, the comparison year starts at 301 of 500.
            count = countProgres;
        }

        /// <summary>
        /// Stores the filters before any processing, so UpdateMaskGraph and the click handler use
        /// them even if processing fails. When the comparison arguments are omitted, CompareFilter
        /// is null and ProcessingData leaves the comparison list null.
        /// </summary>
        internal async Task UpdateDataGraph(CancellationTokenSource tokenSource, FilterReport PrimaryFilter, ConcurrentBag<DocumentMovent> primaryBag, FilterReport CompareFilter = null, ConcurrentBag<DocumentMovent> compareBag = null)
        {
            //Lógica en secundario
            this.PrimaryFilter = PrimaryFilter;
            this.CompareFilter = CompareFilter;


            // The indicator is shown before the worker starts and stays indeterminate until
            // ProcessingData finds product groups.
            ValueProgress = 0;
            if (!IsIndeterminate)
            {
                IsIndeterminate = true;
            }
            VisibilityProgress = Visibility.Visible;
            DescriptionLabelProgress = "Procesando Datos";
            // Any failure, including cancellation, is swallowed inside the task. The lists are
            // then emptied, so no data from a previous query is drawn, and the progress UI is
            // still reset below.
            await Task.Run(() =>
            {
                var count = 0;
                // maxCount is the sum of both bag sizes, so one bar spans both years. For example,
                // 300 primary and 200 comparison movements give 500.
                var maxCount = 0;
                maxCount += primaryBag?.Count ?? 0;
                maxCount += compareBag?.Count ?? 0;

                try
                {
                    // The primary year is processed first and the comparison year second, sharing
                    // count. The out arguments write the fields directly from the worker thread.
                    ProcessingData(PrimaryFilter, primaryBag, out ListOfProcessedDataPrimary, tokenSource, ref count, maxCount);
                    ProcessingData(CompareFilter, compareBag, out ListOfProcessedDataCompare, tokenSource, ref count, maxCount);
                }
                catch (Exception)
                {
                    ListOfProcessedDataPrimary = new List<Product>();
                    ListOfProcessedDataCompare = new List<Product>();
                    return;
                }
            });
            // Runs once the worker has finished, whether it succeeded or the exception path
            // emptied the lists.
            VisibilityProgress = Visibility.Collapsed;
            IsIndeterminate = false;
            ValueProgress = 0;
            DescriptionLabelProgress = "";
        }




        /// <summary>
        /// Reads the lists left by the last UpdateDataGraph. ComplementTitleEntity goes into the
        /// title. Mode chooses which measure is drawn as columns, and calculateForm.EnumItem, cast
        /// to CalculateFormTop, chooses the contrasting measure.
        /// </summary>
        internal async Task UpdateMaskGraph(string ComplementTitleEntity, ModePresentation Mode, ItemComboEnum calculateForm)
        {
            ValueProgress = 0;
            IsIndeterminate = true;
            VisibilityProgress = Visibility.Visible;
            DescriptionLabelProgress = "Actualizando definición de series";


            // The discount setting comes from the primary filter only and applies to both years.
            IsIncludeDiscount = PrimaryFilter?.IsItIncludeDiscounts ?? false;
            if (SeriesCollectionView is null)
            {
                // Created only when null; later calls clear the existing bound instance instead.
                SeriesCollectionView = new SeriesCollection();
            }
            else
            {
                SeriesCollectionView.Clear();
            }

            // The export collection is always a new instance, so series from a previous call are
            // not carried into the PDF.
            SeriesCollectionExport = new SeriesCollection();
            ModePresentation = Mode;
            CalculateForm = (CalculateFormTop)calculateForm.EnumItem;
            // keySelectorOrder ranks products, and each mapper turns a Product into a point. The
            // "Clone" mappers are separate instances with the same definitions, one set for the
            // displayed series and one for the export series.
            Func<Product, double> keySelectorOrder = null;
            CartesianMapper<Product> mapperColumn = null;
            CartesianMapper<Product> mapperColumnClone = null;

            CartesianMapper<Product> mapperLine = null;
            CartesianMapper<Product> mapperLineClone = null;

            string titleColumnPrimary = "";
            string titleColumnCompare = "";

            string titleLinePrimary = "";
            string titleLineCompare = "";

            string formatPointColumn = "";
            string formatPointLine = "";
            await Task.Run(async () =>
            {
                // In Imports mode the columns show the measure picked by CalculateForm and the
                // lines always show units. In Units mode the columns show units and the lines show
                // the picked measure. In both modes the ranking follows the column measure.
                switch (Mode)
                {
                    case ModePresentation.Imports:
                        FormatterAxisY_Lines = value => value.ToString($"N{RuntimeEnvironment.UnitsDecimals}");
                        titleLinePrimary = $"Ejercicio {PrimaryFilter.InitialDate.Year} Unidades";

                        if (CompareFilter != null)
                            titleLineCompare = $"Ejercicio {CompareFilter.InitialDate.Year} Unidades";
                        TitleAxisY_Lines = "Unidades";
                        // In this label format, {1} is the product name and {0} the point value.
                        // With UnitsDecimals of 2, a point of 12.5 units shows the name followed
                        // by 12.50, with separators from the current culture.
                        formatPointLine = $"{{1}} {{0:N{RuntimeEnvironment.UnitsDecimals}}}";

                        // X is index + 1, so points sit at positions 1 to 10 in rank order. When
                        // comparing, the nth product of each year shares position n, even if they
                        // are different products.
                        mapperLine = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.Units);
                        mapperLineClone = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.Units);
                        switch (CalculateForm)
                        {
                            case CalculateFormTop.Import:
                                // Columnas ventas y líneas unidades
                                FormatterAxisY_Columns = value => value.ToString($"C{RuntimeEnvironment.PriceDecimals}");
                                titleColumnPrimary = $"Ejercicio {PrimaryFilter.InitialDate.Year} Ventas";
                                if (CompareFilter != null)
                                    titleColumnCompare = $"Ejercicio {CompareFilter.InitialDate.Year} Ventas";
                                TitleAxisY_Columns = "Ventas";
                                // Ranking uses gross SalesAmount, while with discounts included
                                // the columns plot SalesAmount minus Discount. The column order
                                // follows the gross figure.
                                keySelectorOrder = item => item.SalesAmount;
                                formatPointColumn = $"{{1}} {{0:C{RuntimeEnvironment.PriceDecimals}}}";

                                if (IsIncludeDiscount)
                                {
                                    mapperColumn = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.SalesAmount - value.Discount);
                                    mapperColumnClone = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.SalesAmount - value.Discount);
                                }
                                else
                                {
                                    mapperColumn = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.SalesAmount);
                                    mapperColumnClone = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.SalesAmount);
                                }

                                break;
                            case CalculateFormTop.Utility:
                                // Columnas utilidad y líneas unidades
                                FormatterAxisY_Columns = value => value.ToString($"C{RuntimeEnvironment.CostDecimals}");
                                titleColumnPrimary = $"Ejercicio {PrimaryFilter.InitialDate.Year} Utilidad";
                                if (CompareFilter != null)
                                    titleColumnCompare = $"Ejercicio {CompareFilter.InitialDate.Year} Utilidad";
                                TitleAxisY_Columns = "Utilidad";
                                keySelectorOrder = item => item.Utility;
                                formatPointColumn = $"{{1}} {{0:C{RuntimeEnvironment.CostDecimals}}}";
                                mapperColumn = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.Utility);
                                mapperColumnClone = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.Utility);
                                break;
                            case CalculateFormTop.Margin:
                                // "P" shows a fraction as a percentage, so a margin of 0.2 appears
                                // as about 20 %.
                                FormatterAxisY_Columns = value => value.ToString("P");
                                titleColumnPrimary = $"Ejercicio {PrimaryFilter.InitialDate.Year} Margen";
                                if (CompareFilter != null)
                                    titleColumnCompare = $"Ejercicio {CompareFilter.InitialDate.Year} Margen";
                                TitleAxisY_Columns = "Margen";
                                keySelectorOrder = item => item.Margin;
                                formatPointColumn = "{1} {0:P}";
                                mapperColumn = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.Margin);
                                mapperColumnClone = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.Margin);
                                break;
                        }
                        break;
                    case ModePresentation.Units:
                        //Columnas unidades y líneas algo
                        FormatterAxisY_Columns = value => value.ToString($"N{RuntimeEnvironment.UnitsDecimals}");
                        titleColumnPrimary = $"Ejercicio {PrimaryFilter.InitialDate.Year} Unidades";
                        if (CompareFilter != null)
                            titleColumnCompare = $"Ejercicio {CompareFilter.InitialDate.Year} Unidades";
                        TitleAxisY_Columns = "Unidades";
                        keySelectorOrder = item => item.Units;
                        formatPointColumn = $"{{1}} {{0:N{RuntimeEnvironment.UnitsDecimals}}}";
                        mapperColumn = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.Units);
                        mapperColumnClone = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.Units);
                        switch (CalculateForm)
                        {
                            case CalculateFormTop.Import:
                                // Por Venta
                                FormatterAxisY_Lines = value => value.ToString($"C{RuntimeEnvironment.PriceDecimals}");
                                titleLinePrimary = $"Ejercicio {PrimaryFilter.InitialDate.Year} Ventas";
                                if (CompareFilter != null)
                                    titleLineCompare = $"Ejercicio {CompareFilter.InitialDate.Year} Ventas";
                                TitleAxisY_Lines = "Ventas";
                                formatPointLine = $"{{1}} {{0:C{RuntimeEnvironment.PriceDecimals}}}";
                                if (IsIncludeDiscount)
                                {
                                    mapperLine = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.SalesAmount - value.Discount);
                                    mapperLineClone = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.SalesAmount - value.Discount);
                                }
                                else
                                {
                                    mapperLine = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.SalesAmount);
                                    mapperLineClone = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.SalesAmount);
                                }
                                break;
                            case CalculateFormTop.Utility:
                                // Por Utilidad
                                FormatterAxisY_Lines = value => value.ToString($"C{RuntimeEnvironment.CostDecimals}");
                                titleLinePrimary = $"Ejercicio {PrimaryFilter.InitialDate.Year} Utilidad";
                                if (CompareFilter != null)
                                    titleLineCompare = $"Ejercicio {CompareFilter.InitialDate.Year} Utilidad";
                                TitleAxisY_Lines = "Utilidad";
                                formatPointLine = $"{{1}} {{0:C{RuntimeEnvironment.CostDecimals}}}";
                                mapperLine = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.Utility);
                                mapperLineClone = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.Utility);
                                break;
                            case CalculateFormTop.Margin:
                                // Por Margen
                                FormatterAxisY_Lines = value => value.ToString("P");
                                titleLinePrimary = $"Ejercicio {PrimaryFilter.InitialDate.Year} Margen";
                                if (CompareFilter != null)
                                    titleLineCompare = $"Ejercicio {CompareFilter.InitialDate.Year} Margen";
                                TitleAxisY_Lines = "Margen";
                                formatPointLine =  "{1} {0:P}";
                                mapperLine = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.Margin);
                                mapperLineClone = Mappers.Xy<Product>().X((value, index) => index + 1).Y((value, index) => value.Margin);
                                break;
                        }
                        break;
                }




                // Set when any ranked value of either year is below zero. Only the ranking key is
                // checked, not the line measure.
                var EvaluateNegative = false;
                // The Select writes the year's InitialDate into each Product's Date. Because the
                // query is lazy, this runs again on every enumeration and only for the ten taken.
                // That Date later feeds the click handler's year match and the PDF period column.
                var listValuesPrimary = ListOfProcessedDataPrimary?
                        .OrderByDescending(keySelectorOrder)
                        .Select(x =>
                        {
                            x.Date = PrimaryFilter.InitialDate;
                            return x;
                        })
                        .Take(10)
                ?? new List<Product>();
                // ToList enumerates the ranked query so each of the ten values can be tested.
                listValuesPrimary?.ToList()?.ForEach(x => EvaluateNegative |= keySelectorOrder(x) < 0);

                // Comparison products get a Date only when CompareFilter is set. With no
                // comparison data the list is empty.
                var listValuesCompare = ListOfProcessedDataCompare?
                        .OrderByDescending(keySelectorOrder)
                        .Select(x =>
                        {
                            if (CompareFilter != null)
                            {
                                x.Date = CompareFilter.InitialDate;
                            }
                            return x;
                        })
                        .Take(10)
                ?? new List<Product>();
                listValuesCompare?.ToList()?.ForEach(x => EvaluateNegative |= keySelectorOrder(x) < 0);
                if (EvaluateNegative)
                {
                    Foreground_Y = Brushes.Red;
                }
                else
                {
                    Foreground_Y = Brushes.Black;
                }


                // Only the primary filter's months appear in the title; the comparison filter
                // contributes just its year. A range within one month names that month once, and
                // otherwise the title reads from the first month to the last. Month names follow
                // the current culture, and the entity text is trimmed and uppercased.
                if (CompareFilter != null)
                {
                    TitleGraph = (PrimaryFilter.InitialDate.Month == PrimaryFilter.FinalDate.Month)
                        ? $"TOP 10 DE {ComplementTitleEntity.Trim().ToUpper()} DE {PrimaryFilter.InitialDate:MMMM}".ToUpper() + $" DE " + $"{PrimaryFilter.InitialDate:yyyy} y {CompareFilter.InitialDate:yyyy}"
                        : $"TOP 10 DE {ComplementTitleEntity.Trim().ToUpper()} DE {PrimaryFilter.InitialDate:MMMM}".ToUpper() + $" A " + $"{PrimaryFilter.FinalDate:MMMM}".ToUpper() + $" DE " + $"{PrimaryFilter.InitialDate:yyyy} y {CompareFilter.InitialDate:yyyy}";
                }
                else
                {
                    TitleGraph = (PrimaryFilter.InitialDate.Month == PrimaryFilter.FinalDate.Month)
                        ? $"TOP 10 DE {ComplementTitleEntity.Trim().ToUpper()} DE " + $"{PrimaryFilter.InitialDate:MMMM}".ToUpper() + $" DE " + $"{PrimaryFilter.InitialDate:yyyy}"
                        : $"TOP 10 DE {ComplementTitleEntity.Trim().ToUpper()} DE " + $"{PrimaryFilter.InitialDate:MMMM}".ToUpper() + $" A " + $"{PrimaryFilter.FinalDate:MMMM}".ToUpper() + $" DE " + $"{PrimaryFilter.InitialDate:yyyy}";
                }

                // The series are built and added on the UI thread at Background priority. Awaiting
                // that work makes this method finish only after the chart collections are filled.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // Each color becomes a new brush, or black when its key is missing.
                    var EJ1_Column = ColorsStroke.TryGetValue("EJ1_Column", out Color Result_EJ1_Column) ? new SolidColorBrush(Result_EJ1_Column) : Brushes.Black;
                    var EJ1_Line = ColorsStroke.TryGetValue("EJ1_Line", out Color Result_EJ1_Line) ? new SolidColorBrush(Result_EJ1_Line) : Brushes.Black;
                    var EJ2_Column = ColorsStroke.TryGetValue("EJ2_Column", out Color Result_EJ2_Column) ? new SolidColorBrush(Result_EJ2_Column) : Brushes.Black;
                    var EJ2_Line = ColorsStroke.TryGetValue("EJ2_Line", out Color Result_EJ2_Line) ? new SolidColorBrush(Result_EJ2_Line) : Brushes.Black;


                    // ScalesYAt 0 puts the columns on the first Y axis, which uses
                    // FormatterAxisY_Columns. Values enumerates the lazy ranked query again,
                    // rewriting each Date.
                    SeriesCollectionView.Add(new ColumnSeries(mapperColumn)
                    {
                        Title = titleColumnPrimary,
                        LabelPoint = point => string.Format(formatPointColumn, point.Y, ((Product)point.Instance).Name),
                        Values = new ChartValues<Product>(listValuesPrimary),
                        Fill = EJ1_Column,
                        ScalesYAt = 0,
                        MaxColumnWidth = 100
                    });


                    // Mirrors the displayed series but uses the separate clone mapper, over the
                    // same ranked products.
                    SeriesCollectionExport.Add(new ColumnSeries(mapperColumnClone)
                    {
                        Title = titleColumnPrimary,
                        LabelPoint = point => string.Format(formatPointColumn, point.Y, ((Product)point.Instance).Name),

                        Values = new ChartValues<Product>(listValuesPrimary),
                        Fill = EJ1_Column,
                        ScalesYAt = 0,
                        MaxColumnWidth = 100
                    });

                    // Comparison series are added only when a comparison filter exists, and use
                    // the EJ2 colors.
                    if (CompareFilter != null)
                    {
                        SeriesCollectionView.Add(new ColumnSeries(mapperColumn)
                        {
                            Title = titleColumnCompare,
                            LabelPoint = point => string.Format(formatPointColumn, point.Y, ((Product)point.Instance).Name),

                            Values = new ChartValues<Product>(listValuesCompare),
                            Fill = EJ2_Column,
                            ScalesYAt = 0,
                            MaxColumnWidth = 100
                        });
                        SeriesCollectionExport.Add(new ColumnSeries(mapperColumnClone)
                        {
                            Title = titleColumnCompare,
                            LabelPoint = point => string.Format(formatPointColumn, point.Y, ((Product)point.Instance).Name),

                            Values = new ChartValues<Product>(listValuesCompare),
                            Fill = EJ2_Column,
                            ScalesYAt = 0,
                            MaxColumnWidth = 100
                        });
                    }


                    // ScalesYAt 1 puts the lines on the second Y axis. The transparent fill leaves
                    // only the stroke and point markers visible.
                    SeriesCollectionView.Add(new LineSeries(mapperLine)
                    {
                        Title = titleLinePrimary,
                        LabelPoint = point => string.Format(formatPointLine, point.Y, ((Product)point.Instance).Name),
                        Values = new ChartValues<Product>(listValuesPrimary),
                        Fill = Brushes.Transparent,
                        Stroke = EJ1_Line,
                        PointForeground = EJ1_Line,
                        StrokeThickness = 3,
                        LineSmoothness = 0.1,
                        PointGeometrySize = 14,
                        ScalesYAt = 1,
                    });
                    // Export copy of the primary line, added after the column series to keep the
                    // order the PDF export expects.
                    SeriesCollectionExport.Add(new LineSeries(mapperLineClone)
                    {
                        Title = titleLinePrimary,
                        LabelPoint = point => string.Format(formatPointLine, point.Y, ((Product)point.Instance).Name),

                        Values = new ChartValues<Product>(listValuesPrimary),
                        Fill = Brushes.Transparent,
                        Stroke = EJ1_Line,
                        PointForeground = EJ1_Line,
                        StrokeThickness = 3,
                        LineSmoothness = 0.1,
                        PointGeometrySize = 14,
                        ScalesYAt = 1,
                    });
                    // The comparison line comes last in both collections.
                    if (CompareFilter != null)
                    {
                        SeriesCollectionView.Add(new LineSeries(mapperLine)
                        {
                            Title = titleLineCompare,
                            LabelPoint = point => string.Format(formatPointLine, point.Y, ((Product)point.Instance).Name),

                            Values = new ChartValues<Product>(listValuesCompare),
                            Fill = Brushes.Transparent,
                            Stroke = EJ2_Line,
                            PointForeground = EJ2_Line,
                            StrokeThickness = 3,
                            LineSmoothness = 0.1,
                            PointGeometrySize = 14,
                            ScalesYAt = 1,
                        });
                        SeriesCollectionExport.Add(new LineSeries(mapperLineClone)
                        {
                            Title = titleLineCompare,
                            LabelPoint = point => string.Format(formatPointLine, point.Y, ((Product)point.Instance).Name),

                            Values = new ChartValues<Product>(listValuesCompare),
                            Fill = Brushes.Transparent,
                            Stroke = EJ2_Line,
                            PointForeground = EJ2_Line,
                            StrokeThickness = 3,
                            LineSmoothness = 0.1,
                            PointGeometrySize = 14,
                            ScalesYAt = 1,
                        });
                    }
                }, System.Windows.Threading.DispatcherPriority.Background);
            });

            // Runs after the dispatcher work has been awaited, so the indicator hides only once
            // the series are in place.
            VisibilityProgress = Visibility.Collapsed;
            IsIndeterminate = false;
            DescriptionLabelProgress = "";
        }
        /// <summary>
        /// Mirrors the chart built by the last UpdateMaskGraph, using its ModePresentation,
        /// CalculateForm, IsIncludeDiscount and export series. The fourth column holds the chart's
        /// column measure and the fifth holds the line measure.
        /// </summary>
        public async Task<PdfPTable> GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF)
        {
            var chart = ViewTeam.CartesianChartProducts;
            Func<Product, PdfPCell[]> funcParameter;
            Func<Product, string> selectorAndFormat;
            Func<Product, string> selectorAndFormatContrastOtherType;
            // Five widths, one per header, with the product name given the widest share.
            var widths = new[] { 1, 2, 4, 2, 2 };
            // Encabezados de la tabla
            string[] headers;
            // In Imports mode the fourth cell is the chosen measure and the fifth is always units.
            // Any other CalculateForm value falls to the sales layout through default.
            if (ModePresentation == ModePresentation.Imports)
            {
                switch (CalculateForm)
                {
                    case CalculateFormTop.Import:
                    default:
                        headers = new[] { $"Periodo", "Código", "Producto", "Venta", "Unidades" };
                        if (IsIncludeDiscount)
                        {
                            selectorAndFormat = entity => (entity.SalesAmount - entity.Discount).ToString($"C{RuntimeEnvironment.PriceDecimals}");
                        }
                        else
                        {
                            selectorAndFormat = entity => (entity.SalesAmount).ToString($"C{RuntimeEnvironment.PriceDecimals}");
                        }
                        break;
                    case CalculateFormTop.Utility:
                        headers = new[] { $"Periodo", "Código", "Producto", "Utilidad", "Unidades" };
                        selectorAndFormat = entity => (entity.Utility).ToString($"C{RuntimeEnvironment.CostDecimals}");
                        break;
                    case CalculateFormTop.Margin:
                        headers = new[] { $"Periodo", "Código", "Producto", "Margen", "Unidades" };
                        selectorAndFormat = entity => (entity.Margin).ToString($"P");
                        break;
                }
                selectorAndFormatContrastOtherType = (entity) => (entity.Units).ToString($"N{RuntimeEnvironment.UnitsDecimals}");
            }
            else
            {
                // In Units mode the fourth cell is units and the fifth is the chosen measure,
                // again defaulting to sales.
                switch (CalculateForm)
                {
                    case CalculateFormTop.Import:
                    default:
                        headers = new[] { $"Periodo", "Código", "Producto", "Unidades", "Venta", };
                        if (IsIncludeDiscount)
                        {
                            selectorAndFormatContrastOtherType = (entity) => (entity.SalesAmount - entity.Discount).ToString($"C{RuntimeEnvironment.PriceDecimals}");
                        }
                        else
                        {
                            selectorAndFormatContrastOtherType = (entity) => (entity.SalesAmount).ToString($"C{RuntimeEnvironment.PriceDecimals}");
                        }
                        break;
                    case CalculateFormTop.Utility:
                        headers = new[] { $"Periodo", "Código", "Producto", "Unidades", "Utilidad" };
                        selectorAndFormatContrastOtherType = (entity) => (entity.Utility).ToString($"C{RuntimeEnvironment.CostDecimals}");
                        break;
                    case CalculateFormTop.Margin:
                        headers = new[] { $"Periodo", "Código", "Producto", "Unidades", "Margen" };
                        selectorAndFormatContrastOtherType = (entity) => (entity.Margin).ToString($"P");
                        break;
                }

                selectorAndFormat = (entity) => (entity.Units).ToString($"N{RuntimeEnvironment.UnitsDecimals}");
            }


            // Builds one row of five cells per Product. The period comes from the Date written by
            // UpdateMaskGraph, so March 2024 prints as 03/2024. Text cells align left and numeric
            // cells align right.
            funcParameter = (param) =>
            {
                List<PdfPCell> pdfPCells = new List<PdfPCell>();
                var cell01 = new PdfPCell(new Phrase($"{param.Date:MM/yyyy}", ExportPDF.ContentTableFont))
                {
                    HorizontalAlignment = Element.ALIGN_LEFT,
                };
                pdfPCells.Add(cell01);
                var cell02 = new PdfPCell(new Phrase(param.Code, ExportPDF.ContentTableFont))
                {
                    HorizontalAlignment = Element.ALIGN_LEFT,
                };
                pdfPCells.Add(cell02);
                var cell03 = new PdfPCell(new Phrase(param.Name, ExportPDF.ContentTableFont))
                {
                    HorizontalAlignment = Element.ALIGN_LEFT,
                };
                pdfPCells.Add(cell03);
                var cell04 = new PdfPCell(new Phrase(selectorAndFormat(param), ExportPDF.ContentTableFont))
                {
                    HorizontalAlignment = Element.ALIGN_RIGHT,
                };
                pdfPCells.Add(cell04);
                var cell05 = new PdfPCell(new Phrase(selectorAndFormatContrastOtherType(param), ExportPDF.ContentTableFont))
                {
                    HorizontalAlignment = Element.ALIGN_RIGHT,
                };
                pdfPCells.Add(cell05);
                return pdfPCells.ToArray();
            };
            // Exactly two export series means no comparison (one column and one line), so only
            // index 0 is passed. Otherwise indexes 0 and 1 are both column series, per the order
            // in which UpdateMaskGraph adds them.
            if (SeriesCollectionExport.Count == 2)
            {
                return await Task.FromResult(ExportPDF.GenerateTableFromSeriesCollection<Product>(widths, headers, funcParameter, SeriesCollectionExport, 0, new int[] { 0 }));
            }
            else
            {
                return await Task.FromResult(ExportPDF.GenerateTableFromSeriesCollection<Product>(widths, headers, funcParameter, SeriesCollectionExport, 0, new int[] { 0, 1 }));
            }
        }


        /// <summary>
        /// Returns null while ViewTeam has not been assigned.
        /// </summary>
        public CartesianChart GetChart() => this.ViewTeam?.CartesianChartProducts ?? null;

        /// <summary>
        /// Stores CurrentCount / MaxValue rounded to two decimals, with midpoints rounded away from
        /// zero. For example, 37 / 500 = 0.074 gives 0.07, and 125 / 1000 = 0.125 gives 0.13. The
        /// value is assigned only when the rounded figure changes, so repeated calls with the same
        /// result raise no notification.
        /// </summary>
        protected Task SetValueProgress(double CurrentCount, double MaxValue)
        {
            var CalculateValue = Math.Round(CurrentCount / MaxValue, 2, MidpointRounding.AwayFromZero);
            if (ValueProgress != CalculateValue)
            {
                ValueProgress = CalculateValue;
            }
            return Task.CompletedTask;
        }
    }
}
