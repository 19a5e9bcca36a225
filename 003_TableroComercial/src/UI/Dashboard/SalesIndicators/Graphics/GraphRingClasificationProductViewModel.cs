/*
 * Builds a ring chart of one customer's or one agent's sales, grouped by a product classification,
 * and a PDF table of the same rows. UpdateChart filters and transforms the supplied movement
 * records on a worker task. It groups them by classifier id, sums amounts or units, and sorts the
 * groups. It then stores the rows and fills two series collections, one for the screen and one for
 * export. Progress properties are changed through the dispatcher, and EndTask resets them when the
 * work finishes or fails. GetTablePdfForExport reads the rows and representation stored by the
 * last UpdateChart, so that call must come first.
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
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Dashboard.SalesIndicators.Graphics
{
    /// <summary>
    /// View model that the ring chart view binds to: it holds the computed rows, the series
    /// collections, the title and the progress indicator state that UpdateChart drives.
    /// </summary>
    internal class GraphRingClasificationProductViewModel : ViewModelBase
    {
        #region private
        private string _titleGraph = string.Empty;
        private double _fontSizeToolTip = 13;
        private SeriesCollection _SeriesCollectionRender;
        private LegendLocation _legendLocation;
        /// <summary>
        /// Starts hidden; UpdateChart makes it visible and EndTask collapses it again.
        /// </summary>
        private Visibility _VisibilityProgress = Visibility.Collapsed;
        private bool _IsIndeterminate;
        private double _ValueProgress;
        /// <summary>
        /// One repository per view model instance, used both to load the classifier entries and to
        /// read the classification name for the title.
        /// </summary>
        protected readonly IClassificationRepository ClassificationRepository = new ClassificationRepository();
        /// <summary>
        /// Guards the read-and-compare of ValueProgress in SetValueProgress, which is called from
        /// inside the query that counts records.
        /// </summary>
        private readonly object lockProgress = new object();
        #endregion
        #region Accions
        /// <summary>
        /// Callback slot that receives an item together with the entity kind and the amount
        /// representation; it is public so the owner can assign it.
        /// </summary>
        public Action<
            ItemSimpleDataGraph
            , DataAbstractionEntity
            , RepresentationAmounts
            >
            ActionsLaterDataClick
        { get; set; }
        #endregion
        #region properties
        /// <summary>
        /// Set in UpdateChart's finally block, so it changes even when the update fails;
        /// GetTablePdfForExport and the label format both read it.
        /// </summary>
        public RepresentationAmounts RepresentationAmounts { get; private set; }
        /// <summary>
        /// Also written in UpdateChart's finally block together with RepresentationAmounts.
        /// </summary>
        public DataAbstractionEntity DataAbstractionEntity { get; private set; }
        public ClassificatioProduct Classifier { get; private set; }
        /// <summary>
        /// Rows from the last UpdateChart, largest value first; replaced by a copy of the result,
        /// or by an empty list when there were no rows or the work failed.
        /// </summary>
        public List<ItemSimpleDataGraph> ListOfItemSimpleDataGraph { get; set; }
        /// <summary>
        /// Write-only from outside; GetChart reads it to hand back the chart control.
        /// </summary>
        public GraphRingClasificationProductView GraphRingClasificationProductView
        {
            private get; set;
        }
        public string TitleGraph
        {
            get => _titleGraph;
            set
            {
                _titleGraph = value;
                OnPropertyChanged(nameof(TitleGraph));
            }
        }
        public SeriesCollection SeriesCollectionRender
        {
            get => _SeriesCollectionRender;
            set
            {
                _SeriesCollectionRender = value;
                OnPropertyChanged(nameof(SeriesCollectionRender));
            }
        }
        public double FontSizeToolTip
        {
            get => _fontSizeToolTip;
            set
            {
                _fontSizeToolTip = value;
                OnPropertyChanged(nameof(FontSizeToolTip));
            }
        }
        public LegendLocation LegendLocation
        {
            get => _legendLocation;
            set
            {
                _legendLocation = value;
                OnPropertyChanged(nameof(LegendLocation));
            }
        }
        public Visibility VisibilityProgress
        {
            get => _VisibilityProgress;
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged(nameof(VisibilityProgress));
            }
        }
        public bool IsIndeterminate
        {
            get => _IsIndeterminate;
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged(nameof(IsIndeterminate));
            }
        }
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
        #region Commands
        public ICommand
            DataClickCommand
        { get; private set; }
        #endregion

        /// <summary>
        /// Second collection built beside SeriesCollectionRender with the same mapper, but its
        /// series show data labels and have no stroke, so export styling never alters the on-screen
        /// chart.
        /// </summary>
        public SeriesCollection SeriesCollectionExport { get; protected set; }

        #region Constructors
        public GraphRingClasificationProductViewModel()
        {
            // The command can run only when the authorization check below passes.
            DataClickCommand = new RelayCommand<object>(ExecuteDataClickCommand, CanDataClickCommand);
            LoadInitialResources();
        }
        #endregion

        #region Metodos
        /// <summary>
        /// Returns null while no view has been attached.
        /// </summary>
        public PieChart GetChart() 
        {
            return GraphRingClasificationProductView?.ChartOfThisView;
        }
        /// <summary>
        /// Builds a three-column table (code, name, sale) from the rows of the last UpdateChart;
        /// widths 1:2:1 are relative, so the name column gets half the width.
        /// </summary>
        public PdfPTable GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF) 
        {
            int headerRows = 1;
            int[] widthsColumn = new int[] { 1, 2, 1 };
            String[] HeaderColumn = new String[]
            {
                "Código"
                , "Nombre"
                , "Venta"
            };

            // Works on a snapshot of the rows; UpdateChart must have run first, because copying a
            // null list throws ArgumentNullException.
            var listOfItemSimpleDataGraph = new List<ItemSimpleDataGraph>(ListOfItemSimpleDataGraph);
            Func<ItemSimpleDataGraph, iTextSharp.text.pdf.PdfPCell[]> selectorCell;
            // Chooses the formatting of the value column from the representation stored by the
            // last update; any value other than Units gets currency formatting.
            switch (RepresentationAmounts)
            {
                case RepresentationAmounts.Imports:
                default:
                    selectorCell = param =>
                    {
                        var list = new List<iTextSharp.text.pdf.PdfPCell>();
                        var cell_1 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(param.Code, ExportPDF.ContentTableFont))
                        {
                            HorizontalAlignment = 0//valores enum Element.ALIGN_ LEFT=0, CENTER=1, RIGHT=2, JUSTIFIED=3, JUSTIFIED_ALL=8, TOP=4, MIDDLE=5, BOTTOM=6, BASELINE=7
                        };
                        list.Add(cell_1);

                        var cell_2 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(param.Name, ExportPDF.ContentTableFont))
                        {
                            HorizontalAlignment = 0//valores enum Element.ALIGN_ LEFT=0, CENTER=1, RIGHT=2, JUSTIFIED=3, JUSTIFIED_ALL=8, TOP=4, MIDDLE=5, BOTTOM=6, BASELINE=7
                        };
                        list.Add(cell_2);

                        // Currency format with RuntimeEnvironment.PriceDecimals places, e.g. with
                        // 2 places 1234.5 prints as 1,234.50 with the current culture's currency
                        // symbol; the cell is right-aligned.
                        var cell_3 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(param.Value.ToString($"C{RuntimeEnvironment.PriceDecimals}"), ExportPDF.ContentTableFont))
                        {
                            HorizontalAlignment = 2//valores enum Element.ALIGN_ LEFT=0, CENTER=1, RIGHT=2, JUSTIFIED=3, JUSTIFIED_ALL=8, TOP=4, MIDDLE=5, BOTTOM=6, BASELINE=7
                        };
                        list.Add(cell_3);

                        return list.ToArray();
                    };
                    break;
                case RepresentationAmounts.Units:
                    selectorCell = param =>
                    {
                        var list = new List<iTextSharp.text.pdf.PdfPCell>();
                        var cell_1 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(param.Code, ExportPDF.ContentTableFont))
                        {
                            HorizontalAlignment = 0//valores enum Element.ALIGN_ LEFT=0, CENTER=1, RIGHT=2, JUSTIFIED=3, JUSTIFIED_ALL=8, TOP=4, MIDDLE=5, BOTTOM=6, BASELINE=7
                        };
                        list.Add(cell_1);

                        var cell_2 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(param.Name, ExportPDF.ContentTableFont))
                        {
                            HorizontalAlignment = 0//valores enum Element.ALIGN_ LEFT=0, CENTER=1, RIGHT=2, JUSTIFIED=3, JUSTIFIED_ALL=8, TOP=4, MIDDLE=5, BOTTOM=6, BASELINE=7
                        };
                        list.Add(cell_2);

                        // Number format with RuntimeEnvironment.UnitsDecimals places, e.g. with 0
                        // places 12.6 prints as 13.
                        var cell_3 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(param.Value.ToString($"N{RuntimeEnvironment.UnitsDecimals}"), ExportPDF.ContentTableFont))
                        {
                            HorizontalAlignment = 2//valores enum Element.ALIGN_ LEFT=0, CENTER=1, RIGHT=2, JUSTIFIED=3, JUSTIFIED_ALL=8, TOP=4, MIDDLE=5, BOTTOM=6, BASELINE=7
                        };
                        list.Add(cell_3);

                        return list.ToArray();
                    };
                    break;
            }

            // The exporter receives the cell selector and applies it to each row of the snapshot,
            // with one header row.
            PdfPTable table = ExportPDF.GenerateTableFromListOfData(widthsColumn, HeaderColumn, selectorCell, listOfItemSimpleDataGraph, headerRows);
            return table;
        }

        private void LoadInitialResources() 
        {
        }

        private bool CanDataClickCommand(object obj)
        {
            // Both the Access and the Graph flags must be true; a missing authorization entry
            // counts as false.
            return (Authorization.A_Dash_SalesIndicators?.Access ?? false)
                && (Authorization.A_Dash_SalesIndicators?.Graph ?? false);
        }

        private void ExecuteDataClickCommand(object obj)
        {
        }

        /// <summary>
        /// Recomputes the chart for the entity given by EntityOrigin, whose Id is used in the
        /// filter, so it must not be null. A cancellation reaches the caller as a
        /// TaskCanceledException whose message names this processing step.
        /// </summary>
        public async Task UpdateChart(DataAbstractionEntity dataAbstractionEntity, RepresentationAmounts representationAmounts, ConcurrentBag<DocumentMovent> bagOfDocumentMovement, ClassificatioProduct classifier, CancellationToken cancellationToken, ItemSimpleDataGraph EntityOrigin)
        {
            // Makes WPF re-query CanExecute on commands now that work is starting; EndTask does
            // the same when it ends.
            CommandManager.InvalidateRequerySuggested();
            // Resets progress to 0, switches the bar to indeterminate and shows it, each through
            // its own dispatcher call so the bound properties change on the UI thread.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ValueProgress = 0;
            });
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                IsIndeterminate = true;
            });
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                VisibilityProgress = Visibility.Visible;
            });

            List<ItemSimpleDataGraph> listOfItemSimpleDataGraph = null;
            try
            {
                // The token is passed to Task.Run as well as to PLINQ: when WithCancellation
                // throws OperationCanceledException for this same token, the task ends Canceled
                // and the await raises TaskCanceledException, which the first catch handles.
                listOfItemSimpleDataGraph = await Task.Run(async () =>
                {
                    // Loads the entries (Id, Code, Description) of the chosen classification; the
                    // enum is passed as its int value.
                    var listOfClassifierInSegment = await Task.Run(() => ClassificationRepository.GetValuesClasification((int)classifier));

                    var movementRecordsProcessor = new UseMovementRecordsProcessor();

                    Func<DocumentMovent, bool> keySelectorWhere;
                    // Decides which id on each movement must equal EntityOrigin.Id; any kind other
                    // than Agent, Product included, is filtered as a customer.
                    switch (dataAbstractionEntity)
                    {
                        case DataAbstractionEntity.Customer:
                        default:
                            keySelectorWhere = param => param.IdCustumer == EntityOrigin.Id;
                            break;
                        case DataAbstractionEntity.Agent:
                            keySelectorWhere = param => param.IdAgent == EntityOrigin.Id;
                            break;
                    }

                    Func<IGrouping<int, DocumentMovent>, ItemSimpleDataGraph> keySelectorSelect;
                    switch (representationAmounts)
                    {
                        case RepresentationAmounts.Imports:
                        default:
                            // For one classifier group, finds the classification entry with the
                            // group's classifier id and sums SalesAmountHidden - DiscountHidden
                            // over the group, e.g. movements 100-10 and 50-0 give 140. If no entry
                            // matches, or the list is null, it yields an item named "(Ninguno)"
                            // with an empty code and the same sum.
                            keySelectorSelect = param =>
                            {
                                return listOfClassifierInSegment
                                    ?.Where(item => item.Id == param.First().GetPropIdClassifier(classifier))?
                                    .Select(item =>
                                    new ItemSimpleDataGraph
                                    {
                                        Id = item.Id,
                                        Code = item.Code,
                                        Name = item.Description,
                                        Value = param.Sum(x => x.SalesAmountHidden - x.DiscountHidden)
                                    }
                                    ).FirstOrDefault()
                                ?? new ItemSimpleDataGraph
                                {
                                    Id = param.First().GetPropIdClassifier(classifier)
                                    ,
                                    Code = ""
                                    ,
                                    Name = "(Ninguno)"
                                    ,
                                    Value = param.Sum(x => x.SalesAmountHidden - x.DiscountHidden)
                                };
                            };
                            break;
                        case RepresentationAmounts.Units:
                            // Same lookup and fallback as for amounts, but the value is the sum of
                            // UnitsHidden over the group.
                            keySelectorSelect = param =>
                            {
                                return listOfClassifierInSegment
                                    ?.Where(item => item.Id == param.First().GetPropIdClassifier(classifier))?
                                    .Select(item =>
                                        new ItemSimpleDataGraph
                                        {
                                            Id = item.Id,
                                            Code = item.Code,
                                            Name = item.Description,
                                            Value = param.Sum(x => x.UnitsHidden)
                                        }
                                    )
                                    .FirstOrDefault()
                                ?? new ItemSimpleDataGraph
                                {
                                    Id = param.First().GetPropIdClassifier(classifier)
                                    ,
                                    Code = ""
                                    ,
                                    Name = "(Ninguno)"
                                    ,
                                    Value = param.Sum(x => x.UnitsHidden)
                                };
                            };
                            break;
                    }
                    // The transformation always runs in summarized mode by product for this chart.
                    var modeReportGeneration = Domain.ViewModelsBase.ModeReportGeneration.summarized;
                    var byWay = Domain.ViewModelsBase.ByWay.Product;

                    // From here the bar switches to determinate and shows the fraction of records
                    // processed.
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        IsIndeterminate = false;
                    });
                    var CurrentCount = 0;
                    // WithDegreeOfParallelism(1) runs the query on one worker, so records are
                    // taken one at a time; a null bag gives a null result, which becomes an empty
                    // list.
                    var result = bagOfDocumentMovement?.AsParallel()
                    .WithDegreeOfParallelism(1)
                    .WithCancellation(cancellationToken)
                    .Select(item =>
                    {
                        Interlocked.Increment(ref CurrentCount);
                        // Progress is the count so far over the bag size, e.g. the 50th of 200
                        // records gives 0.25.
                        var task = SetValueProgress(CurrentCount, bagOfDocumentMovement?.Count() ?? 0);
                        // Each movement is transformed with a fixed ModelDocument filter; a null
                        // result is dropped by the Where that follows.
                        var itemTrans = movementRecordsProcessor.TransformItemByWay(new FilterReport { ModelDocument = "3,4,5,6" }, item, modeReportGeneration, byWay);
                        // The adjustment is applied before the item is filtered, grouped and
                        // summed, so the sums read the adjusted amounts.
                        itemTrans?.AjustInCurrencyIfRequire();
                        // Waits for the progress update, when one was started, before the next
                        // record; SetValueProgress returns null when the value did not change.
                        task?.Wait();
                        return itemTrans;
                    })
                    .Where(item => item != null && keySelectorWhere.Invoke(item))
                    .GroupBy(param => param.GetPropIdClassifier(classifier))
                    .Select(keySelectorSelect)
                    .OrderByDescending(item => item.Value)
                    .ToList()
                    ?? new List<ItemSimpleDataGraph>();
                    await Task.Delay(1);
                    return await Task.FromResult(result);
                }, cancellationToken);
            }
            catch (TaskCanceledException TCE)
            {
                // Hides and resets the progress bar, then rethrows with a note on where the
                // cancellation happened and the original exception as inner exception.
                await EndTask();
                throw new TaskCanceledException(TCE.Message + "\nMomento: --Procesando información para gráfica productos por clasificación--", TCE);
            }
            catch (Exception)
            {
                // Any other failure also resets the progress bar and is rethrown unchanged.
                await EndTask();
                throw;
            }
            finally
            {
                // Runs on success and failure alike; after a failure the result is still null, so
                // the stored rows become an empty list while the entity and representation take
                // the new values.
                ListOfItemSimpleDataGraph = listOfItemSimpleDataGraph?.Any() == true ? new List<ItemSimpleDataGraph>(listOfItemSimpleDataGraph) : new List<ItemSimpleDataGraph>();
                DataAbstractionEntity = dataAbstractionEntity;
                RepresentationAmounts = representationAmounts;
            }
            // The bar goes back to indeterminate while the series are built.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                IsIndeterminate = true;
            });

            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // A new collection replaces the previous chart, with a pie mapper that sizes each
                // slice from the item's Value; it is created on the UI thread because the view
                // binds to it.
                SeriesCollectionRender = new SeriesCollection(Mappers.Pie<ItemSimpleDataGraph>().Value(item => item.Value));
            });

            // Built off the UI thread with the same mapper; only the export series are added to
            // it.
            SeriesCollectionExport = new SeriesCollection(Mappers.Pie<ItemSimpleDataGraph>().Value(item => item.Value));
            // With no rows both collections stay empty and the title keeps its previous text.
            if (listOfItemSimpleDataGraph?.Any() == true)
            {
                string titleComplement = "";
                string descriptionCla;
                string formatPoint;

                // Product and unknown entity kinds throw here, after SeriesCollectionRender has
                // already been replaced by an empty collection; the exception propagates to the
                // caller.
                switch (dataAbstractionEntity)
                {
                    case DataAbstractionEntity.Customer:
                        titleComplement = "Cliente";
                        break;
                    case DataAbstractionEntity.Agent:
                        titleComplement = "Agente";
                        break;
                    case DataAbstractionEntity.Product:
                        throw new NotImplementedException("La gráfica de anillo de productos por clasificación para esta instancia debe depender de una entidad cliente o agente");
                    default:
                        throw new ArgumentOutOfRangeException("El argumento de enum esta fuera de los contemplados");
                }



                // Reads the property, which the finally block set to representationAmounts; with 2
                // price decimals the format is {0:C2}, with 0 unit decimals {0:N0}.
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
                
                // Each series gets three points: two blank items and the row's item. When any
                // value is negative, negative items sit in the middle position and the others
                // last; otherwise every item is last.
                if (listOfItemSimpleDataGraph.Where(x=> x.Value < 0).Any())
                {
                    // Screen series: no data labels; LabelPoint formats the point's Y with the
                    // chosen currency or number format.
                    dataForRender = listOfItemSimpleDataGraph.Select(item => new PieSeries
                    {
                        Title = item.Name.Trim()
                        ,
                        Values = item.Value < 0 ? new ChartValues<ItemSimpleDataGraph>
                        {
                            new ItemSimpleDataGraph()
                            {
                            }
                            , item
                            ,
                            new ItemSimpleDataGraph()
                            {
                            }
                        } : new ChartValues<ItemSimpleDataGraph>
                        {
                            new ItemSimpleDataGraph()
                            {
                            }
                            ,
                            new ItemSimpleDataGraph()
                            {
                            }
                            ,item
                        }
                        ,
                        DataLabels = false
                        ,
                        LabelPoint = point => string.Format(formatPoint, point.Y)
                        ,
                        LabelPosition = PieLabelPosition.OutsideSlice
                    });
                    // Added on the UI thread at Render priority.
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        SeriesCollectionRender.AddRange(dataForRender);
                    }
                        , System.Windows.Threading.DispatcherPriority.Render);

                    // Export series: labels are shown but blank unless Y is positive, and the
                    // stroke is transparent with zero thickness.
                    dataForExport = listOfItemSimpleDataGraph.Select(item => new PieSeries
                    {
                        Title = item.Name.Trim()
                        ,
                        Values = item.Value < 0 ? new ChartValues<ItemSimpleDataGraph>
                        {
                            new ItemSimpleDataGraph()
                            {
                            }
                            , item
                            ,
                            new ItemSimpleDataGraph()
                            {
                            }
                        } : new ChartValues<ItemSimpleDataGraph>
                        {
                            new ItemSimpleDataGraph()
                            {
                            }
                            ,
                            new ItemSimpleDataGraph()
                            {
                            }
                            ,item
                        }
                        ,
                        DataLabels = true
                        ,
                        LabelPoint = point => point.Y > 0 ? string.Format(formatPoint, point.Y) : ""
                        ,
                        LabelPosition = PieLabelPosition.OutsideSlice
                        ,
                        Stroke = Brushes.Transparent
                        ,
                        StrokeThickness = 0
                    });
                    // Added at Background priority, after pending render work.
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        SeriesCollectionExport.AddRange(dataForExport);
                    }
                        , System.Windows.Threading.DispatcherPriority.Background);


                }
                else
                {
                    // No negative values: the item always takes the third position after two blank
                    // items.
                    dataForRender = listOfItemSimpleDataGraph.Select(item => new PieSeries
                    {
                        Title = item.Name.Trim()

                        ,
                        Values = new ChartValues<ItemSimpleDataGraph>
                             {
                                 new ItemSimpleDataGraph()
                                 {
                                 }
                                 ,
                                 new ItemSimpleDataGraph()
                                 {
                                 }
                                 , item
                             }
                        ,
                        DataLabels = false
                        ,
                        LabelPoint = point => string.Format(formatPoint, point.Y)
                        ,
                        LabelPosition = PieLabelPosition.OutsideSlice
                    });
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        SeriesCollectionRender.AddRange(dataForRender);
                    }
                        , System.Windows.Threading.DispatcherPriority.Render);

                    // Same export styling as in the negative branch, with the item in the third
                    // position.
                    dataForExport = listOfItemSimpleDataGraph.Select(item => new PieSeries
                    {
                        Title = item.Name.Trim()
                        ,
                        Values = new ChartValues<ItemSimpleDataGraph>
                             {
                                 new ItemSimpleDataGraph()
                                 {
                                 }
                                 ,
                                 new ItemSimpleDataGraph()
                                 {
                                 }
                                 , item
                             }
                        ,
                        DataLabels = true
                        ,
                        LabelPoint = point => point.Y > 0 ? string.Format(formatPoint, point.Y) : ""
                        ,
                        LabelPosition = PieLabelPosition.OutsideSlice
                        ,
                        Stroke = Brushes.Transparent
                        ,
                        StrokeThickness = 0
                    });
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        SeriesCollectionExport.AddRange(dataForExport);
                    }
                        , System.Windows.Threading.DispatcherPriority.Background);
                }

                // Reads the display name of the classification for the title.
                string ClassifyNAme = await ClassificationRepository?.GetNameClassification((int)classifier);
                descriptionCla = ClassifyNAme;
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // E.g. for an agent and classification name X the title becomes "Productos de
                    // Agente por X"; it is set at DataBind priority.
                    TitleGraph = "Productos de " + titleComplement + " por " + descriptionCla;
                }
                , System.Windows.Threading.DispatcherPriority.DataBind);
            }
            // The success path ends by hiding and resetting the progress bar.
            await EndTask();
        }

        /// <summary>
        /// Hides the progress bar, clears the indeterminate flag and sets progress back to 0, then
        /// makes WPF re-query command CanExecute.
        /// </summary>
        private async Task EndTask()
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                VisibilityProgress = Visibility.Collapsed;
            });
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                IsIndeterminate = false;
            });
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ValueProgress = 0;
            });
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Returns CurrentCount/MaxValue rounded to two places, away from zero, e.g. 1/3 gives 0.33
        /// and 2/3 gives 0.67. It starts a task to store the value only when it differs from
        /// ValueProgress, and returns null otherwise, so at most about 101 distinct updates occur
        /// per run.
        /// </summary>
        protected Task SetValueProgress(double CurrentCount, double MaxValue)
        {
            double newVal;
            lock (lockProgress)
            {
                newVal = Math.Round(CurrentCount / MaxValue, 2, MidpointRounding.AwayFromZero);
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

    }
}
