/*
 * Holds one returned-sale movement's amounts. ModifyImportsForCardsSalesIndicators rescales them
 * in place for the sales indicator cards: model 3 movements with destination 4 keep only the share
 * of units not carried to the destination, then amounts in a currency other than the system's are
 * multiplied by ExchangeRate.
 */
using System;
using Tablero_Comercial.Domain;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Clase que representa la devolución de un articulo vendido.
    /// </summary>
    internal class SalesReturn
    {
        public int IdDocument { get; set; }
        public int IdCurrency { get; set; }
        public double ExchangeRate { get; set; }
        public int ModelDocument { get; set; }
        public int IdCustumer { get; set; }
        public int IdMovent { get; set; }
        public double Units { get; set; }
        public double PendingUnits { get; set; }
        public int DestinationMovent { get; set; }
        public double UnitsDestination { get; set; }
        public int GlobalInvoiceVerifier { get; set; }
        public double TOTAL { get; set; }
        public double SalesAmount { get; set; }
        public double Discount { get; set; }
        /// <summary>
        /// Prepara los importes de los movimientos (de devoluciones) para los calculos
        /// de los indicadores de las tarjetas del tablero comercial.
        /// </summary>
        internal void ModifyImportsForCardsSalesIndicators()
        {
            switch (ModelDocument)
            {
                case 3:
                    if (DestinationMovent == 4)
                    {
                        // Factor is (Units - UnitsDestination) / Units, e.g. Units 10,
                        // UnitsDestination 4 gives 0.6, so TOTAL 500 becomes 300; Units 0 zeroes
                        // every amount.
                        TOTAL = TOTAL * (Units != 0 ? (Units - UnitsDestination) / Units : 0);
                        SalesAmount = SalesAmount * (Units != 0 ? (Units - UnitsDestination) / Units : 0);
                        Discount = Discount * (Units != 0 ? (Units - UnitsDestination) / Units : 0);
                        // Units changes last because the three factors above must read its
                        // original value.
                        Units = Units - UnitsDestination;
                    }
                    break;
                // Models 4, 5 and 6 keep their amounts.
                case 4:
                    break;
                case 5:
                    break;
                case 6:
                    break;
            }

            // NaN and zero amounts are skipped; e.g. SalesAmount 100 at ExchangeRate 17.5 becomes
            // 1750.
            if (RuntimeEnvironment.IdCurrencySystem != IdCurrency)
            {
                if (!Double.IsNaN(SalesAmount) && SalesAmount != 0)
                {
                    SalesAmount *= ExchangeRate;
                }
                if (!Double.IsNaN(Discount) && Discount != 0)
                {
                    Discount *= ExchangeRate;
                }
                if (!Double.IsNaN(TOTAL) && TOTAL != 0)
                {
                    TOTAL *= ExchangeRate;
                }
            }
        }
    }
}
