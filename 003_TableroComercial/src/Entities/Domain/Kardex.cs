using System;
using System.Collections.Generic;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Esta clase representa un reporte de kardex, tambien es el modelo principal de los
    /// modelos del tipo reporte.
    /// </summary>
    internal class Kardex
    {
        /// <summary>
        /// This class defines no set of values for Type. Its meaning comes from the code that fills
        /// it and the code that reads it.
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// Guarda el modelo del documento.
        /// </summary>
        public int ModelDocument { get; set; }
        /// <summary>
        /// El identificador del almacen/bodega.
        /// </summary>
        public int IdWareHouse { get; set; }
        /// <summary>
        /// El código del almacen.
        /// </summary>
        public string WareHouseCode { get; set; }
        /// <summary>
        /// El nombre del almacen/bodega.
        /// </summary>
        public string WareHouseName { get; set; }
        /// <summary>
        /// El identificador del producto.
        /// </summary>
        public int IdProducto { get; set; }
        /// <summary>
        /// El código del producto.
        /// </summary>
        public string ProductCode { get; set; }
        /// <summary>
        /// El nombre del producto.
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// El método de costeo del producto se guarda aquí.
        /// </summary>
        public int CostingMethod { get; set; }
        /// <summary>
        /// La abreviación de la unidad del producto.
        /// </summary>
        public string Abbreviation { get; set; }
        /// <summary>
        /// El identificador de la unidad principal del producto.
        /// </summary>
        public int IdBaseUnit { get; set; }
        /// <summary>
        /// Determina si el producto cuenta con o sin control de existencia.
        /// ExistenceControl == 0, determina que si tiene inventario.
        /// ExistenceControl == 6, determina que no tiene inventario.
        /// </summary>
        public int ExistenceControl { get; set; }
        /// <summary>
        /// El identificador del movimiento.
        /// </summary>
        public int IdMovent { get; set; }
        /// <summary>
        /// El identificador del documento.
        /// </summary>
        public int IdDocument { get; set; }
        /// <summary>
        /// La cantidad de un movimiento.
        /// </summary>
        public double Units { get; set; }
        /// <summary>
        /// La cantidad oculta de un movimiento.
        /// </summary>
        public double UnitsHiden { get; set; }
        /// <summary>
        /// Las unidades del movimiento, usado en el método de costeo por capas.
        /// </summary>
        public double LayerUnits { get; set; }
        /// <summary>
        /// El costo específico del movimiento.
        /// </summary>
        public double SpecificCost { get; set; }
        /// <summary>
        /// La fecha del movimiento.
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// Determina si un movimiento afecta unidades a un producto, o un costo,
        /// incluso ambos. Ej: AffectsStocks == 1, significa que afecta el costo
        /// y las unidades. Por lo que, AffectsStocks == 2, no afecta unidades,
        /// solo afecta un costo.
        /// </summary>
        public int AffectsStocks { get; set; }
        /// <summary>
        /// Determina si el movimiento fue realizado por este documento, o por
        /// otro.
        /// </summary>
        public int OwnerMovement { get; set; }
        /// <summary>
        /// Clave que le indica al sistema si mostrar o no un movimiento.
        /// </summary>
        public int HiddenMovement { get; set; }
        /// <summary>
        /// La serie del documento.
        /// </summary>
        public string Serie { get; set; }
        /// <summary>
        /// El número de la factura.
        /// </summary>
        public double Invoice { get; set; }
        /// <summary>
        /// El nombre del concepto.
        /// </summary>
        public string NameConcept { get; set; }
        /// <summary>
        /// El número de lote del producto' (sí la empresa vende lotes).
        /// </summary>
        public string LotNumber { get; set; }
        /// <summary>
        /// La fecha de caducidad de un producto.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        /// <summary>
        /// El número de petición de un producto.
        /// </summary>
        public string Petition { get; set; }
        /// <summary>
        /// El número de importación del producto.
        /// </summary>
        public int CustumsNumber { get; set; }
        /// <summary>
        /// El nombre de la importación.
        /// </summary>
        public string Customs { get; set; }
        /// <summary>
        /// La fecha de petición del producto.
        /// </summary>
        public DateTime PetitionDate { get; set; }
        /// <summary>
        /// La clave SAT, asociada al producto.
        /// </summary>
        public string KeySat { get; set; }
        /// <summary>
        /// El tipo de cambio.
        /// </summary>
        public double ExchangeRate { get; set; }
        /// <summary>
        /// El número de serie del producto.
        /// </summary>
        public string NumberSerie { get; set; }
        /// <summary>
        /// Verifica si el concepto ha cambiado, cuando esto sucede, el texto del concepto se pone de color rojo en el
        /// reporte de kardex (de inventarios).
        /// 0 - Significa que el concepto no ha cambiado.
        /// 666 - Significa que el concepto ha cambiado.
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// Identificador de la caracteristica 1.
        /// </summary>
        public int IdCharacteristic1 { get; set; }
        /// <summary>
        /// Identificador de la caracteristica 2.
        /// </summary>
        public int IdCharacteristic2 { get; set; }
        /// <summary>
        /// Identificador de la caracteristica 3.
        /// </summary>
        public int IdCharacteristic3 { get; set; }
        /// <summary>
        /// Valor de la caracteristica 1.
        /// </summary>
        public string Characteristic1 { get; set; }
        /// <summary>
        /// Valor de la caracteristica 2.
        /// </summary>
        public string Characteristic2 { get; set; }
        /// <summary>
        /// Valor de la caracteristica 3.
        /// </summary>
        public string Characteristic3 { get; set; }
        /// <summary>
        /// Tipo de transferencia, 7 = Entrada, 8 = Salida.
        /// </summary>
        public int TransferType { get; set; }
        /// <summary>
        /// Movimientos del rango que pertenecen a este renglón de saldo inicial (Type 0) del
        /// producto, o del producto en un almacén.
        /// </summary>
        public List<Kardex> ListedMovementsToProducts { get; set; } = new List<Kardex>();
        /// <summary>
        /// En el renglón de saldo inicial, Units y SpecificCost son la existencia y el costo a la
        /// fecha inicial, y InitialDate es esa fecha.
        /// </summary>
        public double StockInitial { get => Units; set => Units = value; }
        public double InitialCost { get => SpecificCost; set => SpecificCost = value; }
        public DateTime InitialDate => Date;
        /// <summary>
        /// Otros nombres con que los reportes leen la clave, el nombre, el producto y el almacén.
        /// </summary>
        public string CProdStrProducKey => ProductCode;
        public string ProductKey => ProductCode;
        public string Nombre => ProductName;
        public int IdProduct => IdProducto;
        public int id_Product => IdProducto;
        public int IdStore => IdWareHouse;
        public int Idstore => IdWareHouse;
        public int IdWareH => IdWareHouse;
        public string Almacen => WareHouseName;
        /// <summary>
        /// Resumen por producto de ConsultKardexProducts: saldos y movimientos en unidades e
        /// importes, claves alternas, precios y la empresa del renglón.
        /// </summary>
        public int IdEntitie { get; set; }
        public string Code1 { get; set; }
        public string Code2 { get; set; }
        public double price1 { get; set; }
        public double price2 { get; set; }
        public double price3 { get; set; }
        public double price4 { get; set; }
        public double price5 { get; set; }
        public double PercentProfit { get; set; }
        public double InitialBalance { get; set; }
        public double InitialBalance_imports { get; set; }
        public double ExistingBalance { get; set; }
        public double Sales { get; set; }
        public double Purchases { get; set; }
        public double Letting { get; set; }
        public double Finished_Products { get; set; }
        public double AssembleProducts { get; set; }
        public double GetProducts { get; set; }
        public double manualExitsAdjusts { get; set; }
        public double manualExits { get; set; }
        public double Total_Money_Purchases { get; set; }
        public double Total_Money_Sales { get; set; }
        public double PurchaseBalance { get; set; }
        public double SalesBalance { get; set; }
    }
}
