/*
 * Pairs a ModeCostProduct value with the text that describes it.
 */
namespace Tablero_Comercial.UI.Inventory.IntentoryByWarehouse
{
    internal class ProductCost
    {
        public ModeCostProduct ModeCostProduct { get; set; }
        public string Description { get; set; }
    }
}
