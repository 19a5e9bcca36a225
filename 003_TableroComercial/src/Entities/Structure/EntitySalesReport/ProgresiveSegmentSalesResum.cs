namespace Tablero_Comercial.Entities.Structure.EntitySalesReport
{
    /// <summary>
    /// One row of the summarized sales report: the product, customer or agent of the group and
    /// the sums of its movements. Unit is the product's unit, empty for the other groupings.
    /// </summary>
    internal class ProgresiveSegmentSalesResum
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public double Units { get; set; }
        public double Net { get; set; }
        public double Discount { get; set; }
        public double Tax { get; set; }
        public double Total { get; set; }
    }
}
