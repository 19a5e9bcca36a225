/*
 * Declares the asynchronous data operations behind customer analysis: saving and reading
 * CustomerAnalysis records, listing a customer's commercial documents, and filtering analyses with
 * a FilterCustomer. Every method returns a Task, so callers await each result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IAnalisClienteRepository
    {
        Task<bool> InsertCustomer(CustomerAnalysis customer);
        Task<CustomerAnalysis> GetCustomerAnalysisBy(int id);
        Task<List<DocumentComercial>> GetPendingClientDocuments(int id);
        Task<List<DocumentComercial>> GetCustomerDocument(int id);
        Task<DateTime> GetCustomerFirsDocument(int id);
        /// <summary>
        /// Takes the customer id, a start date and the concept ids as one string rather than a
        /// list, so the caller must build that string.
        /// </summary>
        Task<List<DocumentAnalysis>> GetDocumentAnalyzeCustomer(int id, DateTime initialDate, string idConcepts);
        Task<List<CustomerAnalysis>> GetCustomerAnalysis(FilterCustomer filter);
    }
}
