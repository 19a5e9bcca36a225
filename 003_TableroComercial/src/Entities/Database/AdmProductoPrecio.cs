using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    /// <summary>
    /// Product with its two taxes and its ten sale prices.
    /// </summary>
    class AdmProductoPrecio
    {
        public string CCODIGOPRODUCTO { get; set; }
        public string CNOMBREPRODUCTO { get; set; }
        /// <summary>
        /// The taxes stay separate properties, Tax1 and Tax2, and are not part of the price array.
        /// </summary>
        public double CIMPUESTO1 { get; set; }
        public double CIMPUESTO2 { get; set; }
        public double CPRECIO1 { get; set; }
        public double CPRECIO2 { get; set; }
        public double CPRECIO3 { get; set; }
        public double CPRECIO4 { get; set; }
        public double CPRECIO5 { get; set; }
        public double CPRECIO6 { get; set; }
        public double CPRECIO7 { get; set; }
        public double CPRECIO8 { get; set; }
        public double CPRECIO9 { get; set; }
        public double CPRECIO10 { get; set; }

        /// <summary>
        /// Price N goes to position N - 1 of the price array.
        /// </summary>
        public ProductWithPriceList ToDomain()
        {
            // The array always has ten slots in price order. For example, CPRECIO3 ends up at
            // ArrayOf_Prices[2], and an unselected price is 0 there rather than missing.
            return new ProductWithPriceList()
            {
                Code_Product = CCODIGOPRODUCTO,
                Name_Product = CNOMBREPRODUCTO,
                Tax1 = CIMPUESTO1,
                Tax2 = CIMPUESTO2,
                ArrayOf_Prices = new[] { CPRECIO1, CPRECIO2, CPRECIO3, CPRECIO4, CPRECIO5, CPRECIO6, CPRECIO7, CPRECIO8, CPRECIO9, CPRECIO10 }
            };
        }
    }
}
