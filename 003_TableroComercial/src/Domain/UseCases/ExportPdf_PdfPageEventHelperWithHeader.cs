/*
 * Draws a report header at the top of every PDF page through an iTextSharp page event. Callers set
 * the title, description and per-page heading properties before pages start. On each new page
 * OnStartPage builds a borderless five-column table (widths 1, 3, 1) holding the program version,
 * company name, page number, report title, date, description and page heading. It then adds the
 * table to the document and records the table's height in HeaderSheetHeight.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using Tablero_Comercial.Domain.Enums;

namespace Tablero_Comercial.Domain.UseCases
{
    class ExportPdf_PdfPageEventHelperWithHeader : PdfPageEventHelper, IPageEvent
    {
        #region Properties
        /// <summary>
        /// Reset to zero on each page start and then set to the height of that page's header table.
        /// </summary>
        public double HeaderSheetHeight { get; set; }
        public string TitleReport { get; set; } = string.Empty;
        public string DescriptionReport { get; set; } = string.Empty;
        /// <summary>
        /// Read again on every page start, so changing it between pages changes the heading of the
        /// following pages.
        /// </summary>
        public string TitleInPageCurrent { get; set; } = string.Empty;

        #endregion

        #region Varaibles Globales
        /// <summary>
        /// Helvetica 12 bold black for every header cell except the program name; style 1 is
        /// iTextSharp's bold.
        /// </summary>
        public Font TitlesReportFont = new Font(Font.FontFamily.HELVETICA, 12, 1, BaseColor.BLACK);
        public Font NameProgramFont = new Font(Font.FontFamily.HELVETICA, 10, 1, BaseColor.BLUE);

        #endregion

        #region Constructors
        public ExportPdf_PdfPageEventHelperWithHeader()
        {
        }

        #endregion

        #region Methods
        /// <summary>
        /// Runs as each page opens, so the table is added before any body content of that page.
        /// </summary>
        public override void OnStartPage(PdfWriter writer, Document document)
        {
            HeaderSheetHeight = 0;

            PdfPTable headerTable;

            // Relative column units; their sum, 1 + 3 + 1 = 5, is the table's column count, and
            // each cell's Colspan counts in these columns.
            var numberColumsFormatDefaultLandscape = new[] { 1, 3, 1 };
            var sumColumsNumberValues = 0;

            foreach (var item in numberColumsFormatDefaultLandscape)
            {
                sumColumsNumberValues += item;
            }

            headerTable = new PdfPTable(sumColumsNumberValues) { WidthPercentage = 100 };

            PdfPCell cellsTables;

            // Spans three rows, so it fills the first column of the first three rows and each
            // later row in that range needs only four columns of cells.
            headerTable.AddCell(new PdfPCell(new Phrase($"TABLERO COMERCIAL v{RuntimeEnvironment.Version}", NameProgramFont))
            {
                Colspan = 1,
                Rowspan = 3,
                HorizontalAlignment = Element.ALIGN_LEFT,
                VerticalAlignment = Element.ALIGN_TOP,
                BorderWidth = 0f,
                BorderColor = BaseColor.WHITE
            });

            // Three-column centre cell; with the one-column page cell after it, the first row
            // fills all five columns.
            headerTable.AddCell(new PdfPCell(new Phrase($"{Properties.Settings.Default.CompanyName}", TitlesReportFont))
            {
                Colspan = 3,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_TOP,
                BorderWidth = 0f,
                BorderColor = BaseColor.WHITE
            });

            // Hoja
            headerTable.AddCell(new PdfPCell(new Phrase($"Hoja: {writer.PageNumber}", TitlesReportFont))
            {
                Colspan = 1,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP,
                BorderWidth = 0f,
                BorderColor = BaseColor.WHITE
            });

            //Complet Fila
            headerTable.CompleteRow();

            // Second row: the version cell still holds column one, so title (3) and date (1) fill
            // the other four.
            headerTable.AddCell(new PdfPCell(new Phrase($"{TitleReport}", TitlesReportFont))
            {
                Colspan = 3,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_TOP,
                BorderWidth = 0f,
                BorderColor = BaseColor.WHITE
            });

            // The date of rendering, as day/month/year.
            headerTable.AddCell(new PdfPCell(new Phrase($"{String.Format("{0:dd/MM/yyyy}", DateTime.Now)}", TitlesReportFont))
            {
                Colspan = 1,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP,
                BorderWidth = 0f,
                BorderColor = BaseColor.WHITE
            });

            //Complet Fila
            headerTable.CompleteRow();

            headerTable.AddCell(new PdfPCell(new Phrase($"{DescriptionReport}", TitlesReportFont))
            {
                Colspan = 3,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_TOP,
                BorderWidth = 0f,
                BorderColor = BaseColor.WHITE
            });

            // Empty filler so the third row, where the version cell still occupies column one,
            // fills its other four columns.
            headerTable.AddCell(new PdfPCell(new Phrase($"", TitlesReportFont))
            {
                Colspan = 1,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP,
                BorderWidth = 0f,
                BorderColor = BaseColor.WHITE
            });

            //Complet Fila
            headerTable.CompleteRow();

            // Fourth row: the version cell's span has ended, so this row needs five columns of its
            // own: 1 + 3 + 1.
            headerTable.AddCell(new PdfPCell(new Phrase($"", TitlesReportFont))
            {
                Colspan = 1,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP,
                BorderWidth = 0f,
                BorderColor = BaseColor.WHITE
            });

            headerTable.AddCell(new PdfPCell(new Phrase($"{TitleInPageCurrent}", TitlesReportFont))
            {
                Colspan = 3,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_TOP,
                BorderWidth = 0f,
                BorderColor = BaseColor.WHITE
            });

            headerTable.AddCell(new PdfPCell(new Phrase($"", TitlesReportFont))
            {
                Colspan = 1,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP,
                BorderWidth = 0f,
                BorderColor = BaseColor.WHITE
            });

            //Complet Fila
            headerTable.CompleteRow();

            //SeparadorVertical
            cellsTables = new PdfPCell(new Phrase($"", TitlesReportFont))
            {
                Colspan = 5,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP,
                BorderWidth = 0f,
                BorderColor = BaseColor.WHITE
            };
            // A fixed 10-point empty row across all five columns separates the header from the
            // page body.
            cellsTables.FixedHeight = 10;
            headerTable.AddCell(cellsTables);

            //Complet Fila
            headerTable.CompleteRow();

            // Puts the header into the page's content flow, so body content begins below it.
            document.Add(headerTable);

            // Adds the table's TotalHeight to the value reset at the start of this method.
            HeaderSheetHeight += headerTable.TotalHeight;

            base.OnStartPage(writer, document);
        }
        #endregion

    }
}
