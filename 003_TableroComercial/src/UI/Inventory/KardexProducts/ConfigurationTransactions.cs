namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    /// <summary>
    /// Options of the queries of the warehouse kardex.
    /// </summary>
    internal static class ConfigurationTransactions
    {
        /// <summary>
        /// Passed to the XML query of the warehouse kardex as its IsLogicalTruco option; off
        /// unless a caller turns it on.
        /// </summary>
        public static bool IsLogicalTrucoNode { get; set; }
    }
}
