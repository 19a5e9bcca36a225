/*
 * Declares asynchronous reads, all keyed by a document id: the document itself, plus lists of its
 * origin, destination, payment and copy-related documents.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IDocumentDetailRepository
    {
        Task<DocumentComercial> GetDocumentById(int id);
        Task<List<DocumentComercial>> GetDocumentOriginById(int id);
        Task<List<DocumentComercial>> GetDocumentDestinationById(int id);
        Task<List<DocumentComercial>> GetPaymentDocument(int id);
        Task<List<DocumentComercial>> GetCopyOf(int id);
        Task<List<DocumentComercial>> GetCopyTo(int id);
    }
}
