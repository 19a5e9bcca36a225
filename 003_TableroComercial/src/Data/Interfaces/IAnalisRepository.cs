/*
 * Declares one cancellable asynchronous query that turns a FilterAnalisisMaxMin into a list of
 * DocumentMovent rows.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IAnalisRepository
    {
        Task<List<DocumentMovent>> GetAnalysisMaxMin(FilterAnalisisMaxMin filter, CancellationToken cancellationToken);
    }
}
