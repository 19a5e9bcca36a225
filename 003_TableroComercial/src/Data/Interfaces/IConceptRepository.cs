/*
 * Declares asynchronous queries for document concepts, chosen by a document model enum, a model
 * object, a report type or a credit kind, and returned as Search or SelectItem lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IConceptRepository
    {
        /// <summary>
        /// Returns IEnumerable rather than List, unlike the other methods here, so callers cannot
        /// rely on indexing.
        /// </summary>
        Task<IEnumerable<Search>> GetConceptsByDocumentModel(DocumentModel documentModel);
        Task<List<SelectItem>> GetConceptsByModel(ModelDocument model);
        Task<List<Search>> GetConceptsList(TypeReport model);
        Task<List<Search>> GetConceptsSalesDay();
        Task<List<SelectItem>> GetConceptsCollection(DocCredito doc);
    }
}
