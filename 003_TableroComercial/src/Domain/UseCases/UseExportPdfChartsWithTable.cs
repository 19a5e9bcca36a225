/*
 * Builds a PDF report with iTextSharp: it opens pages, writes metadata, adds key/value indicator
 * tables and header-styled data tables, and turns LiveCharts WPF charts into PNG images placed
 * with their tables. The constructor binds one Document to one FileStream through a PdfWriter, and
 * every later method writes into that shared document. Table builders return a PdfPTable, or null
 * when their inputs disagree, and the caller passes it to AddChartAndTable or
 * AddChartAndTableInTheSamePage. Chart capture runs on the WPF dispatcher thread because the chart
 * controls live there. The usual order is construct, optionally SetMetadata, add sections,
 * SetCloseDocument, then optionally OpenThisPdfInDefReader.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Linq;
using iTextSharp.text.exceptions;
using System.Threading.Tasks;
using Axis = LiveCharts.Wpf.Axis;

namespace Tablero_Comercial.Domain.UseCases
{
    /// <summary>
    /// Holds the document, stream and writer for one report. Section methods open the document
    /// themselves on first use, so no explicit SetOpenDocument call is needed before them.
    /// </summary>
    internal class UseExportPdfChartsWithTable
    {
        #region Fields - Get, Set
        /// <summary>
        /// Output stream the writer targets; its Name is also the path OpenThisPdfInDefReader
        /// launches.
        /// </summary>
        public FileStream FileStreamGlobal { get; private set; }
        /// <summary>
        /// Document that every section is added to; it is shared by all methods of this instance.
        /// </summary>
        public Document ItDocumentGlobal { get; private set; }
        /// <summary>
        /// Writer bound to the document; its PageEvent, when set, is read for the page title and
        /// the header height.
        /// </summary>
        public PdfWriter PDFWritterGlobal { get; private set; }
        /// <summary>
        /// Font for body cells in the indicator table; rows built by GenerateTable* take whatever
        /// font the mapper puts in its cells.
        /// </summary>
        public Font ContentTableFont { get; set; }
        /// <summary>
        /// White bold font for the column header row, drawn on a dark background fill.
        /// </summary>
        public Font TitlesTableFont { get; set; }
        /// <summary>
        /// Font for the "INDICADORES" title row.
        /// </summary>
        public Font TitlesReportFont { get; set; }
        #endregion
        #region  ||•================ INIT ================•||
        /// <summary>
        /// CreateNewDocumentToPDF Constructor (FILE PARAMETERS)
        /// </summary>
        /// <param name="FileStreamGlobal"></param>
        public UseExportPdfChartsWithTable(FileStream FileStreamGlobal, Document IDocumentGlobal)
        {
            this.ItDocumentGlobal = IDocumentGlobal;
            this.FileStreamGlobal = FileStreamGlobal;
            // GetInstance ties the document to the stream, so the writer exists before any Open
            // call.
            this.PDFWritterGlobal = PdfWriter.GetInstance(IDocumentGlobal, FileStreamGlobal);

            // Default fonts; callers may replace them before building tables because the setters
            // are public.
            TitlesTableFont = new(Font.FontFamily.COURIER, 12, Font.BOLD, iTextSharp.text.BaseColor.WHITE);
            ContentTableFont = new(Font.FontFamily.HELVETICA, 12, Font.NORMAL, iTextSharp.text.BaseColor.BLACK);
            TitlesReportFont = new(Font.FontFamily.HELVETICA, 12, Font.BOLD, iTextSharp.text.BaseColor.BLACK);


            // Zero initial leading, so content starts at the top margin with no extra offset.
            this.PDFWritterGlobal.InitialLeading = 0f;
            // Viewer preference that asks the printer to choose the paper tray by PDF page size.
            this.PDFWritterGlobal.AddViewerPreference(PdfName.PICKTRAYBYPDFSIZE, PdfBoolean.PDFTRUE);
        }
        #endregion || -------> LOGIC OF METHODS <--------- ||
        #region  ||•================== SET DATA TO GET IN PDF ================•||


        /// <summary>
        /// 
        /// Metodo para abrir todo el documento.
        /// </summary>
        public void SetOpenDocument()
        {
            // Writing starts here; the section methods call this only when IsOpen reports the
            // document is still closed.
            this.ItDocumentGlobal.Open();
        }
        /// <summary>
        /// Establece los metadatos basicos para del documento
        /// </summary>
        /// <remarks>2023-08-04</remarks>
        /// <param name="Author"></param>
        /// <param name="Title"></param>
        public void SetMetadata(string Author = "", string Title = "", string Subject = "")
        {
            // Each of author, title and subject is written only when it is non-empty, so the
            // default "" omits that entry.
            if (!(string.IsNullOrEmpty(Author)))
            {
                this.ItDocumentGlobal.AddAuthor(Author);
            }
            if (!(string.IsNullOrEmpty(Title)))
            {
                this.ItDocumentGlobal.AddTitle(Title);
            }
            if (!(string.IsNullOrEmpty(Subject)))
            {
                this.ItDocumentGlobal.AddSubject(Subject);
            }
            // Creation date, language and creator are always written, whatever arguments are
            // given.
            this.ItDocumentGlobal.AddCreationDate();
            this.ItDocumentGlobal.AddLanguage("Español");
            // Creator text ends with the value of RuntimeEnvironment.Version.
            this.ItDocumentGlobal.AddCreator("®Northwind Soft Tablero Comercial v" + RuntimeEnvironment.Version);
        }
        #endregion


 
        #region  ||•================== INDICATORS ================•||
        /// <summary>
        /// Genera una tabla a partir de una lista de datos tipo string y sus respectivos valores que el usuario quiera, tanto en la Keys como en el valor.
        /// </summary>
        /// <remarks>2023-06-23</remarks>
        /// <param name="indicators"></param>
        public void InsertCardsInTable(Dictionary<string, string> indicators)
        {
            // Clears the page-event title so this page's header carries no chart title left over
            // from an earlier section.
            if (this.PDFWritterGlobal.PageEvent != null)
            {
                (this.PDFWritterGlobal.PageEvent as IPageEvent).TitleInPageCurrent = "";
            }

            // The first section goes on the first page after opening; every later section starts a
            // new page.
            if (this.ItDocumentGlobal.IsOpen())
            {
                this.ItDocumentGlobal.NewPage();
            }
            else
            {
                this.SetOpenDocument();
            }

            // Five equal columns at full usable width: blank(1), key(2), value(1), blank(1). The
            // two blanks centre the key/value pair.
            PdfPTable Table = new(5) { WidthPercentage = 100f };
            
            // Title row spanning all five columns. Borders are zero width and white, so no grid is
            // drawn.
            Table.AddCell(new PdfPCell(new Phrase("INDICADORES", this.TitlesReportFont)) { Colspan = 5, HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER, VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE, BorderWidth = 0f, BorderColor = BaseColor.WHITE });
            // Closes the title row so the first indicator starts on a fresh row.
            Table.CompleteRow();
            // Adds one row per dictionary entry, in the dictionary's enumeration order. An empty
            // dictionary leaves only the title row.
            foreach (var indicator in indicators)
            {
                // celda vacia
                Table.AddCell(new PdfPCell(new Phrase("", this.ContentTableFont)) { Colspan = 1, HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT, VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE, BorderWidth = 0f, BorderColor = BaseColor.WHITE });

                // The key takes two columns, so longer labels wrap less than the right-aligned
                // value beside it.
                Table.AddCell(new PdfPCell(new Phrase(indicator.Key, this.ContentTableFont)) { Colspan = 2, HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT, VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE, BorderWidth = 0f, BorderColor = BaseColor.WHITE });

                // A null value is printed as an empty cell.
                Table.AddCell(new PdfPCell(new Phrase(indicator.Value??"", this.ContentTableFont)) { Colspan = 1, HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT, VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE, BorderWidth = 0f, BorderColor = BaseColor.WHITE });

                // celda vacia

                Table.AddCell(new PdfPCell(new Phrase("", this.ContentTableFont)) { Colspan = 1, HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT, VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE, BorderWidth = 0f, BorderColor = BaseColor.WHITE });
                Table.CompleteRow();
            }
            // Adds the finished table to the current page; it flows onto further pages if it is
            // too long.
            this.ItDocumentGlobal.Add(Table);
        }


        #endregion
        #region  ||•================== DATA TO TABLE ================•||
        /// <summary>
        /// Genera una tabla a partir de una lista de datos, con los titulos y el mapeo a celdas que el usuario indique.
        /// </summary>
        /// <remarks>2023-06-23</remarks>
        /// <param name="ListOfData"></param>
        internal PdfPTable? GenerateTableFromListOfData<T>(int[] ColumnsSpan, string[] RowTitles, Func<T, PdfPCell[]> MapperToRowCells, List<T> ListOfData, int CountOfDataSet)
        {
            // Rejects mismatched spans and titles, and lists shorter than CountOfDataSet. In both
            // cases the result is null and nothing is added to the document.
            if (ColumnsSpan.Length != RowTitles.Length || ListOfData.Count < CountOfDataSet)
            {
                return null;
            }
            // The table's column count is the sum of the spans. For spans {2,1,1} that gives 4
            // columns, with the first title and first cell two columns wide.
            int ColumnCount = 0;
            foreach (int columnspan in ColumnsSpan)
            {
                ColumnCount += columnspan;
            }
            PdfPTable Table = new(ColumnCount) { WidthPercentage = 100f };
            // Marks the title row as the header, so iTextSharp repeats it at the top of each page
            // the table spills onto.
            Table.HeaderRows = 1;

            #region  ||- TITTLES -||
            for (int i = 0; i < RowTitles.Length; i++)
            {
                // Each title is trimmed and spans the same number of columns as the data cell
                // below it.
                PdfPCell Cell = new(new Phrase(RowTitles[i].Trim() ?? "", this.TitlesTableFont)) { Colspan = ColumnsSpan[i], HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER, VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE };
                // Header cells get a fixed hex background color behind the white title font.
                Cell.BackgroundColor = new BaseColor(System.Drawing.ColorTranslator.FromHtml("#343A89"));
                Cell.BorderWidth = 0.5f;
                Table.AddCell(Cell);
            }
            // Closes the header row even if the spans do not fill it.
            Table.CompleteRow();
            #endregion
            #region  ||- DATA -||
            // One table row per list item, in list order; the mapper decides the content, font and
            // horizontal alignment of each cell.
            foreach (T rowData in ListOfData)
            {

                // The mapper's cells are matched by position to ColumnsSpan. Fewer cells than
                // spans is allowed, and CompleteRow pads the row.
                PdfPCell[] Cells = MapperToRowCells(rowData);
                // More cells than spans makes the whole method return null, dropping the rows
                // built so far.
                if (Cells.Length > ColumnsSpan.Length)
                    return null; //NO COINCIDE EL NUMERO DE CELDAS > CELLS SPAN
                for (int i = 0; i < Cells.Length; i++)
                {
                    Cells[i].BorderWidth = 0.5f;
                    // The span is always overwritten from ColumnsSpan, so any Colspan the mapper
                    // set is ignored.
                    Cells[i].Colspan = ColumnsSpan[i];
                    Cells[i].VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
                    Table.AddCell(Cells[i]);
                }
                // Finishes the row so the next item never shares it.
                Table.CompleteRow();
            }
            #endregion
            return Table;
        }

        /// <summary>
        /// Genera una tabla a partir de los valores de las series de una coleccion, con los titulos y el mapeo a celdas que el usuario indique.
        /// </summary>
        /// <remarks>2023-06-23</remarks>
        /// <param name="SeriesCollection"></param>
        internal PdfPTable? GenerateTableFromSeriesCollection<T>(int[] ColumnsSpan, string[] RowTitles, Func<T, PdfPCell[]> MapperToRowCells, SeriesCollection SeriesCollection, int CountOfDataSet = 0, int[] IndexsData = null, int PaginationValueMin = -1, int PaginationValueMax = -1)
        {
            // Same rejection rules as GenerateTableFromListOfData, except that CountOfDataSet is
            // compared with the number of series.
            if (ColumnsSpan.Length != RowTitles.Length || SeriesCollection.Count < CountOfDataSet)
            {
                return null;
            }
            int ColumnCount = 0;
            foreach (int columnspan in ColumnsSpan)
            {
                ColumnCount += columnspan;
            }
            // Column count and header row are built exactly as in GenerateTableFromListOfData.
            PdfPTable Table = new(ColumnCount) { WidthPercentage = 100f };
            Table.HeaderRows = 1;

            #region ||- TITTLES -|| 
            for (int i = 0; i < RowTitles.Length; i++)
            {
                PdfPCell Cell = new(new Phrase(RowTitles[i].Trim() ?? "", this.TitlesTableFont)) { Colspan = ColumnsSpan[i], HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER, VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE };
                Cell.BackgroundColor = new iTextSharp.text.BaseColor(System.Drawing.ColorTranslator.FromHtml("#343A89"));
                Cell.BorderWidth = 0.5f;
                Table.AddCell(Cell);
            }
            Table.CompleteRow();
            #endregion
            #region ||- DATA -||
            // Two ways to choose series: a positive CountOfDataSet takes precedence, otherwise
            // IndexsData is used. If neither is given, only the header row is returned.
            if (CountOfDataSet > 0)
            {
                // Counts series from 1. When the count reaches CountOfDataSet, that series is
                // emitted and the counter restarts.
                int CurrentSet = 0;

                foreach (var rowDataInSeries in SeriesCollection)
                {
                    CurrentSet++;
                    // This picks every CountOfDataSet-th series. With 2 and four series, the
                    // counter runs 1,2,1,2, so the series at positions 1 and 3 become rows.
                    if (CurrentSet == CountOfDataSet)
                    {
                        // Position of the value inside its own series, used only for the
                        // pagination window.
                        int ValueIndex = 0;
                        // Each value is cast to T as it is enumerated, so T must match the series'
                        // value type.
                        foreach (T? rowData in rowDataInSeries.Values)
                        {
                            // The pagination window applies only when both bounds differ from -1.
                            // Setting just one bound disables it.
                            if (PaginationValueMin != -1 && PaginationValueMax != -1)
                            {
                                // Keeps values whose position is in [min, max). With min 10 and
                                // max 20, positions 10 to 19 are kept, which makes 10 rows.
                                if (ValueIndex < PaginationValueMin || ValueIndex >= PaginationValueMax)
                                {
                                    ValueIndex++;
                                    continue;
                                }
                            }
                            // Mapping, the cell-count check and span assignment follow the same
                            // rules as in the list-based builder.
                            PdfPCell[] Cells = MapperToRowCells(rowData);
                            if (Cells.Length > ColumnsSpan.Length)
                                return null; //NO COINCIDE EL NUMERO DE CELDAS > CELLS SPAN
                            for (int i = 0; i < Cells.Length; i++)
                            {
                                Cells[i].BorderWidth = 0.5f;
                                Cells[i].Colspan = ColumnsSpan[i];
                                Cells[i].VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
                                Table.AddCell(Cells[i]);
                            }
                            Table.CompleteRow();
                            ValueIndex++;
                        }
                        // Restarts the counter so the next series chosen is CountOfDataSet
                        // positions further on.
                        CurrentSet = 0;
                    }
                }
            }
            else if (IndexsData != null && IndexsData.Length > 0)
            {
                // Series are emitted in the order their indices are given, so a repeated index
                // repeats its rows.
                foreach (int indexData in IndexsData)
                {
                    // Negative or out-of-range indices are skipped silently instead of throwing.
                    if (indexData >= 0 && indexData < SeriesCollection.Count)
                    {
                        int ValueIndex = 0;
                        // Pagination positions restart at 0 for each selected series.
                        foreach (T? rowData in SeriesCollection[indexData].Values)
                        {
                            if (PaginationValueMin != -1 && PaginationValueMax != -1)
                            {
                                if (ValueIndex < PaginationValueMin || ValueIndex >= PaginationValueMax)
                                {
                                    ValueIndex++;
                                    continue;
                                }
                            }
                            PdfPCell[] Cells = MapperToRowCells(rowData);
                            if (Cells.Length > ColumnsSpan.Length)
                                return null; //NO COINCIDE EL NUMERO DE CELDAS > CELLS SPAN
                            for (int i = 0; i < Cells.Length; i++)
                            {
                                Cells[i].BorderWidth = 0.5f;
                                Cells[i].Colspan = ColumnsSpan[i];
                                Cells[i].VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
                                Table.AddCell(Cells[i]);
                            }
                            Table.CompleteRow();
                            ValueIndex++;
                        }
                    }
                }
            }
            #endregion
            // Returns the table even when no series was selected.
            return Table;
        }
        #endregion
        #region  ||•================== CHARTS ================•||

        /// <summary>
        /// Genera una imagen apartir del control origen.
        /// </summary>
        /// <remarks>2023-06-14</remarks>
        /// <param name="chartOrigin"></param>
        public async Task<iTextSharp.text.Image> GetImagebyChart<TypeChart>(TypeChart chartOrigin, SeriesCollection seriesCollectionAlt, float widthMask, float heightMask, bool forceprintAxisXLabels = false, bool forceHiddenAxisXLabels = false) where TypeChart : Chart, new()
        {
            // Renders an off-screen copy of the chart: a new TypeChart with seriesCollectionAlt as
            // its series and axes copied from chartOrigin. The original control is never changed.
            TypeChart chartRender = default;
            // WPF controls must be created and touched on the dispatcher thread, so every step
            // that uses a chart runs through Application.Current.Dispatcher.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // The copy keeps only the legend location from the original; the font size is
                // fixed at 14 for print.
                TypeChart NewInstanceCharts = new()
                {
                    Series = seriesCollectionAlt,
                    LegendLocation = chartOrigin.LegendLocation,
                    FontSize = 14
                };
                chartRender = NewInstanceCharts;
            });
            // X axes are rebuilt with animations off. Labels are shown if forceprintAxisXLabels is
            // set, otherwise hidden if forceHiddenAxisXLabels is set, otherwise they follow the
            // original axis.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
               
                foreach (var axis in chartOrigin.AxisX)
                {
                    // Separator and title are new objects, and a null title becomes "". Formatter,
                    // brushes and font family are taken from the original axis.
                    chartRender.AxisX.Add(new Axis()
                    {
                        MinValue = axis.MinValue,
                        MaxValue = axis.MaxValue,
                        DisableAnimations = true,
                        ShowLabels = forceprintAxisXLabels ? true : (!forceHiddenAxisXLabels ? axis.ShowLabels : false),
                        LabelFormatter = axis.LabelFormatter,
                        Separator = new Separator()
                        {
                            Step = axis.Separator.Step,
                            Stroke = axis.Separator.Stroke,
                            StrokeThickness = axis.Separator.StrokeThickness,
                        },
                        Title = axis.Title?.Clone() as string ?? "",
                        Foreground = axis.Foreground,
                        FontFamily = axis.FontFamily,
                        FontWeight = axis.FontWeight,
                        FontSize = 14,
                        Position = axis.Position,
                    });
                }
            });
            // Y axes are copied the same way; their label visibility is left at the Axis default.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                foreach (var axis in chartOrigin.AxisY)
                {
                    chartRender.AxisY.Add(new Axis()
                    {
                        MinValue = axis.MinValue,
                        MaxValue = axis.MaxValue,
                        DisableAnimations = true,
                        LabelFormatter = axis.LabelFormatter,
                        Separator = new Separator()
                        {
                            Step = axis.Separator.Step,
                            Stroke = axis.Separator.Stroke,
                            StrokeThickness = axis.Separator.StrokeThickness,
                        },
                        Title = axis?.Title?.Clone() as string ?? "",
                        Foreground = axis.Foreground,
                        FontFamily = axis.FontFamily,
                        FontWeight = axis.FontWeight,
                        FontSize = 14,
                        Position = axis.Position,
                    });
                }
            });
            // Switches WPF to the default render mode for the capture; it is set to SoftwareOnly
            // on the way out.
            RenderOptions.ProcessRenderMode = RenderMode.Default;
            // Disables scrolling, hover, animation, padding, margin and rounding, so the chart's
            // laid-out size is exactly the requested mask size.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                chartRender.ScrollMode = ScrollMode.None;
                chartRender.SnapsToDevicePixels = false;
                chartRender.Padding = new Thickness(0);
                chartRender.Margin = new Thickness(0);
                chartRender.DisableAnimations = true;
                chartRender.Hoverable = false;
                chartRender.UseLayoutRounding = false;
                // The mask sizes are PDF points from the caller and are used directly as WPF
                // units.
                chartRender.Width = widthMask;
                chartRender.Height = heightMask;
                // Measure and Arrange are forced because the copy is never placed in a visual tree
                // that would lay it out.
                chartRender.Measure(new System.Windows.Size(chartRender.Width, chartRender.Height));
                chartRender.Arrange(new System.Windows.Rect(new System.Windows.Size(chartRender.Width, chartRender.Height)));
                // Update(true, true) makes LiveCharts redraw the series immediately before the
                // layout pass.
                chartRender.Update(true, true);
                chartRender.UpdateLayout();
            });
            // Awaiting empty work at Loaded and then Render priority lets queued layout and render
            // work at higher priority finish first.
            await Application.Current.Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Loaded);
            await Application.Current.Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Render);
            // A short delay yields once more before the chart's actual size is read.
            await Task.Delay(1);

            // Converts WPF units (96 per inch) to 300-dpi pixels: 300/96 = 3.125. A 523-unit width
            // gives 1634 pixels.
            int width = await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                return (int)(((Chart)chartRender).ActualWidth * 3.125);
            });
            int height = await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                return (int)(((Chart)chartRender).ActualHeight * 3.125);
            });
            // The bitmap is tagged as 300 dpi, matching the scale above, so the image keeps the
            // chart's physical size.
            double dpiX = 300, dpiY = 300;
            RenderTargetBitmap renderBitmap = null;
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Draws the chart's visual into the off-screen bitmap.
                renderBitmap = new RenderTargetBitmap(width, height, dpiX, dpiY, PixelFormats.Default);
                renderBitmap.Render(chartRender);
            });
            PngBitmapEncoder encoder = null;
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                encoder = new PngBitmapEncoder();
                // The frame is encoded as PNG, which keeps the chart lossless inside the PDF.
                encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
            });
            MemoryStream ms = null;
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // The stream is rewound after saving so Image.GetInstance reads the PNG from its
                // start.
                ms = new MemoryStream();
                encoder.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);
            });
            iTextSharp.text.Image? image = null;
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // iTextSharp builds its image from the PNG bytes in the stream.
                image = iTextSharp.text.Image.GetInstance(ms);
            });
            // Sets SoftwareOnly rendering before returning, on the success path.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            return await Task.FromResult(image);
        }
        /// <summary>
        /// Puts the chart on a fresh page, scaled to the full usable page area below the header,
        /// and then the table on the next page. When seriesCollectionAlt is null, the original
        /// chart control is rendered instead of a copy.
        /// </summary>
        public async Task AddChartAndTable<TypeChart>(PdfPTable tableDataChart, TypeChart chartOrigin, SeriesCollection? seriesCollectionAlt = null, string Title = "", bool forceprintAxisXLabels = false, bool forceHiddenAxisXLabels = false) where TypeChart : Chart, new()
        {
            // Height taken away from the usable page; it stays 0 when the writer has no page
            // event.
            float deductPDF = 0;
            // The title is set before the page break, so it is already in place when the new page
            // begins.
            if (this.PDFWritterGlobal.PageEvent != null)
            {
                (this.PDFWritterGlobal.PageEvent as IPageEvent).TitleInPageCurrent = Title;
            }
            if (this.ItDocumentGlobal.IsOpen())
            {
                this.ItDocumentGlobal.NewPage();
            }
            else
            {
                this.SetOpenDocument();
            }
            // Leaves room for the header height reported by the page event.
            if (this.PDFWritterGlobal.PageEvent != null)
            {
                deductPDF += (float)(this.PDFWritterGlobal.PageEvent as IPageEvent).HeaderSheetHeight;
            }
            // Usable width between the left and right margins, in points.
            float PageWidth = this.ItDocumentGlobal.PageSize.Width - this.ItDocumentGlobal.LeftMargin - this.ItDocumentGlobal.RightMargin;
            // Usable height: page height minus top and bottom margins minus the header. For
            // example, 842 - 36 - 36 - 50 = 720.
            float PageHeight = (this.ItDocumentGlobal.PageSize.Height - this.ItDocumentGlobal.TopMargin - this.ItDocumentGlobal.BottomMargin) - deductPDF;
            // Truncated to whole units, because the chart is laid out at this size.
            int heightFit = (int)PageHeight;

            iTextSharp.text.Image chartImage = null;
            // A given alternate series collection selects the copying overload; otherwise the live
            // chart is temporarily resized and captured.
            if (!(seriesCollectionAlt is null))
            {
                // Task.Run unwraps the async lambda's task, so this awaits the finished image; the
                // dispatcher calls inside still run on the UI thread.
                chartImage = await Task.Run(() => GetImagebyChart(chartOrigin, seriesCollectionAlt, PageWidth, heightFit, forceprintAxisXLabels, forceHiddenAxisXLabels));
            }
            else
            {
                chartImage = await Task.Run(() => GetImagebyChart(chartOrigin, PageWidth, heightFit, forceprintAxisXLabels, forceHiddenAxisXLabels));
            }
            // Clears rotation and top padding so the image sits square at the top of the page.
            chartImage.InitialRotation = 0;
            chartImage.PaddingTop = 0;
            // Scales the high-resolution bitmap down to fit the area in points while keeping its
            // aspect ratio.
            chartImage.ScaleToFit(PageWidth, heightFit);

            this.ItDocumentGlobal.Add(chartImage);
            // Forces the table onto its own page after the chart.
            this.ItDocumentGlobal.NewPage();
            // The table's HeaderRows setting, if any, repeats its title row on every following
            // page.
            this.ItDocumentGlobal.Add(tableDataChart);
        }

        /// <summary>
        /// Chart on one page and its table on the next, as AddChartAndTable; width gives the
        /// relative widths of the table's columns (null keeps them) and header is the page title.
        /// </summary>
        public Task AddChartAndTable<TypeChart>(PdfPTable table, TypeChart chart, float[]? width, string header) where TypeChart : Chart, new()
        {
            // Column widths are relative weights and are applied only when given.
            if (width != null) table.SetWidths(width);
            // Passing no series collection means the live chart control is rendered.
            return AddChartAndTable(table, chart, Title: header);
        }

        /// <summary>
        /// Chart and its table on the same page, as AddChartAndTableInTheSamePage; width gives the
        /// relative widths of the table's columns (null keeps them) and header is the page title.
        /// </summary>
        public Task AddChartAndTableInTheSamePage<TypeChart>(PdfPTable table, TypeChart chart, float[]? width, string header) where TypeChart : Chart, new()
        {
            // Widths are applied before the call, so the table height measured inside uses them.
            if (width != null) table.SetWidths(width);
            // Same as the other wrapper, but the table is placed under the chart on the same page.
            return AddChartAndTableInTheSamePage(table, chart, Title: header);
        }

        /// <summary>
        /// Places the chart and its table on one page, sizing the chart to whatever height the
        /// table leaves.
        /// </summary>
        public async Task AddChartAndTableInTheSamePage<TypeChart>(PdfPTable tableDataChart, TypeChart chartOrigin, SeriesCollection? seriesCollectionAlt = null, string Title = "", bool forceprintAxisXLabels = false, bool forceHiddenAxisXLabels = false) where TypeChart : Chart, new()
        {
            // Collects the header height and then the table height, both taken from the usable
            // page height.
            float deductPDF = 0;
            if (this.PDFWritterGlobal.PageEvent != null)
            {
                (this.PDFWritterGlobal.PageEvent as IPageEvent).TitleInPageCurrent = Title;
            }
            if (this.ItDocumentGlobal.IsOpen())
            {
                this.ItDocumentGlobal.NewPage();
            }
            else
            {
                this.SetOpenDocument();
            }
            if (this.PDFWritterGlobal.PageEvent != null)
            {
                deductPDF += (float)(this.PDFWritterGlobal.PageEvent as IPageEvent).HeaderSheetHeight;
            }
            // A table's height is known only once its width is fixed, so the width is locked to
            // the usable page width just long enough to read TotalHeight.
            tableDataChart.TotalWidth = this.ItDocumentGlobal.PageSize.Width - this.ItDocumentGlobal.LeftMargin - this.ItDocumentGlobal.RightMargin;
            tableDataChart.LockedWidth = true;
            float tableHeight = tableDataChart.TotalHeight;
            deductPDF += tableHeight;
            // Unlocks and resets the width so the table goes back to its own percentage width when
            // it is added.
            tableDataChart.LockedWidth = false;
            tableDataChart.TotalWidth = 0;
            float PageWidth = this.ItDocumentGlobal.PageSize.Width - this.ItDocumentGlobal.LeftMargin - this.ItDocumentGlobal.RightMargin;
            // Height left for the chart. For example: 842 - 72 margins - 50 header - 200 table =
            // 520.
            float PageHeight = (this.ItDocumentGlobal.PageSize.Height - this.ItDocumentGlobal.TopMargin - this.ItDocumentGlobal.BottomMargin) - deductPDF;
            int heightFit = (int)PageHeight;
            // A table taller than the space left makes heightFit zero or negative.
            if (heightFit <= 0)
            {
                // When the table leaves no room, the chart takes the whole usable height and the
                // table flows onto the following pages.
                heightFit = (int)(PageHeight + tableHeight);
            }

            // Capture follows the same choice of path as in AddChartAndTable.
            iTextSharp.text.Image chartImage = null;
            if (!(seriesCollectionAlt is null))
            {
                chartImage = await Task.Run(() => GetImagebyChart(chartOrigin, seriesCollectionAlt, PageWidth, heightFit, forceprintAxisXLabels, forceHiddenAxisXLabels));
            }
            else
            {
                chartImage = await Task.Run(() => GetImagebyChart(chartOrigin, PageWidth, heightFit, forceprintAxisXLabels, forceHiddenAxisXLabels));
            }
            chartImage.InitialRotation = 0;
            chartImage.PaddingTop = 0;
            // Fits the image into the width and the height that remains.
            chartImage.ScaleToFit(PageWidth, heightFit);

            // Chart first, then table, with no page break between them; a table taller than the
            // remaining space continues onto later pages.
            this.ItDocumentGlobal.Add(chartImage);
            this.ItDocumentGlobal.Add(tableDataChart);
        }

        /// <summary>
        /// Genera una imagen apartir del control origen.
        /// </summary>
        /// <remarks>2023-06-14</remarks>
        /// <param name="chartRender"></param>
        private async Task<iTextSharp.text.Image> GetImagebyChart<TypeChart>(TypeChart chartRender, float widthMask, float heightMask, bool forceprintAxisXLabels = false, bool forceHiddenAxisXLabels = false) where TypeChart : Chart, new()
        {
            // Captures the live chart itself. Every property changed for the capture is saved
            // first and restored afterwards, so the on-screen chart returns to its former state.
            RenderOptions.ProcessRenderMode = RenderMode.Default;
            // Saved state: scroll mode, snapping, padding, margin, animation, hover, rounding,
            // explicit size and each X axis's ShowLabels. NaN matches WPF's default of no explicit
            // Width or Height.
            ScrollMode oldScrollMode = default;
            bool oldSnaps = false, oldDisableAnimations = false, oldHoverable = false, oldLayoutRounding = false;
            Thickness oldPadding = default, oldMargin = default;
            double oldWidth = double.NaN, oldHeight = double.NaN;
            // One entry per X axis, in axis order, so restoring can match the values by position.
            List<bool> oldShowLabels = new();
            // Saving, overriding and layout happen in one Background-priority dispatcher call, so
            // they are never interleaved with other chart updates.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                foreach (Axis axis in chartRender.AxisX)
                {
                    oldShowLabels.Add(axis.ShowLabels);
                }
                oldScrollMode = chartRender.ScrollMode;
                oldSnaps = chartRender.SnapsToDevicePixels;
                oldPadding = chartRender.Padding;
                oldMargin = chartRender.Margin;
                oldDisableAnimations = chartRender.DisableAnimations;
                oldHoverable = chartRender.Hoverable;
                oldLayoutRounding = chartRender.UseLayoutRounding;
                oldWidth = chartRender.Width;
                oldHeight = chartRender.Height;
                // Forcing labels on wins over forcing them off; with neither flag set, the labels
                // keep their current setting.
                if (forceprintAxisXLabels)
                {
                    foreach (Axis axis in chartRender.AxisX)
                    {
                        axis.ShowLabels = true;
                    }
                }
                else if (forceHiddenAxisXLabels)
                {
                    foreach (Axis axis in chartRender.AxisX)
                    {
                        axis.ShowLabels = false;
                    }
                }

                // Same capture settings as in the copying overload, applied to the live control.
                chartRender.ScrollMode = ScrollMode.None;
                chartRender.SnapsToDevicePixels = false;
                chartRender.Padding = new Thickness(0);
                chartRender.Margin = new Thickness(0);
                chartRender.DisableAnimations = true;
                chartRender.Hoverable = false;
                chartRender.UseLayoutRounding = false;
                chartRender.Width = widthMask;
                chartRender.Height = heightMask;
                // Layout is forced at the mask size so ActualWidth and ActualHeight report it
                // before rendering.
                chartRender.Measure(new System.Windows.Size(chartRender.Width, chartRender.Height));
                chartRender.Arrange(new System.Windows.Rect(new System.Windows.Size(chartRender.Width, chartRender.Height)));
            },System.Windows.Threading.DispatcherPriority.Background);
            // Redraw and layout run in a separate dispatcher call, after the new size has been
            // applied.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                chartRender.Update(true, true);
                chartRender.UpdateLayout();
            }, System.Windows.Threading.DispatcherPriority.Background);
            // Lets pending Loaded and Render work finish before the size is read and the chart is
            // drawn.
            await Application.Current.Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Loaded);
            await Application.Current.Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Render);
            await Task.Delay(1);

            // The 300/96 scale works as in the public overload; for example, an ActualHeight of
            // 400 gives 1250 pixels.
            int width = await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                return (int)(((Chart)chartRender).ActualWidth * 3.125);
            }, System.Windows.Threading.DispatcherPriority.Background);
            int height = await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                return (int)(((Chart)chartRender).ActualHeight * 3.125);
            }, System.Windows.Threading.DispatcherPriority.Background);
            double dpiX = 300, dpiY = 300;
            RenderTargetBitmap renderBitmap = null;
            // Rendering, encoding and loading into iTextSharp follow the same steps as the public
            // overload.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                renderBitmap = new RenderTargetBitmap(width, height, dpiX, dpiY, PixelFormats.Default);
                renderBitmap.Render(chartRender);
            }, System.Windows.Threading.DispatcherPriority.Background);
            PngBitmapEncoder encoder = null;
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
            }, System.Windows.Threading.DispatcherPriority.Background);
            MemoryStream ms = null;
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ms = new MemoryStream();
                encoder.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);
            }, System.Windows.Threading.DispatcherPriority.Background);
            iTextSharp.text.Image? image = null;
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                image = iTextSharp.text.Image.GetInstance(ms);
            }, System.Windows.Threading.DispatcherPriority.Background);
            // Restores the saved values. An axis added since the save keeps whatever it has now,
            // because only the first oldShowLabels.Count axes are reset.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                int axisIndex = 0;
                foreach (Axis axis in chartRender.AxisX)
                {
                    // The bound check avoids indexing past the saved list when the chart now has
                    // more X axes.
                    if (axisIndex < oldShowLabels.Count)
                    {
                        axis.ShowLabels = oldShowLabels[axisIndex];
                    }
                    axisIndex++;
                }
                chartRender.ScrollMode = oldScrollMode;
                chartRender.SnapsToDevicePixels = oldSnaps;
                chartRender.Padding = oldPadding;
                chartRender.Margin = oldMargin;
                chartRender.DisableAnimations = oldDisableAnimations;
                chartRender.Hoverable = oldHoverable;
                chartRender.UseLayoutRounding = oldLayoutRounding;
                chartRender.Width = oldWidth;
                chartRender.Height = oldHeight;
            }, System.Windows.Threading.DispatcherPriority.Background);
            // Sets SoftwareOnly rendering, as in the public overload.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            // Wraps the finished image in an already-completed task.
            return await Task.FromResult(image);
        }

        #endregion
        #region  ||•================== EXPORT ================•||
        /// <summary>
        /// Cierra e impacta el documento actual con la informacion agregada.
        /// </summary>
        /// <remarks>2023-06-14</remarks>
        public void SetCloseDocument()
        {
            // Closing the document finishes and writes the PDF through the writer into the stream;
            // nothing more can be added after this.
            this.ItDocumentGlobal.Close();
        }
        /// <summary>
        /// Opens the finished file by passing the stream's file name to Process.Start.
        /// </summary>
        public void OpenThisPdfInDefReader()
        {
            try
            {
                // Any exception from starting the process is swallowed, so a failed launch does
                // not reach the caller.
                Process.Start(this.FileStreamGlobal.Name);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
