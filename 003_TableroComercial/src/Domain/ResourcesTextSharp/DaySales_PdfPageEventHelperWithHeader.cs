/*
 * Builds the running header of the daily sales PDF report as an iTextSharp page event, so every
 * new page gets the same block before its body content. When a page starts, it adds a borderless
 * five-column table with three rows. The rows hold the program name and version, the company name,
 * the sheet number, the report title, the printing date and the reported day. It then strokes a
 * horizontal rule just under the table and adds a blank line. Callers set Date before pages are
 * generated, or the construction time is printed.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.Domain.ResourcesTextSharp
{
    class DaySales_PdfPageEventHelperWithHeader : PdfPageEventHelper
    {
        /// <summary>
        /// Day the report covers, printed in the third header row. It is separate from the printing
        /// date, which is read fresh on each page.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Now;

        /// <summary>
        /// Public fields, so a caller can swap fonts before the first page starts. Later changes
        /// only affect pages that start afterwards.
        /// </summary>
        public iTextSharp.text.Font TitlesReportFont = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.HELVETICA, 12, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
        public iTextSharp.text.Font NameProgramFont = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.HELVETICA, 10, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLUE);

        public override void OnStartPage(PdfWriter writer, Document document)
        {
            #region Declaration
            // The widths are only summed, giving 1 + 3 + 1 = 5 columns. The table itself gets
            // equal column widths, and the cell colspans reproduce the 1-3-1 split.
            int[] devideWords = { 1, 3, 1 };
            int anchura = 0;

            foreach (int i in devideWords)
            {
                anchura += i;
            }
            PdfPTable headerTable = new PdfPTable(anchura)
            {
                WidthPercentage = 100
            };

            #region Logo Program Name
            // Rowspan 3 keeps the first column taken in all three rows. The following rows
            // therefore add only a 3-span cell and a 1-span cell each.
            PdfPCell celdaHSA = new PdfPCell(new Phrase("TABLERO COMERCIAL v" + Tablero_Comercial.Domain.RuntimeEnvironment.Version, NameProgramFont))
            {
                Colspan = 1,
                Rowspan = 3,
                HorizontalAlignment = Element.ALIGN_LEFT,
                VerticalAlignment = Element.ALIGN_TOP
            };
            celdaHSA.BorderWidth = 0;
            celdaHSA.BorderColor = BaseColor.WHITE;
            headerTable.AddCell(celdaHSA);
            #endregion

            #region Head - Company
            PdfPCell cellCabecera = new PdfPCell(new Phrase(Settings.Default.CompanyName?.ToString() ?? "", TitlesReportFont))
            {
                Colspan = 3,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_TOP
            };
            cellCabecera.BorderWidth = 0;
            cellCabecera.BorderColor = BaseColor.WHITE;
            headerTable.AddCell(cellCabecera);

            // writer.PageNumber is the page now being started, so each sheet shows its own number.
            PdfPCell PaginasCelda = new PdfPCell(new Phrase(string.Format("Hoja: {0}", writer.PageNumber), TitlesReportFont))
            {
                Colspan = 1,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP
            };
            PaginasCelda.BorderWidth = 0;
            PaginasCelda.BorderColor = BaseColor.WHITE;
            headerTable.AddCell(PaginasCelda);
            headerTable.CompleteRow();
            #endregion

            #region Report Title and Pages
            PdfPCell reportTitle = new PdfPCell(new Phrase("Reporte de Ventas del día", TitlesReportFont))
            {
                Colspan = 3,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_TOP
            };
            reportTitle.BorderWidth = 0;
            reportTitle.BorderColor = BaseColor.WHITE;
            headerTable.AddCell(reportTitle);

            // Uses the current clock rather than Date, so this cell shows when the PDF was
            // produced.
            PdfPCell DateCell = new PdfPCell(new Phrase(string.Format("{0:dd/MM/yyyy}", DateTime.Now), TitlesReportFont))
            {
                Colspan = 1,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP
            };
            DateCell.BorderWidth = 0;
            DateCell.BorderColor = BaseColor.WHITE;
            headerTable.AddCell(DateCell);
            headerTable.CompleteRow();
            #endregion

            #region Select report by date
            PdfPCell selectedDay = new PdfPCell(new Phrase(string.Format("Del {0:dd/MM/yyyy}", Date), TitlesReportFont))
            {
                Colspan = 3,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_TOP
            };
            selectedDay.BorderWidth = 0;
            selectedDay.BorderColor = BaseColor.WHITE;
            headerTable.AddCell(selectedDay);

            // Empty cell that fills the last column of the third row, keeping the layout aligned.
            PdfPCell selectDayCell = new PdfPCell(new Phrase("", TitlesReportFont))
            {
                Colspan = 1,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                VerticalAlignment = Element.ALIGN_TOP
            };
            selectDayCell.BorderWidth = 0;
            selectDayCell.BorderColor = BaseColor.WHITE;
            headerTable.AddCell(selectDayCell);
            headerTable.CompleteRow();
            #endregion

            // The table is added through the document flow, so it starts at the top margin and
            // pushes body content down.
            document.Add(headerTable);

            PdfContentByte cb = writer.DirectContent;
            // Y is page height minus top margin minus table height minus 1, one point below the
            // header. For example, 842 - 36 - 60 - 1 = 745.
            cb.MoveTo(document.LeftMargin, document.PageSize.Height - document.TopMargin - headerTable.TotalHeight - 1);
            cb.LineTo(document.PageSize.Width - document.RightMargin, document.PageSize.Height - document.TopMargin - headerTable.TotalHeight - 1);
            cb.Stroke();

            // Blank line so the first body element does not sit directly on the rule.
            document.Add(iTextSharp.text.Chunk.NEWLINE);
            #endregion

            base.OnStartPage(writer, document);
        }
    }
}
