/*
 * Carries one open-balance document row, on top of the customer columns inherited from AdmCliente,
 * and offers two ways to build a Domain.PendingBalanceDocument. Both methods copy the same fields
 * and differ only in how Payment is filled, so the caller picks the method by which payment figure
 * it needs.
 */
using System;

namespace Tablero_Comercial.Entities.Database
{
    internal class DocumentoSaldoPendiente : AdmCliente
    {
        public int Tipo { get; set; }
        public int CIDAGENTE { get; set; }
        public string CCODIGOAGENTE { get; set; }
        public string CNOMBREAGENTE { get; set; }
        public int CIDDOCUMENTO { get; set; }
        public string CSERIEDOCUMENTO { get; set; }
        public double CFOLIO { get; set; }
        public DateTime CFECHA { get; set; }
        public DateTime CFECHAVENCIMIENTO { get; set; }
        public double CTOTAL { get; set; }
        public double CPENDIENTE { get; set; }
        public double CIMPORTEABONO { get; set; }
        public int CIDMONEDA { get; set; }
        public double CTIPOCAMBIO { get; set; }
        /// <summary>
        /// Days is copied as it arrives in both mappings; nothing here computes it from CFECHA or
        /// CFECHAVENCIMIENTO.
        /// </summary>
        public int Days { get; set; }

        /// <summary>
        /// Payment comes straight from CIMPORTEABONO; customer id, code and name are read from the
        /// members inherited from AdmCliente.
        /// </summary>
        public Domain.PendingBalanceDocument ToDomain() =>
            new Domain.PendingBalanceDocument()
            {
                Type = Tipo,
                IdDocument = CIDDOCUMENTO,
                IdCustomer = CIDCLIENTEPROVEEDOR,
                CodeCustomer = CCODIGOCLIENTE,
                NameCustomer = CRAZONSOCIAL,
                IdAgent = CIDAGENTE,
                CodeAgent = CCODIGOAGENTE,
                NameAgent = CNOMBREAGENTE,                
                Serie = CSERIEDOCUMENTO,
                Invoice = CFOLIO,
                Date= CFECHA,
                ExpirationDate = CFECHAVENCIMIENTO,
                TOTAL = CTOTAL,
                Outstanding = CPENDIENTE,
                Payment = CIMPORTEABONO,
                IdCurrency = CIDMONEDA,
                ExchangeRate = CTIPOCAMBIO,
                Days = Days

            };
        /// <summary>
        /// Payment is derived as CTOTAL minus CPENDIENTE instead of being read from CIMPORTEABONO:
        /// a total of 1000 with 250 still pending gives 750, and a pending value larger than the
        /// total gives a negative Payment.
        /// </summary>
        public Domain.PendingBalanceDocument ToDomainCollectionPeriod() =>
            new Domain.PendingBalanceDocument()
            {
                Type = Tipo,
                IdDocument = CIDDOCUMENTO,
                IdCustomer = CIDCLIENTEPROVEEDOR,
                CodeCustomer = CCODIGOCLIENTE,
                NameCustomer = CRAZONSOCIAL,
                IdAgent = CIDAGENTE,
                CodeAgent = CCODIGOAGENTE,
                NameAgent = CNOMBREAGENTE,
                Serie = CSERIEDOCUMENTO,
                Invoice = CFOLIO,
                Date = CFECHA,
                ExpirationDate = CFECHAVENCIMIENTO,
                TOTAL = CTOTAL,
                Outstanding = CPENDIENTE,
                Payment = CTOTAL - CPENDIENTE,
                IdCurrency = CIDMONEDA,
                ExchangeRate = CTIPOCAMBIO,
                Days = Days
            };
    }
}
