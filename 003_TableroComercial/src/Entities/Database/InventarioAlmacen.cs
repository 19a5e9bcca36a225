/*
 * Holds one product-and-warehouse stock row, pairing product settings such as units, costing
 * method and standard cost with the warehouse's units, entries, exits and their costs, and copies
 * it into a Domain.WarehouseInventory. Values pass through as read: no unit conversion, cost
 * calculation or balance check is done, so Units is not recomputed from entries and exits.
 */
using System;

namespace Tablero_Comercial.Entities.Database
{
    internal class InventarioAlmacen
    {
        public int CIdProducto { get; set; }
        public string CCodigoProducto { get; set; }
        public string CNombreProducto { get; set; }
        public int CIdUnidadBase { get; set; }
        public int CIdUnidadNoConvertible { get; set; }
        public int CStatusProducto { get; set; }
        public int CMetodoCosteo { get; set; }
        public double CCostoEstandar { get; set; }
        public int CErrorCosto { get; set; }
        public DateTime CFechaErrorCosto { get; set; }
        public int CIdUnidadCompra { get; set; }
        public int CIdUnidadVenta { get; set; }
        public int CIdAlmacen { get; set; }
        public string AlmCodigoAlmacen { get; set; }
        public string CNombreAlmacen { get; set; }
        public double CUnidades { get; set; }
        public double CUnidadesNC { get; set; }
        public double CEntradas { get; set; }
        public double CEntradasNC { get; set; }
        public double CSalidas { get; set; }
        public double CSalidasNC { get; set; }
        public double CCostoEspecifico { get; set; }
        public double CCostoEntradas { get; set; }
        public double CCostoSalidas { get; set; }
        /// <summary>
        /// impUltimoCosto is assigned to PrintingCost in the domain object.
        /// </summary>
        public double impUltimoCosto { get; set; }
        public string CDespliegue { get; set; }
        /// <summary>
        /// CFactorConversion is only passed on as ConversionFactor; it is never multiplied into the
        /// unit or cost figures here.
        /// </summary>
        public double CFactorConversion { get; set; }

        /// <summary>
        /// CFechaErrorCosto is a non-nullable DateTime, so DateErrorCost always receives a value,
        /// DateTime.MinValue when the property was never set.
        /// </summary>
        public Domain.WarehouseInventory ToDomain() =>
            new Domain.WarehouseInventory()
            {
                IdProduct = CIdProducto,
                CodeProduct= CCodigoProducto,
                NameProduct = CNombreProducto, 
                IdUnitBase = CIdUnidadBase, 
                IdNon_convertibleUnit = CIdUnidadNoConvertible,
                StatusProduct = CStatusProducto,
                CostingMethod = CMetodoCosteo, 
                StandardCost = CCostoEstandar, 
                ErrorCost = CErrorCosto,
                DateErrorCost = CFechaErrorCosto,
                IdPurchaseUnit = CIdUnidadCompra,
                IdSalesUnit = CIdUnidadVenta,
                IdWareHouse = CIdAlmacen, 
                CodeWareHouse = AlmCodigoAlmacen, 
                NameWareHouse = CNombreAlmacen, 
                Units = CUnidades, 
                NCUnit = CUnidadesNC, 
                Income = CEntradas, 
                NCIncome = CEntradasNC, 
                Outputs = CSalidas,                 
                NCOutputs = CSalidasNC,
                SpecificCost = CCostoEspecifico,
                IncomeCost = CCostoEntradas,
                OutputsCost = CCostoSalidas,
                PrintingCost = impUltimoCosto,
                Deployment = CDespliegue,
                ConversionFactor = CFactorConversion
            };
    }
}
