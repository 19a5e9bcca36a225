/*
 * Builds one column chart per selected warehouse from product sales and exports every chart to a
 * PDF. Each chart keeps the highest non-zero values, as currency amounts for representation 1 or
 * as units for representation 2. The constructor fills CollectionOf_Graph, which the panel
 * displays. Warehouses that end up empty get no chart and are reported together in one message.
 * The export command reads the graphs back through ListViewGraphs, whose item views have stored
 * themselves as ViewOnDataTemplate. It then asks for a file and an orientation, writes each chart
 * with a data table and opens the result. The progress properties drive a bar, which is reset on
 * every exit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Dialogs.SelectOrientation;
using iTextSharp.text.pdf;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace Tablero_Comercial.UI.Sales.SalesByWarehouse.Graph
{
    class GraphPanel_MultiTopProductByStore_ViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by the data constructor, so an instance built with the parameterless
        /// constructor never enables export.
        /// </summary>
        private readonly bool _permissionPDF;
        /// <summary>
        /// Kept from the constructor so the export formats table cells the same way the charts were
        /// built: currency for 1, units for 2.
        /// </summary>
        private readonly int _idRepresentation;

        /// <summary>
        /// Assigned from outside; the export iterates its Items rather than CollectionOf_Graph, so
        /// it must be set before the command runs.
        /// </summary>
        public ListView ListViewGraphs { get; set; }

        private string _DescriptionLabelProgress = string.Empty;
        public string DescriptionLabelProgress { get { return _DescriptionLabelProgress; } set { _DescriptionLabelProgress = value; OnPropertyChanged(nameof(DescriptionLabelProgress)); } }

        private Visibility _VisibilityProgress = Visibility.Collapsed;
        public Visibility VisibilityProgress { get { return _VisibilityProgress; } set { _VisibilityProgress = value; OnPropertyChanged(nameof(VisibilityProgress)); } }

        private bool _IsIndeterminate = false;
        public bool IsIndeterminate { get { return _IsIndeterminate; } set { _IsIndeterminate = value; OnPropertyChanged(nameof(IsIndeterminate)); } }

        private double _ValueProgress = 0;
        public double ValueProgress { get { return _ValueProgress; } set { _ValueProgress = value; OnPropertyChanged(nameof(ValueProgress)); } }

        private ObservableCollection<Graph_TopProductByStore_ViewModel> _CollectionOf_Graph;
        public ObservableCollection<Graph_TopProductByStore_ViewModel> CollectionOf_Graph { get { return _CollectionOf_Graph; } set { _CollectionOf_Graph = value; OnPropertyChanged(nameof(CollectionOf_Graph)); } }

        public ICommand ExportCommand { get; set; }

        public GraphPanel_MultiTopProductByStore_ViewModel()
        {
            // CanExportCommand is the CanExecute check, so the command stays disabled until the
            // data constructor has produced at least one graph and PDF permission is granted.
            ExportCommand = new ViewModelCommand(ExecuteExportCommand, CanExportCommand);
        }

        /// <summary>
        /// Chains to the parameterless constructor so ExportCommand exists before the graphs are
        /// built.
        /// </summary>
        public GraphPanel_MultiTopProductByStore_ViewModel(
            int ID_Representation,
            List<SelectItem> ListOf_Warehouse_Select,
            List<ProductWarehouse> ListOf_ProductWithSales,
            bool permissionPDF,
            int TopCount)
            : this()
        {
            _permissionPDF = permissionPDF;
            _idRepresentation = ID_Representation;

            CollectionOf_Graph = new ObservableCollection<Graph_TopProductByStore_ViewModel>();

            string warehousesOmitted = string.Empty;

            // Only 1 and 2 build graphs; any other value leaves the collection empty and shows no
            // message, which keeps export disabled.
            switch (ID_Representation)
            {
                case 1: 
                    foreach (SelectItem Warehouse in ListOf_Warehouse_Select)
                    {
                        // Every product is projected into the current warehouse, then products
                        // with zero sales there are dropped, while negative sales are kept. The
                        // rest are sorted descending and cut to TopCount; with 8 non-zero products
                        // and TopCount 5, the five largest amounts remain and negatives sort last.
                        // A TopCount of zero or less yields an empty list, so every warehouse is
                        // then omitted.
                        List<ProductInWarehouse> ListOf_ProductWithSalesByWarehouse = ListOf_ProductWithSales
                            .Select(x => x.ToProductInWarehouse(Warehouse.Id, Warehouse.Name))
                            .Where(x => x.ID_Warehouse == Warehouse.Id && x.AmountSalesInWarehouse != 0)
                            .OrderByDescending(x => x.AmountSalesInWarehouse)
                            .Take(TopCount)
                            .ToList();

                        if (ListOf_ProductWithSalesByWarehouse == null || !ListOf_ProductWithSalesByWarehouse.Any())
                        {
                            // Names are gathered and shown once after the loop instead of one
                            // message per warehouse.
                            warehousesOmitted += $"<-- {Warehouse.Name} -->\n";
                            continue;
                        }

                        // The doubled braces survive interpolation, so with PriceDecimals 2 this
                        // becomes "{0} {1:C2}", giving the product name followed by its amount in
                        // the current culture's currency with two decimals.
                        string formatPoint = $"{{0}} {{1:C{RuntimeEnvironment.PriceDecimals}}}";
                        // X is the position plus one, so the first (largest) product sits at x =
                        // 1. SeriesCollection is bound to the on-screen chart. SeriesCollectionAlt
                        // is a separate collection with the same mapping and values, and the
                        // export passes it as seriesAlt. The Y axis turns red when any bar is
                        // negative.
                        Graph_TopProductByStore_ViewModel graph_ViewModel = new Graph_TopProductByStore_ViewModel()
                        {
                            Formatter = delegate (double value) { return value.ToString("C"); },
                            SeriesCollection = new SeriesCollection
                            {
                                new ColumnSeries(Mappers.Xy<ProductInWarehouse>()
                                    .X((value, index) => index + 1)
                                    .Y((value, index) => value.AmountSalesInWarehouse))
                                {
                                    Title = "Venta",
                                    LabelPoint = (point => string.Format(formatPoint, ((ProductInWarehouse)point.Instance).Name_Product, point.Y)),
                                    Values = new ChartValues<ProductInWarehouse>(ListOf_ProductWithSalesByWarehouse)
                                }
                            },
                            SeriesCollectionAlt = new SeriesCollection
                            {
                                new ColumnSeries(Mappers.Xy<ProductInWarehouse>()
                                    .X((value, index) => index + 1 )
                                    .Y((value, index) => value.AmountSalesInWarehouse))
                                {
                                    Title = "Venta",
                                    LabelPoint = (point => string.Format(formatPoint, ((ProductInWarehouse)point.Instance).Name_Product, point.Y)),
                                    Values = new ChartValues<ProductInWarehouse>(ListOf_ProductWithSalesByWarehouse)
                                }
                            },
                            TitleAxisX = "Producto",
                            TitleAxisY = "Importe",
                            Foreground_Y = ListOf_ProductWithSalesByWarehouse.Where(x => x.AmountSalesInWarehouse < 0).Any() ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.Black,
                            Title_Graph = $"TOP DE PRODUCTOS EN {Warehouse.Name.ToUpper()}"
                        };

                        CollectionOf_Graph.Add(graph_ViewModel);
                    }
                    break;
                case 2:
                    foreach (SelectItem Warehouse in ListOf_Warehouse_Select)
                    {
                        List<ProductInWarehouse> ListOf_ProductWithSalesByWarehouse = ListOf_ProductWithSales
                            .Select(x => x.ToProductInWarehouse(Warehouse.Id, Warehouse.Name))
                            .Where(x => x.ID_Warehouse == Warehouse.Id && x.AmountSalesInWarehouse != 0)
                            .OrderByDescending(x => x.AmountSalesInWarehouse)
                            .Take(TopCount)
                            .ToList();

                        if (ListOf_ProductWithSalesByWarehouse == null || !ListOf_ProductWithSalesByWarehouse.Any())
                        {
                            warehousesOmitted += $"<-- {Warehouse.Name} -->\n";
                            continue;
                        }

                        // Same layout as the amount case, but the numbers use the N format with
                        // UnitsDecimals; with 3 decimals the pattern is "{0} {1:N3}".
                        string formatPoint = $"{{0}} {{1:N{RuntimeEnvironment.UnitsDecimals}}}";
                        Graph_TopProductByStore_ViewModel graph_ViewModel = new Graph_TopProductByStore_ViewModel()
                        {
                            Formatter = delegate (double value) { return value.ToString("N"); },
                            SeriesCollection = new SeriesCollection
                            {
                                new ColumnSeries(Mappers.Xy<ProductInWarehouse>()
                                    .X((value, index) => index + 1)
                                    .Y((value, index) => value.AmountSalesInWarehouse))
                                {
                                    Title = "Venta",
                                    LabelPoint = (point => string.Format(formatPoint, ((ProductInWarehouse)point.Instance).Name_Product, point.Y)),
                                    Values = new ChartValues<ProductInWarehouse>(ListOf_ProductWithSalesByWarehouse)
                                }
                            },
                            SeriesCollectionAlt = new SeriesCollection
                            {
                                new ColumnSeries(Mappers.Xy<ProductInWarehouse>()
                                    .X((value, index) => index + 1)
                                    .Y((value, index) => value.AmountSalesInWarehouse))
                                {
                                    Title = "Venta",
                                    LabelPoint = (point => string.Format(formatPoint, ((ProductInWarehouse)point.Instance).Name_Product, point.Y)),
                                    Values = new ChartValues<ProductInWarehouse>(ListOf_ProductWithSalesByWarehouse)
                                }
                            },
                            TitleAxisX = "Producto",
                            TitleAxisY = "Unidades",
                            Foreground_Y = ListOf_ProductWithSalesByWarehouse.Where(x => x.AmountSalesInWarehouse < 0).Any() ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.Black,
                            Title_Graph = $"TOP DE PRODUCTOS EN {Warehouse.Name.ToUpper()}"
                        };

                        CollectionOf_Graph.Add(graph_ViewModel);
                    }
                    break;
            }

            // Shown once, listing every warehouse skipped by either representation.
            if (!string.IsNullOrEmpty(warehousesOmitted))
            {
                MessageBox.Show($"Los siguientes almacenes no cuentan con ventas en la selección de filtros con la que se genero el reporte:\n\n{warehousesOmitted}", "Almacenes omitidos", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            OnPropertyChanged(nameof(CollectionOf_Graph));
        }

        /// <summary>
        /// Export requires PDF permission and at least one built graph; a null collection also
        /// counts as none.
        /// </summary>
        private bool CanExportCommand(object obj)
        {
            if (_permissionPDF)
                return CollectionOf_Graph?.Any() == true;
            else return false;
        }

        /// <summary>
        /// Runs on the UI thread. Its order is fixed: file dialog, orientation dialog, exporter and
        /// header setup, row-mapper choice, one chart plus table per graph, then closing and
        /// opening the file. The progress bar is indeterminate during the dialogs and becomes a
        /// fraction only during the per-graph loop.
        /// </summary>
        private async void ExecuteExportCommand(object obj)
        {
            DescriptionLabelProgress = "";
            ValueProgress = 0;
            IsIndeterminate = true;
            VisibilityProgress = Visibility.Visible;

            //START: se prepara para exportar la tabla hacia PDF:
            int countOfDataSet = 1; //se debe indicar la cantidad de "data set" o conjunto de datos iniciales que tendra la tabla, lo cual (ya que se transformaran a row)
            // One span per column title, in the same order as rowTitles and as the cells produced
            // by mapperToRowCells; the name column takes two units.
            int[] columnSpan = new int[] { 1, 2, 1, 1, 1 };
            string[] rowTitles = new string[] { "Código", "Nombre", "Venta en almacén", "Porcentaje", "Venta total" };
            (var FileToExport, bool Cancel) = UtilitiesForPdf.DialogBy("Graficas_de_ventas_por_almacen");
            // When the returned flag is false, the progress display is reset and the method stops
            // before the orientation dialog or any file stream is created.
            if (!Cancel)
            {
                VisibilityProgress = Visibility.Collapsed;
                DescriptionLabelProgress = "";
                ValueProgress = 0;
                IsIndeterminate = false;
                return;
            }

            // Owned by the window hosting this panel. If the dialog is closed without accepting,
            // the method resets the progress display and stops.
            SelectOrientationView dialog = new SelectOrientationView(RuntimeEnvironment.GetValidWindowForOwner<GraphPanel_MultiTopProductByStore_View>());
            Domain.Enums.Orientation orientationSelected;
            if (dialog.ShowDialog().Value)
                orientationSelected = dialog.OrientationResponse;
            else
            {
                VisibilityProgress = Visibility.Collapsed;
                DescriptionLabelProgress = "";
                ValueProgress = 0;
                IsIndeterminate = false;
                return;
            }

            // Opens the output stream for the chosen file and a new document with 10-unit margins
            // on every side in the selected orientation.
            var fileStream = UtilitiesForPdf.GetFileStreamCreateBy(FileToExport);
            UseExportPdfChartsWithTable ExportPDF = new UseExportPdfChartsWithTable(
            fileStream,
            UtilitiesForPdf.GetNewDocument(null, 10, 10, 10, 10, orientationSelected));

            try
            {

            ExportPdf_PdfPageEventHelperWithHeader eventHeaderAndFooter = new ExportPdf_PdfPageEventHelperWithHeader()
            {
                TitleReport = "Top ventas de productos por almacén",
                DescriptionReport = ""
            };
            // Attached before any chart or table is added, so the header and footer handler
            // applies from the first page.
            ExportPDF.PDFWritterGlobal.PageEvent = eventHeaderAndFooter;

            ExportPDF.SetMetadata(
                Title: "",
                Subject: "Gráficas top de venta de producto por almacén"
                );
            //END

            Func<ProductInWarehouse, iTextSharp.text.pdf.PdfPCell[]> mapperToRowCells;
            // Any value other than 2 falls to the currency layout. Both mappers must return
            // exactly five cells in the rowTitles order.
            switch (_idRepresentation)
            {
                case 1:
                default:
                    mapperToRowCells = param =>
                    {
                        List<PdfPCell> Cells = new List<PdfPCell>();

                        PdfPCell pdfPCell1 = new PdfPCell(new iTextSharp.text.Phrase(param.Code_Product, ExportPDF.ContentTableFont)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT };
                        Cells.Add(pdfPCell1);
                        PdfPCell pdfPCell2 = new PdfPCell(new iTextSharp.text.Phrase(param.Name_Product, ExportPDF.ContentTableFont)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT };
                        Cells.Add(pdfPCell2);
                        PdfPCell pdfPCell3 = new PdfPCell(new iTextSharp.text.Phrase(param.AmountSalesInWarehouse.ToString($"C{RuntimeEnvironment.PriceDecimals}"), ExportPDF.ContentTableFont)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT };
                        Cells.Add(pdfPCell3);
                        // P multiplies by 100, so a share of 0.25 prints as 25 percent with the
                        // culture's default decimals.
                        PdfPCell pdfPCell4 = new PdfPCell(new iTextSharp.text.Phrase(param.PercentageSalesInWarehouse.ToString("P"), ExportPDF.ContentTableFont)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT };
                        Cells.Add(pdfPCell4);
                        PdfPCell pdfPCell5 = new PdfPCell(new iTextSharp.text.Phrase(param.AmountSalesTotalProduct.ToString($"C{RuntimeEnvironment.PriceDecimals}"), ExportPDF.ContentTableFont)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT };
                        Cells.Add(pdfPCell5);

                        return Cells.ToArray();
                    };
                    break;
                case 2:
                    mapperToRowCells = param =>
                    {
                        List<PdfPCell> Cells = new List<PdfPCell>();

                        PdfPCell pdfPCell1 = new PdfPCell(new iTextSharp.text.Phrase(param.Code_Product, ExportPDF.ContentTableFont)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT };
                        Cells.Add(pdfPCell1);
                        PdfPCell pdfPCell2 = new PdfPCell(new iTextSharp.text.Phrase(param.Name_Product, ExportPDF.ContentTableFont)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT };
                        Cells.Add(pdfPCell2);
                        // Units use N with UnitsDecimals for both the warehouse sales and the
                        // product total, in place of the currency format.
                        PdfPCell pdfPCell3 = new PdfPCell(new iTextSharp.text.Phrase(param.AmountSalesInWarehouse.ToString($"N{RuntimeEnvironment.UnitsDecimals}"), ExportPDF.ContentTableFont)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT };
                        Cells.Add(pdfPCell3);
                        PdfPCell pdfPCell4 = new PdfPCell(new iTextSharp.text.Phrase(param.PercentageSalesInWarehouse.ToString("P"), ExportPDF.ContentTableFont)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT };
                        Cells.Add(pdfPCell4);
                        PdfPCell pdfPCell5 = new PdfPCell(new iTextSharp.text.Phrase(param.AmountSalesTotalProduct.ToString($"N{RuntimeEnvironment.UnitsDecimals}"), ExportPDF.ContentTableFont)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT };
                        Cells.Add(pdfPCell5);

                        return Cells.ToArray();
                    };
                    break;
            }

            // Counted from the list view's items; with zero items the loop never runs, so the
            // division below is never reached.
            int maxProgress = ListViewGraphs.Items.Count;
            int currentProgress = 0;
            IsIndeterminate = false;

            // Each item is a graph view model whose ViewOnDataTemplate was set by its view's
            // Loaded handler. That gives the export the chart control actually rendered on screen.
            foreach (Graph_TopProductByStore_ViewModel graph in ListViewGraphs.Items)
            {
                DescriptionLabelProgress = "Exportando " + graph.Title_Graph;

                iTextSharp.text.pdf.PdfPTable table = ExportPDF.GenerateTableFromSeriesCollection(
                    ColumnsSpan: columnSpan,
                    RowTitles: rowTitles,
                    MapperToRowCells: mapperToRowCells,
                    SeriesCollection: graph.SeriesCollection,
                    CountOfDataSet: countOfDataSet
                );

                // Awaited one graph at a time, so charts keep the on-screen order and the UI can
                // refresh the progress between them.
                // The table stays on the chart's page: no new page between them.
                await ExportPDF.AddChartAndTableInTheSamePage(
                    tableDataChart: table,
                    chartOrigin: graph.ViewOnDataTemplate.CartesianChart,
                    seriesCollectionAlt: graph.SeriesCollectionAlt,
                    Title: graph.Title_Graph);

                currentProgress++;
                // Runs from 0 to 1; with three graphs it goes 0.333, 0.667, then 1.
                ValueProgress = (double)currentProgress / maxProgress;
            }

            // Back to indeterminate while the document is closed and opened, since those steps
            // give no per-item progress.
            IsIndeterminate = true;
            // The document is closed before it is opened in the default reader, so the reader gets
            // the finished file.
            ExportPDF.SetCloseDocument();
            ExportPDF.OpenThisPdfInDefReader();
            }
            catch (Exception ex)
            {
                try { ExportPDF.SetCloseDocument(); } catch (Exception) { }
                fileStream.Dispose();
                MessageBox.Show($"No se pudo exportar el PDF:\n\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
            // Same reset as the early exits, so the bar is hidden and ready for the next export.
            VisibilityProgress = Visibility.Collapsed;
            DescriptionLabelProgress = "";
            ValueProgress = 0;
            IsIndeterminate = false;
            }
        }
    }
}
