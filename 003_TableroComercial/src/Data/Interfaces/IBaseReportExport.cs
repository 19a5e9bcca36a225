/*
 * Declares what a report view exposes to its parent view model: an export permission flag, the
 * parent itself, Excel export, graphing, the current filter and the sales total. The generic form
 * adds the currently rendered rows, typed per report.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IBaseReportExport
    {
        bool ExportPermission8020 { get; set; }
        UI.BaseReport.BaseReportViewModel ViewModelFather { get; set; }

        Task ExecuteExportExcelAsync();
        void ExecuteReport8020(IBaseReportExport instance);
        bool CanGraficar();
        void ExecuteGraficar();
        bool DgvIsEmptyOrNull();
        double GetTotalSalesAmount();
        FilterReport GetFilter();
    }

    interface IBaseReportExport<T> : IBaseReportExport
    {
        List<T> GetListRendered();
    }
}
