/*
 * Maps one document analysis row, holding a document's dates, folio, total and pending amount
 * alongside an Abono amount and its FechaAbono date, into a Domain.DocumentAnalysis.
 */
using System;

namespace Tablero_Comercial.Entities.Database
{
    internal class DocumentosAnalisis
    {
        public int CIDDOCUMENTO { get; set; }
        public DateTime CFECHA { get; set; }
        public string CSERIEDOCUMENTO { get; set; }
        public double CFOLIO { get; set; }
        public DateTime CFECHAVENCIMIENTO { get; set; }
        public double CTOTAL { get; set; }
        public double CPENDIENTE { get; set; }
        public double Abono { get; set; }
        public DateTime FechaAbono { get; set; }

        /// <summary>
        /// Abono becomes PaymentAmount and FechaAbono becomes SubscriptionDate; every value is
        /// copied unchanged into a new object.
        /// </summary>
        public Domain.DocumentAnalysis ToDomain() =>
            new Domain.DocumentAnalysis()
            {
                Id = CIDDOCUMENTO,
                Date = CFECHA,
                Serie = CSERIEDOCUMENTO,
                Invoice= CFOLIO,
                ExpirationDate= CFECHAVENCIMIENTO,
                Total = CTOTAL,
                PendingDocument = CPENDIENTE,
                PaymentAmount = Abono,
                SubscriptionDate = FechaAbono
                            };
    }
}
