/*
 * Ties a chart type T and a view type V to what a PDF export needs: an async PdfPTable built for
 * the export use case, the chart, its series, a title and the view. T must be a LiveCharts Chart
 * and V a WPF UserControl.
 */
using iTextSharp.text.pdf;
using LiveCharts;
using LiveCharts.Wpf.Charts.Base;
using System.Threading.Tasks;
using System.Windows.Controls;
using Tablero_Comercial.Domain.UseCases;

namespace Tablero_Comercial.Domain.Interfaces
{
    interface IGraphLoadAndExportExternal<T,V> where T : Chart where V:UserControl
    {
        Task<PdfPTable> GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF);
        T GetChart();
        SeriesCollection SeriesCollectionExport { get; set; }
        string TitleGraph { get; set; }
        V ViewTeam { get; set; }

    }
}
