/*
 * Pairs a ModePrintProduct value with a description text for it.
 */

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    class ProductPrint
    {
        public ModePrintProduct ModePrintProduct { get; set; }
        public string Description { get; set; }
    }
}
