namespace Tablero_Comercial.UI.Dialogs.SelectExport
{
    /// <summary>
    /// Export layouts offered through DialogSelectExportView; the caller stores the chosen layout
    /// as the Export's Id and reads it back after the dialog closes.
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
