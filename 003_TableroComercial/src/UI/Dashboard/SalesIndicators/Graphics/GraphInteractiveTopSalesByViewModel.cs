/*
 * Builds an interactive horizontal bar chart of the ten customers or agents with the highest
 * sales, measured either as amount minus discount or as units, and exports the same ranking to a
 * PDF table. UpdateChart transforms a bag of document movements in parallel on a worker thread,
 * groups them by entity and keeps the top ten. It then rebuilds the displayed and exported series
 * and the axis texts on the UI dispatcher while driving the progress-bar properties. The IsLoading
 * and IsProcessingClick flags gate DataClickCommand, whose handler forwards the clicked item to
 * ActionsLaterDataClick; when loading ends with data, the first-ranked item is sent to that
 * handler as well. GetTablePdfForExport reads ListOfItemSimpleDataGraph and RepresentationAmounts
 * as the last UpdateChart left them, so it needs that call to have run first.
 */
#region Directives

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
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using static Tablero_Comercial.Domain.Utilities.UtilitiesForParallelism;

#endregion Directives

namespace Tablero_Comercial.UI.Dashboard.SalesIndicators.Graphics
{
    /// <summary>
    /// Within this class only UpdateChart fills the series, axis texts and progress values; the
    /// constructor only creates DataClickCommand, so a new instance shows an empty chart until
    /// UpdateChart completes.
    /// </summary>
    internal class GraphInteractiveTopSalesByViewModel : ViewModelBase
    {
        #region Public Properties

        /// <summary>
        /// Metodo que se ejecuta al terminar de procesar el click en la informacion de la grafica
        /// obtenida al ejecutar el comando de la grafica (<see cref="DataClickCommand"/>)
        /// </summary>
        /// <remarks>
        /// Se valida en el ViewModel donde se define y se inicializa si no esta definida la propieda
        /// se crea una funcion básica que muestra un mensaje de información sobre el cliente o
        /// agente según el valor recibido al ejecutar <see cref="DataClickCommand"/>
        /// </remarks>
        public Func<ItemSimpleDataGraph, DataAbstractionEntity, RepresentationAmounts, Task> ActionsLaterDataClick { get; set; }

        /// <summary>
        /// Enum que define la representación de los valores mostrados en las series de la grafica
        /// </summary>
        public RepresentationAmounts RepresentationAmounts { get; private set; }

        /// <summary>
        /// Enum que define la abstraccion de los datos que se representan en las series de la grafica
        /// </summary>
        public DataAbstractionEntity DataAbstractionEntity { get; private set; }

        /// <summary>
        /// Property que indica si la grafica contiene una o dos series
        /// </summary>
        public bool IsInverterSeries { get; private set; }

        /// <summary>
        /// Lista de datos de la gráfica utilizado para exportar pdf
        /// </summary>
        public List<ItemSimpleDataGraph> ListOfItemSimpleDataGraph { get; set; }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Usercontrol donde es usado el ViewModel
        /// </summary>
        /// <remarks>
        /// Si esta property es ingresada es usada al llamar el método
        /// <see cref="GetChart"/> que retorna el componente
        /// <see cref="UserControl"/> <see cref="GraphInteractiveTopSalesByView.ChartOfThisView"/>
        /// </remarks>
        public GraphInteractiveTopSalesByView GraphInteractiveTopSalesByView { private get; set; }

        #endregion Private Properties

        #region Graphic Properties

        /// <summary>
        /// Title de la grafica
        /// </summary>
        public string TitleGraph
        {
            // The getter returns the backing field and the setter always raises OnPropertyChanged
            // with the property's own name, even when the value is unchanged; each bindable
            // property below that has a backing field follows this same pattern.
            get { return _titleGraph; }
            set
            {
                _titleGraph = value;
                OnPropertyChanged(nameof(TitleGraph));
            }
        }

        /// <summary>
        /// UpdateChart sets this to "Top ventas" followed by the plural entity name, "Clientes" or
        /// "Agentes".
        /// </summary>
        private string _titleGraph;

        /// <summary>
        /// Series que la grafica muestra en su representación visual
        /// </summary>
        public SeriesCollection SeriesCollectionRender
        {
            // UpdateChart replaces the whole collection instead of editing it, so the binding
            // picks up the new reference through OnPropertyChanged; CanDataClickCommand also reads
            // it and requires at least one series before a click can run.
            get { return _SeriesCollectionRender; }
            set
            {
                _SeriesCollectionRender = value;
                OnPropertyChanged(nameof(SeriesCollectionRender));
            }
        }

        private SeriesCollection _SeriesCollectionRender;

        /// <summary>
        /// Tamaño de la fuente utilizado en el componente visual
        /// </summary>
        public double FontSizeToolTip
        {
            get { return _fontSizeToolTip; }
            set
            {
                _fontSizeToolTip = value;
                OnPropertyChanged(nameof(FontSizeToolTip));
            }
        }

        private double _fontSizeToolTip;

        /// <summary>
        /// Llenanda del objeto <see cref="LegendLocation"/> de la grafica
        /// </summary>
        public LegendLocation LegendLocation
        {
            get { return _legendLocation; }
            set
            {
                _legendLocation = value;
                OnPropertyChanged(nameof(LegendLocation));
            }
        }

        private LegendLocation _legendLocation;

        /// <summary>
        /// Tamaño de la fuente utilizado en los ejes del componente visual
        /// </summary>
        public double FontSizeAxis
        {
            get { return _fontSizeAxis; }
            set
            {
                _fontSizeAxis = value;
                OnPropertyChanged(nameof(FontSizeAxis));
            }
        }

        private double _fontSizeAxis;

        /// <summary>
        /// Property utilizada en componente visual
        /// </summary>
        public string AxisTitleX
        {
            // UpdateChart sets this to "Importe" or "Unidades" according to the representation of
            // the values.
            get { return _axisTitleX; }
            set
            {
                _axisTitleX = value;
                OnPropertyChanged(nameof(AxisTitleX));
            }
        }

        private string _axisTitleX;

        /// <summary>
        /// Property utilizada en componente visual
        /// </summary>
        public string AxisTitleY
        {
            // UpdateChart sets this to the same plural entity name used in the title.
            get { return _axisTitleY; }
            set
            {
                _axisTitleY = value;
                OnPropertyChanged(nameof(AxisTitleY));
            }
        }

        private string _axisTitleY;

        /// <summary>
        /// Visualización de labels en el eje X
        /// </summary>
        public bool IsShowLabelsAxisX
        {
            get { return _isShowLabelsAxisX; }
            set
            {
                _isShowLabelsAxisX = value;
                OnPropertyChanged(nameof(IsShowLabelsAxisX));
            }
        }

        private bool _isShowLabelsAxisX;

        /// <summary>
        /// Visualización de labels en el eje Y
        /// </summary>
        public bool IsShowLabelsAxisY
        {
            get { return _isShowLabelsAxisY; }
            set
            {
                _isShowLabelsAxisY = value;
                OnPropertyChanged(nameof(IsShowLabelsAxisY));
            }
        }

        private bool _isShowLabelsAxisY;

        /// <summary>
        /// Función que permite formatear el texto de los labels en el eje X
        /// </summary>
        public Func<double, string> LabelFormatterAxisX
        {
            // UpdateChart sets this to format the value axis: the "C" currency format with
            // RuntimeEnvironment.PriceDecimals for amounts, or the "N" number format with
            // RuntimeEnvironment.UnitsDecimals for units.
            get { return _labelFormatterAxisX; }
            set
            {
                _labelFormatterAxisX = value;
                OnPropertyChanged(nameof(LabelFormatterAxisX));
            }
        }

        private Func<double, string> _labelFormatterAxisX;

        /// <summary>
        /// Función que permite formatear el texto de los labels en el eje Y
        /// </summary>
        public Func<double, string> LabelFormatterAxisY
        {
            // UpdateChart sets this to turn a bar's position on the category axis back into its
            // rank, so the top bar reads 1.
            get { return _labelFormatterAxisY; }
            set
            {
                _labelFormatterAxisY = value;
                OnPropertyChanged(nameof(LabelFormatterAxisY));
            }
        }

        private Func<double, string> _labelFormatterAxisY;

        #endregion Graphic Properties

        /// <summary>
        /// Propiedad que muestra la barra de progreso mientras se carga la gráfica
        /// </summary>
        public Visibility VisibilityProgress
        {
            // Set to Visible when UpdateChart starts and back to Collapsed by
            // FinishUpdateChartAsync, on both the success path and the failure path.
            get { return _VisibilityProgress; }
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged(nameof(VisibilityProgress));
            }
        }

        private Visibility _VisibilityProgress;

        /// <summary>
        /// Propiedad que maneja la velocidad de la barra de progreso
        /// </summary>
        public bool IsIndeterminate
        {
            // True while UpdateChart is choosing its grouping functions; set to false before the
            // parallel pass so that ValueProgress is shown as real progress.
            get { return _IsIndeterminate; }
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged(nameof(IsIndeterminate));
            }
        }

        private bool _IsIndeterminate;

        /// <summary>
        /// Locked by SetValueProgress around the comparison of the new value with ValueProgress and
        /// the decision to schedule an update.
        /// </summary>
        private readonly object lockProgress;

        /// <summary>
        /// Valor de la barra de progreso
        /// </summary>
        public double ValueProgress
        {
            // Holds a fraction from 0 to 1 rounded to two decimals, not a percentage; UpdateChart
            // resets it to 0 at its start and end.
            get { return _ValueProgress; }
            set
            {
                _ValueProgress = value;
                OnPropertyChanged(nameof(ValueProgress));
            }
        }

        private double _ValueProgress;

        /// <summary>
        /// A second copy of the bars for export, styled with data labels and no stroke, while
        /// SeriesCollectionRender is the one bound to the view.
        /// </summary>
        public SeriesCollection SeriesCollectionExport { get; protected set; }

        #region TopSales

        /// <summary>
        /// Returns null when GraphInteractiveTopSalesByView has not been set.
        /// </summary>
        public CartesianChart GetChart()
        {
            return GraphInteractiveTopSalesByView?.ChartOfThisView;
        }

        /// <summary>
        /// Builds a three-column table of code, name and value from the current top list; the value
        /// column's format follows the RepresentationAmounts stored by the last UpdateChart.
        /// </summary>
        public iTextSharp.text.pdf.PdfPTable GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF)
        {
            int columnsOtherHeader = 1;
            // One width per header column, in the same order as otherHeader: code, name and value.
            int[] widhtsCells = { 1, 2, 1 };
            string[] otherHeader = { "Código", "Nombre", "Venta" };
            // The table is built from a new list, so a later UpdateChart that replaces
            // ListOfItemSimpleDataGraph does not change the list being iterated here.
            var listOfItemSimpleDataGraphImport = new List<ItemSimpleDataGraph>(ListOfItemSimpleDataGraph);
            System.Func<ItemSimpleDataGraph, iTextSharp.text.pdf.PdfPCell[]> funcFillDataForTable = null;
            // Both branches emit code and name left-aligned and the value right-aligned; only the
            // number format of the value differs.
            switch (RepresentationAmounts)
            {
                case RepresentationAmounts.Imports:
                    funcFillDataForTable = param =>
                    {
                        var listOfCellsTemp = new List<iTextSharp.text.pdf.PdfPCell>();

                        var cellTemp = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(param.Code, ExportPDF.ContentTableFont));
                        cellTemp.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_LEFT;
                        listOfCellsTemp.Add(cellTemp);

                        var cellTempTwo = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(param.Name, ExportPDF.ContentTableFont));
                        cellTempTwo.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_LEFT;
                        listOfCellsTemp.Add(cellTempTwo);

                        // "C" with PriceDecimals uses the currency symbol and digit grouping of
                        // the current culture; with PriceDecimals 2 a value of 1234.5 shows two
                        // decimals, as in 1,234.50 under a comma-grouping culture.
                        var cellTempThird = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(param.Value.ToString($"C{RuntimeEnvironment.PriceDecimals}"), ExportPDF.ContentTableFont));
                        cellTempThird.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_RIGHT;
                        listOfCellsTemp.Add(cellTempThird);

                        return listOfCellsTemp.ToArray();
                    };
                    break;

                case RepresentationAmounts.Units:
                    funcFillDataForTable = param =>
                    {
                        var listOfCellsTemp = new List<iTextSharp.text.pdf.PdfPCell>();

                        var cellTemp = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(param.Code, ExportPDF.ContentTableFont));
                        cellTemp.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_LEFT;
                        listOfCellsTemp.Add(cellTemp);

                        var cellTempTwo = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(param.Name, ExportPDF.ContentTableFont));
                        cellTempTwo.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_LEFT;
                        listOfCellsTemp.Add(cellTempTwo);

                        // "N" with UnitsDecimals gives grouped digits without a currency symbol;
                        // with UnitsDecimals 2 a value of 1234 becomes 1,234.00 under a
                        // comma-grouping culture.
                        var cellTempThird = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(param.Value.ToString($"N{RuntimeEnvironment.UnitsDecimals}"), ExportPDF.ContentTableFont));
                        cellTempThird.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_RIGHT;
                        listOfCellsTemp.Add(cellTempThird);

                        return listOfCellsTemp.ToArray();
                    };
                    break;
            }

            // The copied list and the filler chosen above are handed to ExportPDF, which produces
            // the table from them.
            return ExportPDF.GenerateTableFromListOfData(widhtsCells, otherHeader, funcFillDataForTable, listOfItemSimpleDataGraphImport, columnsOtherHeader);
        }

        /// <summary>
        /// Bound to the chart's data click; its parameter is either a LiveCharts ChartPoint or an
        /// ItemSimpleDataGraph.
        /// </summary>
        public ICommand DataClickCommand { get; private set; }

        #endregion TopSales

        /// <summary>
        /// True from the start of UpdateChart until FinishUpdateChartAsync runs, and while it is
        /// true CanDataClickCommand returns false.
        /// </summary>
        private bool IsLoading = false;

        public GraphInteractiveTopSalesByViewModel()
        {
            // RelayCommandAsync pairs the async handler with CanDataClickCommand, which is
            // re-queried after each call to CommandManager.InvalidateRequerySuggested in this
            // class.
            DataClickCommand = new RelayCommandAsync<object>(ExecuteDataClickCommandAsync, CanDataClickCommand);
        }

        private void LoadInitialResources()
        {
        }

        #region TopSales

        /// <summary>
        /// A click is allowed only when the user has both the Access and Graph flags of
        /// A_Dash_SalesIndicators, a null authorization object counting as false, at least one
        /// series is shown, and neither a load nor an earlier click is running.
        /// </summary>
        private bool CanDataClickCommand(object obj) => (Authorization.A_Dash_SalesIndicators?.Access ?? false) && (Authorization.A_Dash_SalesIndicators?.Graph ?? false) && (SeriesCollectionRender?.Any() ?? false) && !IsLoading && !IsProcessingClick;

        /// <summary>
        /// Set for the duration of ExecuteDataClickCommandAsync so a second click cannot start
        /// while ActionsLaterDataClick is still awaited.
        /// </summary>
        private bool IsProcessingClick = false;

        /// <summary>
        /// Forwards the clicked item, together with the entity kind and representation stored by
        /// the last UpdateChart, to ActionsLaterDataClick; parameters of any other type are
        /// ignored.
        /// </summary>
        private async Task ExecuteDataClickCommandAsync(object obj)
        {
            IsProcessingClick = true;
            // Makes bound controls query CanExecute again at once, so they are disabled while the
            // handler runs.
            CommandManager.InvalidateRequerySuggested();
            try
            {
            // With a ChartPoint, the item comes from its Instance, which is the object held in the
            // series' ChartValues, and that object is the result of Clone and not the element
            // stored in ListOfItemSimpleDataGraph.
            if (obj is ChartPoint chartPoint &&
                chartPoint.Instance is ItemSimpleDataGraph instanceSerie)
            {
                await ActionsLaterDataClick(instanceSerie, DataAbstractionEntity, RepresentationAmounts);
            }
            else if (obj is ItemSimpleDataGraph instanceSerieDirect)
            {
                await ActionsLaterDataClick(instanceSerieDirect, DataAbstractionEntity, RepresentationAmounts);
            }
            }
            finally
            {
            // The flag is cleared whether ActionsLaterDataClick completes or throws, so
            // CanDataClickCommand can return true again.
            IsProcessingClick = false;
            CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Computes the top ten for the given entity kind and representation from the bag of
        /// movements, stores them and the arguments, and rebuilds the chart only when
        /// isInverterSeries is true; the cancellation token reaches both Task.Run and the parallel
        /// query.
        /// </summary>
        public async Task UpdateChart(DataAbstractionEntity dataAbstractionEntity, RepresentationAmounts representationAmounts, bool isInverterSeries, ConcurrentBag<DocumentMovent> bagOfDocumentMovement, CancellationToken cancellationToken)
        {
            // Blocks clicks before anything changes, so a click cannot read a half-built state.
            IsLoading = true;
            CommandManager.InvalidateRequerySuggested();

            // Progress properties are written through the application dispatcher, so the bound
            // values change on the UI thread whichever thread calls UpdateChart.
            await Application.Current.Dispatcher.InvokeAsync(() => { ValueProgress = 0d; });
            await Application.Current.Dispatcher.InvokeAsync(() => { IsIndeterminate = true; });
            await Application.Current.Dispatcher.InvokeAsync(() => { VisibilityProgress = Visibility.Visible; });

            List<ItemSimpleDataGraph> listOfItemSimpleDataGraph = null;
            try
            {
                // The grouping and ranking run on a thread-pool thread, keeping the UI thread free
                // while the movements are processed.
                listOfItemSimpleDataGraph = await Task.Run<List<ItemSimpleDataGraph>>(async () =>
                {
                    var modeReportGeneration = ModeReportGeneration.summarized;
                    var byWay = ByWay.Document;
                    var movementRecordsProcessor = new UseMovementRecordsProcessor();
                    Func<DocumentMovent, int> groupByEntityFunc = null;
                    Func<IGrouping<int, DocumentMovent>, ItemSimpleDataGraph> selectInfoEntityFunc = null;
                    // Each accepted entity kind picks the ByWay passed to the transform, the
                    // grouping key, and a selector for the chosen representation; Product and any
                    // unknown value throw, and the catch blocks below reset the progress bar
                    // before rethrowing.
                    switch (dataAbstractionEntity)
                    {
                        case DataAbstractionEntity.Customer:
                            modeReportGeneration = ModeReportGeneration.summarized;
                            byWay = ByWay.Customer;
                            groupByEntityFunc = param => param.IdCustumer;
                            switch (representationAmounts)
                            {
                                case RepresentationAmounts.Imports:
                                    // GroupBy never produces an empty group, so First() always
                                    // succeeds here; id, code and name come from the first
                                    // movement of the group.
                                    selectInfoEntityFunc = param => new ItemSimpleDataGraph
                                    {
                                        Id = param.First().IdCustumer,
                                        Code = param.First().CodeCustumer,
                                        Name = param.First().NameCustumer,
                                        Value = param.Sum(x => x.SalesAmountHidden - x.DiscountHidden),
                                    };
                                    break;

                                case RepresentationAmounts.Units:
                                    selectInfoEntityFunc = param => new ItemSimpleDataGraph
                                    {
                                        Id = param.First().IdCustumer,
                                        Code = param.First().CodeCustumer,
                                        Name = param.First().NameCustumer,
                                        Value = param.Sum(x => x.UnitsHidden),
                                    };
                                    break;

                                // Reached only when representationAmounts is neither Imports nor
                                // Units.
                                default: throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                            }
                            break;

                        case DataAbstractionEntity.Agent:
                            modeReportGeneration = ModeReportGeneration.summarized;
                            byWay = ByWay.Agent;
                            // The agent branch mirrors the customer branch but groups by IdAgent
                            // and takes the agent's code and name.
                            groupByEntityFunc = param => param.IdAgent;
                            switch (representationAmounts)
                            {
                                case RepresentationAmounts.Imports:
                                    selectInfoEntityFunc = param => new ItemSimpleDataGraph
                                    {
                                        Id = param.First().IdAgent,
                                        Code = param.First().CodeAgent,
                                        Name = param.First().NameAgent,
                                        Value = param.Sum(x => x.SalesAmountHidden - x.DiscountHidden),
                                    };
                                    break;

                                case RepresentationAmounts.Units:
                                    selectInfoEntityFunc = param => new ItemSimpleDataGraph
                                    {
                                        Id = param.First().IdAgent,
                                        Code = param.First().CodeAgent,
                                        Name = param.First().NameAgent,
                                        Value = param.Sum(x => x.UnitsHidden),
                                    };
                                    break;

                                default: throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                            }
                            break;

                        case DataAbstractionEntity.Product:
                            // This check runs on the worker thread and the exception reaches the
                            // general catch below.
                            throw new NotImplementedException("La gráfica de top ventas interactiva para esta instancia no se encuentra implementada para productos");

                        default: throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                    }

                    // From here on, progress is shown as the fraction of movements already
                    // transformed.
                    await Application.Current.Dispatcher.InvokeAsync(() => { IsIndeterminate = false; });

                    // Shared by all parallel workers and incremented with Interlocked, so each
                    // transformed movement adds exactly one to the count.
                    int CurrentCount = 0;
                    Func<DocumentMovent, DocumentMovent> funcTransform = item =>
                    {
                        Interlocked.Increment(ref CurrentCount);
                        // The fraction is the count over the bag size; after 50 of 200 movements
                        // it is 0.25.
                        var SetValueProgressTask = SetValueProgress(CurrentCount, bagOfDocumentMovement.Count());

                        // The currency adjustment and the transform work on the result of Clone
                        // rather than on the item held in the bag.
                        var itemInternal = (DocumentMovent)item.Clone();
                        itemInternal?.AjustInCurrencyIfRequire();
                        var itemTransform =
                          movementRecordsProcessor.TransformItemByWay(new FilterReport { ModelDocument = "3,4,5,6" }, itemInternal, modeReportGeneration, byWay);

                        // Waits for the scheduled progress update, if there is one, before the
                        // transformed item moves on; SetValueProgress returns null when there was
                        // nothing to update.
                        SetValueProgressTask?.Wait();
                        return itemTransform;
                    };

                    // Transforms movements in parallel with a degree taken from
                    // GetDegreeOfParallelismFromPercentProcessor, groups them by entity, sums each
                    // group, orders by Value descending and keeps at most ten items; a null bag
                    // yields an empty list.
                    var listOfItemSimpleDataGraphTop = bagOfDocumentMovement?
                                         .AsParallel()
                                         .WithDegreeOfParallelism(GetDegreeOfParallelismFromPercentProcessor())
                                         .WithCancellation(cancellationToken)
                                         .Select(
                                                 funcTransform
                                                )
                                         .Where(item => item is not null)
                                         .GroupBy(
                                             groupByEntityFunc
                                             ).Select(
                                               selectInfoEntityFunc
                                                 )
                                         .OrderByDescending(item => item.Value)
                                         .Take(10)
                                         .ToList() ?? new List<ItemSimpleDataGraph>();

                    await Task.Delay(1);
                    // The list is returned as the result of Task.Run and assigned to
                    // listOfItemSimpleDataGraph.
                    return await Task.FromResult(listOfItemSimpleDataGraphTop);
                }, cancellationToken);
            }
            catch (TaskCanceledException TCE)
            {
                // The progress bar is reset and the cancellation is rethrown with a note of the
                // stage that was running, keeping the original as the inner exception.
                await FinishUpdateChartAsync();
                throw new TaskCanceledException(TCE.Message + "\nMomento: --Procesando información para gráfica top de ventas--", TCE);
            }
            catch (Exception)
            {
                // Any other failure, such as the exceptions from the entity switch, resets the
                // progress bar and is rethrown unchanged.
                await FinishUpdateChartAsync();
                throw;
            }
            finally
            {
                // Runs on success and on failure, so ListOfItemSimpleDataGraph is never left null
                // after a call, and it is empty when nothing was computed.
                if (listOfItemSimpleDataGraph?.Any() ?? false)
                {
                    ListOfItemSimpleDataGraph = new List<ItemSimpleDataGraph>(listOfItemSimpleDataGraph);
                }
                else
                {
                    ListOfItemSimpleDataGraph = new List<ItemSimpleDataGraph>();
                }
                // These values are stored even on failure; the click handler and the PDF export
                // read them afterwards.
                DataAbstractionEntity = dataAbstractionEntity;
                RepresentationAmounts = representationAmounts;
                IsInverterSeries = isInverterSeries;
            }

            // When isInverterSeries is false the previous series and axis texts stay as they were,
            // and only the stored list and settings change.
            if (IsInverterSeries)
            {
                var titleComplement = "";
                // The entity switch is repeated here to choose the plural used in the title and on
                // the category axis.
                switch (dataAbstractionEntity)
                {
                    case DataAbstractionEntity.Customer:
                        titleComplement = "Clientes";
                        break;

                    case DataAbstractionEntity.Agent:
                        titleComplement = "Agentes";
                        break;

                    case DataAbstractionEntity.Product:
                        throw new NotImplementedException("La gráfica de top ventas interactiva para esta instancia no se encuentra implementada para productos");

                    default: throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                }
                var presentationIn = "";

                var quantityElementInChart = listOfItemSimpleDataGraph.Count;

                switch (RepresentationAmounts)
                {
                    case RepresentationAmounts.Imports:
                        presentationIn = "Importe";

                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // RowSeries draws horizontal bars, so the value goes on X and the
                            // position on Y; this render series is queued at Render priority.
                            SeriesCollectionRender = new SeriesCollection
                                                        {
                                                            new RowSeries
                                                                {
                                                                    // The mapper places item index i at Y = Count - i;
                                                                    // with ten items the largest is at Y 10 and the
                                                                    // tenth at Y 1, so the ranking reads from top to
                                                                    // bottom, and the tooltip label shows the name
                                                                    // followed by the amount.
                                                                    Title = "Venta",
                                                                    Values = new ChartValues<ItemSimpleDataGraph>(listOfItemSimpleDataGraph.Select(x=>(ItemSimpleDataGraph)x.Clone())),
                                                                    Fill = (Brush)new BrushConverter().ConvertFromString("#2C2E5C"),
                                                                    Foreground = (Brush)new BrushConverter().ConvertFromString("#2195f2"),
                                                                    Configuration = Mappers.Xy<ItemSimpleDataGraph>().Y((value,index)=> listOfItemSimpleDataGraph.Count - index).X((value,index)=> value.Value),
                                                                    LabelPoint =point=> ((ItemSimpleDataGraph)point.Instance).Name+" "+point.X.ToString($"C{RuntimeEnvironment.PriceDecimals}")
                                                                 },
                                                        };
                        }, DispatcherPriority.Render);

                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // The value axis uses the same currency format as the PDF table.
                            LabelFormatterAxisX = value => value.ToString($"C{RuntimeEnvironment.PriceDecimals}");
                        }, DispatcherPriority.DataBind);

                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // Inverts the mapper's position into a rank: with ten items, Y 10
                            // gives (10 - 10) + 1 = 1 and Y 1 gives 10.
                            LabelFormatterAxisY = value => ((listOfItemSimpleDataGraph.Count - value) + 1).ToString();
                        }, DispatcherPriority.DataBind);

                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // The export copy repeats the same mapper but shows data labels
                            // parallel to the bars that contain only the value, without the name,
                            // and it is built at Background priority after the displayed chart.
                            SeriesCollectionExport = new SeriesCollection
                                                        {
                                                            new RowSeries
                                                                {
                                                                    Title = "Venta",
                                                                    Values = new ChartValues<ItemSimpleDataGraph>(listOfItemSimpleDataGraph.Select(x=>(ItemSimpleDataGraph)x.Clone())),
                                                                    Fill = (Brush)new BrushConverter().ConvertFromString("#2C2E5C"),
                                                                    Foreground = (Brush)new BrushConverter().ConvertFromString("#2195f2"),
                                                                    Stroke = Brushes.Transparent,
                                                                    StrokeThickness = 0,
                                                                    LabelsPosition = BarLabelPosition.Parallel,
                                                                    DataLabels = true,
                                                                    Configuration = Mappers.Xy<ItemSimpleDataGraph>().Y((value,index)=> listOfItemSimpleDataGraph.Count - index).X((value,index)=> value.Value),
                                                                    LabelPoint =point=> (point.X.ToString($"C{RuntimeEnvironment.PriceDecimals}")) ?? "",
                                                                 },
                                                        };
                        }, DispatcherPriority.Background);
                        break;

                    case RepresentationAmounts.Units:
                        presentationIn = "Unidades";

                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // The units branch matches the amounts branch except that values are
                            // formatted with "N" and UnitsDecimals.
                            SeriesCollectionRender = new SeriesCollection
                                                        {
                                                            new RowSeries
                                                                {
                                                                    Title = "Venta",
                                                                    Values = new ChartValues<ItemSimpleDataGraph>(listOfItemSimpleDataGraph.Select(x=>(ItemSimpleDataGraph)x.Clone())),
                                                                    Fill = (Brush)new BrushConverter().ConvertFromString("#2C2E5C"),
                                                                    Foreground = (Brush)new BrushConverter().ConvertFromString("#2195f2"),
                                                                    Configuration = Mappers.Xy<ItemSimpleDataGraph>().Y((value,index)=> listOfItemSimpleDataGraph.Count - index).X((value,index)=> value.Value),
                                                                    LabelPoint =point=> ((ItemSimpleDataGraph)point.Instance).Name+" "+point.X.ToString($"N{RuntimeEnvironment.UnitsDecimals}")
                                                                 },
                                                        };
                        }, DispatcherPriority.Render);

                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            LabelFormatterAxisX = value => value.ToString($"N{RuntimeEnvironment.UnitsDecimals}");
                        }, DispatcherPriority.DataBind);

                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            LabelFormatterAxisY = value => ((listOfItemSimpleDataGraph.Count - value) + 1).ToString();
                        }, DispatcherPriority.DataBind);

                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SeriesCollectionExport = new SeriesCollection
                                                        {
                                                            new RowSeries
                                                                {
                                                                    Title = "Venta",
                                                                    Values = new ChartValues<ItemSimpleDataGraph>(listOfItemSimpleDataGraph.Select(x=>(ItemSimpleDataGraph)x.Clone())),
                                                                    Fill = (Brush)new BrushConverter().ConvertFromString("#2C2E5C"),
                                                                    Foreground = (Brush)new BrushConverter().ConvertFromString("#2195f2"),
                                                                    Stroke = Brushes.Transparent,
                                                                    StrokeThickness = 0,
                                                                    LabelsPosition = BarLabelPosition.Parallel,
                                                                    DataLabels = true,
                                                                    Configuration = Mappers.Xy<ItemSimpleDataGraph>().Y((value,index)=> listOfItemSimpleDataGraph.Count - index).X((value,index)=> value.Value),
                                                                    LabelPoint =point=> (point.X.ToString($"N{RuntimeEnvironment.UnitsDecimals}")) ?? "",
                                                                 },
                                                        };
                        }, DispatcherPriority.Background);
                        break;

                    default: throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                }

                // The title and axis texts are set last, at DataBind priority, after the series
                // are in place.
                await Application.Current.Dispatcher.InvokeAsync(() => { TitleGraph = $"Top ventas {titleComplement}"; }, DispatcherPriority.DataBind);
                await Application.Current.Dispatcher.InvokeAsync(() => { AxisTitleY = $"{titleComplement}"; }, DispatcherPriority.DataBind);
                await Application.Current.Dispatcher.InvokeAsync(() => { IsShowLabelsAxisX = true; }, DispatcherPriority.DataBind);
                await Application.Current.Dispatcher.InvokeAsync(() => { AxisTitleX = $"{presentationIn}"; }, DispatcherPriority.DataBind);
            }

            // The success path ends here, and the catch blocks call the same local function before
            // rethrowing.
            await FinishUpdateChartAsync();

            // Resets the progress bar, clears IsLoading, and then, if there is data, selects the
            // first-ranked item.
            async Task FinishUpdateChartAsync()
            {
                await Application.Current.Dispatcher.InvokeAsync(() => { VisibilityProgress = Visibility.Collapsed; }, DispatcherPriority.DataBind);
                await Application.Current.Dispatcher.InvokeAsync(() => { IsIndeterminate = false; }, DispatcherPriority.DataBind);
                await Application.Current.Dispatcher.InvokeAsync(() => { ValueProgress = 0d; }, DispatcherPriority.DataBind);

                // IsLoading is cleared only after the progress bar is hidden, and the requery that
                // follows lets the click command become enabled again.
                IsLoading = false;

                CommandManager.InvalidateRequerySuggested();
                // After a load with results, the top item, the one with the highest Value, is
                // passed to the click handler as if the user had clicked it.
                if (listOfItemSimpleDataGraph?.Any() ?? false)
                {
                    // This calls the handler directly rather than through DataClickCommand, so
                    // CanDataClickCommand is not checked for this automatic selection.
                    await Application.Current.Dispatcher.InvokeAsync(() => ExecuteDataClickCommandAsync(listOfItemSimpleDataGraph.FirstOrDefault()), DispatcherPriority.Render);
                }
            }
        }

        #endregion TopSales

        #region Value Progress Bar

        /// <summary>
        /// Computes the rounded progress fraction and, only when it differs from the current
        /// ValueProgress, starts a task that assigns it; otherwise it returns null.
        /// </summary>
        protected Task SetValueProgress(double CurrentCount, double MaxValue)
        {
            lock (lockProgress)
            {
                // Rounds to two decimals with ties away from zero; 37 of 200 gives 0.185, which
                // becomes 0.19.
                var newVal = Math.Round(CurrentCount / MaxValue, 2, MidpointRounding.AwayFromZero);
                // Skipping equal values avoids scheduling a task and raising OnPropertyChanged for
                // every movement when many of them share the same rounded fraction.
                if (ValueProgress != newVal)
                {
                    return Task.Run(async () =>
                   {
                       // Unlike the other progress writes in this class, this assignment runs on a
                       // thread-pool task and not through the dispatcher.
                       ValueProgress = newVal;
                       await Task.Delay(1);
                       return;
                   });
                }
            }
            // Null means no update was needed, and the caller in UpdateChart handles it with
            // ?.Wait().
            return null;
        }

        #endregion Value Progress Bar
    }
}
