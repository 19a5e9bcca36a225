/*
 * Documents tab of the operations detail window: one row per sales document of the agent or
 * customer, with its amounts, utility and margin.
 */
using System.Collections.Generic;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Details.DetailsOperations.Tabs.TabDocuments
{
    internal class TabDocumentsViewModel : TabOperationsViewModelBase<DetailDocument>
    {
        #region Properties
        public List<DetailDocument> DocumentList => Rows;
        #endregion

        #region Constructors
        public TabDocumentsViewModel() : base(nameof(DocumentList)) { }

        public TabDocumentsViewModel(DetailsOperationsViewModel father) : base(nameof(DocumentList), father) { }
        #endregion

        #region Methods
        protected override TypeReport TypeReportFor(ByWay entity) => entity == ByWay.Agent ? TypeReport.DocumentAgent : TypeReport.DocumentCustomer;

        /// <summary>
        /// Summarized by document: the lines of one document add up to one row.
        /// </summary>
        protected override ByWay RowsBy => ByWay.Document;
        protected override ModeReportGeneration ModeFor(ByWay entity) => ModeReportGeneration.summarized;

        protected override DetailDocument ToRow(DocumentMovent item, int number)
        {
            DetailDocument row = item.ToDetailDocument();
            row.Number = number;
            return row;
        }

        protected override string ExportTitle => "Detalle de Operaciones Documentos";
        protected override string[] ColumnHeaders => new[] { "#", "Serie", "Folio", "Fecha", "Código Cliente", "Razón Social", "Código Agente", "Agente" };

        /// <summary>
        /// The date goes as a DATE formula, so Excel keeps a real date whatever the locale.
        /// </summary>
        protected override object[] RowCells(DetailDocument row) => new object[]
        {
            row.Number, row.Serie ?? "", row.Invoice, string.Format("=DATE({0:yyyy,MM,dd})", row.Date),
            UtilitiesForExcel.NormaliceTextCodesForExcel(row.CodeCustumer), row.NameCustumer ?? "",
            UtilitiesForExcel.NormaliceTextCodesForExcel(row.CodeAgent), row.NameAgent ?? ""
        };
        #endregion
    }
}
