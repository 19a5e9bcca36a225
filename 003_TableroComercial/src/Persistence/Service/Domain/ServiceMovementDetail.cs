using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Persistence.Service.Domain
{
    /// <summary>
    /// Reads the movement lines of a report filter for the user's warehouses.
    /// </summary>
    internal static class ServiceMovementDetail
    {
        /// <summary>
        /// Purchase or sale movements of the filter (its TypeReportValue and GroupDocument decide
        /// which and in what order).
        /// </summary>
        public static Task<List<MovementDetail>> MovementReportAsync(FilterReport filter) =>
            new DocumentRepository().GetDocumentBuysSells(filter, CancellationToken.None, RuntimeEnvironment.LevelUser);
    }
}
