/*
 * Base set of sales measures inherited by the row types: sales, discount, cost, utility and
 * margin, each with a Hidden twin. All start at zero, and nothing here derives Utility or Margin
 * from the others.
 */
namespace Tablero_Comercial.Entities.Domain
{
    internal class Amount
    {
        // Sales Amount
        public double SalesAmount { get; set; }
        public double SalesAmountHidden { get; set; }
        public double Discount { get; set; }
        public double DiscountHidden { get; set; }
        public double AmountCost { get; set; }
        public double AmountCostHidden { get; set; } 
        public double Utility { get; set; } 
        public double UtilityHidden { get; set; } 
        public double Margin { get; set; } 
        public double MarginHidden { get; set; } 
    }
}
