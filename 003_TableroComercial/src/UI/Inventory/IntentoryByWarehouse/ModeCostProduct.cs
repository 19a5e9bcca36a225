namespace Tablero_Comercial.UI.Inventory.IntentoryByWarehouse
{
    /// <summary>
    /// Which cost values inventory at warehouse level.
    /// </summary>
    enum ModeCostProduct
    {
        Defined_By_Product, // Campo cost
        Average_Global, // Costo promedio global
        Average_Warehouse, // Costo promedio por almacen
        Last_Cost_Global, // Ultimo costo global
        Last_Cost_Warehouse, // Ultimo costo por almacen
    }
}
