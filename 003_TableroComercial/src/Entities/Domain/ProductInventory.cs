using System;
using System.Collections.Generic;
using Tablero_Comercial.UI.Inventory.InventoryReport;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Inventory row per product and warehouse, with lot, customs and characteristic data.
    /// </summary>
    class ProductInventory
    {

        #region Helpers
        /// <summary>
        /// ID Producto.
        /// </summary>
        public int IdProducto { get; set; }

        /// <summary>
        /// Código del producto.
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// Nombre del producto.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Id de la unidad de medida
        /// </summary>
        public int IdBaseUnit { get; set; }

        /// <summary>
        /// Abreviatura del unidad de medida.
        /// </summary>
        public string Abbreviation { get; set; }

        /// <summary>
        /// ID del almacén.
        /// </summary>
        public int IdWareHouse { get; set; }

        /// <summary>
        /// Clave del almacén.
        /// </summary>
        public string WareHouseCode { get; set; }

        /// <summary>
        /// Nombre del almacén.
        /// </summary>
        public string WareHouseName { get; set; }

        /// <summary>
        /// Existencia inicial del producto.
        /// </summary>
        public double InitialExistence { get; set; }

        /// <summary>
        /// Existencia entrante del producto.
        /// </summary>
        public double ExistenceIncome { get; set; }

        /// <summary>
        /// Existencia saliente del producto.
        /// </summary>
        public double ExistenceOutputs { get; set; }

        /// <summary>
        /// Costo inicial del producto.
        /// </summary>
        public double InitialCost { get; set; }

        /// <summary>
        /// Cost of incoming units, alongside ExistenceIncome.
        /// </summary>
        public double CostIncome { get; set; }

        /// <summary>
        /// Cost of outgoing units, alongside ExistenceOutputs.
        /// </summary>
        public double CostOutputs { get; set; }

        public int ExistenceControl { get; set; }

        public int TypeMovement { get; set; }

        public string LotNumber { get; set; }

        public DateTime ExpirationDate { get; set; }

        public string Petition { get; set; }

        public DateTime PetitionDate { get; set; }

        public int CustumsNumber { get; set; }

        public string Customs { get; set; }


        public string KeySat { get; set; }

        /// <summary>
        /// Exchange rate for the inventory movement.
        /// </summary>
        public double ExchangeRate { get; set; }

        public string Characteristic1 { get; set; }

        public string Characteristic2 { get; set; }

        public string Characteristic3 { get; set; }

        /// <summary>
        /// Child product id, when present.
        /// </summary>
        public int ProductSon { get; set; }

        public string NumberSerie { get; set; }

        public int Status { get; set; }

        /// <summary>
        /// Existencia final: inicial más entradas menos salidas.
        /// </summary>
        public double Existence => InitialExistence + ExistenceIncome - ExistenceOutputs;

        /// <summary>
        /// Clave completa del producto, que da nombre a su hoja en el reporte.
        /// </summary>
        public string LargeCode => ProductCode;

        /// <summary>
        /// Renglón inicial del producto, y la empresa de la que viene, para los reportes de
        /// varias empresas.
        /// </summary>
        public ProductInventory ProductInitial { get; set; }

        public int EnterpriseId { get; set; }

        /// <summary>
        /// Lot and serie blocks of the row, and its lot and serie rows while the inventory report
        /// orders them.
        /// </summary>
        public List<SerieGroup> Series { get; set; } = new List<SerieGroup>();
        public List<ProductInventory> TmpListLote { get; set; }
        public List<ProductInventory> TmpListSerie { get; set; }

        #endregion

    }
}
