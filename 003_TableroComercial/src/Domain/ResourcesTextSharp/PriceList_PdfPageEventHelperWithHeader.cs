/*
 * Draws the header on every page of the price list PDF. iTextSharp calls OnStartPage as each page
 * begins. It builds a borderless five-column table holding the program name and version, the
 * company name, the page number, the 'Lista de precios' title, the current date, the product range
 * and DescriptionReport. It then adds the table to the document, rules a line under it and adds a
 * blank line. ProductIni, ProductFin and DescriptionReport are read at each page start, so they
 * must be set before the first page opens.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Linq;
using Font = iTextSharp.text.Font;
using Rectangle = iTextSharp.text.Rectangle;

namespace Tablero_Comercial.Domain.ResourcesTextSharp
{
    internal class PriceList_PdfPageEventHelperWithHeader : PdfPageEventHelper
    {
        /// <summary>
        /// ProductIni and ProductFin are joined by one space after 'Del Producto: '; for example,
        /// 'A001' and 'Z999' give 'Del Producto: A001 Z999'.
        /// </summary>
        public string ProductIni { get; set; } = string.Empty;
        public string ProductFin { get; set; } = string.Empty;
        public string DescriptionReport { get; set; } = string.Empty;
        /// <summary>
        /// Both fonts are public fields, so a caller can swap them before pages are written.
        /// TitlesReportFont is used for every cell except the program name.
        /// </summary>
        public Font TitlesReportFont = new Font(Font.FontFamily.HELVETICA, 12, Font.BOLD, BaseColor.BLACK);
        public Font NameProgramFont = new Font(Font.FontFamily.HELVETICA, 10, Font.BOLD, BaseColor.BLUE);

        public override void OnStartPage(PdfWriter writer, Document document)
        {
            // Only the sum of widths is used, which gives five equal columns; the 1-3-1
            // proportions come from the colspans instead. Every row must fill five columns. The
            // program-name cell spans column 1 for four rows, so rows two to four each add cells
            // covering 3 + 1 columns.
            var widths = new[] { 1, 3, 1 };
            PdfPTable table;
            table = new PdfPTable(widths.Sum())
            {
                WidthPercentage = 100
            };

            // Rowspan 4 matches the four rows this table builds, so the name occupies the left
            // column of the whole header.
            PdfPCell cellProgramName = new PdfPCell(new Phrase("TABLERO COMERCIAL v" +
                RuntimeEnvironment.Version, NameProgramFont))
            {
                Colspan = 1,
                Rowspan = 4,
                HorizontalAlignment = Element.ALIGN_LEFT,
                VerticalAlignment = Element.ALIGN_TOP
            };
            cellProgramName.BorderWidth = 0;
            cellProgramName.BorderColor = BaseColor.WHITE;
            table.AddCell(cellProgramName);

            // A null CompanyName in the settings prints as an empty cell.
            PdfPCell areaImpresion = new PdfPCell(new Phrase(Properties.Settings.Default.CompanyName ?? "", TitlesReportFont))
            {
                Colspan = 3, // -indica que ocupará 3 espacios/columnas
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_TOP
            };
            areaImpresion.BorderWidth = 0;
            areaImpresion.BorderColor = BaseColor.WHITE;
            table.AddCell(areaImpresion);

            // writer.PageNumber gives the number of the page being started.
            PdfPCell NroPagina = new PdfPCell(new Phrase($"Hoja: {writer.PageNumber}", TitlesReportFont))
            {
                Colspan = 1,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP
            };
            NroPagina.BorderWidth = 0;
            NroPagina.BorderColor = BaseColor.WHITE;
            table.AddCell(NroPagina);

            table.CompleteRow();

            PdfPCell cellTitleRtp = new PdfPCell(new Phrase("Lista de precios", TitlesReportFont))
            {
                Colspan = 3, // -indica que ocupará 3 espacios/columnas
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_TOP
            };
            cellTitleRtp.BorderWidth = 0;
            cellTitleRtp.BorderColor = BaseColor.WHITE;
            table.AddCell(cellTitleRtp);

            // The date is the local time when each page starts, formatted as day/month/year.
            PdfPCell cellDateTimeNow = new PdfPCell(new Phrase($"{DateTime.Now:dd/MM/yyyy}", TitlesReportFont))
            {
                Colspan = 1,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP
            };
            cellDateTimeNow.BorderWidth = 0;
            cellDateTimeNow.BorderColor = BaseColor.WHITE;
            table.AddCell(cellDateTimeNow);

            table.CompleteRow();

            PdfPCell cellProductsRange = new PdfPCell(new Phrase("Del Producto: " + ProductIni + " " + ProductFin, TitlesReportFont))
            {
                Colspan = 3, // -indica que ocupará 3 espacios/columnas
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_TOP
            };
            cellProductsRange.BorderWidth = 0;
            cellProductsRange.BorderColor = BaseColor.WHITE;
            table.AddCell(cellProductsRange);

            // The empty cells here and below fill the last column of rows three and four, so each
            // row reaches five columns.
            PdfPCell cellDescriptionFailed = new PdfPCell(new Phrase("", TitlesReportFont))
            {
                Colspan = 1,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP
            };
            cellDescriptionFailed.BorderWidth = 0;
            cellDescriptionFailed.BorderColor = BaseColor.WHITE;
            table.AddCell(cellDescriptionFailed);

            table.CompleteRow();

            PdfPCell cellDescriptionReport = new PdfPCell(new Phrase(DescriptionReport ?? "", TitlesReportFont))
            {
                Colspan = 3, // -indica que ocupará 3 espacios/columnas
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_TOP
            };
            cellDescriptionReport.BorderWidth = 0;
            cellDescriptionReport.BorderColor = BaseColor.WHITE;
            table.AddCell(cellDescriptionReport);

            PdfPCell celldesctipcion = new PdfPCell(new Phrase("", TitlesReportFont))
            {
                Colspan = 1,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP
            };
            celldesctipcion.BorderWidth = 0;
            celldesctipcion.BorderColor = BaseColor.WHITE;
            table.AddCell(celldesctipcion);

            table.CompleteRow();

            document.Add(table);

            PdfContentByte cb = writer.DirectContent;
            // The line runs between the side margins just below the header, taking the table's top
            // to be at the top margin. For example, a page height of 842, a top margin of 36 and a
            // table height of 80 give y = 725.
            cb.MoveTo(document.LeftMargin, document.PageSize.Height - document.TopMargin - table.TotalHeight - 1);
            cb.LineTo(document.PageSize.Width - document.RightMargin, document.PageSize.Height - document.TopMargin - table.TotalHeight - 1);
            cb.Stroke();

            // A blank line separates the ruled header from the page's content.
            document.Add(Chunk.NEWLINE);
            base.OnStartPage(writer, document);
        }
    }
}
