using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Tablero_Comercial.Domain.UseCases;
using Xunit;

namespace TableroComercial.Tests.Tablero
{
    /// <summary>The chart PDF's first section written under the report header page event, as the dashboards set it up.</summary>
    public class ChartPdfTests
    {
        /// <summary>The header's own OnStartPage reads Settings.Default, whose FontWeight settings need WPF (absent under Mono); this one draws nothing.</summary>
        class HeaderWithoutSettings : ExportPdf_PdfPageEventHelperWithHeader
        {
            public override void OnStartPage(PdfWriter writer, Document document) { }
        }

        [Fact]
        public void IndicatorsPageClearsTheChartTitleOfTheHeader()
        {
            string path = Path.Combine(Path.GetTempPath(), $"tablero-{Guid.NewGuid():N}.pdf");
            try
            {
                var header = new HeaderWithoutSettings { TitleReport = "Indicadores de ventas", TitleInPageCurrent = "Top de productos" };
                var pdf = new UseExportPdfChartsWithTable(new FileStream(path, FileMode.Create), new Document(PageSize.LETTER, 10, 10, 10, 10));
                pdf.PDFWritterGlobal.PageEvent = header;

                pdf.InsertCardsInTable(new Dictionary<string, string> { ["Ventas"] = "$1,000.00", ["Devoluciones"] = null });
                pdf.SetCloseDocument();

                Assert.Equal("", header.TitleInPageCurrent);
                Assert.Equal(1, new PdfReader(path).NumberOfPages);
            }
            finally { File.Delete(path); }
        }
    }
}
