/*
 * Chart view model that plots sales and discount per agent as stacked columns and exports the
 * chart with a table to PDF. The constructor keeps only agents whose sales amount is a number
 * other than zero, sets the axis formatters, and offers a single "Ventas" representation.
 * ChangeRepresentationMode rebuilds the series through GenerateSeries, which fills two parallel
 * collections of two series each: SeriesCollection for the screen and _seriesExport for the PDF.
 * FillDataInPage then loads one page of agents, sorted by sales, into all four series. The
 * discount toggle and the export table both read those two shared collections.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.AuxiliarGraph.Base_Cartesian_Graph;
using Tablero_Comercial.UI.AuxiliarGraph.WindowGraph;
using Tablero_Comercial.UI.Dialogs.SelectOrientation;

namespace Tablero_Comercial.UI.Utility.ProfitperAgent.Graph
{
    class GraphProfitperAgent : Base_Cartesian_GraphViewModel
    {
        #region Variables Globales

        /// <summary>
        /// Agents shown on the current page, in descending order of sales, rebuilt on every
        /// FillDataInPage call.
        /// </summary>
        private List<AgentOrCustumer> ListOfPage;

        #endregion Variables Globales

        #region Constructors

        public GraphProfitperAgent(ModelDocument ModelDocumentItem, IEnumerable<AgentOrCustumer> DgvUtilityList, bool permissionPDF, bool permissionExcel)
        {
            this._permissionPDF = permissionPDF;
            this._permissionExcel = permissionExcel;

            this.Title = "Venta por Agente";
            this.TitleAxisY = "Importe";
            this.TitleAxisX = "Agente";

            // "C" formats the value as currency in the current culture.
            this.FormatterAxisY = param => param.ToString("C");
            // The X value of a point is its index within the page, as the mapper sets it. For
            // example, param 2 reads the third agent of the first series and looks up its name in
            // ListAllData by Id. If there are no series yet, the index is out of range or no agent
            // matches, the number itself is shown.
            this.FormatterAxisX = param =>
            {
                string AgentName = string.Empty;
                try
                {
                    AgentOrCustumer AgentItem = (AgentOrCustumer)SeriesCollection[0].Values[(int)param];
                    AgentName = (ListAllData.Where(x => (x as AgentOrCustumer).Id == AgentItem.Id).FirstOrDefault() as AgentOrCustumer).Name;
                }
                catch (Exception)
                {
                    AgentName = param.ToString();
                }
                return AgentName;
            };
            this.IsChekedIncludeDiscount = true;
            // Agents with NaN or zero sales are dropped here, even when they have a discount. The
            // rest are stored as objects, so later code casts them back.
            this.ListAllData = DgvUtilityList.Where(x => double.IsNaN(x.SalesAmountHidden) == false && x.SalesAmountHidden != 0).Select(x => (object)x).ToList();
            this.CollectionOf_Representation = new System.Collections.ObjectModel.ObservableCollection<ItemSimpleComboBox>()
            {
                new ItemSimpleComboBox(){ID=(int)Domain.Enums.ProfitPerAgentGraphRepresentation.General,Description= "Ventas"},
            };
            // Selects the only entry, General.
            this.ItemOf_Representation = this.CollectionOf_Representation?.FirstOrDefault();

            // Invoke runs the command on the application's UI thread and waits for it, so the
            // chart series, which are WPF objects, are created there before the constructor
            // returns.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.SelChangedRepresentationCommand.Execute(null);
            });
        }

        #endregion Constructors

        #region Methods

        protected override void ChangeRepresentationMode(ItemSimpleComboBox valueProp)
        {
            // A null selection leaves the current series untouched.
            if (valueProp == null)
                return;

            switch (valueProp.ID)
            {
                case (int)Domain.Enums.ProfitPerAgentGraphRepresentation.General:
                    // Only General enables the discount check. GenerateSeries builds series only
                    // for General, so ByCost and DownwardsByUtility leave both collections empty.
                    this.IsEnabledCheckDiscount = true;
                    break;

                case (int)Domain.Enums.ProfitPerAgentGraphRepresentation.ByCost:
                    break;

                case (int)Domain.Enums.ProfitPerAgentGraphRepresentation.DownwardsByUtility:
                    break;
            }
            this.GenerateSeries();
        }

        protected override void ChangeCheckDiscount(bool valueProp)
        {
            // The discount series is assumed to be the second one, on screen and in the export
            // copy; with any other count, for example when no series were built, the toggle does
            // nothing.
            if (this.SeriesCollection.Count == 2)
                if (this.SeriesCollection[1] is StackedColumnSeries)
                    (this.SeriesCollection[1] as StackedColumnSeries).Visibility = ((StackedColumnSeries)this._seriesExport[1]).Visibility = valueProp == true ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Replaces both collections outright, so earlier series and their points are dropped. The
        /// new series start with empty value lists, and only FillDataInPage adds points.
        /// </summary>
        protected override void GenerateSeries()
        {
            #region Inicialización del Gráfico y la Exportación del mismo

            this.SeriesCollection = new SeriesCollection();
            this._seriesExport = new SeriesCollection();

            #endregion Inicialización del Gráfico y la Exportación del mismo

            // Label for a point: the agent's name followed by its Y value as currency. For
            // example, Y = 1500 becomes 1,500.00 with the culture's currency symbol.
            Func<ChartPoint, string> PointLabel = chartPoint =>
            {
                return string.Format("{0} {1:C}", ((AgentOrCustumer)chartPoint.Instance).Name, chartPoint.Y);
            };

            // A null selection matches no case and leaves both collections empty.
            switch (this.ItemOf_Representation?.ID)
            {
                case (int)Domain.Enums.ProfitPerAgentGraphRepresentation.General:
                    {
                        // X is the index of the value within the series and Y is the agent's
                        // sales. StackMode.Values stacks raw amounts, so an agent with sales 1000
                        // and discount 200 gets a column reaching 1200.
                        this.SeriesCollection.Add(new StackedColumnSeries(Mappers.Xy<AgentOrCustumer>().X((value, index) => index).Y((value) => value.SalesAmountHidden))
                        {
                            Title = "Ventas",
                            LabelPoint = PointLabel,
                            Values = new ChartValues<AgentOrCustumer>(),
                            StackMode = StackMode.Values,
                            DataLabels = false,
                            AllowDrop = false,
                            StrokeThickness = 0d,
                            Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#2195f2")
                        });
                        // The export copy mirrors the on-screen series but stays apart from the
                        // live chart; ChangeCheckDiscount sets the toggle's visibility on both.
                        this._seriesExport.Add(new StackedColumnSeries(Mappers.Xy<AgentOrCustumer>().X((value, index) => index).Y((value) => value.SalesAmountHidden))
                        {
                            Title = "Ventas",
                            LabelPoint = PointLabel,
                            Values = new ChartValues<AgentOrCustumer>(),
                            StackMode = StackMode.Values,
                            DataLabels = false,
                            AllowDrop = false,
                            StrokeThickness = 0d,
                            Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#2195f2")
                        });
                        // The discount series must be second (index 1), because
                        // ChangeCheckDiscount and FillDataInPage address it by that index.
                        this.SeriesCollection.Add(new StackedColumnSeries(Mappers.Xy<AgentOrCustumer>().X((value, index) => index).Y((value) => value.DiscountHidden))
                        {
                            Title = "Descuento",
                            LabelPoint = PointLabel,
                            Values = new ChartValues<AgentOrCustumer>(),
                            StackMode = StackMode.Values,
                            DataLabels = false,
                            AllowDrop = false,
                            StrokeThickness = 0d,
                            Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#fec007")
                        });
                        this._seriesExport.Add(new StackedColumnSeries(Mappers.Xy<AgentOrCustumer>().X((value, index) => index).Y((value) => value.DiscountHidden))
                        {
                            Title = "Descuento",
                            LabelPoint = PointLabel,
                            Values = new ChartValues<AgentOrCustumer>(),
                            StackMode = StackMode.Values,
                            DataLabels = false,
                            AllowDrop = false,
                            StrokeThickness = 0d,
                            Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#fec007")
                        });
                    }
                    break;
            }
            // New series start visible, so the check state is applied again to both collections.
            this.ChangeCheckDiscount(this.IsChekedIncludeDiscount);
        }

        /// <summary>
        /// Takes one page of agents from the full list and puts each of them into the sales and
        /// discount series of both collections.
        /// </summary>
        protected override void FillDataInPage(int skip, int take)
        {
            // Without data, the series keep whatever points they already hold.
            if (this.ListAllData == null)
                return;

            // The whole list is sorted again on each call before slicing. For example, skip 10 and
            // take 10 gives the agents ranked 11th to 20th by sales.
            this.ListOfPage = this.ListAllData?.OrderByDescending(x => (x as AgentOrCustumer).SalesAmountHidden)
                                .Skip(skip)
                                .Take(take)
                                .Select(x => (AgentOrCustumer)x)
                                .ToList();

            // Requires both collections to hold the two General series built by GenerateSeries.
            this.SeriesCollection[0].Values.Clear();//ventas
            this.SeriesCollection[1].Values.Clear();//descuento
            this._seriesExport[0].Values.Clear();   //ventas
            this._seriesExport[1].Values.Clear();   //descuento

            foreach (var item in this.ListOfPage)
            {
                // The zero is written back onto the shared agent object, so the labels and the PDF
                // table show 0 instead of NaN.
                if (double.IsNaN(item.SalesAmountHidden))
                    item.SalesAmountHidden = 0;

                if (double.IsNaN(item.DiscountHidden))
                    item.DiscountHidden = 0;

                // Agents with both amounts zero are skipped. Each remaining agent is added to all
                // four series, which keeps point indexes aligned for the axis formatter and the
                // table.
                if (!(item.SalesAmountHidden == 0 && item.DiscountHidden == 0))
                {
                    this.SeriesCollection[0].Values.Add(item);  //ventas
                    this.SeriesCollection[1].Values.Add(item);  //descuento
                    this._seriesExport[0].Values.Add(item);     //ventas
                    this._seriesExport[1].Values.Add(item);     //descuento
                }
            }
        }

        /// <summary>
        /// Marks the export as running and asks WPF to re-query the CanExecute of its commands. It
        /// then walks the user through the file and orientation dialogs and writes the PDF. The
        /// finally block restores the progress UI and the flag on every exit path, including a
        /// cancel.
        /// </summary>
        protected override async void ExecuteExportCommand(object obj)
        {
            this._isExecutingExportPDF = true;
            CommandManager.InvalidateRequerySuggested();

            this.ValueProgress = 0d;
            this.IsIndeterminate = true;
            this.VisibilityProgress = Visibility.Visible;
            UseExportPdfChartsWithTable ExportPDF = null;
            try
            {
                #region Configuración de la Exportación

                (string FilePath, bool Result) FilePath = UtilitiesForPdf.DialogBy("Grafica_Ventas_Agente_Origen_Utilidad_Por_Agente");
                // Returns if the user cancels the save dialog; the finally block still runs.
                if (FilePath.Result == false) return;

                // The orientation dialog is owned by the graph window. Cancelling it returns
                // before any file stream is created.
                SelectOrientationView SelectOrientationView = new SelectOrientationView(RuntimeEnvironment.GetValidWindowForOwner<WindowGraphView>());
                Domain.Enums.Orientation _OrientationResponse = default(Domain.Enums.Orientation);
                if (SelectOrientationView.ShowDialog() == true)
                {
                    _OrientationResponse = SelectOrientationView.OrientationResponse;
                }
                else return;

                // Opens the stream at the chosen path and builds the document in the chosen
                // orientation.
                ExportPDF = new UseExportPdfChartsWithTable(UtilitiesForPdf.GetFileStreamCreateBy(Path: FilePath.FilePath),
                                                                                        IDocumentGlobal: UtilitiesForPdf.GetNewDocument(orientation: _OrientationResponse));

                // The discount counts as included only when the check is both ticked and enabled;
                // the table uses the same rule.
                string IncludeDiscount = this.IsChekedIncludeDiscount && this.IsEnabledCheckDiscount ? "Incluye descuento" : "No incluye descuento";
                var PageEvent = new ExportPdf_PdfPageEventHelperWithHeader()
                {
                    TitleReport = this.Title ?? "",
                    DescriptionReport = "Representación: " + this.ItemOf_Representation?.Description + " Paginación: " + this.buttonPaginationContent?.Description,
                    TitleInPageCurrent = IncludeDiscount
                };
                // The header event is attached to the writer so that it runs on each page written.
                ExportPDF.PDFWritterGlobal.PageEvent = PageEvent;
                #endregion Configuración de la Exportación

                ExportPDF.SetMetadata(Author: "", Title: this.Title ?? "");

                // The table is built from _seriesExport, so it lists exactly the agents on the
                // current page. AddChartAndTable sets the page header line from its title, so the
                // discount text is passed there.
                await ExportPDF.AddChartAndTable(await this.GetTablePdfForExport(ExportPDF), obj as CartesianChart, this._seriesExport, IncludeDiscount);
                // The document is closed before it is opened in the default reader, so the file is
                // complete when the viewer reads it.
                ExportPDF.SetCloseDocument();
                ExportPDF.OpenThisPdfInDefReader();
                return;
            }
            catch (Exception ex)
            {
                // Any export error is shown to the user, and the stream is closed so the file is
                // not kept locked; the progress UI is reset in finally.
                ExportPDF?.FileStreamGlobal?.Dispose();
                // The message shows the exception text under the chart title.
                MessageBox.Show("No se pudo exportar el PDF: " + ex.Message, this.Title ?? "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.VisibilityProgress = Visibility.Collapsed;
                this.IsIndeterminate = false;
                this.ValueProgress = 0d;

                this._isExecutingExportPDF = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Builds the PDF table from _seriesExport, one row per agent currently on the page, with
        /// the discount column only when the discount is included.
        /// </summary>
        public async Task<PdfPTable> GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF)
        {
            #region Llenar de datos la tabla "sobre la que realizar la gráfica"

            // Relative column widths, one per header in nameColumn; both arrays must keep the
            // same entries in the same order as the cells built below. The Descuento column is
            // left out when the discount is not included, as on the chart.
            bool includeDiscount = this.IsChekedIncludeDiscount && this.IsEnabledCheckDiscount;
            int[] atchFuente = includeDiscount ? new int[] { 2, 4, 2, 2 } : new int[] { 2, 4, 2 }; //ancho de las columnas
            string[] nameColumn = includeDiscount ? new string[] { "Código", "Agente", "Venta", "Descuento" } : new string[] { "Código", "Agente", "Venta" };

            // Turns one agent into its row cells, in the same order as nameColumn.
            var conextLineItemTableHandler = new Func<AgentOrCustumer, PdfPCell[]>((param) =>
            {
                List<PdfPCell> cells = new List<PdfPCell>();

                PdfPCell cell = new PdfPCell(new Phrase(param.Code, ExportPDF.ContentTableFont))
                {
                    HorizontalAlignment = PdfPCell.ALIGN_LEFT,
                };
                cells.Add(cell);

                cell = new PdfPCell(new Phrase(param.Name, ExportPDF.ContentTableFont))
                {
                    HorizontalAlignment = PdfPCell.ALIGN_LEFT,
                };
                cells.Add(cell);

                // For example, a PriceDecimals of 2 gives the format "C2", which is currency with
                // two decimals.
                PdfPCell celda = new PdfPCell(new Phrase(param.SalesAmountHidden.ToString("C" + RuntimeEnvironment.PriceDecimals), ExportPDF.ContentTableFont))
                {
                    HorizontalAlignment = PdfPCell.ALIGN_RIGHT
                };
                cells.Add(celda);

                // The discount cell is always built but added only when included, so the cell
                // count matches the header count.
                celda = new PdfPCell(new Phrase(param.DiscountHidden.ToString("C" + RuntimeEnvironment.PriceDecimals), ExportPDF.ContentTableFont))
                {
                    HorizontalAlignment = PdfPCell.ALIGN_RIGHT
                };
                if (includeDiscount) cells.Add(celda);

                return cells.ToArray();
            });

            #endregion Llenar de datos la tabla "sobre la que realizar la gráfica"

            // The table is built synchronously and wrapped in a completed task.
            return await Task.FromResult(ExportPDF.GenerateTableFromSeriesCollection(ColumnsSpan: atchFuente,
                                                                                     RowTitles: nameColumn,
                                                                                     MapperToRowCells: conextLineItemTableHandler,
                                                                                     SeriesCollection: this._seriesExport,
                                                                                     IndexsData: new int[] { 0 },
                                                                                     CountOfDataSet: 0));
        }

        #endregion Methods
    }
}
