/*
 * Carries a report's totals: a record count and decimal sums of net, discount, cost, utility and
 * margin.
 */
namespace Tablero_Comercial.Entities.Domain
{
    class TotalBaseReport
    {
        public int TotalRecord { get; set; }
        public decimal TotalNeto { get; set; }
        public decimal TotalDiscount { get; set; }
        public decimal TotalCost { get; set; }
        public decimal TotalUtility { get; set; }
        public decimal TotalMargin { get; set; }
    }
}
