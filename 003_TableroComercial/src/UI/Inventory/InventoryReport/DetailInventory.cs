namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    /// <summary>
    /// Detail of the print of a product: its movements only, or also the entries of its
    /// warehouses that no printed movement refers to (Search).
    /// </summary>
    enum DetailInventory
    {
        General,
        Search
    }
}
