using Tablero_Comercial.UI.Dashboard.SalesandTops;
using System;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Product totals for charts; amounts come from Amount.
    /// </summary>
    class Product : Amount
    {
        #region Helpers

        public int Id { get; set; }

        public int Number { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public double Units { get; set; }

        public DateTime Date { get; set; }

        public int TypeProduct { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the Amount fields too except those not listed; does not implement ICloneable, so
        /// callers cast the result.
        /// </summary>
        public object Clone()
        {
            return new Product
            {
                Id = Id,
                Number = Number,
                Code = Code,
                Name = Name,
                Units = Units,
                Date = Date,
                TypeProduct = TypeProduct,


                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin
            };
        }

        /// <summary>
        /// The chart value is SalesAmount, not Utility.
        /// </summary>
        public ItemGrafica ToItemGrafica()
        {
            return new ItemGrafica
            {
                Id = Id,
                Description = Name,
                Value = SalesAmount
            };
        }
        #endregion
    }
}
