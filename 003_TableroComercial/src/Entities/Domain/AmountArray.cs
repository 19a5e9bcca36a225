/*
 * Holds the five Amount measures as arrays, one value per position. Each array is null until
 * assigned, and nothing ties their lengths together.
 */
namespace Tablero_Comercial.Entities.Domain
{
    internal class AmountArray
    {
        // Sales Amount
        public double[] SalesAmount { get; set; }
        public double[] Discount { get; set; }
        public double[] AmountCost { get; set; }
        public double[] Utility { get; set; }
        public double[] Margin { get; set; }
    }
}
