/*
 * Adds up per-customer collection analysis rows into eight aging buckets of outstanding balance.
 * It exposes those buckets, with matching period labels and date windows, to a LiveCharts column
 * chart, a PDF table and a drill-down dialog. The user control's only job is to hand itself to its
 * view model when that model becomes its DataContext. UpdateChart must run first: it stores the
 * filter, builds ListOfLabels and ListDate from the filter's Rangue thresholds, sums the segments
 * while reporting progress through the dispatcher, and publishes ChartValuesSegments. GetChart,
 * GetTablePdfForExport and the click command then read that shared state, and the click command
 * stays disabled while Isloading is set.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.UI.Documents.CollectionStatus;
using Tablero_Comercial.UI.Main;
using LiveCharts.Configurations;
using System.Windows.Threading;
using iTextSharp.text.pdf;
using iTextSharp.text;

namespace Tablero_Comercial.UI.Dashboard.CollectionIndicators.Graphics
{
    /// <summary>
    /// Lógica de interacción para GraphCollectionStatusView.xaml
    /// </summary>
    public partial class GraphCollectionStatusView : UserControl
    {
        public GraphCollectionStatusView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Links the view into its view model only when the new DataContext is a
        /// GraphCollectionStatusViewModel; any other context leaves the view model untouched.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                GraphCollectionStatusViewModel GraphCollectionStatusViewModel = DataContext as GraphCollectionStatusViewModel;
                if (GraphCollectionStatusViewModel != null)
                {
                    GraphCollectionStatusViewModel.GraphCollectionStatusView = this;
                }
            }
        }
    }

    /// <summary>
    /// Bucket index i (0–7) is shared by ChartValuesSegments[i], ListDate[i] and ListOfLabels[i +
    /// 1], so these three collections must be rebuilt together.
    /// </summary>
    class GraphCollectionStatusViewModel : ViewModelBase
    {
        #region Atributos
        #region Redifinidos

        #endregion
        #region Nuevos 
        /// <summary>
        /// Has no public getter; only the view sets it, in its DataContextChanged handler.
        /// </summary>
        public GraphCollectionStatusView GraphCollectionStatusView { private get; set; }
        /// <summary>
        /// Holds one date window per bucket, indexed by item Id minus one; UpdateChart fills it and
        /// the click command reads it.
        /// </summary>
        private List<(DateTime Inicial, DateTime Final)> ListDate;
        private FilterCollectionIndicator FilterCollectionIndicator;
        /// <summary>
        /// Makes the compare-then-dispatch in SetValueProgress run for one caller at a time.
        /// </summary>
        private readonly object lockProgress;
        #endregion 
        #endregion
        #region Binding
        #region Propiedades
        #region Redifinidas

        /// <summary>
        /// Raises no change notification; CanOnDataClickCommand reads it, which is why UpdateChart
        /// calls CommandManager.InvalidateRequerySuggested after each change.
        /// </summary>
        public bool Isloading { get; private set; }
        #endregion
        #region Nuevas

        private string _titleGraph;
        /// <summary>
        /// Título de la gráfica.
        /// </summary>
        public string TitleGraph
        {
            get { return _titleGraph; }
            set
            {
                _titleGraph = value;
                OnPropertyChanged("TitleGraph");
            }
        }

        private CartesianMapper<ItemSimpleDataGraph> _CartesianMapperItemSimpleDataGraph;
        /// <summary>
        /// En este se coloca las condicionantes que permite ser graficado pero cabe destacar que este tiene una condición muy importante.
        /// Y es que el primer parametro, funcion, es cuando se grafica teniendo en cuenta la posición de la grafica comenzadno en cero hasta 7
        /// Y es que el segundo parametro, funcion, sebe ser el ValueY
        /// </summary>
        public CartesianMapper<ItemSimpleDataGraph> CartesianMapperItemSimpleDataGraph
        {
            get { return _CartesianMapperItemSimpleDataGraph; }
            set
            {
                _CartesianMapperItemSimpleDataGraph = value;
                OnPropertyChanged("CartesianMapperItemSimpleDataGraph");
            }
        }

        private Func<LiveCharts.ChartPoint, string> _labelPoint;
        /// <summary>
        /// Se aplica condicionamiento para permitir que se pueda graficar.
        /// </summary>
        public Func<LiveCharts.ChartPoint, string> LabelPoint
        {
            get { return _labelPoint; }
            set
            {
                _labelPoint = value;
                OnPropertyChanged("LabelPoint");
            }
        }

        private Func<double, string> _labelFormatterAxisY;
        /// <summary>
        /// Se aplica condicionamiento para permitir que se pueda graficar.
        /// </summary>
        public Func<double, string> LabelFormatterAxisY
        {
            get { return _labelFormatterAxisY; }
            set
            {
                _labelFormatterAxisY = value;
                OnPropertyChanged("LabelFormatterAxisY");
            }
        }

        private ChartValues<ItemSimpleDataGraph> _chartValuesSegments;
        /// <summary>
        /// Almacenamiento de los valores de los segmentos a realizar graficas cartesianas.
        /// </summary>
        public ChartValues<ItemSimpleDataGraph> ChartValuesSegments
        {
            get { return _chartValuesSegments; }
            set
            {
                _chartValuesSegments = value;
                OnPropertyChanged("ChartValuesSegments");
            }
        }

        private List<string> _listOfLabels;
        /// <summary>
        /// Lista de etiquetas para cada barra del gráfico resultante.
        /// </summary>
        public List<string> ListOfLabels
        {
            get { return _listOfLabels; }
            set
            {
                _listOfLabels = value;
                OnPropertyChanged("ListOfLabels");
            }
        }

        private Visibility _VisibilityProgress;
        public Visibility VisibilityProgress
        {
            get { return _VisibilityProgress; }
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged("VisibilityProgress");
            }
        }

        private bool _IsIndeterminate;
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged("IsIndeterminate");
            }
        }

        private double _ValueProgress;
        /// <summary>
        /// Holds the fraction of processed rows, from 0 to 1, as computed by SetValueProgress.
        /// </summary>
        public double ValueProgress
        {
            get { return _ValueProgress; }
            set
            {
                _ValueProgress = value;
                OnPropertyChanged("ValueProgress");
            }
        }
        #endregion
        #endregion
        #region Comandos
        public ICommand OnDataClickCommand { get; private set; }
        #endregion
        #endregion
        #region Atributos
        #region Redifinidos      

        private void LoadInitialResources()
        {         
          
        }

        public GraphCollectionStatusViewModel()
        {
            _titleGraph = "Estatus de cobranza";
            // X is the item's position plus one, so the eight buckets sit at 1 through 8 and line
            // up with ListOfLabels entries 1–8; entry 0 gets no bar.
            _CartesianMapperItemSimpleDataGraph = Mappers.Xy<ItemSimpleDataGraph>().X(((value, index) => index + 1)).Y(value => value.Value);
            // Tooltip text is the bucket name, a space, then the value formatted as currency with
            // RuntimeEnvironment.PriceDecimals decimals, so PriceDecimals 2 gives format "C2".
            _labelPoint = value => ((ItemSimpleDataGraph)value.Instance).Name + ' ' + value.Y.ToString($"C{RuntimeEnvironment.PriceDecimals}");
            _labelFormatterAxisY = value => value.ToString($"C{RuntimeEnvironment.PriceDecimals}");
            _chartValuesSegments  = new ChartValues<ItemSimpleDataGraph>();
            _listOfLabels = new List<string>();

            _VisibilityProgress = Visibility.Collapsed;
            lockProgress = new object();

            OnDataClickCommand = new RelayCommand<ChartPoint>(ExecuteOnDataClickCommand, CanOnDataClickCommand);

            LoadInitialResources();
        }



        #endregion
        #region Nuevos 

        #region Propiedades de enlace      
        /// <summary>
        /// Enabled only when the user holds both Access and Graph rights on collection indicators,
        /// a point was clicked, and no UpdateChart run is in progress; a missing authorization
        /// entry counts as denied.
        /// </summary>
        private bool CanOnDataClickCommand(ChartPoint obj)
        {
            if (Domain.Authorization.A_Dash_CollectionIndicators?.Access ?? false)
            {
                if (Domain.Authorization.A_Dash_CollectionIndicators?.Graph ?? false)
                {
                    return obj != null && !Isloading;
                }
            }

            return false;
        }

        /// <summary>
        /// Relies on UpdateChart having set FilterCollectionIndicator and ListDate. Item Id 1–8
        /// selects ListDate[Id - 1], so the first bar narrows the drill-down to the most overdue
        /// window, while the concept and cut-off date are kept from the current filter.
        /// </summary>
        private void ExecuteOnDataClickCommand(ChartPoint point)
        {
            if (point.Instance is ItemSimpleDataGraph newItemSimpleDataGraph)
            {
                FilterCollectionIndicator NewFilterCollectionIndicator = new FilterCollectionIndicator
                {
                    IdConceptDocument = FilterCollectionIndicator.IdConceptDocument,
                    CutOffDate = FilterCollectionIndicator.CutOffDate,
                    InitialDate = ListDate[newItemSimpleDataGraph.Id - 1].Inicial,
                    FinalDate = ListDate[newItemSimpleDataGraph.Id - 1].Final
                };

                // The dialog is owned by the main window and allows Excel export only with that
                // right; ShowDialog blocks until the dialog closes.
                CollectionStatusView collectionStatusView =
                    new CollectionStatusView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(),
                    NewFilterCollectionIndicator, Domain.Authorization.A_Dash_CollectionIndicators?.Excel ?? false);

                collectionStatusView.ShowDialog();
            }
        }
        #endregion

        #region ChartCartesian
        /// <summary>
        /// Builds a new chart on each call from the current state; values are cloned and labels
        /// copied, so a later UpdateChart run does not alter a chart already returned.
        /// </summary>
        public LiveCharts.Wpf.CartesianChart GetChart()
        {
            #region ChartOfThisView
            LiveCharts.Wpf.CartesianChart ChartOfThisView = new LiveCharts.Wpf.CartesianChart()
            {
                LegendLocation = LegendLocation.Top
            };

            #region Series    
            // Uses the same index-plus-one X mapping as CartesianMapperItemSimpleDataGraph, so the
            // bars align with label entries 1–8.
            ChartOfThisView.Series = new SeriesCollection()
            {
                new ColumnSeries(Mappers.Xy<ItemSimpleDataGraph>()
                .X(((value, index) => index + 1))
                .Y(value => value.Value))
                {
                    Title = "Saldo de cobranza",
                    ColumnPadding = 10,
                    MaxColumnWidth = 100,
                    Fill = (Brush)new BrushConverter().ConvertFrom("#4ca8e1"),
                    Values = new ChartValues<ItemSimpleDataGraph>(ChartValuesSegments.Select(x => (ItemSimpleDataGraph)x.Clone()).ToList())
                }

            };
            #endregion
            #region AxisX
            ChartOfThisView.AxisX = new AxesCollection()
            {
                 new Axis
                 {
                    Title = "Período",
                    FontSize = 13, 
                    Foreground = Brushes.Black,
                    ShowLabels = true,
                    Separator = new LiveCharts.Wpf.Separator() { Step = 1 },
                    Labels = new List<string>(ListOfLabels.Select(x => x ?? "")),              
                    LabelsRotation = 315
                }
            };
            #endregion
            #region AxisY
            ChartOfThisView.AxisY = new AxesCollection()
            {
                new Axis
                {
                    Title = "Importe",
                    FontSize = 13,
                    Foreground = Brushes.Black,
                    LabelFormatter = _labelFormatterAxisY.Invoke
                }
            };
            #endregion
            #endregion

            return ChartOfThisView;
        }
        #endregion
        #region ExportPDF
        /// <summary>
        /// Produces a two-column table, period and amount, with one row per bucket from the last
        /// UpdateChart run; the lambda below builds each row with the name left-aligned and the
        /// amount right-aligned as currency.
        /// </summary>
        public PdfPTable GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF)
        {
            int ConfigColumnsInSteps = 1;
            int[] relativeColumnsWidth = { 1, 1 };
            string[] headerList = { "Período", "Importe" };

            #region GenerateTableFromListOfData
            //Generar lista de datos
            List<ItemSimpleDataGraph> Values = new List<ItemSimpleDataGraph>();
            for (int i = 0; i < ChartValuesSegments.Count; i++)
            {
                // The label index is shifted by one to skip the unused "0" entry; the segment
                // items carry no Name, so the label supplies it.
                Values.Add(new ItemSimpleDataGraph()
                {
                    Name = ListOfLabels[i + 1],
                    Value = ChartValuesSegments[i].Value
                });
            }

            return ExportPDF.GenerateTableFromListOfData(relativeColumnsWidth, headerList,
                param =>
                {
                    List<PdfPCell> CellsForAddRow = new List<PdfPCell>();

                    PdfPCell Cell_Name = new PdfPCell(new Phrase(param.Name, ExportPDF.ContentTableFont));
                    Cell_Name.HorizontalAlignment = Element.ALIGN_LEFT;


                    CellsForAddRow.Add(Cell_Name);

                    PdfPCell Cell_Value = new PdfPCell(new Phrase(param.Value.ToString($"C{RuntimeEnvironment.PriceDecimals}"), ExportPDF.ContentTableFont));
                    Cell_Value.HorizontalAlignment = Element.ALIGN_RIGHT;


                    CellsForAddRow.Add(Cell_Value);

                    return CellsForAddRow.ToArray();
                }, Values, ConfigColumnsInSteps);
            #endregion
        }
        #endregion

        /// <summary>
        /// Runs synchronously on the calling thread and returns an already completed task; every
        /// bound property is set through Dispatcher.Invoke, so the work can run off the UI thread.
        /// </summary>
        public Task UpdateChart(ConcurrentBag<CollectionAnalysi> bagOfCollectionAnalysi,
                                               FilterCollectionIndicator filterCollectionIndicator, CancellationToken cancellationToken)
        {
            // Disables the click command for the whole run.
            Isloading = true;
            CommandManager.InvalidateRequerySuggested();

            FilterCollectionIndicator = filterCollectionIndicator;           

            Application.Current.Dispatcher.Invoke(() => { ValueProgress = 0; IsIndeterminate = true; VisibilityProgress = Visibility.Visible; }, DispatcherPriority.DataBind);

            try
            {
                // Rangue holds seven day offsets from the cut-off date, giving four overdue and
                // four upcoming buckets after the unused "0". With Rangue = -90, -60, -30, 0, 30,
                // 60, 90 the labels are "91 + vencido", "90 - 61 vencido", "60 - 31 vencido", "30
                // - 1 vencido", "0 - 29 por vencer", "30 - 59 por vencer", "60 - 89 por vencer"
                // and "90 + por vencer".
                Application.Current.Dispatcher.Invoke(() =>
                {
                    //preparación de apartados                    
                    ListOfLabels = new List<string>()
                     {
                        "0",
                        $"{(filterCollectionIndicator.Rangue[0] - 1) * -1} + vencido",
                        $"{filterCollectionIndicator.Rangue[0] * -1} - {(filterCollectionIndicator.Rangue[1] - 1) * -1} vencido",
                        $"{filterCollectionIndicator.Rangue[1] * -1} - {(filterCollectionIndicator.Rangue[2] - 1) * -1} vencido",
                        $"{filterCollectionIndicator.Rangue[2] * -1} - {(filterCollectionIndicator.Rangue[3] - 1) * -1} vencido",
                        $"{filterCollectionIndicator.Rangue[3]} - {filterCollectionIndicator.Rangue[4] - 1} por vencer",
                        $"{filterCollectionIndicator.Rangue[4]} - {filterCollectionIndicator.Rangue[5] - 1} por vencer",
                        $"{filterCollectionIndicator.Rangue[5]} - {filterCollectionIndicator.Rangue[6] - 1} por vencer",
                        $"{filterCollectionIndicator.Rangue[6]} + por vencer"
                     };
                }, DispatcherPriority.DataBind);

                #region SectioOrderDataBag 
                // Each window runs from cut-off + Rangue[k-1] to cut-off + Rangue[k] - 1 days, and
                // the outer windows are open-ended at DateTime.MinValue and MaxValue. With the
                // example thresholds, bucket 0 ends at cut-off - 91 and bucket 4 spans cut-off + 0
                // to cut-off + 29.
                ListDate = new List<(DateTime Inicial, DateTime Final)>()
                {
                    (Inicial: DateTime.MinValue, Final: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[0] - 1)),
                    (Inicial: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[0]), Final: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[1] - 1)),
                    (Inicial: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[1]), Final: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[2] - 1)),
                    (Inicial: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[2]), Final: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[3] - 1)),

                    (Inicial: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[3]), Final: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[4] - 1)),
                    (Inicial: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[4]), Final: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[5] - 1)),
                    (Inicial: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[5]), Final: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[6] - 1)),

                    (Inicial: filterCollectionIndicator.CutOffDate.Date.AddDays(filterCollectionIndicator.Rangue[6]), Final: DateTime.MaxValue)
                };
                #endregion

                // Switches the progress bar to determinate mode before aggregation starts
                // reporting fractions.
                Application.Current.Dispatcher.Invoke(() => { ValueProgress = 0; IsIndeterminate = false; }, DispatcherPriority.DataBind);



                #region InformationSegment
                int countSegments = bagOfCollectionAnalysi.Count();

                int contSegments = 0;

                double Segment1 = 0, Segment2 = 0, Segment3 = 0, Segment4 = 0,
                Segment5 = 0, Segment6 = 0, Segment7 = 0, Segment8 = 0;

                foreach (CollectionAnalysi product in bagOfCollectionAnalysi)
                {
                    // Cancellation breaks out of the loop instead of throwing, so the partial sums
                    // are still published below; the finally block then raises
                    // TaskCanceledException.
                    if (cancellationToken.IsCancellationRequested) { break; }

                    Segment1 += product.Segment1;
                    Segment2 += product.Segment2;
                    Segment3 += product.Segment3;
                    Segment4 += product.Segment4;
                    Segment5 += product.Segment5;
                    Segment6 += product.Segment6;
                    Segment7 += product.Segment7;
                    Segment8 += product.Segment8;
                    contSegments++;
                    SetValueProgress(contSegments, countSegments);
                }
                #endregion

                // Ids 1–8 are what the click command turns back into ListDate indices.
                List<ItemSimpleDataGraph> ItemsOfSegments = new List<ItemSimpleDataGraph>()
                {
                    new ItemSimpleDataGraph { Id = 1, Value = Segment1 },
                    new ItemSimpleDataGraph { Id = 2, Value = Segment2 },
                    new ItemSimpleDataGraph { Id = 3, Value = Segment3 },
                    new ItemSimpleDataGraph { Id = 4, Value = Segment4 },
                    new ItemSimpleDataGraph { Id = 5, Value = Segment5 },
                    new ItemSimpleDataGraph { Id = 6, Value = Segment6 },
                    new ItemSimpleDataGraph { Id = 7, Value = Segment7 },
                    new ItemSimpleDataGraph { Id = 8, Value = Segment8 }
                };

                Application.Current.Dispatcher.Invoke(() => ChartValuesSegments =  new ChartValues<ItemSimpleDataGraph>(ItemsOfSegments), DispatcherPriority.DataBind);


            }
            catch (OperationCanceledException ex)
            {
                // Rethrows as TaskCanceledException, which derives from
                // OperationCanceledException, with the processing stage appended to the message.
                throw new TaskCanceledException(ex.Message + "\nMomento: --Procesando información para gráfica clientes deudores--", ex);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success, cancellation and failure alike, hiding the progress bar and
                // re-enabling the click command.
                Application.Current.Dispatcher.Invoke(() => { VisibilityProgress = Visibility.Collapsed; IsIndeterminate = false; ValueProgress = 0; }, DispatcherPriority.DataBind);
                Isloading = false;
                CommandManager.InvalidateRequerySuggested();

                // A throw inside finally replaces any exception already propagating, so a
                // cancelled run always ends with this TaskCanceledException.
                if (cancellationToken.IsCancellationRequested) { throw new TaskCanceledException("Cancelación en procedimientos de calculo de gráfica pronostico"); }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Reports CurrentCount / MaxValue rounded to two decimals away from zero, and dispatches
        /// only when the rounded value changes, so at most 101 distinct values reach the UI; for
        /// example, 1 of 3 gives 0.33 and 2 of 3 gives 0.67.
        /// </summary>
        protected void SetValueProgress(double CurrentCount, double MaxValue)
        {
            lock (lockProgress)
            {
                double newVal = Math.Round(CurrentCount / MaxValue, 2, MidpointRounding.AwayFromZero);
                if (ValueProgress != newVal)
                {
                    Application.Current.Dispatcher.Invoke(() => ValueProgress = newVal, DispatcherPriority.DataBind);
                }
            }
        }
        #endregion
        #endregion
    }
}
