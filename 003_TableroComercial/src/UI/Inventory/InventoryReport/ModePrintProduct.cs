namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    /// <summary>
    /// Chooses which products print, from All through movement and stock filters; All is the
    /// default.
    /// </summary>
    enum ModePrintProduct
    {
        All,
        OnlyWithMovements,
        OnlyWithStock,
        WithMovementsOrStock,
        OnlyEntrances,
        OnlyExits,
        IncomeAndStock
    }
}
