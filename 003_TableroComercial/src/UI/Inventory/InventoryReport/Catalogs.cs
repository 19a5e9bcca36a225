using System.Collections.Generic;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    /// <summary>
    /// Catalogs the compatibility check of the optional inventory columns reads.
    /// </summary>
    static class Catalogs
    {
        /// <summary>
        /// General catalogs of a company database; Series is its table Serie.
        /// </summary>
        public enum CatalogosGenerales
        {
            Series
        }

        /// <summary>
        /// An item of a catalog: its id and its code.
        /// </summary>
        public class Catalog
        {
            public int CatalogId { get; set; }
            public string CatalogCode { get; set; }
        }

        /// <summary>
        /// A catalog and its items.
        /// </summary>
        public class CatalogList
        {
            public List<Catalog> Items { get; } = new List<Catalog>();
        }
    }
}
