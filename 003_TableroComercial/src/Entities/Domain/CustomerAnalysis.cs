/*
 * Extends Custumer with payment figures: number and id, last update, sales count, amount-and-day
 * pairs for payment time and payment delay, and a starting date for the analysis.
 */
using System;

namespace Tablero_Comercial.Entities.Domain
{
    internal class CustomerAnalysis : Custumer
    {
        public int Number { get; set; }
        public int IdCustomer { get; set; }
        public double CPCustomer { get; set; }
        public DateTime LastUpdate { get; set; }
        public int TotalSales { get; set; }

        public double PaymentTimeAmount { get; set; }
        public int PaymentTimeDay { get; set; }
        public double DelayPaymentAmount { get; set; }
        public int DelayPaymentDay { get; set; }
        public DateTime AnalyzeFrom { get; set; }
    }
}
