/*
 * Holds one daily sales row and converts it into a SalesDay for the reports, copying each value
 * once with no totals or currency conversion.
 */
using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    class VentaDia
    {
        public int CIDDOCUMENTODE { get; set; }
        public int CIDCONCEPTODOCUMENTO { get; set; }

        public int CSISTORIG { get; set; }

        public double CNETO { get; set; }
        public String CMETODOPAG { get; set; }

        public String CNOMBRECONCEPTO { get; set; }

        public double  CPENDIENTE { get; set; }

        public int CIDMONEDA { get; set; }

        public double CTIPOCAMBIO { get; set; }
        /// <summary>
        /// CPENDIENTE becomes the lower-case balance property. CTIPOCAMBIO is passed along but is
        /// not applied to CNETO, so Net keeps the row's raw amount; for example, 100 with a rate of
        /// 20 still arrives as 100.
        /// </summary>
        public SalesDay ToDomain()
        {
            return new SalesDay()
            {
                DocumentmModel = CIDDOCUMENTODE,
                IdConceptDocument =CIDCONCEPTODOCUMENTO,
                SourceSystem =CSISTORIG,
               Net =CNETO,
                PaymentMethod =CMETODOPAG,
               NameConcept =CNOMBRECONCEPTO,
                balance =CPENDIENTE,
                IdCurrency =CIDMONEDA,
                ExchangeRate = CTIPOCAMBIO

            };
        }
    }
}
