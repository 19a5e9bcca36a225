/*
 * Ranks customers by overdue balance at a cut-off date and serves the result to a dashboard chart,
 * a separate chart copy and a PDF table. UpdateChart groups pending documents by customer and
 * splits each customer's outstanding amounts into overdue and not-yet-due totals. While it works
 * it reports progress through SetValueProgress. It keeps the ten largest overdue totals and
 * publishes them as two collections on the UI dispatcher. GetChart and GetTablePdfForExport read
 * only those two collections, which stay null until an update finishes, so they depend on
 * UpdateChart having run first. Clicking a point opens the customer's credit analysis, using the
 * cut-off date stored by the last update.
 */
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.UI.Analysis.CustomerCredit;
using iTextSharp.text;
using iTextSharp.text.pdf;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Tablero_Comercial.UI.Dashboard.CollectionIndicators.Graphics
{
    /// <summary>
    /// Este ViewModel maneja el comportamiento de la grafica clientes deudores
    /// </summary>
    ///
    internal class GraphDebtorCustomersViewModel : ViewModelBase
    {

        /// <summary>
        /// Filter from the last UpdateChart call; only its CutOffDate is read later, when a clicked
        /// customer is opened, and it is null before the first update.
        /// </summary>
        private FilterCollectionIndicator FilterCollectionIndicator;
        /// <summary>
        /// Guards SetValueProgress so the comparison with ValueProgress and the dispatch that
        /// follows happen as one step.
        /// </summary>
        private readonly object lockProgress;
        private string _titleGraph;
        private CartesianMapper<ItemSimpleDataGraph> _CartesianMapperItemSimpleDataGraph;
        private Func<ChartPoint, string> _labelPoint;
        private Func<double, string> _labelFormatterAxisY;
        /// <summary>
        /// Not-yet-due totals, holding the same customers in the same order as the overdue
        /// collection.
        /// </summary>
        private ChartValues<ItemSimpleDataGraph> _chartValuesToOvercome;
        /// <summary>
        /// Overdue totals for up to ten customers, largest first; these decide the ranking.
        /// </summary>
        private ChartValues<ItemSimpleDataGraph> _chartValuesExpired;
        /// <summary>
        /// These three fields back the progress bar: it is shown only during an update,
        /// indeterminate while documents are grouped, and determinate from 0 to 1 while they are
        /// summed.
        /// </summary>
        private Visibility _VisibilityProgress;
        private bool _IsIndeterminate;
        private double _ValueProgress;
        #region Propiedades

        public GraphDebtorCustomersView GraphDebtorCustomersView { private get; set; }
        /// <summary>
        /// True only while UpdateChart runs; each change is followed by a command requery.
        /// </summary>
        public bool Isloading { get; private set; }
         /// <summary>
        /// Titulo de la gráfica.
        /// </summary>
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
        /// Mapeador de propiedades de la gráfica.
        /// </summary>
        public CartesianMapper<ItemSimpleDataGraph> CartesianMapperItemSimpleDataGraph
        {
            get { return _CartesianMapperItemSimpleDataGraph; }
            set
            {
                _CartesianMapperItemSimpleDataGraph = value;
                OnPropertyChanged(nameof(CartesianMapperItemSimpleDataGraph));
            }
        }

        public Func<ChartPoint, string> LabelPoint
        {
            get { return _labelPoint; }
            set
            {
                _labelPoint = value;
                OnPropertyChanged(nameof(LabelPoint));
            }
        }

        /// <summary>
        /// Se da formato a los valores del eje Y
        /// </summary>
        public Func<double, string> LabelFormatterAxisY
        {
            get { return _labelFormatterAxisY; }
            set
            {
                _labelFormatterAxisY = value;
                OnPropertyChanged(nameof(LabelFormatterAxisY));
            }
        }


        public ChartValues<ItemSimpleDataGraph> ChartValuesToOvercome
        {
            get { return _chartValuesToOvercome; }
            set
            {
                _chartValuesToOvercome = value;
                OnPropertyChanged(nameof(ChartValuesToOvercome));
            }
        }

        public ChartValues<ItemSimpleDataGraph> ChartValuesExpired
        {
            get { return _chartValuesExpired; }
            set
            {
                _chartValuesExpired = value;
                OnPropertyChanged(nameof(ChartValuesExpired));
            }
        }

        public Visibility VisibilityProgress
        {
            get { return _VisibilityProgress; }
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged(nameof(VisibilityProgress));
            }
        }

        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged(nameof(IsIndeterminate));
            }
        }
        public double ValueProgress
        {
            get { return _ValueProgress; }
            set
            {
                _ValueProgress = value;
                OnPropertyChanged(nameof(ValueProgress));
            }
        }
        /// <summary>
        /// Bound to the chart's data click; it receives the clicked ChartPoint and is enabled only
        /// when CanDataClickCommand allows it.
        /// </summary>
        public ICommand DataClickCommand { get; private set; }
        #endregion
        #region Metodos
        /// <summary>
        /// Cargar los recursos iniciales
        /// </summary>
        private void LoadInitialResources()
        {
        }
        #endregion

        #region Constructor


        /// <summary>
        /// Constructor
        /// </summary>
        public GraphDebtorCustomersViewModel()
        {
            // The progress bar stays hidden until an update starts.
            VisibilityProgress = Visibility.Collapsed;
            lockProgress = new object();
            TitleGraph = "Clientes con mayor saldo vencido";
            // X is the item's position plus one, so the largest overdue customer sits at x = 1 and
            // the tenth at x = 10; Y is the item's Value.
            CartesianMapperItemSimpleDataGraph = Mappers.Xy<ItemSimpleDataGraph>()
           .X((value, index) => index + 1) // Lógica de ejemplo para determinar el eje x.
           .Y((value, index) => value.Value);  // Lógica de eje y.
            // Tooltip text is the customer name followed by the amount in currency format with
            // RuntimeEnvironment.PriceDecimals decimals, so a PriceDecimals of 2 gives the format
            // "C2".
            LabelPoint = point => ((ItemSimpleDataGraph)point.Instance).Name + " " +
                                  point.Y.ToString(string.Format("C{0}", RuntimeEnvironment.PriceDecimals));

            LabelFormatterAxisY = value => value.ToString(string.Format("C{0}", RuntimeEnvironment.PriceDecimals));
            LoadInitialResources();

            DataClickCommand = new RelayCommand<ChartPoint>(ExecuteDataClickCommand, CanDataClickCommand);
        }

        #endregion

        #region Comandos
        /// <summary>
        /// Both permission flags must be exactly true; a missing authorization entry makes the
        /// null-conditional result null, which is not true, so the command is disabled.
        /// </summary>
        private bool CanDataClickCommand(ChartPoint obj)
        {
            return Authorization.A_Dash_CollectionIndicators?.Access == true &&
                   Authorization.A_Dash_CollectionIndicators?.Graph == true && obj != null && !Isloading;
        }

        private void ExecuteDataClickCommand(ChartPoint point)
        {
            // Any exception raised while resolving the owner window or showing the dialog is
            // caught and shown to the user, so a failed click leaves the dashboard as it was.
            try
            {
                 
                if (point?.Instance != null)
                {

                    // Only points whose instance is the mapped graph item open the analysis; any
                    // other instance type is ignored.
                    if (point.Instance is Entities.Domain.ItemSimpleDataGraph itemData)
                    {
                         // The main window becomes the owner of the modal dialog.
                         var mainView = RuntimeEnvironment.GetValidWindowForOwner<Main.MainView>();  
                        // Falls back to today's date when no update has stored a filter yet.
                        var customerCreditAnalysis= new CustomerCreditAnalysisView(mainView ,
                            itemData.Id,this.FilterCollectionIndicator?.CutOffDate ?? DateTime.Today.Date);
                        // ShowDialog blocks until the analysis window is closed.
                        var result = customerCreditAnalysis.ShowDialog().Value;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, TitleGraph, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
        /// <summary>
        /// Builds a chart separate from the dashboard one, with the same X/Y mapping and two
        /// series, overdue as columns and not yet due as a line.
        /// </summary>
        public CartesianChart GetChart()
        {
            var cartesianChart = new CartesianChart() { LegendLocation = LegendLocation.Top };
            cartesianChart.Series = new SeriesCollection(Mappers.Xy<ItemSimpleDataGraph>()
           .X((value, index) => index + 1) // Lógica de ejemplo para determinar el eje x.
           .Y((value, index) => value.Value))  // Lógica de eje y.
            {
                new ColumnSeries
                {
                    Title = "Saldo Vencido",
                    ColumnPadding = 10,
                    MaxColumnWidth = 100,
                    Fill =(Brush) new BrushConverter().ConvertFrom("#2c2e5c"),
                Values = new ChartValues<ItemSimpleDataGraph>( ChartValuesExpired.Select(x => (ItemSimpleDataGraph)x.Clone()) .ToList())
                },
                new LineSeries
                {
                    Title = "Por Vencer",
                    PointGeometrySize = 20,
                    PointForeground =(Brush) new BrushConverter().ConvertFrom("#4ca8e1"),
                    Stroke =(Brush) new BrushConverter().ConvertFrom("#4ca8e1"),
                    Fill = Brushes.Transparent,
                    StrokeThickness = 3,
                    LineSmoothness = 0,
                    Values = new ChartValues<ItemSimpleDataGraph>( ChartValuesToOvercome.Select(x => (ItemSimpleDataGraph)x.Clone()) .ToList())
                },

            };
            // Customer positions carry no text labels; Step = 1 places one separator at each
            // customer position.
            cartesianChart.AxisX = new AxesCollection
            {
                new Axis {
                    Title = "Periodo",
                    FontSize = 13,
                    Foreground = Brushes.Black,
                    ShowLabels = false,
                    Separator = new Separator { Step = 1 }
                }
            };
            cartesianChart.AxisY = new AxesCollection
            {
                new Axis
                {
                    Title = "Importe",
                    FontSize = 13,
                    Foreground = Brushes.Black,
                    LabelFormatter = _labelFormatterAxisY
                }
            };
            return cartesianChart;
        }


        /// <summary>
        /// Retorna la tabla 
        /// </summary>
        /// <returns></returns>
        public PdfPTable GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF)
        {
            var SpaceWidths = 1;
            // Relative column widths that match the four headers one to one, so the name column is
            // twice as wide as each of the others.
            int[] widths = { 1, 2, 1, 1 };
            string[] headers = { "Código", "Nombre", "Saldo Vencido", "Saldo Por Vencer" };

            // Pairs each customer's overdue and not-yet-due totals by Id. Both lists come from one
            // grouping by customer Id, so each customer yields exactly one row. Rows are sorted by
            // overdue value, descending, matching the chart order; for example, overdue values 500
            // and 800 put the 800 customer first.
            var CustomerExpiredAndToOvercomeList = (from item1 in ChartValuesExpired
                                                    join item2 in ChartValuesToOvercome
                                                    on item1.Id equals item2.Id
                                                    select new
                                                    {
                                                        item1 = item1,
                                                        item2 = item2
                                                    })
                                           .OrderByDescending(x => x.item1.Value).Select(c => new CustomerExpiredAndToOvercome
                                           {
                                               Id = c.item1.Id,
                                               Code = c.item1.Code,
                                               Name = c.item1.Name,
                                               Value = c.item1.Value,
                                               Value2 = c.item2.Value
                                           })
                                            .ToList();


            // The row builder must return cells in header order: code, name, overdue, not yet due.
            var ProductPdfCell = ExportPDF.GenerateTableFromListOfData(widths, headers,
             (CustomerExpiredAndToOvercome param) =>
             {
                 List<PdfPCell> cells = new List<PdfPCell>();
                 var celdaCode = new PdfPCell(new Phrase(param.Code, ExportPDF.ContentTableFont))
                 {
                     HorizontalAlignment = PdfPCell.ALIGN_LEFT
                 };
                 cells.Add(celdaCode);

                 var celdaName = new PdfPCell(new Phrase(param.Name, ExportPDF.ContentTableFont))
                 {
                     HorizontalAlignment = PdfPCell.ALIGN_LEFT
                 };
                 cells.Add(celdaName);

                 // Amounts use the same currency format as the chart labels.
                 var celdaValue = new PdfPCell(new Phrase(param.Value.ToString(string.Format("C{0}", RuntimeEnvironment.PriceDecimals)), ExportPDF.ContentTableFont))
                 {
                     HorizontalAlignment = PdfPCell.ALIGN_RIGHT
                 };
                 cells.Add(celdaValue);

                 var celdaValue2 = new PdfPCell(new Phrase(param.Value2.ToString(string.Format("C{0}", RuntimeEnvironment.PriceDecimals)), ExportPDF.ContentTableFont))
                 {
                     HorizontalAlignment = PdfPCell.ALIGN_RIGHT
                 };
                 cells.Add(celdaValue2);
                 return cells.ToArray();
             }, CustomerExpiredAndToOvercomeList.ToList(), SpaceWidths);

            return ProductPdfCell;
        }

        /// <summary>
        /// Item usado para la presentación de resultado de la gráfica de clientes deudores
        /// </summary>
        private class CustomerExpiredAndToOvercome : ItemSimpleDataGraph
        {
            /// <summary>
            /// Holds the not-yet-due balance, while the inherited Value holds the overdue balance.
            /// </summary>
            public double Value2 { get; set; }
        }

        /// <summary>
        /// Método de interface para actualizar la gráfica
        /// </summary>
        /// <param name="bagOfPendingBalanceDocument"></param>
        /// <param name="filterCollectionIndicator"></param>
        /// <param name="cancellationToken"></param>
        public Task UpdateChart(ConcurrentBag<PendingBalanceDocument> bagOfPendingBalanceDocument, FilterCollectionIndicator filterCollectionIndicator, CancellationToken cancellationToken)
        {
            // Requery makes WPF re-evaluate command CanExecute states while loading.
            Isloading = true;
            CommandManager.InvalidateRequerySuggested();
            // Stored so a later click opens the analysis at this update's cut-off date.
            this.FilterCollectionIndicator = filterCollectionIndicator;
            // UI-bound properties are changed through the dispatcher, since this method may run
            // off the UI thread; the bar is indeterminate while grouping.
            Application.Current.Dispatcher.Invoke(() => { ValueProgress = 0; IsIndeterminate = true; VisibilityProgress = Visibility.Visible; }, DispatcherPriority.DataBind);
            try
            {
                 // GroupBy is deferred: the grouping runs when the Sum below enumerates it and
                 // again when the ranking query enumerates it.
                 var CustomerGroup = bagOfPendingBalanceDocument.GroupBy(itemSingle => itemSingle.IdCustomer);
                Application.Current.Dispatcher.Invoke(() => { ValueProgress = 0; IsIndeterminate = false; }, DispatcherPriority.DataBind);

                // Total document count across all customers, the denominator for progress; for
                // example, 1,000 documents and 250 processed gives 0.25.
                var maxCount = CustomerGroup.Sum(itemGroup => itemGroup.Count());
                var currentCount = 0;
                // WithCancellation makes a cancelled token raise OperationCanceledException, which
                // is handled below. A degree of parallelism of 1 keeps the increments of
                // currentCount one at a time. Customers are then ordered by overdue total (Item5)
                // descending and cut to the first ten; fewer customers yield all of them.
                var ItemsCustomers = CustomerGroup.AsParallel()
                       .WithCancellation(cancellationToken)
                       .WithDegreeOfParallelism(1)
                       .Select(itemGrouped =>
                        {
                            var outstadingBalance = 0.0;
                            var ToBeCollectedBalance = 0.0;
                            itemGrouped.ToList().ForEach(itemSingle =>
                            {
                                // A document expiring strictly before the cut-off counts as
                                // overdue; one expiring on the cut-off or later counts as not yet
                                // due. NaN outstanding amounts add zero to either total.
                                if (itemSingle.ExpirationDate.CompareTo(filterCollectionIndicator.CutOffDate) < 0)
                                {
                                    //si es vencido
                                    outstadingBalance += double.IsNaN(itemSingle.Outstanding) ? 0 : itemSingle.Outstanding;
                                }
                                else
                                {
                                    //si es vencer
                                    ToBeCollectedBalance += double.IsNaN(itemSingle.Outstanding) ? 0 : itemSingle.Outstanding;
                                }
                                // Progress advances once per document, not once per customer.
                                SetValueProgress(++currentCount, maxCount);
                            });
                            // Code and name are taken from the group's first document; every group
                            // has at least one document.
                            var firstItem = itemGrouped.First();
                            // Item4 holds the not-yet-due total and Item5 the overdue total; the
                            // lists below depend on this order.
                            return ValueTuple.Create(firstItem.IdCustomer, firstItem.CodeCustomer, firstItem.NameCustomer,
                                    ToBeCollectedBalance, outstadingBalance);

                        }).OrderByDescending(item => item.Item5).Take(10).ToList();

                // Both lists keep the ranking order, so index i refers to the same customer in
                // each series.
                var ItemsOfoutstading = new List<ItemSimpleDataGraph>(ItemsCustomers.Select(x => new ItemSimpleDataGraph { Id = x.Item1, Code = x.Item2, Name = x.Item3, Value = x.Item5 }));

                var itemsOfToBeCollected = new List<ItemSimpleDataGraph>(ItemsCustomers.Select(x => new ItemSimpleDataGraph { Id = x.Item1, Code = x.Item2, Name = x.Item3, Value = x.Item4 }));

                // The whole collection is replaced on the UI thread, so PropertyChanged tells the
                // bound series to rebind.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    //Cargamos los valores de vencidos
                    return (ChartValuesExpired = new ChartValues<ItemSimpleDataGraph>(ItemsOfoutstading));
                }, DispatcherPriority.DataBind);


                Application.Current.Dispatcher.Invoke(() =>
                {
                    //Cargamos los valores de por vencer
                    return (ChartValuesToOvercome = new ChartValues<ItemSimpleDataGraph>(itemsOfToBeCollected));
                }, DispatcherPriority.DataBind);

            }
            catch (OperationCanceledException exCancel)
            {
                // Cancellation surfaces as TaskCanceledException, with a message naming this
                // processing step and the original exception as inner.
                throw new TaskCanceledException(exCancel.Message + "\nMomento: --Procesando información para gráfica clientes deudores--", exCancel);
            }
            catch (Exception)
            {
                // Other exceptions propagate unchanged; the finally block still resets the UI.
                throw;
            }
            finally
            {
                // Hides and resets the progress bar whether the update succeeded, was cancelled or
                // failed.
                Application.Current.Dispatcher.Invoke(() => { VisibilityProgress = Visibility.Collapsed; IsIndeterminate = false; ValueProgress = 0; }, DispatcherPriority.DataBind);
                Isloading = false;
                CommandManager.InvalidateRequerySuggested();
            }

            // All work happens synchronously before this returns, so the returned task is already
            // completed.
            return Task.CompletedTask;
        }


        /// <summary>
        /// Metodo para actualizar el progreso de la actualización.
        /// </summary>
        /// <param name="CurrentCount"></param>
        /// <param name="MaxValue"></param>
        protected void SetValueProgress(double CurrentCount, double MaxValue)
        {
            // Progress is a fraction from 0 to 1 rounded to two decimals; 1 of 3 gives 0.33.
            // Callers pass a MaxValue of at least one, because only documents inside a group call
            // this.
            var newVal = 0.0;
            lock (lockProgress)
            {
                newVal = Math.Round(CurrentCount / MaxValue, 2, MidpointRounding.AwayFromZero);
                // Dispatches only when the rounded value changes, so at most about 101 UI updates
                // occur however many documents there are.
                if (ValueProgress != newVal)
                {
                    Application.Current.Dispatcher.Invoke(() => { ValueProgress = newVal; }, DispatcherPriority.DataBind);
                }
            }
        }
    }
}
