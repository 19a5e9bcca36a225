namespace Tablero_Comercial.UI.Documents.CollectionStatus
{
    /// <summary>
    /// Exports offered for the collection-status documents; the Id of each Export in the export
    /// dialog is one of these modes.
    /// </summary>
    internal static class SelectExport
    {
        internal enum ModeExport
        {
            Detailed = 1,
            GroupedByCustomer = 2
        }
    }
}
