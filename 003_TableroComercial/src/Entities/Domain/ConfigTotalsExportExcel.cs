/*
 * Holds a totals flag and an integer formula mode with no range check.
 */
namespace Tablero_Comercial.Entities.Domain
{
    internal class ConfigTotalsExportExcel
    {
        public bool RequireTotals { get; set; }
        public int ActionModeFormula { get; set; }
    }
}
