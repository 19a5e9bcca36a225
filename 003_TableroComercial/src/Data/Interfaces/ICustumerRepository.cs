/*
 * Declares asynchronous customer queries: first and last entries, text searches, lookup by id, and
 * top rankings by amount or by units. The optional TypeCustomerProvider argument defaults to
 * Custumer, so a caller must pass Provider explicitly to query the other kind.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    interface ICustumerRepository
    {
        Task<Search> FirstCustomer(TypeCustomerProvider type = TypeCustomerProvider.Custumer);
        Task<Search> LastCustomer(TypeCustomerProvider type = TypeCustomerProvider.Custumer);
        Task<List<Custumer>> GetCustomersFilter(string filter, TypeCustomerProvider type = TypeCustomerProvider.Custumer);
        Task<List<Search>> GetCustomersSearch(string filter, TypeCustomerProvider type = TypeCustomerProvider.Custumer);
        Task<List<Search>> GetCustomerSearchById(int Id);
        /// <summary>
        /// Both top rankings take a CancellationToken with no default, so every caller must supply
        /// one.
        /// </summary>
        Task<List<AgentOrCustumer>> GetTopCustomer(FilterReport filter, CancellationToken cancellationToken);
        Task<List<AgentOrCustumer>> GetTopCustomerUnits(FilterReport filter, CancellationToken cancellationToken);
    }
}
