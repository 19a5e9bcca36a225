/*
 * Ranks the ten products with the highest sales, or the most units sold, for one customer or
 * agent, shows them as a column chart and can return the same ranking as a PDF table. UpdateChart
 * computes the ranking on a worker thread from a bag of document movements. Progress and chart
 * properties are pushed to the WPF UI thread through the dispatcher. The last non-empty ranking,
 * entity and representation are kept so that GetTablePdfForExport, called later, exports what was
 * last charted. SetValueProgress is called from inside the calculation and shares a lock with
 * nothing else in the class.
 */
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
using System.Windows.Input;
using System.Windows.Media;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;
using Brushes = System.Windows.Media.Brushes;

namespace Tablero_Comercial.UI.Dashboard.SalesIndicators.Graphics
{
    /// <summary>
    /// View model behind the top-products chart; UpdateChart must run before GetTablePdfForExport
    /// has data to export, and GraphTopProductCartesianView must be assigned before GetChart is
    /// called, or that call throws a NullReferenceException.
    /// </summary>
    internal class GraphTopProductCartesianViewModel : ViewModelBase
    {
        #region Atributos privados

        private SeriesCollection _SeriesCollectionRender;
        private string _titleGraph = string.Empty;
        private double _fontSizeToolTip = 13;
        private double _fontSizeAxis = 15;
        private LiveCharts.LegendLocation _legendLocation;
        private string _axisTitleX = string.Empty;
        private string _axisTitleY;
        private bool _isShowLabelsAxisX;
        private bool _isShowLabelsAxisY;
        private Func<double, string> _labelFormatterAxisX;
        private Func<double, string> _labelFormatterAxisY;
        private System.Windows.Visibility _VisibilityProgress = System.Windows.Visibility.Collapsed;
        private string _DescriptionLabelProgress = string.Empty;
        private bool _IsIndeterminate;
        private double _ValueProgress;
        /// <summary>
        /// Guards the compare-and-set of ValueProgress inside SetValueProgress, so the value is
        /// read and the decision to update is taken as one step.
        /// </summary>
        private readonly object lockProgress = new object();

        #endregion Atributos privados

        #region Propiedades

        //Vinculante
        #region Widget/Grafica

        /// <summary>
        /// Acción que se ejecuta después del clic en los datos de la gráfica
        /// </summary>
        public Action<ItemSimpleDataGraph, DataAbstractionEntity, RepresentationAmounts> ActionsLaterDataClick { get; set; }

        /// <summary>
        /// Criterio de representación por entidad
        /// </summary>
        public RepresentationAmounts RepresentationAmounts { get; private set; }

        /// <summary>
        /// Criterio de cosnulta de información para cada entidad
        /// </summary>
        public DataAbstractionEntity DataAbstractionEntity { get; private set; }

        /// <summary>
        /// Clasificador de consulta para los productos
        /// </summary>
        public ClassificatioProduct Classifier { get; private set; }

        /// <summary>
        /// Lista de objetos que se renderizan en la gráfica
        /// </summary>
        public List<ItemSimpleDataGraph> ListOfItemSimpleDataGraph { get; set; }

        /// <summary>
        /// Control que representa esta gráfica
        /// </summary>
        public GraphTopProductCartesianView GraphTopProductCartesianView { private get; set; }

        /// <summary>
        /// Titulo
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
        /// collección de datos de las series
        /// </summary>
        public SeriesCollection SeriesCollectionRender
        {
            get { return _SeriesCollectionRender; }
            set
            {
                _SeriesCollectionRender = value;
                OnPropertyChanged(nameof(SeriesCollectionRender));
            }
        }

        /// <summary>
        /// Formato Toolip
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

        /// <summary>
        /// Ubicación de las leyendas
        /// </summary>
        public LiveCharts.LegendLocation LegendLocation
        {
            get { return _legendLocation; }
            set
            {
                _legendLocation = value;
                OnPropertyChanged(nameof(LegendLocation));
            }
        }

        /// <summary>
        /// Tamaño de las fuente de los ejes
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

        /// <summary>
        /// titulo eje x
        /// </summary>
        public string AxisTitleX
        {
            get { return _axisTitleX; }
            set
            {
                _axisTitleX = value;
                OnPropertyChanged(nameof(AxisTitleX));
            }
        }

        /// <summary>
        /// titulo eje y
        /// </summary>
        public string AxisTitleY
        {
            get { return _axisTitleY; }
            set
            {
                // Like the other properties, this setter raises a change notification, so a
                // bound view sees a new Y axis title by itself.
                _axisTitleY = value;
                OnPropertyChanged(nameof(AxisTitleY));
            }
        }

        /// <summary>
        /// Mostrar etiquetas del eje x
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

        /// <summary>
        /// Mostrar etiquetas del eje y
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

        /// <summary>
        /// formato etiquetas del eje x
        /// </summary>
        public Func<double, string> LabelFormatterAxisX
        {
            get { return _labelFormatterAxisX; }
            set
            {
                _labelFormatterAxisX = value;
                OnPropertyChanged(nameof(LabelFormatterAxisX));
            }
        }

        /// <summary>
        /// formato etiquetas del eje y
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

        /// <summary>
        /// Visibilidad de la barra de progreso
        /// </summary>
        public System.Windows.Visibility VisibilityProgress
        {
            // Together with IsIndeterminate and ValueProgress this drives the progress bar:
            // UpdateChart shows it indeterminate, switches it to determinate while movements are
            // processed, then back to indeterminate while rendering, and UpdateForCancel hides it
            // again.
            get { return _VisibilityProgress; }
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged(nameof(VisibilityProgress));
            }
        }

        /// <summary>
        /// Descripción de la barra de progreso
        /// </summary>
        public string DescriptionLabelProgress
        {
            get { return _DescriptionLabelProgress; }
            set { _DescriptionLabelProgress = value; OnPropertyChanged(nameof(DescriptionLabelProgress)); }
        }

        /// <summary>
        /// Si está indeterminada
        /// </summary>
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set { _IsIndeterminate = value; OnPropertyChanged(nameof(IsIndeterminate)); }
        }

        /// <summary>
        /// Valor del progreso
        /// </summary>
        public double ValueProgress
        {
            get { return _ValueProgress; }
            set { _ValueProgress = value; OnPropertyChanged(nameof(ValueProgress)); }
        }

        /// <summary>
        /// Recurso de la última gráfica renderizada
        /// </summary>
        public SeriesCollection SeriesCollectionExport { get; protected set; }

        #endregion Widget/Grafica

        /// <summary>
        /// Gráfica de la vista asociada
        /// </summary>
        public LiveCharts.Wpf.CartesianChart GetChart() => GraphTopProductCartesianView.ChartOfThisView;

        /// <summary>
        /// Retorna la información disponible en la última actualización exitosas,
        /// lo retornado es una tabla pdf con las columnas de esta gráfico,
        /// esto permite añadir dicho componente a un documento pdf y mostrarlo en forma de list
        /// </summary>
        /// <returns></returns>
        public PdfPTable GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF)
        {
            // Passed to the table generator's CountOfDataSet argument with the value 1.
            int verticalAlignmentDefaul = 1;

            Func<ItemSimpleDataGraph, PdfPCell[]> funcSelectorRow = null;
            // Only Imports and Units supply a row mapper; both build three cells in the same order
            // as the column titles below: code, name and value.
            switch (RepresentationAmounts)
            {
                case RepresentationAmounts.Imports:
                    funcSelectorRow = (param) =>
                    {
                        List<PdfPCell> listRow = new List<PdfPCell>();

                        PdfPCell cellCode = new PdfPCell(new Phrase(param.Code, ExportPDF.ContentTableFont))
                        {
                            HorizontalAlignment = Element.ALIGN_LEFT
                        };
                        listRow.Add(cellCode);

                        PdfPCell cellName = new PdfPCell(new Phrase(param.Name, ExportPDF.ContentTableFont))
                        {
                            HorizontalAlignment = Element.ALIGN_LEFT
                        };
                        listRow.Add(cellName);

                        // The value is formatted as currency with RuntimeEnvironment.PriceDecimals
                        // decimals and right-aligned so amounts line up in the column.
                        PdfPCell cellValue = new PdfPCell(new Phrase(param.Value.ToString($"C{Domain.RuntimeEnvironment.PriceDecimals}"), ExportPDF.ContentTableFont))
                        {
                            HorizontalAlignment = Element.ALIGN_RIGHT
                        };
                        listRow.Add(cellValue);

                        return listRow.ToArray();
                    };
                    break;
                case RepresentationAmounts.Units:
                    funcSelectorRow = (param) =>
                    {
                        List<PdfPCell> listRow = new List<PdfPCell>();

                        PdfPCell cellCode = new PdfPCell(new Phrase(param.Code, ExportPDF.ContentTableFont))
                        {
                            HorizontalAlignment = Element.ALIGN_LEFT
                        };
                        listRow.Add(cellCode);

                        PdfPCell cellName = new PdfPCell(new Phrase(param.Name, ExportPDF.ContentTableFont))
                        {
                            HorizontalAlignment = Element.ALIGN_LEFT
                        };
                        listRow.Add(cellName);

                        // Units use the number format "N" with RuntimeEnvironment.UnitsDecimals
                        // decimals, which adds group separators but no currency symbol.
                        PdfPCell cellValue = new PdfPCell(new Phrase(param.Value.ToString($"N{Domain.RuntimeEnvironment.UnitsDecimals}"), ExportPDF.ContentTableFont))
                        {
                            HorizontalAlignment = Element.ALIGN_RIGHT
                        };
                        listRow.Add(cellValue);

                        return listRow.ToArray();
                    };
                    break;
            }

            // Column spans 1, 2, 1 make the name column twice as wide as code and value; the data
            // is passed as a new list, so a later UpdateChart replacing ListOfItemSimpleDataGraph
            // does not change the list handed to the generator.
            return ExportPDF.GenerateTableFromListOfData(
                ColumnsSpan: new int[] { 1, 2, 1 },
                RowTitles: new string[] { "Código", "Nombre", "Venta" },
                MapperToRowCells: funcSelectorRow,
                ListOfData: new List<ItemSimpleDataGraph>(ListOfItemSimpleDataGraph),
                CountOfDataSet: verticalAlignmentDefaul);
        }

        #region Commands

        /// <summary>
        /// Presionar clic en las barras de la grafica
        /// </summary>
        public ICommand DataClickCommand { get; set; }

        #endregion Commands

        #endregion Propiedades

        #region Constructor

        public GraphTopProductCartesianViewModel()
        {
            // The command's CanExecute is tied to authorization flags, and UpdateChart calls
            // CommandManager.InvalidateRequerySuggested so WPF re-evaluates it.
            DataClickCommand = new RelayCommand<object>(ExecuteDataClickCommand, CanDataClickCommand);

            LoadInitialResources();
        }

        #endregion Constructor

        #region actions command

        private bool CanDataClickCommand(object obj)
        {
            // Clicking is allowed only when the sales-indicators authorization object exists and
            // both its Access and Graph flags are true; a null object counts as false.
            return (Domain.Authorization.A_Dash_SalesIndicators?.Access ?? false) &&
                   (Domain.Authorization.A_Dash_SalesIndicators?.Graph ?? false);
        }

        private void ExecuteDataClickCommand(object obj)
        {
        }

        /// <summary>
        /// Filters the movements down to one customer or agent (EntityOrigin.Id), totals them by
        /// product, keeps the top ten by value, then rebuilds the chart series, axis formatters and
        /// titles on the UI thread. Progress is shown at the start and always hidden at the end,
        /// including when the calculation fails. An empty result leaves the previous chart on
        /// screen untouched.
        /// </summary>
        public async Task UpdateChart(
            DataAbstractionEntity dataAbstractionEntity,
            RepresentationAmounts representationAmounts,
            ConcurrentBag<DocumentMovent> bagOfDocumentMovement,
            CancellationToken cancellationToken,
            ItemSimpleDataGraph EntityOrigin)
        {
            // Asks WPF to re-query CanExecute of commands at the start of an update;
            // UpdateForCancel does the same at the end.
            CommandManager.InvalidateRequerySuggested();

            //notificar inicio de progress
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Each progress property is set in its own awaited dispatcher call, so the three
                // changes reach the UI in this order: reset to 0, indeterminate, visible.
                ValueProgress = 0;
            });
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                IsIndeterminate = true;
            });
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                VisibilityProgress = System.Windows.Visibility.Visible;
            });
            //notificar inicio de progress

            List<ItemSimpleDataGraph> listOfItemSimpleDataGraph = null;
            try
            {
                #region CalculateChart

                #region calcular la descripción de la gráfica

                // The whole calculation runs on the thread pool so the UI thread stays free; the
                // cancellation token is passed to Task.Run and to the PLINQ query.
                listOfItemSimpleDataGraph = await Task.Run(async () =>
                {
                    var processor = new UseMovementRecordsProcessor();

                    #region Asignar los criterios antes de la operación realizar la operación

                    // Every movement is transformed in summarized mode and by product, so the
                    // grouping below works on product-level records.
                    var modeReportGeneration = ModeReportGeneration.summarized;
                    var byWay = ByWay.Product;

                    #endregion Asignar los criterios antes de la operación realizar la operación

                    #region Asignar un selector where en base a la entidad de información

                    Func<DocumentMovent, bool> keySelectorWhere = null;
                    // Agent filters on IdAgent; Customer, and any other value through the default
                    // branch, filters on IdCustumer, so Product also reaches this point and
                    // filters by customer before the rendering step rejects it.
                    switch (dataAbstractionEntity)
                    {
                        case DataAbstractionEntity.Customer:
                        default:
                            keySelectorWhere = (DocumentMovent param) => param.IdCustumer == EntityOrigin.Id;
                            break;

                        case DataAbstractionEntity.Agent:
                            keySelectorWhere = (DocumentMovent param) => param.IdAgent == EntityOrigin.Id;
                            break;
                    }

                    #endregion Asignar un selector where en base a la entidad de información

                    #region Evaluar cual es el neumerador de productos

                    Func<IGrouping<int, DocumentMovent>, ItemSimpleDataGraph> keySelectorSumarize;

                    // Chooses what a product's bar height means; any value other than Units falls
                    // back to the Imports total.
                    switch (representationAmounts)
                    {
                        case RepresentationAmounts.Imports:
                        default:
                            // Id, code and name come from the first movement in the group, with
                            // "(Ninguno)" when that name is null; Imports sums sales minus
                            // discount, e.g. two movements of one product with amounts 100 and 50
                            // and discounts 10 and 0 give 140.
                            keySelectorSumarize = (IGrouping<int, DocumentMovent> param) => new ItemSimpleDataGraph
                            {
                                Id = param?.FirstOrDefault()?.IdProduct ?? 0,
                                Code = param?.FirstOrDefault()?.CodeProduct ?? "",
                                Name = param?.FirstOrDefault()?.NameProduct ?? "(Ninguno)",
                                Value = param?.Sum(x => x.SalesAmountHidden - x.DiscountHidden) ?? 0
                            };
                            break;

                        case RepresentationAmounts.Units:
                            keySelectorSumarize = (IGrouping<int, DocumentMovent> param) => new ItemSimpleDataGraph
                            {
                                Id = param?.FirstOrDefault()?.IdProduct ?? 0,
                                Code = param?.FirstOrDefault()?.CodeProduct ?? "",
                                Name = param?.FirstOrDefault()?.NameProduct ?? "(Ninguno)",
                                Value = param?.Sum(x => x.UnitsHidden) ?? 0
                            };
                            break;
                    }

                    #endregion Evaluar cual es el neumerador de productos

                    // Movements are grouped by product id, so each group becomes one bar.
                    var keySelectorGroup = new Func<DocumentMovent, int>((DocumentMovent param) => param.IdProduct);

                    //notificar paso progress
                    await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        // From here progress is a real ratio, so the bar stops being
                        // indeterminate.
                        IsIndeterminate = false;
                    });

                    int _CurrentCount = 0;
                    // WithDegreeOfParallelism(1) keeps the query on a single worker, so items are
                    // counted one at a time; nulls and movements of other entities are dropped,
                    // the rest grouped, summarized, sorted by value descending and cut to ten; a
                    // null bag yields an empty list.
                    List<ItemSimpleDataGraph> listResult = bagOfDocumentMovement?
                            .AsParallel()
                            .WithDegreeOfParallelism(1)
                            .WithCancellation(cancellationToken)
                            .Select(item =>
                            {
                                // The counter is incremented before progress is computed, so the
                                // first item reports 1 of Count, and the last reports Count of
                                // Count, i.e. 1.
                                Interlocked.Increment(ref _CurrentCount);
                                var taskProgress = SetValueProgress(_CurrentCount, bagOfDocumentMovement.Count());
                                // Each movement is transformed with a fixed document-model filter,
                                // then adjusted for currency when needed; a null result is
                                // discarded by the Where below.
                                var _clonnedItem = processor.TransformItemByWay(new FilterReport { ModelDocument = "3,4,5,6" }, item, modeReportGeneration, byWay);
                                _clonnedItem?.AjustInCurrencyIfRequire();
                                // SetValueProgress returns null when the rounded ratio did not
                                // change, so waiting only happens for items that actually move the
                                // bar.
                                taskProgress?.Wait();
                                return _clonnedItem;
                            })?
                            .Where(item => item != null && keySelectorWhere(item))?
                            .GroupBy(keySelectorGroup)
                            .Select(keySelectorSumarize)
                            .OrderByDescending(item => item.Value)
                            .Take(10)
                            .ToList() ?? new List<ItemSimpleDataGraph>();

                    await Task.Delay(1);

                    return await Task.FromResult(listResult);
                }, cancellationToken);

                #endregion calcular la descripción de la gráfica
            }
            catch (TaskCanceledException TCE)
            {
                // Progress is hidden before rethrowing; the new exception adds the stage name to
                // the message and keeps the original as its inner exception.
                await UpdateForCancel();
                throw new TaskCanceledException(TCE.Message + "\nMomento: --Procesando información para gráfica productos por clasificación--", TCE);
            }
            catch (Exception)
            {
                // Any other failure also hides progress and is rethrown unchanged.
                await UpdateForCancel();
                throw;
            }
            finally
            {
                #region establecer valores seleccionados en la configuración para uso posterior

                // Runs on success and failure alike: a non-empty result replaces the stored list,
                // while a null or empty one keeps the previous list, or an empty list if there was
                // none, so the PDF export keeps the last successful ranking.
                if (listOfItemSimpleDataGraph?.Any() ?? false)
                {
                    ListOfItemSimpleDataGraph = new List<ItemSimpleDataGraph>(listOfItemSimpleDataGraph);
                }
                else
                {
                    ListOfItemSimpleDataGraph = ListOfItemSimpleDataGraph ?? new List<ItemSimpleDataGraph>();
                }

                // Entity and representation are stored even when the calculation failed or
                // returned nothing, and the rendering switch below reads RepresentationAmounts
                // back from here.
                this.DataAbstractionEntity = dataAbstractionEntity;
                this.RepresentationAmounts = representationAmounts;

                #endregion establecer valores seleccionados en la configuración para uso posterior
            }

            #endregion CalculateChart

            #region UpdateVisual

            // Rendering the series is a single step, so the bar goes back to indeterminate for it.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                IsIndeterminate = true;
            });

            // With no products the chart, title and axes keep their previous values and only the
            // progress bar is reset.
            if (listOfItemSimpleDataGraph?.Any() ?? false)
            {
                #region Renderizar la gráfica

                #region crear la descripción

                string titleComplement = "";
                // Only Customer and Agent produce a title; Product and unknown values throw here,
                // after the calculation has already run, leaving the progress bar visible.
                switch (dataAbstractionEntity)
                {
                    case DataAbstractionEntity.Customer:
                        titleComplement = "Cliente";
                        break;

                    case DataAbstractionEntity.Agent:
                        titleComplement = "Agente";
                        break;

                    case DataAbstractionEntity.Product:
                        throw new NotImplementedException("La gráfica de top de productos para esta instancia debe depender de una entidad cliente o agente");

                    default:
                        throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                }

                string presentationIn = "";
                // Both branches build two series from the same items: one for display, whose
                // tooltip label shows the product name and value, and one for export with data
                // labels merged into the bars and no stroke.
                switch (RepresentationAmounts)
                {
                    case RepresentationAmounts.Imports:
                        presentationIn = "Importe";
                        //notificar paso progress
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // The mapper places the bars at X = 1, 2, 3… in ranking order and uses
                            // Value as height; each item goes through Clone before going into the
                            // series, and the series is built on the UI thread at Render priority.
                            SeriesCollectionRender = new SeriesCollection
                            {
                                new ColumnSeries(Mappers.Xy<ItemSimpleDataGraph>().X((value, index) => index + 1).Y((value, index) => value.Value))
                                {
                                    Title = "Venta",
                                    LabelPoint = point => $"{((ItemSimpleDataGraph)point.Instance).Name} {point.Y.ToString($"C{Domain.RuntimeEnvironment.PriceDecimals}")}",
                                    Values = new ChartValues<ItemSimpleDataGraph>(
                                        listOfItemSimpleDataGraph.Select(x => (ItemSimpleDataGraph)x.Clone())
                                    ),
                                    Fill = (Brush)new BrushConverter().ConvertFromString("#343A89"),
                                    Foreground = (Brush)new BrushConverter().ConvertFromString("#2195f2")
                                }
                            };
                        }, System.Windows.Threading.DispatcherPriority.Render);
                        // The Y axis uses the same currency format as the tooltips; X labels are
                        // plain numbers, because X is only the rank position.
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            LabelFormatterAxisY = value => value.ToString($"C{Domain.RuntimeEnvironment.PriceDecimals}");
                        }, System.Windows.Threading.DispatcherPriority.DataBind);
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            LabelFormatterAxisX = value => value.ToString();
                        }, System.Windows.Threading.DispatcherPriority.DataBind);

                        //notificar paso progress
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // The export series is built at Background priority, after the visible
                            // chart work; its labels show only the formatted value, without the
                            // product name.
                            SeriesCollectionExport = new SeriesCollection
                            {
                                new ColumnSeries(Mappers.Xy<ItemSimpleDataGraph>().X((value, index) => index + 1).Y((value, index) => value.Value))
                                {
                                    Title = "Venta",
                                    LabelPoint = point => $"{point.Y.ToString($"C{Domain.RuntimeEnvironment.PriceDecimals}") ?? ""}",
                                    Values = new ChartValues<ItemSimpleDataGraph>(
                                        listOfItemSimpleDataGraph.Select(x=> (ItemSimpleDataGraph)x.Clone())),
                                    DataLabels = true,
                                    Stroke = Brushes.Transparent,
                                    StrokeThickness = 0,
                                    LabelsPosition = BarLabelPosition.Merged,
                                    Fill = (Brush)new BrushConverter().ConvertFromString("#343A89"),
                                    Foreground = (Brush)new BrushConverter().ConvertFromString("#2195f2")
                                }
                            };
                        }, System.Windows.Threading.DispatcherPriority.Background);

                        break;

                    case RepresentationAmounts.Units:
                        presentationIn = "Unidades";
                        //notificar paso progress
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // Same layout as the Imports branch, but values, tooltips and axis
                            // labels use the units format with UnitsDecimals decimals.
                            SeriesCollectionRender = new SeriesCollection
                            {
                                new ColumnSeries(Mappers.Xy<ItemSimpleDataGraph>().X((value, index) => index + 1).Y((value, index) => value.Value))
                                {
                                    Title = "Venta",
                                    LabelPoint = point => $"{((ItemSimpleDataGraph)point.Instance).Name} {point.Y.ToString($"N{Domain.RuntimeEnvironment.UnitsDecimals}")}",
                                    Values = new ChartValues<ItemSimpleDataGraph>(
                                        listOfItemSimpleDataGraph.Select(x=> (ItemSimpleDataGraph)x.Clone())),
                                    Fill = (Brush)new BrushConverter().ConvertFromString("#343A89"),
                                    Foreground = (Brush)new BrushConverter().ConvertFromString("#2195f2")
                                }
                            };
                        }, System.Windows.Threading.DispatcherPriority.Render);
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            LabelFormatterAxisY = value => value.ToString($"N{Domain.RuntimeEnvironment.UnitsDecimals}");
                        }, System.Windows.Threading.DispatcherPriority.DataBind);
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            LabelFormatterAxisX = value => value.ToString();
                        }, System.Windows.Threading.DispatcherPriority.DataBind);

                        //notificar paso progress
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SeriesCollectionExport = new SeriesCollection
                            {
                                new ColumnSeries(Mappers.Xy<ItemSimpleDataGraph>().X((value, index) => index + 1).Y((value, index) => value.Value))
                                {
                                    Title = "Venta",
                                    LabelPoint = point => $"{point.Y.ToString($"N{Domain.RuntimeEnvironment.UnitsDecimals}") ?? ""}",
                                    Values = new ChartValues<ItemSimpleDataGraph>(
                                        listOfItemSimpleDataGraph.Select(x=> (ItemSimpleDataGraph)x.Clone())),
                                    DataLabels = true,
                                    Stroke = Brushes.Transparent,
                                    StrokeThickness = 0,
                                    LabelsPosition = BarLabelPosition.Merged,
                                    Fill = (Brush)new BrushConverter().ConvertFromString("#343A89"),
                                    Foreground = (Brush)new BrushConverter().ConvertFromString("#2195f2")
                                }
                            };
                        }, System.Windows.Threading.DispatcherPriority.Background);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                }

                // Title and axis texts are set only after the series, and the Y axis title becomes
                // "Importe" or "Unidades" according to the representation.
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    TitleGraph = $"Top Productos de {titleComplement}";
                });

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    AxisTitleX = "Producto";
                });

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    IsShowLabelsAxisY = true;
                });

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    AxisTitleY = presentationIn;
                });

                #endregion crear la descripción

                #endregion Renderizar la gráfica
            }

            #endregion UpdateVisual

            // Called on the success path too: it hides the progress bar and resets it, so it ends
            // in the same state as after a failure.
            await UpdateForCancel();
        }

        #endregion

        #region Metodos privados

        private void LoadInitialResources()
        {
        }

        #endregion Metodos privados

        #region Métodos protegidos

        #region Metodos privados

        /// <summary>
        /// Returns the progress bar to its idle state, collapsed, determinate and at 0, one awaited
        /// dispatcher call per property.
        /// </summary>
        private async Task UpdateForCancel()
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                VisibilityProgress = System.Windows.Visibility.Collapsed;
            });
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                IsIndeterminate = false;
            });
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ValueProgress = 0;
            });

            // Lets WPF re-evaluate CanExecute once the update has finished.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Progress is a ratio between 0 and 1, not a percentage; the returned task sets
        /// ValueProgress on the thread pool, and a null return means nothing changed.
        /// </summary>
        protected Task SetValueProgress(double CurrentCount, double MaxValue)
        {
            double newVal;
            lock (lockProgress)
            {
                // Rounds to two decimals, so the bar moves in steps of 0.01: 1 of 3 gives 0.33 and
                // 50 of 200 gives 0.25; with 1000 movements the value changes only about every 10
                // items.
                newVal = Math.Round(CurrentCount / MaxValue, 2, MidpointRounding.AwayFromZero);

                // Comparing inside the lock skips redundant updates, so only changes of at least
                // 0.01 start a task.
                if (ValueProgress != newVal)
                {
                    return Task.Run(async () =>
                    {
                        ValueProgress = newVal;
                        await Task.Delay(1);
                    });
                }
                else
                {
                    // Callers must expect null here and call Wait only through a null-conditional,
                    // as UpdateChart does.
                    return null;
                }
            }
        }

        #endregion Metodos privados

        #endregion Métodos protegidos
    }
}
