/*
 * Holds one product-in-warehouse row of an inventory report: product identity, unit ids, costing
 * data, warehouse identity, quantities and their costs. Clone builds a new instance and copies
 * every property one by one, so changing a number on the copy leaves the source as it was. The
 * string properties point to the same objects, but a string cannot change in place.
 */
using System;

namespace Tablero_Comercial.Entities.Domain
{
    class WarehouseInventory : ICloneable
    {
        public int IdProduct { get; set; }
        public string CodeProduct { get; set; }
        public string NameProduct { get; set; }

        public int IdUnitBase { get; set; }
        public int IdNon_convertibleUnit { get; set; }

        public int StatusProduct { get; set; }

        public int CostingMethod { get; set; }

        public double StandardCost { get; set; }
        public int ErrorCost { get; set; }
        public DateTime DateErrorCost { get; set; }

        public int IdPurchaseUnit { get; set; }

        public int IdSalesUnit { get; set; }

        public int IdWareHouse { get; set; }
        public string CodeWareHouse { get; set; }

        public string NameWareHouse { get; set; }
        public double Units { get; set; }


        /// <summary>
        /// Each quantity has an NC-prefixed counterpart: NCUnit, NCIncome and NCOutputs sit beside
        /// Units, Income and Outputs and are cloned the same way.
        /// </summary>
        public double NCUnit { get; set; }


        public double Income { get; set; }

        public double NCIncome { get; set; }


        public double Outputs { get; set; }

        public double NCOutputs { get; set; }

        public double SpecificCost { get; set; }

        public double IncomeCost { get; set; }

        public double OutputsCost { get; set; }

        public double PrintingCost { get; set; }

        public string Deployment { get; set; }

        public double ConversionFactor { get; set; }

        /// <summary>
        /// Returns object, as ICloneable requires, so callers cast the result back to
        /// WarehouseInventory. Every property is listed by hand, so a property added to the class
        /// must also be added here. Otherwise the copy keeps that property's default, such as zero
        /// for a double or null for a string.
        /// </summary>
        public object Clone()
        {
            return new WarehouseInventory()
            {
                IdProduct = IdProduct,
                CodeProduct = CodeProduct,
                NameProduct = NameProduct,
                IdUnitBase = IdUnitBase,
                IdNon_convertibleUnit = IdNon_convertibleUnit,
                StatusProduct = StatusProduct,
                CostingMethod = CostingMethod,
                StandardCost = StandardCost,
                ErrorCost = ErrorCost,
                DateErrorCost = DateErrorCost,
                IdPurchaseUnit = IdPurchaseUnit,
                IdSalesUnit = IdSalesUnit,
                IdWareHouse = IdWareHouse,
                CodeWareHouse = CodeWareHouse,
                NameWareHouse = NameWareHouse,
                Units = Units,
                NCUnit = NCUnit,
                Income = Income,
                NCIncome = NCIncome,
                Outputs = Outputs,
                NCOutputs = NCOutputs,
                SpecificCost = SpecificCost,
                IncomeCost = IncomeCost,
                OutputsCost = OutputsCost,
                PrintingCost = PrintingCost,
                 Deployment= Deployment,
                ConversionFactor = ConversionFactor
            };
        }
    }
}
