using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Structure.EntitySalesReport;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;

namespace Tablero_Comercial.Controllers
{
    /// <summary>
    /// Reads the sales of the report's filter (DocumentRepository.GetDocumentSells, with the
    /// user's warehouses) and hands them shaped for each form of the EPPlus export of the sales
    /// report, in the system currency.
    /// </summary>
    internal class ExportSalesReportController
    {
        #region Attributes
        private readonly IDocumentRepository documentRepository = new DocumentRepository();
        private readonly FilterReport filterReport;
        #endregion

        #region Constructor
        /// <param name="filterReport">Filter of the summarized form, whose call names only the
        /// grouping; the detailed and table forms pass their filter to their call.</param>
        public ExportSalesReportController(FilterReport filterReport = null)
        {
            this.filterReport = filterReport;
        }
        #endregion

        #region Methods
        /// <summary>
        /// One row per product, customer or agent with the sums of its movements, in code order.
        /// </summary>
        public async Task<List<ProgresiveSegmentSalesResum>> ExecuteAndReturnReadyToMapper_ListReportResum(TypeGroupDocument typeGroupDocument, CancellationToken cancellationToken)
        {
            var filter = (FilterReport)filterReport.Clone();
            filter.GroupDocument = typeGroupDocument;

            Func<MovementDetail, (string Code, string Name, string Unit)> key = typeGroupDocument switch
            {
                TypeGroupDocument.ByCustumer => x => (x.CodeCustumerProvider, x.NameCustumerProvider, string.Empty),
                TypeGroupDocument.ByAgent => x => (x.CodeAgent, x.NameAgent, string.Empty),
                _ => x => (x.ProductCode, x.ProductName, x.Abbreviation)
            };

            return (await GetSells(filter, cancellationToken))
                .GroupBy(key)
                .Select(group => new ProgresiveSegmentSalesResum
                {
                    Code = group.Key.Code,
                    Name = group.Key.Name,
                    Unit = group.Key.Unit,
                    Units = group.Sum(x => x.Units),
                    Net = group.Sum(x => x.Net),
                    Discount = group.Sum(x => x.Discounts),
                    Tax = group.Sum(x => x.Taxe),
                    Total = group.Sum(x => x.Total)
                })
                .ToList();
        }

        /// <summary>
        /// The movements of each product, customer or agent of the filter's grouping, the group
        /// headed by its first movement.
        /// </summary>
        public async Task<List<HeaderEnumerable<MovementDetail>>> ExecuteAndReturnReadyToMapper_ListReportDetailMovements(FilterReport filterReport, CancellationToken cancellationToken)
        {
            Func<MovementDetail, string> key = filterReport.GroupDocument switch
            {
                TypeGroupDocument.ByCustumer => x => x.CodeCustumerProvider,
                TypeGroupDocument.ByAgent => x => x.CodeAgent,
                _ => x => x.ProductCode
            };

            return (await GetSells(filterReport, cancellationToken))
                .GroupBy(key)
                .Select(group => new HeaderEnumerable<MovementDetail>(group.First(), group.ToList()))
                .ToList();
        }

        /// <summary>
        /// The movements in the query's order (agent, customer, product, date for the table form).
        /// </summary>
        public Task<List<MovementDetail>> ExecuteAndReturnReadyToMapper_ListTableMovements(FilterReport filterReport, CancellationToken cancellationToken) => GetSells(filterReport, cancellationToken);

        /// <summary>
        /// The query joins the destination movements of each line, so a line carried into two
        /// documents comes twice; it is kept once, so sums count it once.
        /// </summary>
        private async Task<List<MovementDetail>> GetSells(FilterReport filter, CancellationToken cancellationToken) =>
            (await documentRepository.GetDocumentSells(filter, cancellationToken, RuntimeEnvironment.LevelUser))
                .GroupBy(x => x.IdMovent)
                .Select(x => x.First().GetMovementWithAjustCurrencyIfRequire(false))
                .ToList();
        #endregion
    }
}
