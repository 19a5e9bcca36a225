/*
 * Plain record holding a document's dates, series and invoice, its total, pending and payment
 * amounts, and a subscription date.
 */
using System;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Entidad encargada de administrar los datos para el análisis de lo documentos
    /// </summary>
    internal class DocumentAnalysis
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public string Serie { get; set; }
        public double Invoice { get; set; }
        /// <summary>
        /// Non-nullable, so a document without an expiration date reads as DateTime.MinValue, and
        /// day counts against it become very large.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        public double Total { get; set; }
        public double PendingDocument { get; set; }
        public double PaymentAmount { get; set; }
        public DateTime SubscriptionDate { get; set; }
    }
}
