/*
 * Runs a LiveCharts "sales by product" chart on top of a base cartesian graph view model. The
 * constructor keeps only products whose sales are non-zero and not NaN, and offers a single
 * "Ventas" representation. It then executes the representation-change command on the UI thread.
 * GenerateSeries builds matching pairs of stacked sales and discount series, one pair for the
 * screen and one for export. FillDataInPage loads one sorted page of products into all four
 * series. The export asks for a file and an orientation, then writes the chart and a table built
 * from the export series into a PDF.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.UI.AuxiliarGraph.Base_Cartesian_Graph;
using Tablero_Comercial.UI.AuxiliarGraph.WindowGraph;
using Tablero_Comercial.UI.Dialogs.SelectOrientation;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Domain.UseCases;


namespace Tablero_Comercial.UI.Utility.ProductProfit.Graph
{
    class GraphProductProfit : Base_Cartesian_GraphViewModel
    {
        /// <summary>
        /// Holds the products of the current page, sorted by sales from highest to lowest; each
        /// FillDataInPage call replaces it.
        /// </summary>
        private List<Product> ListOfPage;

        public GraphProductProfit(ModelDocument ModelDocumentItem, IEnumerable<Product> DgvUtilityList, bool permissionPDF, bool permissionExcel)
        {
            _permissionPDF = permissionPDF;
            _permissionExcel = permissionExcel;

            Title = "Venta por Producto";
            TitleAxisY = "Importe";
            TitleAxisX = "Producto";
            // Y labels use the current culture's "C" currency format.
            FormatterAxisY = param => param.ToString("C");
            // Reads the product at the axis position in the first series, then takes its name from
            // the ListAllData entry with the same Id. Any failure falls back to the raw number: no
            // series, an index past the values, or no match (a null Name lookup). For example,
            // position 3 would show as "3".
            FormatterAxisX = param =>
            {
                string textOfLabelXAxis = string.Empty;
                try
                {
                    Product product = (Product)SeriesCollection[0].Values[(int)param];
                    textOfLabelXAxis = (ListAllData.Where(x => (x as Product).Id == product.Id).FirstOrDefault() as Product).Name;
                }
                catch (Exception)
                {
                    textOfLabelXAxis = param.ToString();
                }
                return textOfLabelXAxis;
            };
            // Discount starts included; GenerateSeries applies this state to each freshly built
            // pair of series.
            IsChekedIncludeDiscount = true;

            // Products with NaN or zero sales are dropped here even if they carry a discount.
            // Items are stored as object, so every later use casts back to Product.
            ListAllData = DgvUtilityList.Where(x => !double.IsNaN(x.SalesAmountHidden) && x.SalesAmountHidden != 0).Select(x => (object)x).ToList();
            CollectionOf_Representation = new System.Collections.ObjectModel.ObservableCollection<ItemSimpleComboBox>()
            {
                new ItemSimpleComboBox() {ID = 2, Description = "Ventas"}
            };
            ItemOf_Representation = CollectionOf_Representation?.FirstOrDefault();
            // Dispatcher.Invoke runs synchronously, so the command runs before the constructor
            // returns, and after ListAllData and ItemOf_Representation are set.
            Application.Current.Dispatcher.Invoke(() => { SelChangedRepresentationCommand.Execute(null); });
        }

        /// <summary>
        /// A null selection leaves the current series untouched. Only Ventas enables the discount
        /// check, and every non-null selection rebuilds the series.
        /// </summary>
        protected override void ChangeRepresentationMode(ItemSimpleComboBox valueProp)
        {
            if (valueProp == null)
            {
                return;
            }
            switch (valueProp.ID)
            {
                case (int)ModeOfRepresentation.Ventas:
                    IsEnabledCheckDiscount = true;
                    break;
                case (int)ModeOfRepresentation.Costo:
                    break;
                case (int)ModeOfRepresentation.Utilidad:
                    break;
                default:
                    break;
            }
            GenerateSeries();
        }

        protected override void ChangeCheckDiscount(bool valueProp)
        {
            // The discount layer is always the second series, on screen and in the export copy;
            // with any other count, as when no Ventas series were built, the toggle does nothing.
            if (SeriesCollection?.Count == 2)
            {
                if (SeriesCollection[1] is StackedColumnSeries ColumnSeries)
                {
                    ColumnSeries.Visibility = valueProp == true ? Visibility.Visible : Visibility.Collapsed;
                    ((StackedColumnSeries)_seriesExport[1]).Visibility = ColumnSeries.Visibility;
                }
            }
        }

        /// <summary>
        /// Replaces both collections with empty ones; points come later from FillDataInPage. Only
        /// Ventas adds series, two per collection in the order sales then discount, and other code
        /// relies on those indexes 0 and 1. Costo, Utilidad and unknown IDs leave both collections
        /// empty.
        /// </summary>
        protected override void GenerateSeries()
        {
            SeriesCollection = new SeriesCollection();
            _seriesExport = new SeriesCollection();

            // Tooltip text is the product name followed by the Y value as currency. For example, a
            // sales point of 1500 for a product named "Tornillo" reads "Tornillo" plus 1500 in the
            // culture's currency format.
            Func<ChartPoint, string> labelPointFormatter = point => string.Format("{0} {1:C}", ((Product)point.Instance).Name, point.Y);

            switch (ItemOf_Representation?.ID)
            {
                case (int)ModeOfRepresentation.Ventas:

                    // X is the point's index within the series values, so the sales and discount
                    // points of one product share a column. StackMode.Values stacks the discount
                    // value on top of the sales value.
                    SeriesCollection.Add(new StackedColumnSeries(Mappers.Xy<Product>().X((value, index) => index).Y((value, index) => value.SalesAmountHidden))
                    {
                        Title = "Ventas",
                        LabelPoint = labelPointFormatter,
                        Values = new ChartValues<Product>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,

                        StrokeThickness = 0,
                        Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#2195f2"),
                    });

                    // This is a copy with the same mapping, title and colour, kept in
                    // _seriesExport for the PDF chart and table.
                    _seriesExport.Add(new StackedColumnSeries(Mappers.Xy<Product>().X((value, index) => index).Y((value, index) => value.SalesAmountHidden))
                    {
                        Title = "Ventas",
                        LabelPoint = labelPointFormatter,
                        Values = new ChartValues<Product>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,

                        StrokeThickness = 0,
                        Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#2195f2"),
                    });


                    // The discount series is added second, so it sits at index 1 and is stacked
                    // above sales at the same X index.
                    SeriesCollection.Add(new StackedColumnSeries(Mappers.Xy<Product>().X((value, index) => index).Y((value, index) => value.DiscountHidden))
                    {
                        Title = "Descuento",
                        LabelPoint = labelPointFormatter,
                        Values = new ChartValues<Product>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,

                        StrokeThickness = 0,
                        Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#fec007"),
                    });
                    _seriesExport.Add(new StackedColumnSeries(Mappers.Xy<Product>().X((value, index) => index).Y((value, index) => value.DiscountHidden))
                    {
                        Title = "Descuento",
                        LabelPoint = labelPointFormatter,
                        Values = new ChartValues<Product>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,

                        StrokeThickness = 0,
                        Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#fec007"),
                    });

                    break;
                case (int)ModeOfRepresentation.Costo:
                    break;
                case (int)ModeOfRepresentation.Utilidad:

                    break;

                default:
                    break;
            }
            // New series start visible, so the check state is applied again to both collections.
            ChangeCheckDiscount(IsChekedIncludeDiscount);
        }

        /// <summary>
        /// Sorts all data by sales from highest to lowest, takes the slice from skip to skip+take,
        /// and loads it into the four series. For example, skip 10 with take 10 shows the 11th to
        /// 20th best sellers. This needs GenerateSeries to have built two series in each
        /// collection; otherwise the indexing at 0 and 1 throws.
        /// </summary>
        protected override void FillDataInPage(int skip, int take)
        {
            if (ListAllData == null)
            {
                return;
            }
            ListOfPage = ListAllData?.OrderByDescending(x => (x as Product).SalesAmountHidden).Skip(skip).Take(take).Select(x => (Product)x).ToList();

            // Clearing first keeps points from earlier pages from piling up.
            SeriesCollection[0].Values.Clear();
            SeriesCollection[1].Values.Clear();
            _seriesExport[0].Values.Clear();
            _seriesExport[1].Values.Clear();

            foreach (Product item in ListOfPage)
            {
                // NaN values are set to 0 on the shared Product objects themselves, so later
                // reads, such as the PDF table cells, see 0.
                if (double.IsNaN(item.SalesAmountHidden))
                {
                    item.SalesAmountHidden = 0;
                }
                if (double.IsNaN(item.DiscountHidden))
                {
                    item.DiscountHidden = 0;
                }
                // Products with both values at zero are skipped, so a page can show fewer columns
                // than take. Each kept product goes into all four series, so the indexes stay
                // aligned across screen and export.
                if (item.SalesAmountHidden != 0 || item.DiscountHidden != 0)
                {
                    SeriesCollection[0].Values.Add(item);
                    SeriesCollection[1].Values.Add(item);
                    _seriesExport[0].Values.Add(item);
                    _seriesExport[1].Values.Add(item);
                }
            }
        }

        /// <summary>
        /// Cancelling either dialog returns from inside the try, so the finally block still hides
        /// the progress and clears the export flag. Because the method is async void, the caller
        /// does not wait for it; errors are handled only by the catch here.
        /// </summary>
        protected async override void ExecuteExportCommand(object obj)
        {
            UseExportPdfChartsWithTable ExportPDF = null;
            try
            {
                _isExecutingExportPDF = true;
                // Prompts WPF to re-query every command's CanExecute now that the export flag has
                // changed.
                CommandManager.InvalidateRequerySuggested();

                ValueProgress = 0;
                IsIndeterminate = true;
                VisibilityProgress = Visibility.Visible;

                (string fileSelect, bool dialogResult) = UtilitiesForPdf.DialogBy("Grafica_Ventas_Producto_Origen_Utilidad_Por_Producto", null);
                if (!dialogResult)
                {
                    return;
                }

                SelectOrientationView selectOrientationView = new SelectOrientationView(owner: RuntimeEnvironment.GetValidWindowForOwner<WindowGraphView>());
                Orientation orientation;
                if (selectOrientationView.ShowDialog() == true)
                {
                    orientation = selectOrientationView.OrientationResponse;
                }
                else
                {
                    return;
                }

                // Opens a stream for the chosen file and a document in the chosen orientation,
                // with margins of 10 on each side.
                ExportPDF = new UseExportPdfChartsWithTable(UtilitiesForPdf.GetFileStreamCreateBy(fileSelect), UtilitiesForPdf.GetNewDocument(null, 10, 10, 10, 10, orientation));

                // Discount counts as included only when it is both checked and enabled, the same
                // rule GetTablePdfForExport uses for its columns.
                string message = (IsChekedIncludeDiscount && IsEnabledCheckDiscount) ? "Incluye descuento" : "No incluye descuento";

                ExportPdf_PdfPageEventHelperWithHeader ExportPdf_PdfPageEventHelper = new ExportPdf_PdfPageEventHelperWithHeader
                {
                    TitleReport = Title ?? "",
                    DescriptionReport = "Representación: " + ItemOf_Representation?.Description + " Paginación: " + buttonPaginationContent?.Description,
                    TitleInPageCurrent = message
                };
                // The page event helper is assigned before any content is added, so it is in place
                // from the first page.
                ExportPDF.PDFWritterGlobal.PageEvent = ExportPdf_PdfPageEventHelper;
                ExportPDF.SetMetadata("", Title ?? "");


                // The table is built from the export series, so it lists exactly the points on the
                // current page. AddChartAndTable sets the page header line from its title, so the
                // discount text is passed there.
                await ExportPDF.AddChartAndTable(await GetTablePdfForExport(ExportPDF), obj as CartesianChart, _seriesExport, message, false, true);

                // The document is closed before it is opened in the reader, so the viewer gets a
                // finished file.
                ExportPDF.SetCloseDocument();

                ExportPDF.OpenThisPdfInDefReader();


            }
            catch (Exception ex)
            {
                // The stream is closed so a failed export does not keep the file locked.
                ExportPDF?.FileStreamGlobal?.Dispose();
                // The error is shown to the user instead of being rethrown, since nothing awaits
                // this async void method.
                MessageBox.Show("No se pudo exportar el PDF: " + ex.Message, Title ?? "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Resets the progress and the flag on success, cancellation and failure alike,
                // then re-queries commands again.
                VisibilityProgress = Visibility.Collapsed;
                IsIndeterminate = false;
                ValueProgress = 0;
                _isExecutingExportPDF = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Builds the export table row by row through a per-product cell builder. Nothing here is
        /// truly asynchronous: the finished table is wrapped in Task.FromResult.
        /// </summary>
        public async Task<PdfPTable> GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF)
        {
            // Relative widths: the product name column gets twice the space of each other column.
            // The Descuento column is left out when the discount is not included, as on the chart.
            bool includeDiscount = IsChekedIncludeDiscount && IsEnabledCheckDiscount;
            // Worked example of the widths: with discount the total is 2+4+2+2 = 10, so the
            // product name gets 40% and each other column 20%. Without discount the total is 8,
            // giving 25%, 50% and 25%.
            int[] ColumnsWidth = includeDiscount ? new[] { 2, 4, 2, 2 } : new[] { 2, 4, 2 };
            string[] ColumnsHeader =
            {
                "Código",
                "Producto",
                "Venta",
                "Descuento"
            };
            // Take(3) drops "Descuento", so the header count matches the three widths.
            if (!includeDiscount) ColumnsHeader = ColumnsHeader.Take(3).ToArray();
            Func<Product, PdfPCell[]> cellsList = (param) =>
            {
                List<PdfPCell> pdfPCells = new List<PdfPCell>();
                pdfPCells.Add(new PdfPCell(new Phrase(param.Code, ExportPDF.ContentTableFont)) { HorizontalAlignment = Element.ALIGN_LEFT });
                pdfPCells.Add(new PdfPCell(new Phrase(param.Name, ExportPDF.ContentTableFont)) { HorizontalAlignment = Element.ALIGN_LEFT });
                // The format string becomes "C" plus RuntimeEnvironment.PriceDecimals. For
                // example, a value of 2 gives "C2", which prints 1500 as currency with two
                // decimals.
                pdfPCells.Add(new PdfPCell(new Phrase(param.SalesAmountHidden.ToString(string.Format("C{0}", RuntimeEnvironment.PriceDecimals)), ExportPDF.ContentTableFont)) { HorizontalAlignment = Element.ALIGN_RIGHT });
                // The discount cell is added only with the Descuento header, so every row has as
                // many cells as there are columns.
                if (includeDiscount) pdfPCells.Add(new PdfPCell(new Phrase(param.DiscountHidden.ToString(string.Format("C{0}", RuntimeEnvironment.PriceDecimals)), ExportPDF.ContentTableFont)) { HorizontalAlignment = Element.ALIGN_RIGHT });

                return pdfPCells.ToArray();
            };

            return await Task.FromResult(ExportPDF.GenerateTableFromSeriesCollection(ColumnsWidth, ColumnsHeader, cellsList, _seriesExport, 0, new int[1], -1, -1));
        }
    }
}
