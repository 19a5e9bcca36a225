/*
 * Sums pending-balance documents into three collection totals for the period and exposes them as
 * bindable properties for a WPF column chart, along with LiveCharts point mapping and currency
 * label formatters. UpdateChart walks the document bag, reports progress through SetValueProgress
 * and publishes the totals on the UI dispatcher. GetChart and GetTablePdfForExport read those same
 * collections to build a standalone chart and a PDF table, so both need UpdateChart to have
 * finished first. Clicking a column runs OnDataClickCommand, which checks dashboard permissions
 * and the clicked series title before it opens a modal document list filtered by the constructor's
 * filter. The three series titles are shared keys between GetChart, CanInteraction and
 * ExecuteOnDataClickCommand.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.UI.Documents.CollectionDocuments;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Tablero_Comercial.UI.Dashboard.CollectionIndicators.Graphics
{
    internal class GraphCollectionOfThePeriodViewModel : ViewModelBase
    {
        #region Filter
        /// <summary>
        /// Only the filter-taking constructor sets this; it is passed unchanged to the document
        /// views opened on click. The parameterless constructor leaves it null.
        /// </summary>
        private readonly FilterCollectionIndicator Filter;
        #endregion Filter

        #region View ouput
        public ICommand OnDataClickCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the same chart formatting and progress defaults as the other constructor. It
        /// assigns neither Filter nor OnDataClickCommand, so an instance built this way has no
        /// click command.
        /// </summary>
        public GraphCollectionOfThePeriodViewModel() : base()
        {
            #region Title Graph
            _titleGraph = "Cobranza en el período";
            #endregion Title Graph

            #region CartesianMapper
            // Places each item at X = its position + 1 and Y = its Value; a two-item list plots at
            // X = 1 and X = 2. UpdateChart relies on this, using zero placeholders to put columns
            // at different X positions.
            _CartesianMapperItemSimpleDataGraph = Mappers.Xy<ItemSimpleDataGraph>()
                .X((value, index) => index + 1)
                .Y(value => value.Value);
            #endregion CartesianMapper

            #region Label in series
            // The point label is the item's Name, a space, then Y as currency with
            // RuntimeEnvironment.PriceDecimals decimals; with PriceDecimals 2, Y 1234.5 shows two
            // decimals in the current culture's currency form. The cast requires every plotted
            // value to be an ItemSimpleDataGraph.
            _labelPoint = point => ((ItemSimpleDataGraph)point.Instance).Name + " " + point.Y.ToString($"C{RuntimeEnvironment.PriceDecimals}");
            #endregion Label in series

            #region Label in axes Y
            _labelFormatterAxisY = value => value.ToString($"C{RuntimeEnvironment.PriceDecimals}");
            #endregion Label in axes Y

            #region ProgressBar
            _VisibilityProgress = Visibility.Collapsed;
            #endregion ProgressBar

            #region lock progress
            // Must exist before any UpdateChart call reaches SetValueProgress, which locks on it
            // to serialize the compare-and-set of ValueProgress.
            lockProgress = new object();
            #endregion lock progress
        }

        string _titleGraph;
        CartesianMapper<ItemSimpleDataGraph> _CartesianMapperItemSimpleDataGraph;
        Func<ChartPoint, string> _labelPoint;
        Func<double, string> _labelFormatterAxisY;
        Visibility _VisibilityProgress;
        // Lock para progress
        readonly object lockProgress;
        #endregion View ouput

        #region Constructor

        public GraphCollectionOfThePeriodViewModel(FilterCollectionIndicator filter) : base()
        {
            #region Title Graph
            _titleGraph = "Cobranza en el período";
            #endregion Title Graph

            #region CartesianMapper
            _CartesianMapperItemSimpleDataGraph = Mappers.Xy<ItemSimpleDataGraph>()
                .X((value, index) => index + 1)
                .Y(value => value.Value);
            #endregion CartesianMapper

            #region Label in series
            _labelPoint = point => ((ItemSimpleDataGraph)point.Instance).Name + " " + point.Y.ToString($"C{RuntimeEnvironment.PriceDecimals}");
            #endregion Label in series

            #region Label in axes Y
            _labelFormatterAxisY = value => value.ToString($"C{RuntimeEnvironment.PriceDecimals}");
            #endregion Label in axes Y

            #region ProgressBar
            _VisibilityProgress = Visibility.Collapsed;
            #endregion ProgressBar

            #region lock progress
            lockProgress = new object();
            #endregion lock progress

            System.Console.WriteLine("Filter: " + filter);

            Filter = filter;

            // CanInteraction gates execution, so the command runs only for authorized users who
            // click one of the three known series.
            OnDataClickCommand = new RelayCommand<ChartPoint>(ExecuteOnDataClickCommand, CanInteraction);
        }
        #endregion Constructor

        #region Properties
        public GraphCollectionOfThePeriodView GraphCollectionOfThePeriodView { private get;set; }

        /// <summary>
        /// True only while UpdateChart runs, and only that method changes it. It raises no
        /// PropertyChanged, so bindings do not see it change.
        /// </summary>
        public bool Isloading { get; private set; }

        public string TitleGraph
        {
            get => _titleGraph;
            set
            {
                _titleGraph = value;
                OnPropertyChanged();
            }
        }
        public CartesianMapper<ItemSimpleDataGraph> CartesianMapperItemSimpleDataGraph
        {
            get => _CartesianMapperItemSimpleDataGraph;
            set
            {
                _CartesianMapperItemSimpleDataGraph = value;
                OnPropertyChanged();
            }
        }
        public Func<ChartPoint, string> LabelPoint
        {
            get => _labelPoint;
            set
            {
                _labelPoint = value;
                OnPropertyChanged();
            }
        }
        public Func<double, string> LabelFormatterAxisY
        {
            get => _labelFormatterAxisY;
            set
            {
                _labelFormatterAxisY = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// UpdateChart fills this with two items: the recovered total at index 0 and a zero at
        /// index 1.
        /// </summary>
        private ChartValues<ItemSimpleDataGraph> _chartValuesRecovered;
        public ChartValues<ItemSimpleDataGraph> ChartValuesRecovered
        {
            get => _chartValuesRecovered;
            set
            {
                _chartValuesRecovered = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// UpdateChart fills this with two items: the outstanding total at index 0 and a zero at
        /// index 1.
        /// </summary>
        private ChartValues<ItemSimpleDataGraph> _chartValuesToBeCollected;
        public ChartValues<ItemSimpleDataGraph> ChartValuesToBeCollected
        {
            get => _chartValuesToBeCollected;
            set
            {
                _chartValuesToBeCollected = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// UpdateChart fills this with two items: a zero at index 0 and the previous-period
        /// payments at index 1. That layout places this column alone at X = 2.
        /// </summary>
        private ChartValues<ItemSimpleDataGraph> _chartValuesPrevious;
        public ChartValues<ItemSimpleDataGraph> ChartValuesPrevious
        {
            get => _chartValuesPrevious;
            set
            {
                _chartValuesPrevious = value;
                OnPropertyChanged();
            }
        }
        public Visibility VisibilityProgress
        {
            get => _VisibilityProgress;
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged();
            }
        }
        private bool _IsIndeterminate;
        public bool IsIndeterminate
        {
            get => _IsIndeterminate;
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Holds the fraction complete, from 0 to 1, as set by SetValueProgress; it is not a
        /// percentage.
        /// </summary>
        private double _ValueProgress;
        public double ValueProgress
        {
            get => _ValueProgress;
            set
            {
                _ValueProgress = value;
                OnPropertyChanged();
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Builds a separate chart from the current totals without touching the bound series. It
        /// throws if UpdateChart has not yet assigned the three collections, because Select on a
        /// null source throws.
        /// </summary>
        public CartesianChart GetChart()
        {
            var chart = new CartesianChart();
            chart.LegendLocation = LegendLocation.Top;
            //adding series will update and animate the chart automatically

            chart.Series = new SeriesCollection(Mappers.Xy<ItemSimpleDataGraph>()
                    .X((value, index) => index + 1)
                    .Y(value => value.Value)) {
                    // Both stacked series put their index-0 values at X = 1, so recovered and
                    // to-be-collected pile into one column whose height is the period total. Their
                    // index-1 zeros add nothing at X = 2, where the previous-periods column
                    // stands.
                    new StackedColumnSeries
                    {
                        // These exact title strings are compared in CanInteraction and
                        // ExecuteOnDataClickCommand, so changing one here disables or misroutes
                        // clicks.
                        Title = "Recuperado del período",
                        ColumnPadding = 10,
                        MaxColumnWidth = 100,
                        Fill = (Brush)new BrushConverter().ConvertFrom("#343A89"),
                        Values = new ChartValues<ItemSimpleDataGraph>(ChartValuesRecovered.Select(x => (ItemSimpleDataGraph) x.Clone()).ToList())
                    },
                    new StackedColumnSeries
                    {
                        Title = "A cobrar del período",
                        ColumnPadding = 10,
                        MaxColumnWidth = 100,
                        Fill = (Brush)new BrushConverter().ConvertFrom("#4CA8E1"),
                        Values = new ChartValues<ItemSimpleDataGraph>(ChartValuesToBeCollected.Select(x => (ItemSimpleDataGraph) x.Clone()).ToList())
                    },
                    new ColumnSeries
                    {
                        Title = "Recuperado durante el período de periodos anteriores",
                        ColumnPadding = 10,
                        MaxColumnWidth = 100,
                        Fill = (Brush)new BrushConverter().ConvertFrom("#41C1BA"),
                        Values = new ChartValues<ItemSimpleDataGraph>(ChartValuesPrevious.Select(x => (ItemSimpleDataGraph) x.Clone()).ToList())
                    }
                };

            chart.AxisX = new AxesCollection
            {
                    new Axis
                    {
                        Title = "Periodo",
                        FontSize = 13,
                        Foreground = System.Windows.Media.Brushes.Black,
                        ShowLabels = false,
                        Separator = new Separator {Step = 1}//force all labels to be shown - 
                                                                // if labels are stil hidden, the library will try optimizing redraw only to visible labels, 
                                                                // you can use either delegate sampling or stick to a fixed separator step.
                    }
                };
            chart.AxisY = new AxesCollection
            {
                    new Axis
                    {
                        // Y-axis ticks use the same currency format as the point labels.
                        Title = "Importe",
                        FontSize = 13,
                        Foreground = System.Windows.Media.Brushes.Black,
                        LabelFormatter = _labelFormatterAxisY
                    }
                };

            return chart;
        }

        /// <summary>
        /// Returns true only when the user has dashboard Access and Graph rights and obj is a
        /// ChartPoint from one of the three series. A null authorization object, a null parameter
        /// or any other series title yields false.
        /// </summary>
        private bool CanInteraction(object obj)
        {
            if (Authorization.A_Dash_CollectionIndicators?.Access == true)
            {
                if (Authorization.A_Dash_CollectionIndicators?.Graph == true && obj != null)
                {
                    if (obj is ChartPoint point)
                    {
                        return point.SeriesView.Title == "A cobrar del período"||
                            point.SeriesView.Title == "Recuperado durante el período de periodos anteriores" ||
                            point.SeriesView.Title == "Recuperado del período" ;
                    }
                }
            }
            return false;
        }

        private void ExecuteOnDataClickCommand(ChartPoint point)
        {
            // Dialogs are owned by the MainView window that RuntimeEnvironment supplies.
            Window OwnerWindow = RuntimeEnvironment.GetValidWindowForOwner<Main.MainView>();

            // Both current-period series open the same period document list, while the
            // previous-periods series opens its own view. Any other title shows nothing, and
            // CanInteraction already rejects such titles.
            if (point.SeriesView.Title == "A cobrar del período" || point.SeriesView.Title == "Recuperado del período")
            {
                // The Excel permission flag passes the user's export right to the dialog.
                // ShowDialog blocks until the dialog closes.
                PeriodDocumentsView view = new PeriodDocumentsView(OwnerWindow, Filter, Authorization.A_Dash_CollectionIndicators.Excel);
                view.ShowDialog();
            }
            else if (point.SeriesView.Title == "Recuperado durante el período de periodos anteriores")
            {
                PreviousDocumentsView view = new PreviousDocumentsView(OwnerWindow, Filter, Authorization.A_Dash_CollectionIndicators.Excel);
                view.ShowDialog();
            }
        }

        /// <summary>
        /// Builds a two-column Grupo/Importe table of the three totals through the export helper.
        /// It reads the collections by fixed index, so UpdateChart must have filled them first.
        /// </summary>
        public PdfPTable GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF)
        {
            // Gives the two columns equal relative widths.
            int[] widths = new int[] { 1, 1 };
            string[] headerTitles = new string[] { "Grupo", "Importe" };
            int horizontalAlignment = Element.ALIGN_CENTER;

            // The indices follow UpdateChart's layout: the period totals sit at index 0 and the
            // previous-period payments at index 1.
            List<ItemSimpleDataGraph> ListItems = new List<ItemSimpleDataGraph>() {
                new ItemSimpleDataGraph(){ Name="A Cobrar", Value = ChartValuesToBeCollected[0].Value},
                new ItemSimpleDataGraph(){ Name="Recuperado", Value = ChartValuesRecovered[0].Value},
                new ItemSimpleDataGraph(){ Name="Anteriores", Value = ChartValuesPrevious[1].Value},
            };

            Func<ItemSimpleDataGraph, PdfPCell[]> listDataContent = new Func<ItemSimpleDataGraph, PdfPCell[]>((param) =>
            {
                var cells = new List<PdfPCell>();
                // In iTextSharp's Element constants, 0 is left alignment for the group name and 2
                // is right alignment for the amount.
                var cell1 = new PdfPCell(new Phrase(param.Name, ExportPDF.ContentTableFont)) { HorizontalAlignment = 0 };
                cells.Add(cell1);
                var cell2 = new PdfPCell(new Phrase(param.Value.ToString($"C{RuntimeEnvironment.PriceDecimals}"), ExportPDF.ContentTableFont)) { HorizontalAlignment = 2 };
                cells.Add(cell2);

                return cells.ToArray();
            });
            return ExportPDF.GenerateTableFromListOfData(widths, headerTitles, listDataContent, ListItems, horizontalAlignment);
        }
        #endregion Methods

        #region Update StatusBalance

        /// <summary>
        /// Runs synchronously on the calling thread and returns an already-completed task, so
        /// exceptions, including the cancellation exception, come from the call itself rather than
        /// through the task. UI-bound properties change through Dispatcher.Invoke, which blocks a
        /// background caller until the UI thread applies them.
        /// </summary>
        public Task UpdateChart(ConcurrentBag<PendingBalanceDocument> bagOfStatusBalanceDocument, CancellationToken cancellationToken)
        {
            // Isloading and the requery hint bracket the work, and the finally block reverses
            // both.
            Isloading = true;
            CommandManager.InvalidateRequerySuggested();

            // Shows the bar in indeterminate mode; the next block switches it to determinate at 0
            // before counting starts.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ValueProgress = 0;
                IsIndeterminate = true;
                VisibilityProgress = Visibility.Visible;
            }, System.Windows.Threading.DispatcherPriority.DataBind);
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ValueProgress = 0;
                    IsIndeterminate = false;
                }, System.Windows.Threading.DispatcherPriority.DataBind);

                double recovered = 0;
                double toBeCollected = 0;
                double previous = 0;

                // An empty bag gives MaxValue 0. The loop then never calls SetValueProgress, so
                // there is no division by zero, and all three totals stay 0.
                int MaxValue = bagOfStatusBalanceDocument.Count();
                int CurrentCount = 0;
                foreach (PendingBalanceDocument document in bagOfStatusBalanceDocument)
                {
                    // Cancellation stops the loop early. The partial totals are still published
                    // below, and then the finally block throws TaskCanceledException.
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // Type 1 is a current-period document: TOTAL 1000 with Outstanding 300 adds
                    // 300 to toBeCollected and 700 to recovered.
                    if (document.Type == 1)
                    {
                        toBeCollected += document.Outstanding;
                        recovered += document.TOTAL - document.Outstanding;

                    }
                    else if (document.Type == 2)
                    {
                        // A type 2 document adds only its Payment, to the previous-periods total.
                        previous += document.Payment;
                    }
                    else
                    {
                        // Any other Type aborts the whole update, so no totals are published. The
                        // finally block still resets the progress UI.
                        throw new NotSupportedException("Lectura de la colección de elementos para cargar gráfica cobranza del periodo detecto un registro con un valor en uno de sus atributos no analizable");
                    }

                    CurrentCount++;
                    // Called once per document, but the UI updates only when the rounded fraction
                    // changes.
                    SetValueProgress(CurrentCount, MaxValue);
                }

                // Each series gets two points, so X = 1 holds the period column and X = 2 the
                // previous-periods column. Assigning new collections on the UI thread raises
                // PropertyChanged there.
                Application.Current.Dispatcher.Invoke(() => 
                                        ChartValuesRecovered = new ChartValues<ItemSimpleDataGraph> {
                                            new ItemSimpleDataGraph { Value = recovered },
                                            new ItemSimpleDataGraph { Value = 0 }
                                        }, System.Windows.Threading.DispatcherPriority.DataBind);
                Application.Current.Dispatcher.Invoke(() => 
                                            ChartValuesToBeCollected = new ChartValues<ItemSimpleDataGraph> {
                                                new ItemSimpleDataGraph { Value = toBeCollected },
                                                new ItemSimpleDataGraph { Value = 0 }
                                            }, System.Windows.Threading.DispatcherPriority.DataBind);
                Application.Current.Dispatcher.Invoke(() =>
                                        ChartValuesPrevious = new ChartValues<ItemSimpleDataGraph> {
                                            new ItemSimpleDataGraph { Value = 0 },
                                            new ItemSimpleDataGraph { Value = previous }
                                        }, System.Windows.Threading.DispatcherPriority.DataBind);
                return Task.CompletedTask;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the progress bar is always
                // hidden and reset.
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        //Pantalla de progreso
                        VisibilityProgress = Visibility.Collapsed;
                        IsIndeterminate = false;
                        ValueProgress = 0;
                    }, System.Windows.Threading.DispatcherPriority.DataBind);

                Isloading = false;
                CommandManager.InvalidateRequerySuggested();

                // Throwing here replaces any exception already propagating, such as a
                // NotSupportedException raised after cancellation was requested.
                if (cancellationToken.IsCancellationRequested)
                    throw new TaskCanceledException("Cancelación en procedimientos de calculo de gráfica cobranza del periodo");
            }
        }

        /// <summary>
        /// Publishes CurrentCount / MaxValue rounded to two decimals; 3 of 7 gives 0.428…, which
        /// becomes 0.43. The dispatch happens only when the rounded value changes, so even a large
        /// bag triggers only about a hundred UI calls.
        /// </summary>
        protected void SetValueProgress(double CurrentCount, double MaxValue)
        {
            double newVal;
            // The lock keeps the comparison and the Invoke together, so concurrent callers cannot
            // interleave. The Invoke runs while the lock is held.
            lock (lockProgress)
            {
                // AwayFromZero rounding turns 0.125 into 0.13 rather than the banker's-rounding
                // result of 0.12.
                newVal = Math.Round(CurrentCount / MaxValue, 2, MidpointRounding.AwayFromZero);
                if (ValueProgress != newVal)
                {
                    Application.Current.Dispatcher.Invoke(
                        () =>
                        {
                            ValueProgress = newVal; //Y cambia el valor del progeso
                        }, System.Windows.Threading.DispatcherPriority.DataBind);
                }
            }
        }

        #endregion Update StatusBalance
    }
}
