/*
 * Builds a ring chart of how one customer's sales split across agents, or one agent's sales across
 * customers, plus a matching PDF table. UpdateChart runs on a worker task. It transforms each
 * movement in the bag, keeps those of the origin entity, groups them by the counterpart, sums
 * amounts or units and sorts the groups from largest to smallest. The result is stored in
 * ListOfItemSimpleDataGraph and turned into two pie series collections on the dispatcher: one for
 * the screen and one for export, with outside labels. IsLoading, the progress properties and
 * ClearChart keep DataClickCommand disabled and a progress bar visible while the work runs.
 * GetTablePdfForExport reads the list and representation stored by the last UpdateChart call.
 */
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
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Dashboard.SalesIndicators.Graphics
{
    /// <summary>
    /// View model behind the ring view; the view is handed in through GraphRingTopByView, and
    /// GetChart gives export code its chart control.
    /// </summary>
    class GraphRingTopByViewModel : ViewModelBase
    {
        #region Variables internas y actionss support

        /// <summary>
        /// Set to true when UpdateChart starts and back to false only in ClearChart;
        /// CanDataClickCommand returns false while it is true.
        /// </summary>
        private bool IsLoading;

        #endregion

        #region Variables internas y actionss support

        public System.Action<ItemSimpleDataGraph, DataAbstractionEntity, RepresentationAmounts> ActionsLaterDataClick { get; set; }
        /// <summary>
        /// Assigned in UpdateChart's finally block, so it holds the last requested representation
        /// even when that call failed; the label format and GetTablePdfForExport both read it.
        /// </summary>
        public RepresentationAmounts RepresentationAmounts { get; private set; }
        /// <summary>
        /// Assigned together with RepresentationAmounts in UpdateChart's finally block, whether or
        /// not the data was produced.
        /// </summary>
        public DataAbstractionEntity DataAbstractionEntity { get; private set; }
        /// <summary>
        /// Replaced with a new list on every UpdateChart call, and left empty when nothing matched
        /// or processing threw; GetTablePdfForExport builds its rows from it.
        /// </summary>
        public List<ItemSimpleDataGraph> ListOfItemSimpleDataGraph { get; set; }
        /// <summary>
        /// Write-only from outside; GetChart returns null until it is set.
        /// </summary>
        public GraphRingTopByView GraphRingTopByView { private get; set; }

        #endregion

        #region Variables de visualización

        private string _titleGraph;

        public string TitleGraph
        {
            get => _titleGraph;
            set
            {
                _titleGraph = value;
                OnPropertyChanged(nameof(TitleGraph));
            }
        }

        private SeriesCollection _SeriesCollectionRender;
        /// <summary>
        /// Replaced by a new pie-mapped collection on each UpdateChart call and then filled on the
        /// dispatcher, so bound charts see the new instance first and the series after it.
        /// </summary>
        public SeriesCollection SeriesCollectionRender
        {
            get => _SeriesCollectionRender;
            set
            {
                _SeriesCollectionRender = value;
                OnPropertyChanged(nameof(SeriesCollectionRender));
            }
        }

        private double _fontSizeToolTip = 13;
        public double FontSizeToolTip
        {
            get => _fontSizeToolTip;
            set
            {
                _fontSizeToolTip = value;
                OnPropertyChanged(nameof(FontSizeToolTip));
            }
        }

        private LegendLocation _legendLocation;
        public LegendLocation LegendLocation
        {
            get => _legendLocation;
            set
            {
                _legendLocation = value;
                OnPropertyChanged(nameof(LegendLocation));
            }
        }

        /// <summary>
        /// Hidden at start; UpdateChart shows it and ClearChart hides it again.
        /// </summary>
        private Visibility _VisibilityProgress = Visibility.Collapsed;
        public Visibility VisibilityProgress
        {
            get => _VisibilityProgress;
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged(nameof(VisibilityProgress));
            }
        }

        private bool _IsIndeterminate;
        /// <summary>
        /// True while the selectors are being chosen and while the series are built; false during
        /// the per-movement loop, so the bar then shows ValueProgress.
        /// </summary>
        public bool IsIndeterminate
        {
            get => _IsIndeterminate;
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged(nameof(IsIndeterminate));
            }
        }

        private double _ValueProgress;
        /// <summary>
        /// Fraction from 0 to 1 of movements processed, rounded to two decimals by
        /// SetValueProgress, for example 1 of 3 gives 0.33.
        /// </summary>
        public double ValueProgress
        {
            get => _ValueProgress;
            set
            {
                _ValueProgress = value;
                OnPropertyChanged(nameof(ValueProgress));
            }
        }

        #endregion

        #region Implementación de ICommand
        /// <summary>
        /// Makes SetValueProgress's compare of the old value and decision to update happen one
        /// caller at a time.
        /// </summary>
        private readonly object lockProgress = new object();

        public GraphRingTopByViewModel()
        {
            // The predicate is re-queried whenever CommandManager.InvalidateRequerySuggested is
            // raised, which UpdateChart and ClearChart do around loading.
            DataClickCommand = new RelayCommand<object>(ExecuteDataClickCommand, CanDataClickCommand);
            LoadInitialResources();
        }

        public ICommand DataClickCommand { get; private set; }

        /// <summary>
        /// Enabled only when the A_Dash_SalesIndicators entry grants both Access and Graph and no
        /// update is running; a null entry counts as denied.
        /// </summary>
        private bool CanDataClickCommand(object obj)
        {

            if (Authorization.A_Dash_SalesIndicators?.Access ?? false)
            {
                if (Authorization.A_Dash_SalesIndicators?.Graph ?? false)
                    return !IsLoading;
            }
            return false;
        }

        private void ExecuteDataClickCommand(object obj)
        {
        }

        #region Export Pdf

        /// <summary>
        /// Filled in parallel with SeriesCollectionRender, but its slices carry outside data labels
        /// and transparent strokes.
        /// </summary>
        public SeriesCollection SeriesCollectionExport { get; protected set; }

        #endregion

        #endregion

        #region Miembros de IUpdateChart

        /// <summary>
        /// EntityOrigin.Id selects the customer or agent whose movements are kept. Exceptions other
        /// than TaskCanceledException, such as the NotImplementedException for Product, reset the
        /// progress state through ClearChart and propagate unchanged.
        /// </summary>
        public async Task UpdateChart(DataAbstractionEntity dataAbstractionEntity, RepresentationAmounts representationAmounts, ConcurrentBag<DocumentMovent> bagOfDocumentMovement, CancellationToken cancellationToken, ItemSimpleDataGraph EntityOrigin)
        {
            // Set before the dispatcher calls so that the requery immediately disables
            // DataClickCommand for the whole update.
            IsLoading = true;
            CommandManager.InvalidateRequerySuggested();

            // Para la secuencia de ejecución 
            await Application.Current.Dispatcher.InvokeAsync(() => ValueProgress = 0);
            await Application.Current.Dispatcher.InvokeAsync(() => IsIndeterminate = true);
            await Application.Current.Dispatcher.InvokeAsync(() => VisibilityProgress = Visibility.Visible);

            // Stays null if the worker task throws; the finally block then stores an empty list.
            List<ItemSimpleDataGraph> listOfItemSimpleDataGraph = null;
            try
            {
                listOfItemSimpleDataGraph = await Task.Run(async () =>
                {
                    // Shared by the per-item lambda and updated with Interlocked.Increment.
                    int CurrentCount = 0;

                    var movementRecordsProcessor = new UseMovementRecordsProcessor();

                    // Defaults only; each supported case below overwrites both.
                    ModeReportGeneration modeReportGeneration = ModeReportGeneration.summarized;
                    ByWay byWay = ByWay.Product;

                    // Every case either assigns all three selectors or throws, which is why the
                    // compiler accepts the unassigned declarations.
                    Func<DocumentMovent, bool> keySelectorWhere = null;
                    Func<IGrouping<int, DocumentMovent>, ItemSimpleDataGraph> keySelectorSelect;
                    Func<DocumentMovent, int> keySelectorGroupBy;

                    switch (dataAbstractionEntity)
                    {
                        case DataAbstractionEntity.Customer:
                            modeReportGeneration = ModeReportGeneration.summarized;
                            byWay = ByWay.Customer;

                            // Customer origin: keep that customer's movements and group by agent,
                            // so each slice is one agent.
                            keySelectorWhere = (param) => param.IdCustumer == EntityOrigin.Id;
                            keySelectorGroupBy = (param) => param.IdAgent;

                            switch (representationAmounts)
                            {
                                case RepresentationAmounts.Imports:
                                    // Amount is sales minus discount summed over the group, for
                                    // example rows 100−10 and 50−0 give 140; Name falls back to
                                    // "(Ninguno)" when the first row's agent name is null.
                                    keySelectorSelect = (param) => new ItemSimpleDataGraph()
                                    {
                                        Id = param?.FirstOrDefault()?.IdAgent ?? 0,
                                        Code = param?.FirstOrDefault()?.CodeAgent ?? "",
                                        Name = param?.FirstOrDefault()?.NameAgent ?? "(Ninguno)",
                                        Value = param?.Sum(x => x.SalesAmountHidden - x.DiscountHidden) ?? 0,
                                    };
                                    break;
                                case RepresentationAmounts.Units:
                                    // Same grouping, but the value is the sum of UnitsHidden.
                                    keySelectorSelect = (param) => new ItemSimpleDataGraph()
                                    {
                                        Id = param?.FirstOrDefault()?.IdAgent ?? 0,
                                        Code = param?.FirstOrDefault()?.CodeAgent ?? "",
                                        Name = param?.FirstOrDefault()?.NameAgent ?? "(Ninguno)",
                                        Value = param?.Sum(x => x.UnitsHidden) ?? 0,
                                    };
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                            }

                            break;
                        case DataAbstractionEntity.Agent:
                            modeReportGeneration = ModeReportGeneration.summarized;
                            byWay = ByWay.Agent;

                            // Agent origin mirrors the customer case: keep that agent's movements
                            // and group by customer.
                            keySelectorWhere = (param) => param.IdAgent == EntityOrigin.Id;
                            keySelectorGroupBy = (param) => param.IdCustumer;

                            switch (representationAmounts)
                            {
                                case RepresentationAmounts.Imports:
                                    keySelectorSelect = (param) => new ItemSimpleDataGraph()
                                    {
                                        Id = param?.FirstOrDefault()?.IdCustumer ?? 0,
                                        Code = param?.FirstOrDefault()?.CodeCustumer ?? "",
                                        Name = param?.FirstOrDefault()?.NameCustumer ?? "(Ninguno)",
                                        Value = param?.Sum(x => x.SalesAmountHidden - x.DiscountHidden) ?? 0,
                                    };
                                    break;
                                case RepresentationAmounts.Units:
                                    keySelectorSelect = (param) => new ItemSimpleDataGraph()
                                    {
                                        Id = param?.FirstOrDefault()?.IdCustumer ?? 0,
                                        Code = param?.FirstOrDefault()?.CodeCustumer ?? "",
                                        Name = param?.FirstOrDefault()?.NameCustumer ?? "(Ninguno)",
                                        Value = param?.Sum(x => x.UnitsHidden) ?? 0,
                                    };
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                            }

                            break;
                        case DataAbstractionEntity.Product:
                            // Thrown inside the task, so the outer general catch runs ClearChart
                            // before the exception propagates.
                            throw new NotImplementedException("La gráfica de top ventas interactiva para esta instancia no se encuentra implementada para productos");
                        default:
                            throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                    }

                    // Switches the bar to determinate just before the per-movement loop starts
                    // reporting ValueProgress.
                    await Application.Current.Dispatcher.InvokeAsync(() => IsIndeterminate = false);

                    // When the bag is null the whole chain yields null. The filter runs after the
                    // transform because keySelectorWhere reads the transformed record.
                    var data = bagOfDocumentMovement
                        ?.AsParallel()
                        .WithDegreeOfParallelism(1) // Máxima cantidad de hilos de procesamiento
                        .WithCancellation(cancellationToken) // Cancelación
                        .Select((item) =>
                        {
                            Interlocked.Increment(ref CurrentCount);
                            // Each processed movement reports its position against the bag's
                            // count, for example the 3rd of 4 gives 0.75.
                            var setValueProgress = SetValueProgress(CurrentCount, bagOfDocumentMovement?.Count() ?? 0);

                            // Transformaciones 
                            var result = movementRecordsProcessor.TransformItemByWay(new FilterReport() { ModelDocument = "3,4,5,6" } /*Only de 4 aspectos*/, item, modeReportGeneration, byWay);
                            // Called before filtering and grouping, so the sums read the record as
                            // it is after this call.
                            result?.AjustInCurrencyIfRequire();

                            // The item is returned only after the ValueProgress update task has
                            // finished; the task is null when the rounded value did not change.
                            setValueProgress?.Wait();
                            return result;
                        })
                        .Where((item) => item != null && keySelectorWhere(item))
                        .GroupBy(keySelectorGroupBy)
                        .Select(keySelectorSelect)
                        .OrderByDescending(item => item.Value)
                        ?.ToList();

                    // Gives the caller an empty list instead of null when there was no bag.
                    if (data == null)
                        data = new List<ItemSimpleDataGraph>();

                    await Task.Delay(1);// Poner un pun t de retardo infimo para que se ejecute en otro hilo

                    return await Task.FromResult(data); // result
                }, // Tarea
                cancellationToken: cancellationToken);
            }
            catch (TaskCanceledException TCE)
            {
                await ClearChart();
                throw new TaskCanceledException($"{TCE.Message}\nMomento: --Procesando información para gráfica productos por clasificación--", TCE);
            }
            catch (Exception)
            {
                await ClearChart();
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the stored list and settings always match the
                // last call.
                if (listOfItemSimpleDataGraph?.Any() ?? false)
                    ListOfItemSimpleDataGraph = new List<ItemSimpleDataGraph>(listOfItemSimpleDataGraph);
                else
                    ListOfItemSimpleDataGraph = new List<ItemSimpleDataGraph>();

                DataAbstractionEntity = dataAbstractionEntity;
                RepresentationAmounts = representationAmounts;
            }

            await Application.Current.Dispatcher.InvokeAsync(() => IsIndeterminate = true);
            // Created on the dispatcher because the view binds to it; slices map their size to
            // ItemSimpleDataGraph.Value.
            await Application.Current.Dispatcher.InvokeAsync(() => SeriesCollectionRender = new SeriesCollection(Mappers.Pie<ItemSimpleDataGraph>().Value(item => item.Value)));

            // Created on the calling thread; only its AddRange is sent to the dispatcher.
            SeriesCollectionExport = new SeriesCollection(Mappers.Pie<ItemSimpleDataGraph>().Value(item => item.Value));

            // With no items both collections stay empty, TitleGraph keeps its previous text and
            // only ClearChart follows.
            if (listOfItemSimpleDataGraph?.Any() ?? false)
            {
                // Aquí, se convertirá en SeriesCollection para Grafica y para Exportación
                string formatPoint;
                var titleComplement = "";
                switch (dataAbstractionEntity)
                {
                    case DataAbstractionEntity.Customer:
                        titleComplement = "Agentes de Cliente";
                        break;
                    case DataAbstractionEntity.Agent:
                        titleComplement = "Clientes de Agente";
                        break;
                    case DataAbstractionEntity.Product:
                        throw new NotImplementedException("La gráfica de top de Cliente <-> Agente para esta instancia debe depender de una entidad cliente o agente");
                    default:
                        throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                }

                // Reads the property just set in finally, which equals the parameter; unknown
                // values fall to the currency format. With PriceDecimals 2 the pattern becomes
                // {0:C2}, and the doubled braces survive interpolation as literal braces.
                switch (RepresentationAmounts)
                {
                    case RepresentationAmounts.Imports:
                    default:
                        formatPoint = $"{{0:C{RuntimeEnvironment.PriceDecimals}}}";
                        break;
                    case RepresentationAmounts.Units:
                        formatPoint = $"{{0:N{RuntimeEnvironment.UnitsDecimals}}}";
                        break;
                }

                IEnumerable<PieSeries> dataForRender = null;
                IEnumerable<PieSeries> dataForExport = null;

                // Each series gets three points: the item is at index 2 next to two
                // default-constructed ItemSimpleDataGraph points, except that a negative item goes
                // to index 0 whenever any value in the list is negative.
                if (listOfItemSimpleDataGraph.Where(x => x.Value < 0).Any())
                {
                    // Screen series hide data labels; LabelPoint formats each point's Y with the
                    // chosen pattern.
                    dataForRender = listOfItemSimpleDataGraph.Select((item) => new PieSeries() { Title = item.Name.Trim(), Values = item.Value < 0 ? new ChartValues<ItemSimpleDataGraph> { item, new ItemSimpleDataGraph(), new ItemSimpleDataGraph() } : new ChartValues<ItemSimpleDataGraph> { new ItemSimpleDataGraph(), new ItemSimpleDataGraph(), item, }, DataLabels = false, LabelPoint = (point) => string.Format(formatPoint, point.Y) });
                    // The screen collection is filled at Render priority and the export collection
                    // at the lower Background priority.
                    await Application.Current.Dispatcher.InvokeAsync(() => this.SeriesCollectionRender.AddRange(dataForRender), DispatcherPriority.Render);

                    // Export labels sit outside the slices, and a point whose Y is 0 gets an empty
                    // label.
                    dataForExport = listOfItemSimpleDataGraph.Select((item) => new PieSeries() { Title = item.Name.Trim(), Values = item.Value < 0 ? new ChartValues<ItemSimpleDataGraph> { item, new ItemSimpleDataGraph(), new ItemSimpleDataGraph() } : new ChartValues<ItemSimpleDataGraph> { new ItemSimpleDataGraph(), new ItemSimpleDataGraph(), item, }, DataLabels = true, LabelPoint = (point) => point.Y != 0 ? string.Format(formatPoint, point.Y) : "", LabelPosition = PieLabelPosition.OutsideSlice, Stroke = Brushes.Transparent });
                    await Application.Current.Dispatcher.InvokeAsync(() => this.SeriesCollectionExport.AddRange(dataForExport), DispatcherPriority.Background);
                }
                else
                {
                    dataForRender = listOfItemSimpleDataGraph.Select((item) => new PieSeries() { Title = item.Name.Trim(), Values = new ChartValues<ItemSimpleDataGraph> { new ItemSimpleDataGraph(), new ItemSimpleDataGraph(), item }, DataLabels = false, LabelPoint = (point) => string.Format(formatPoint, point.Y) });
                    await Application.Current.Dispatcher.InvokeAsync(() => this.SeriesCollectionRender.AddRange(dataForRender), DispatcherPriority.Render);

                    // Same layout as the screen series, with outside labels, empty text for zero
                    // points and transparent strokes.
                    dataForExport = listOfItemSimpleDataGraph.Select((item) => new PieSeries() { Title = item.Name.Trim(), Values = new ChartValues<ItemSimpleDataGraph> { new ItemSimpleDataGraph(), new ItemSimpleDataGraph(), item }, DataLabels = true, LabelPoint = (point) => point.Y != 0 ? string.Format(formatPoint, point.Y) : "", LabelPosition = PieLabelPosition.OutsideSlice, Stroke = Brushes.Transparent });
                    await Application.Current.Dispatcher.InvokeAsync(() => this.SeriesCollectionExport.AddRange(dataForExport), DispatcherPriority.Background);
                }

                // titleComplement is always set by this point, because the switch above either
                // assigns it or throws.
                await Application.Current.Dispatcher.InvokeAsync(() => this.TitleGraph = titleComplement ?? "", DispatcherPriority.DataBind);
            }

            // Runs after a successful update as well: it hides progress and clears IsLoading, but
            // it leaves the series and the title as built.
            await ClearChart();
        }

        /// <summary>
        /// Divides the count by the maximum and rounds to two decimals away from zero, for example
        /// 2 of 3 gives 0.67 and 3 of 3 gives 1. It returns a task that sets ValueProgress only
        /// when that value changed, otherwise null.
        /// </summary>
        protected Task SetValueProgress(double CurrentCount, double MaxValue)
        {
            lock (lockProgress)
            {
                var newVal = Math.Round(CurrentCount / MaxValue, 2, MidpointRounding.AwayFromZero);
                if (ValueProgress != newVal)
                {
                    return Task.Run(async () =>
                    {
                        ValueProgress = newVal;
                        await Task.Delay(1);
                    });
                }
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Builds a three-column table with relative widths 1:2:1 (code, name and value), one row
        /// per stored item, in the order produced by UpdateChart.
        /// </summary>
        public PdfPTable GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF)
        {
            int _countColumns = 1;
            int[] widths = new int[] { 1, 2, 1 };
            string[] nameColumn = new string[] { "Código", "Nombre", "Venta" };

            // Takes a snapshot, so the rows come from the list as it was when the export started.
            var items = new List<ItemSimpleDataGraph>(ListOfItemSimpleDataGraph);
            return ExportPDF.GenerateTableFromListOfData<ItemSimpleDataGraph>(widths, nameColumn, (param) =>
            {
                List<PdfPCell> result = new List<PdfPCell>();

                PdfPCell cell1 = new PdfPCell(new iTextSharp.text.Phrase(param.Code, ExportPDF.ContentTableFont)) { HorizontalAlignment = 0 /*0=Left, 1=Centre, 2=Right,*/ };
                result.Add(cell1);
                PdfPCell cell2 = new PdfPCell(new iTextSharp.text.Phrase(param.Name, ExportPDF.ContentTableFont)) { HorizontalAlignment = 0 /*0=Left, 1=Centre, 2=Right,*/ };
                result.Add(cell2);

                // The value cell follows the stored representation: currency with PriceDecimals or
                // a number with UnitsDecimals; any other value throws while the rows are being
                // built.
                switch (RepresentationAmounts)
                {
                    case RepresentationAmounts.Imports:
                        PdfPCell cell3 = new PdfPCell(new iTextSharp.text.Phrase(param.Value.ToString($"C{RuntimeEnvironment.PriceDecimals}"), ExportPDF.ContentTableFont)) { HorizontalAlignment = 2 /*0=Left, 1=Centre, 2=Right,*/ };
                        result.Add(cell3);
                        break;
                    case RepresentationAmounts.Units:
                        PdfPCell cell4 = new PdfPCell(new iTextSharp.text.Phrase(param.Value.ToString($"N{RuntimeEnvironment.UnitsDecimals}"), ExportPDF.ContentTableFont)) { HorizontalAlignment = 2 /*0=Left, 1=Centre, 2=Right,*/ };
                        result.Add(cell4);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                }

                return result.ToArray();
            }, items, _countColumns);
        }

        /// <summary>
        /// Returns null when no view has been attached.
        /// </summary>
        public LiveCharts.Wpf.PieChart GetChart()
        {
            return this.GraphRingTopByView?.ChartOfThisView;
        }

        #region Private function

        private void LoadInitialResources()
        {
        }

        /// <summary>
        /// Resets the progress UI on the dispatcher, then clears IsLoading and raises a requery so
        /// DataClickCommand can be enabled again.
        /// </summary>
        private async Task ClearChart()
        {
            await Application.Current.Dispatcher.InvokeAsync(() => this.VisibilityProgress = Visibility.Collapsed);
            await Application.Current.Dispatcher.InvokeAsync(() => this.IsIndeterminate = false);
            await Application.Current.Dispatcher.InvokeAsync(() => this.ValueProgress = 0);

            IsLoading = false;
            CommandManager.InvalidateRequerySuggested();


        }

        #endregion

    }
}
