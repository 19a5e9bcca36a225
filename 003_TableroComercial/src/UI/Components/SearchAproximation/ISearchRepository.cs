/*
 * Declares the lookups a search component uses: by id, first and last entries, and a text search.
 * The first, last and search methods take loose params object[] modifiers. The text search returns
 * IEnumerable synchronously and takes an optional token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Components.SearchAproximation
{
    interface ISearchRepository
    {
        Task<Search> GetElementById(int identifier);
        Task<Search> GetFirstElement(params object[] modifiersData);
        Task<Search> GetLastElement(params object[] modifiersData);
        IEnumerable<Search> GetElementsSearch(string searchKeyString, CancellationToken cancellationToken = default, params object[] modifiersData);
    }
}
