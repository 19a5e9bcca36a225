/*
 * Turns a list of document rows into a paged, stacked column chart of amounts per concept, with a
 * matching PDF export. The constructor groups the rows by concept into GroupConcept totals held in
 * ListAllData, picks the representation options allowed for the document's category and runs the
 * representation selection command. ChangeRepresentationMode rebuilds the series through
 * GenerateSeries, FillDataInPage loads one page of concepts into them, and ChangeCheckDiscount
 * shows or hides the discount series. Every series exists twice, once in SeriesCollection for the
 * screen and once in _seriesExport for the PDF, and both are kept in the same order and filled
 * with the same items. ExecuteExportCommand writes the chart and a table that GetTablePdfForExport
 * builds from _seriesExport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input ;
using Tablero_Comercial.UI.AuxiliarGraph.Base_Cartesian_Graph;
using Tablero_Comercial.Entities.Domain;
using System.Collections.ObjectModel;
using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Configurations;
using Tablero_Comercial.UI.AuxiliarGraph.WindowGraph;
using iTextSharp.text.pdf;
using Tablero_Comercial.Domain;
using Tablero_Comercial.UI.Dialogs.SelectOrientation;
using iTextSharp.text;
using Tablero_Comercial.Domain.UseCases;
using System.Threading.Tasks;
using Tablero_Comercial.Domain.Enums;
using System.ComponentModel;
using System.Windows.Controls;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Utility.DocumentUtility.Graph
{
    /// <summary>
    /// Supplies the chart-specific overrides of Base_Cartesian_GraphViewModel. Members it uses
    /// without declaring, such as ListAllData, SeriesCollection, _seriesExport and the checkbox
    /// flags, come from that base.
    /// </summary>
    internal class GraphDocumentUtility:Base_Cartesian_GraphViewModel 
    {
        /// <summary>
        /// Concepts of the page last loaded by FillDataInPage, already sorted and cut to the page
        /// size. Each call replaces it.
        /// </summary>
        List<GroupConcept> ListOfPage;
        /// <summary>
        /// Each row of DgvUtilityList ends up in exactly one GroupConcept, chosen by its
        /// IdConceptDocument. ModelDocumentItem is used only to find the document category.
        /// </summary>
        public GraphDocumentUtility(ModelDocument ModelDocumentItem, IEnumerable<Entities.Domain.DocumentUtility> DgvUtilityList, bool permissionPDF, bool permissionExcel)
        {
            this._permissionPDF = permissionPDF;
            this._permissionExcel = permissionExcel;

            Title = "Venta por concepto";
            TitleAxisY = "Importe";
            TitleAxisX = "Concepto";
            // Y axis labels use the current culture's currency format.
            this.FormatterAxisY = param => param.ToString("C");
            // The X value of a bar is its position in the series Values, so the label is found
            // from that position. For example, param 2 takes the third GroupConcept in
            // SeriesCollection[0].Values, looks up the item with the same IdConcept in ListAllData
            // and shows its Concept. Any failure, such as no series yet, a position past the page
            // or no match, falls back to the plain number.
            this.FormatterAxisX = param =>
            {
                string response = string.Empty;
                try
                {
                    GroupConcept value = (GroupConcept)SeriesCollection[0].Values[(int)param];
                    response = ((GroupConcept)ListAllData.Where(x => (x as GroupConcept).IdConcept == value.IdConcept).FirstOrDefault()).Concept;
                }
                catch (Exception)
                {
                    response = param.ToString();
                }
                return response;
            };

            // The discount starts checked; ChangeCheckDiscount and the export read this flag.
            IsChekedIncludeDiscount = true;
            string categoryItemDocument = null;
            // The first category whose model list holds an item with the same Value wins. If none
            // matches, categoryItemDocument stays null, no case below runs and
            // CollectionOf_Representation keeps its previous value.
            foreach (KeyValuePair<string,List<ModelDocument>> item in ReferenceModelCategory)
            {
                if (item.Value.Select(x => x.Value).Contains(ModelDocumentItem.Value))
                {
                    categoryItemDocument = item.Key;
                    break;
                }
            }

            // The IDs set here are the representation modes that every switch in this class uses:
            // 1 shows returns, sales and discount together, 2 sales and discount, 3 only returns.
            switch (categoryItemDocument)
            {
                case "Sales-Returns":
                    CollectionOf_Representation = new ObservableCollection<ItemSimpleComboBox>()
                    {
                        new ItemSimpleComboBox(){ ID= 1, Description= "Ventas y Devolución"},
                        new ItemSimpleComboBox(){ ID=2, Description = "Ventas" },
                        new ItemSimpleComboBox(){ ID = 3, Description = "Devoluciones"}
                    };
                    break;
                case "Sales":
                    CollectionOf_Representation = new ObservableCollection<ItemSimpleComboBox>()
                    {
                        new ItemSimpleComboBox(){ ID=2, Description = "Ventas" }
                    };
                    break;
                case "Returns":
                    CollectionOf_Representation = new ObservableCollection<ItemSimpleComboBox>()
                    {
                        new ItemSimpleComboBox(){ ID = 3, Description = "Devoluciones"}
                    };
                    break;
            }

            // Builds one total per concept, with Concept taken from the group's first row.
            // Example: a row with model 3, amount 100 and discount 10 plus a row with model 5,
            // amount 30 and discount 5 give Net 100, Discount 10 and Returns 25. Rows with other
            // model codes still appear in IdDocumentsIncludes but add to no amount.
            ListAllData = DgvUtilityList.GroupBy(itemSingle => itemSingle.IdConceptDocument).Select(ItemGroup => (object)new GroupConcept()
            {
                IdConcept = ItemGroup.First().IdConceptDocument,
                Concept = ItemGroup.First().ConceptDocument,
                IdDocumentsIncludes = ItemGroup.Select(x => x.Id).ToList(),
                Net = ItemGroup.Where(x => new List<int>() { 3, 4 }.Contains(x.ModelDocument)).Sum(x => x.SalesAmountHidden),
                Discount = ItemGroup.Where(x => new List<int>() { 3, 4 }.Contains(x.ModelDocument)).Sum(x => x.DiscountHidden),
                Returns = ItemGroup.Where(x => new List<int>() { 5, 6 }.Contains(x.ModelDocument)).Sum(x => x.SalesAmountHidden - x.DiscountHidden),
            }).ToList();

            // The first allowed mode becomes the selection; it is null when no category matched.
            ItemOf_Representation = CollectionOf_Representation?.FirstOrDefault();

            // Invoke runs synchronously on the UI dispatcher, so the command runs before the
            // constructor returns and after ListAllData and the selection are set.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SelChangedRepresentationCommand.Execute(null);
            }));
        }

        protected override void ChangeRepresentationMode(ItemSimpleComboBox valueProp)
        {
            // A cleared selection leaves the chart as it is.
            if (valueProp == null)
            {
                return;
            }

            // Only modes 1 and 2 have a discount series, so the checkbox is disabled in mode 3.
            // Any other ID leaves the flag unchanged.
            switch (valueProp.ID)
            {
                case 1:
                    IsEnabledCheckDiscount = true;
                    break;
                case 2:
                    IsEnabledCheckDiscount = true;
                    break;
                case 3:
                    IsEnabledCheckDiscount = false;
                    break;
            }

            // The series are rebuilt empty here; filling them with a page is FillDataInPage's job.
            GenerateSeries();
        }

        /// <summary>
        /// Hides or shows the discount series, on screen and in the export copy, without
        /// rebuilding the data. This relies on GenerateSeries always adding Descuento last to both
        /// collections: index 2 in mode 1 and index 1 in mode 2. The count check skips the call if
        /// the collection has another shape.
        /// </summary>
        protected override void ChangeCheckDiscount(bool valueProp)
        {
            // Nothing can be shown or hidden before GenerateSeries has run.
            if (SeriesCollection == null)
            {
                return;
            }

            // Mode 3 and a null selection have no discount series, so no case applies.
            switch (ItemOf_Representation?.ID)
            {
                case 1:
                    if (this.SeriesCollection.Count == 3 && this.SeriesCollection[2] is StackedColumnSeries value)
                    {
                        value.Visibility = valueProp ? Visibility.Visible : Visibility.Collapsed;
                        ((StackedColumnSeries)this._seriesExport[2]).Visibility = value.Visibility;
                    }
                    break;
                case 2:
                    if (this.SeriesCollection.Count == 2 && this.SeriesCollection[1] is StackedColumnSeries value2)
                    {
                        value2.Visibility = valueProp ? Visibility.Visible : Visibility.Collapsed;
                        ((StackedColumnSeries)this._seriesExport[1]).Visibility = value2.Visibility;
                    }
                    break;
            }
        }

        protected override void GenerateSeries()
        {
            // Fresh collections are made on every call, so the series of the previous mode and
            // their values are dropped. Both start with empty Values.
            this.SeriesCollection = new SeriesCollection();
            this._seriesExport = new SeriesCollection();
            // Label text of a point, the concept followed by its mapped Y value as currency, e.g.
            // "CONCEPTO $1,250.00" style output for a value of 1250 depending on culture.
            Func<ChartPoint, string> labelPoint = chartPoint =>
            string.Format("{0} {1:C}", ((GroupConcept)(chartPoint.Instance)).Concept, chartPoint.Y);
            switch (ItemOf_Representation?.ID)
            {
                // Order in mode 1 is Devoluciones, Ventas, Descuento; FillDataInPage and
                // ChangeCheckDiscount address the series by these positions.
                case 1:
                    // X is the item's position in Values, not its IdConcept, so the order in which
                    // FillDataInPage adds items sets the order of the bars.
                    this.SeriesCollection.Add(new StackedColumnSeries(Mappers.Xy<GroupConcept>().X((value, index) => index).Y((value, index) => value.Returns))
                    {
                        Title = "Devoluciones",
                        LabelPoint = labelPoint,
                        Values = new ChartValues<GroupConcept>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,
                        StrokeThickness = 0,
                        Fill = (Brush)new BrushConverter().ConvertFromString("#f34336")
                    });
                    this._seriesExport.Add(new StackedColumnSeries(Mappers.Xy<GroupConcept>().X((value, index) => index).Y((value, index) => value.Returns))
                    {
                        Title = "Devoluciones",
                        LabelPoint = labelPoint,
                        Values = new ChartValues<GroupConcept>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,
                        StrokeThickness = 0,
                        Fill = (Brush)new BrushConverter().ConvertFromString("#f34336")
                    });

                    this.SeriesCollection.Add(new StackedColumnSeries(Mappers.Xy<GroupConcept>().X((value, index) => index).Y((value, index) => value.Net))
                    {
                        Title = "Ventas",
                        LabelPoint = labelPoint,
                        Values = new ChartValues<GroupConcept>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,
                        StrokeThickness = 0,
                        Fill = (Brush)new BrushConverter().ConvertFromString("#2195f2")
                    });
                    this._seriesExport.Add(new StackedColumnSeries(Mappers.Xy<GroupConcept>().X((value, index) => index).Y((value, index) => value.Net))
                    {
                        Title = "Ventas",
                        LabelPoint = labelPoint,
                        Values = new ChartValues<GroupConcept>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,
                        StrokeThickness = 0,
                        Fill = (Brush)new BrushConverter().ConvertFromString("#2195f2")
                    });

                    this.SeriesCollection.Add(new StackedColumnSeries(Mappers.Xy<GroupConcept>().X((value, index) => index).Y((value, index) => value.Discount))
                    {
                        Title = "Descuento",
                        LabelPoint = labelPoint,
                        Values = new ChartValues<GroupConcept>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,
                        StrokeThickness = 0,
                        Fill = (Brush)new BrushConverter().ConvertFromString("#fec007")
                    });

                    this._seriesExport.Add(new StackedColumnSeries(Mappers.Xy<GroupConcept>().X((value, index) => index).Y((value, index) => value.Discount))
                    {
                        Title = "Descuento",
                        LabelPoint = labelPoint,
                        Values = new ChartValues<GroupConcept>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,
                        StrokeThickness = 0,
                        Fill = (Brush)new BrushConverter().ConvertFromString("#fec007")
                    });
                    break;
                // Order in mode 2 is Ventas, Descuento.
                case 2:
                    this.SeriesCollection.Add(new StackedColumnSeries(Mappers.Xy<GroupConcept>().X((value, index) => index).Y((value, index) => value.Net))
                    {
                        Title = "Ventas",
                        LabelPoint = labelPoint,
                        Values = new ChartValues<GroupConcept>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,
                        StrokeThickness = 0,
                        Fill = (Brush)new BrushConverter().ConvertFromString("#2195f2")
                    });
                    this._seriesExport.Add(new StackedColumnSeries(Mappers.Xy<GroupConcept>().X((value, index) => index).Y((value, index) => value.Net))
                    {
                        Title = "Ventas",
                        LabelPoint = labelPoint,
                        Values = new ChartValues<GroupConcept>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,
                        StrokeThickness = 0,
                        Fill = (Brush)new BrushConverter().ConvertFromString("#2195f2")
                    });

                    this.SeriesCollection.Add(new StackedColumnSeries(Mappers.Xy<GroupConcept>().X((value, index) => index).Y((value, index) => value.Discount))
                    {
                        Title = "Descuento",
                        LabelPoint = labelPoint,
                        Values = new ChartValues<GroupConcept>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,
                        StrokeThickness = 0,
                        Fill = (Brush)new BrushConverter().ConvertFromString("#fec007")
                    });
                    this._seriesExport.Add(new StackedColumnSeries(Mappers.Xy<GroupConcept>().X((value, index) => index).Y((value, index) => value.Discount))
                    {
                        Title = "Descuento",
                        LabelPoint = labelPoint,
                        Values = new ChartValues<GroupConcept>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,
                        StrokeThickness = 0,
                        Fill = (Brush)new BrushConverter().ConvertFromString("#fec007")
                    });
                    break;
                // Mode 3 has the single Devoluciones series at index 0.
                case 3:
                    this.SeriesCollection.Add(new StackedColumnSeries(Mappers.Xy<GroupConcept>().X((value, index) => index).Y((value, index) => value.Returns))
                    {
                        Title = "Devoluciones",
                        LabelPoint = labelPoint,
                        Values = new ChartValues<GroupConcept>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,
                        StrokeThickness = 0,
                        Fill = (Brush)new BrushConverter().ConvertFromString("#f34336")
                    });
                    this._seriesExport.Add(new StackedColumnSeries(Mappers.Xy<GroupConcept>().X((value, index) => index).Y((value, index) => value.Returns))
                    {
                        Title = "Devoluciones",
                        LabelPoint = labelPoint,
                        Values = new ChartValues<GroupConcept>(),
                        StackMode = StackMode.Values,
                        DataLabels = false,
                        AllowDrop = false,
                        StrokeThickness = 0,
                        Fill = (Brush)new BrushConverter().ConvertFromString("#f34336")
                    });
                    break;
            }
            // New series start visible, so the check state is applied again to both collections.
            ChangeCheckDiscount(IsChekedIncludeDiscount);
        }

        protected override void FillDataInPage(int skip, int take)
        {
            // Before the constructor has grouped the data there is nothing to page.
            if (ListAllData == null)
            {
                return;
            }

            // Concepts are sorted by Net in every mode, including mode 3. With 25 concepts, skip
            // 10 and take 10 load the 11th to 20th highest Net.
            ListOfPage = ListAllData?.OrderByDescending(x => (x as GroupConcept).Net).Skip(skip).Take(take).Select(x => (GroupConcept)x).ToList();
            
            switch (ItemOf_Representation?.ID)
            {
                case 1:
                    // These indexes require that GenerateSeries built the series for the same
                    // mode; with a shorter collection they throw.
                    SeriesCollection[0].Values?.Clear();
                    SeriesCollection[1].Values?.Clear();
                    SeriesCollection[2].Values?.Clear();

                    _seriesExport[0].Values?.Clear();
                    _seriesExport[1].Values?.Clear();
                    _seriesExport[2].Values?.Clear();
                    foreach (GroupConcept item in ListOfPage)
                    {
                        // NaN sums are set to 0 on the shared GroupConcept, so the change is also
                        // seen in ListAllData and in later pages.
                        if (double.IsNaN(item.Returns))
                        {
                            item.Returns = 0;
                        }

                        if (double.IsNaN(item.Net))
                        {
                            item.Net = 0;
                        }

                        if (double.IsNaN(item.Discount))
                        {
                            item.Discount = 0;
                        }

                        // A concept whose shown amounts are all zero is skipped, so a page can
                        // hold fewer bars than take, and bar positions count only the kept items.
                        if (item.Net != 0 || item.Discount != 0 || item.Returns != 0)
                        {
                            // The same instance goes into every series; each series maps a
                            // different property of it to Y.
                            SeriesCollection[0].Values?.Add(item);
                            SeriesCollection[1].Values?.Add(item);
                            SeriesCollection[2].Values?.Add(item);

                            _seriesExport[0].Values?.Add(item);
                            _seriesExport[1].Values?.Add(item);
                            _seriesExport[2].Values?.Add(item);
                        }
                    }
                    break;
                case 2:
                    SeriesCollection[0].Values?.Clear();
                    SeriesCollection[1].Values?.Clear();

                    _seriesExport[0].Values?.Clear();
                    _seriesExport[1].Values?.Clear();
                    foreach (GroupConcept item in ListOfPage)
                    {
                        if (double.IsNaN(item.Net))
                        {
                            item.Net = 0;
                        }

                        if (double.IsNaN(item.Discount))
                        {
                            item.Discount = 0;
                        }

                        // In mode 2 only Net and Discount decide whether the concept is shown.
                        if (item.Net != 0 || item.Discount != 0)
                        {
                            SeriesCollection[0].Values?.Add(item);
                            SeriesCollection[1].Values?.Add(item);

                            _seriesExport[0].Values?.Add(item);
                            _seriesExport[1].Values?.Add(item);
                        }
                    }
                    break;
                case 3:
                    SeriesCollection[0].Values?.Clear();
                    _seriesExport[0].Values?.Clear();
                    foreach (GroupConcept item in ListOfPage)
                    {
                        if (double.IsNaN(item.Returns))
                        {
                            item.Returns = 0;
                        }

                        // In mode 3 only Returns decides; Net and Discount are not checked or
                        // reset here.
                        if (item.Returns != 0)
                        {
                            SeriesCollection[0].Values?.Add(item);
                            _seriesExport[0].Values?.Add(item);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The whole body is inside try, so errors are caught and reported instead of escaping the
        /// async void method.
        /// </summary>
        protected override async void ExecuteExportCommand(object obj)
        {
            // The flag marks an export in progress, and InvalidateRequerySuggested makes WPF ask
            // the commands' CanExecute again while it is set.
            _isExecutingExportPDF = true;
            CommandManager.InvalidateRequerySuggested();
            // An indeterminate progress bar is shown while the export runs.
            ValueProgress = 0;
            IsIndeterminate = true;
            VisibilityProgress = Visibility.Visible;
            UseExportPdfChartsWithTable ExportPDF = null;
            try
            {
                (string pdfFilePath, bool isPdfFilePathSelected) = UtilitiesForPdf.DialogBy("Grafica_Venta_Por_Concepto_Origen_Utilidad_Por_Documento");
                // Cancelling the file dialog ends the export; the finally block still hides the
                // progress.
                if (!isPdfFilePathSelected)
                {
                    return;
                }

                // The orientation dialog is owned by a valid WindowGraphView window. Only a true
                // result goes on; anything else ends the export.
                SelectOrientationView dialog = new SelectOrientationView(RuntimeEnvironment.GetValidWindowForOwner<WindowGraphView>());
                Tablero_Comercial.Domain.Enums.Orientation orientation;
                if (dialog.ShowDialog().Value)
                {
                    orientation = dialog.OrientationResponse;
                }
                else
                {
                    return;
                }

                // The document gets 10-point margins on all sides and the orientation chosen
                // above.
                ExportPDF = new UseExportPdfChartsWithTable(UtilitiesForPdf.GetFileStreamCreateBy(pdfFilePath), UtilitiesForPdf.GetNewDocument(null, 10, 10, 10, 10, orientation));

                // Discount counts as included only when it is both checked and enabled, so mode 3
                // always reports it as not included.
                string includesDiscount = IsChekedIncludeDiscount && IsEnabledCheckDiscount ? "Incluye descuento" : "No incluye descuento";

                // The header shows the title plus the selected representation and pagination
                // descriptions; a null selection leaves an empty part in the text.
                ExportPdf_PdfPageEventHelperWithHeader pageEventHelper = new ExportPdf_PdfPageEventHelperWithHeader()
                {
                    TitleReport = Title??"",
                    DescriptionReport = $"Representación: {ItemOf_Representation?.Description} Paginación: {buttonPaginationContent?.Description}",
                    TitleInPageCurrent = includesDiscount
                };
                // Setting the page event before writing lets the helper draw the header on each
                // page.
                ExportPDF.PDFWritterGlobal.PageEvent = pageEventHelper;
                ExportPDF.SetMetadata("", Title??"");
                // The table is built from _seriesExport, so it lists only the concepts of the
                // current page that were not skipped as all zero. AddChartAndTable sets the page
                // header line from its title, so the discount text is passed there.
                await ExportPDF.AddChartAndTable(await GetTablePdfForExport(ExportPDF), obj as LiveCharts.Wpf.CartesianChart, this._seriesExport, includesDiscount);
                // The document is closed before it is opened in the default reader, so the file is
                // complete when shown.
                ExportPDF.SetCloseDocument();
                ExportPDF.OpenThisPdfInDefReader();
            }
            catch (Exception ex)
            {
                // Any failure ends the export and the user is told. The file may be left partly
                // written; its stream is closed so the file is not kept locked.
                ExportPDF?.FileStreamGlobal?.Dispose();
                MessageBox.Show("No se pudo exportar el PDF: " + ex.Message, Title ?? "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success, error and the early returns alike, hiding the progress and
                // re-enabling the commands.
                VisibilityProgress = Visibility.Collapsed;
                IsIndeterminate = false;
                ValueProgress = 0;
                _isExecutingExportPDF = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Builds the PDF table for the current representation. The count passed last equals the
        /// number of value series in _seriesExport for that mode (3, 2 or 1). The widths make the
        /// concept column twice as wide as each amount column, for example 2:1:1:1 in mode 1. The
        /// Descuento column is left out when the discount is not included, as on the chart.
        /// </summary>
        public async Task<PdfPTable> GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF)
        {
            // Matches the flag used for the report header, so the table and the header agree.
            bool includeDiscount = IsChekedIncludeDiscount && IsEnabledCheckDiscount;
            int columnsWidhtCountResponse = 0;
            // These defaults apply only when no mode 1 to 3 is selected; BodyCells then stays
            // null.
            int[] columnsWidhtResponse = new int[4] { 2, 1, 1, 1 };
            string[] headerCellResponse = new string[4] { "Concepto", "Venta", "Descuento", "Devolución" };
            Func<GroupConcept, PdfPCell[]> BodyCells = null;

            switch (ItemOf_Representation?.ID)
            {
                case 1:
                    {
                        columnsWidhtCountResponse = 3;
                        columnsWidhtResponse = includeDiscount ? new int[4] { 2, 1, 1, 1 } : new int[3] { 2, 1, 1 };
                        headerCellResponse = includeDiscount ? new string[4] { "Concepto", "Venta", "Descuento", "Devolución" } : new string[3] { "Concepto", "Venta", "Devolución" };
                        // Cells are added in header order. The discount cell is built every time
                        // but added only when included, so each row has as many cells as headers.
                        BodyCells = param => {
                            List<PdfPCell> list = new List<PdfPCell>();
                            // Alignment 0 is left and 2 is right in iTextSharp, so text sits left
                            // and amounts right.
                            PdfPCell cell = new PdfPCell(new Phrase((param.Concept ?? "").ToUpper(), ExportPDF.ContentTableFont));
                            cell.HorizontalAlignment = 0;
                            list.Add(cell);
                            cell = new PdfPCell(new Phrase(param.Net.ToString("C"), ExportPDF.ContentTableFont));
                            cell.HorizontalAlignment = 2;
                            list.Add(cell);
                            cell = new PdfPCell(new Phrase(param.Discount.ToString("C"), ExportPDF.ContentTableFont));
                            cell.HorizontalAlignment = 2;
                            if (includeDiscount) list.Add(cell);
                            cell = new PdfPCell(new Phrase(param.Returns.ToString("C"), ExportPDF.ContentTableFont));
                            cell.HorizontalAlignment = 2;
                            list.Add(cell);
                            return list.ToArray();
                        };
                    }
                    break;
                case 2:
                    {
                        columnsWidhtCountResponse = 2;
                        columnsWidhtResponse  = includeDiscount ? new int[3] { 2, 1, 1 } : new int[2] { 2, 1 };
                        headerCellResponse = includeDiscount ? new string[3] { "Concepto", "Venta", "Descuento" } : new string[2] { "Concepto", "Venta" };
                        BodyCells = param => {
                            List<PdfPCell> list = new List<PdfPCell>();
                            PdfPCell cell = new PdfPCell(new Phrase((param.Concept ?? "").ToUpper(), ExportPDF.ContentTableFont));
                            cell.HorizontalAlignment = 0;
                            list.Add(cell);
                            cell = new PdfPCell(new Phrase(param.Net.ToString("C"), ExportPDF.ContentTableFont));
                            cell.HorizontalAlignment = 2;
                            list.Add(cell);
                            cell = new PdfPCell(new Phrase(param.Discount.ToString("C"), ExportPDF.ContentTableFont));
                            cell.HorizontalAlignment = 2;
                            if (includeDiscount) list.Add(cell);
                            return list.ToArray();
                        };
                    }
                    break;
                case 3:
                    {
                        columnsWidhtCountResponse = 1;
                        // Mode 3 has no discount column, so the widths and headers do not depend
                        // on includeDiscount.
                        columnsWidhtResponse = new int[2] { 2, 1 };
                        headerCellResponse = new string[2] { "Concepto", "Devolución" };
                        BodyCells = param => {
                            List<PdfPCell> list = new List<PdfPCell>();
                            PdfPCell cell = new PdfPCell(new Phrase((param.Concept ?? "").ToUpper(), ExportPDF.ContentTableFont));
                            cell.HorizontalAlignment = 0;
                            list.Add(cell);
                            cell = new PdfPCell(new Phrase(param.Returns.ToString("C"), ExportPDF.ContentTableFont));
                            cell.HorizontalAlignment = 2;
                            list.Add(cell);
                            return list.ToArray();
                        };
                    }
                    break;
            }

            // The table is built synchronously; Task.FromResult only wraps the result to fit the
            // async signature.
            return await Task.FromResult(ExportPDF.GenerateTableFromSeriesCollection(columnsWidhtResponse, headerCellResponse, BodyCells, this._seriesExport, columnsWidhtCountResponse));
        }

        /// <summary>
        /// One chart item per concept. The same instances are held by ListAllData, ListOfPage and
        /// every series' Values, so a change to one is seen in all.
        /// </summary>
        class GroupConcept
        {
            public int IdConcept { get; set; }
            public string Concept { get; set; }
            public List<int> IdDocumentsIncludes { get; set; }
            /// <summary>
            /// Net and Discount add up rows with model 3 or 4, and Returns adds up amount minus
            /// discount for rows with model 5 or 6.
            /// </summary>
            public double Net { get; set; }
            public double Discount { get; set; }
            public double Returns { get; set; }
        }
    }
}
