/*
 * Holds one agent or customer row: identity, units and a date on top of the sales measures
 * inherited from Amount. Clone gives a separate row that can be edited without touching the
 * source, and ToItemGrafica projects the row into a chart item.
 */
using System;

namespace Tablero_Comercial.Entities.Domain
{
    internal class AgentOrCustumer : Amount, ICloneable
    {

        public int Id { get; set; }
        public int Number { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string CodeAltEntity { get; set; }
        public string NameAltEntity { get; set; }
        public double Units { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Builds a new instance and assigns the fields one by one. Each field is a value type or
        /// an immutable string, so the copy shares no mutable state with the original.
        /// </summary>
        public Object Clone()
        {
            return new AgentOrCustumer()
            {
                Id = Id,
                Number = Number,
                Code = Code,
                Name = Name,
                CodeAltEntity = CodeAltEntity,
                NameAltEntity = NameAltEntity,
                Units = Units,
                Date = Date,
                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin,
                MarginHidden = MarginHidden
            };
        }
        /// <summary>
        /// Maps Id to Id, Name to Description and SalesAmount to Value. For example, a row named
        /// "A" with SalesAmount 1500 becomes a chart item labelled "A" with value 1500.
        /// </summary>
        public ItemGrafica ToItemGrafica()
        {
            return new ItemGrafica()
            {
                Id = Id,
                Description = Name,
                Value = SalesAmount
            };
        }
    }
}
