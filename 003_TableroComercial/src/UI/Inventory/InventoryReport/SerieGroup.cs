using System.Collections.Generic;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    /// <summary>
    /// A lot or serie block of a row of the inventory report: the kind of row it comes from
    /// (NotWhere, a TypeMovement of the inventory query) and its serial numbers.
    /// </summary>
    class SerieGroup
    {
        public int NotWhere { get; set; }
        public List<string> SerieList { get; set; } = new List<string>();
    }
}
