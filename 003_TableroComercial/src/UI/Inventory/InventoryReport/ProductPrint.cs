/*
 * Pairs a ModePrintProduct value with a description text for it.
 */
using Tablero_Comercial.Domain.Constants;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    class ProductPrint
    {
        public ModePrintProduct ModePrintProduct { get; set; }
        public string Description { get; set; }
    }
}
