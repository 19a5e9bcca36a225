/*
 * Declares the document queries behind the sales, purchase, returns, utility and collection
 * reports. Most methods take a filter object and a CancellationToken, and the report queries that
 * take nivel pass it alongside the filter. Results come back as Lists, except returns and utility
 * tops, which come back as ConcurrentBag. A ConcurrentBag has no order, so callers must sort those
 * results themselves.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IDocumentRepository
    {
        Task<Document> GetDocumentById(int id, List<ClassificationValue>[] ClassificationProduct, int nivel);
        Task<List<Document>> GetDocumentReport(FilterReport filter, int nivel);
        /// <summary>
        /// The token has a default here, so callers may omit it; GetDocumentBuysSells and
        /// GetDocumentSells instead put the token before nivel and give it no default.
        /// </summary>
        Task<List<DocumentMovent>> GetDocument(FilterReport filter,int nivel, CancellationToken cancellationToken = default);
        Task<List<DocumentMovent>> GetDocumentsABC(FilterAnalysisABC filter, int nivel, CancellationToken cancellationToken = default);

        Task<List<MovementDetail>> GetDocumentBuysSells(FilterReport filter, CancellationToken cancellationToken,int nivel);
        Task<List<MovementDetail>> GetDocumentSells(FilterReport filter, CancellationToken cancellationToken, int nivel);
        /// <summary>
        /// Takes neither a filter nor a token: only the concept ids as one string and a single
        /// date.
        /// </summary>
        Task<List<SalesDay>> GetSellsDay(string IdConceptDocument, System.DateTime date);
        Task<List<PendingBalanceDocument>> GetDocumentsPendingBalance(FilterCollectionIndicator filter, CancellationToken cancellationToken);
        Task<ConcurrentBag<SalesReturn>> GetSalesReturns(FilterIndicators filter, CancellationToken cancellationToken, int nivel);
        Task<List<PendingBalanceDocument>> GetDocumentsStatusBalance(FilterCollectionIndicator filter, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike its neighbours, this method also takes an int idCurrent beside the filter and
        /// token.
        /// </summary>
        Task<List<CollectionAnalysi>> GetCollectionAnalysis(FilterCollectionIndicator filter, CancellationToken cancellationToken, int idCurrent);
        Task<List<PendingBalanceDocument>> GetDocumentsCollectionStatus(FilterCollectionIndicator filter, CancellationToken cancellationToken);
        Task<ConcurrentBag<DocumentMovent>> GetUtilityTop(FilterIndicators filter, CancellationToken cancellationToken, int nivel);
        Task<List<PendingBalanceDocument>> GetDocumentsCollectionPeriod(FilterCollectionIndicator filter, CancellationToken cancellationToken);
        Task<List<PendingBalanceDocument>> GetDocumentsCollectionPreviousPeriod(FilterCollectionIndicator filter, CancellationToken cancellationToken);
        Task<List<PendingBalanceDocument>> GetDocumentsPeriod(FilterCustomer filter, CancellationToken cancellationToken);
    }
}
