/*
 * Chooses simple or complex subtotals in Excel formulas; the simple one is the default.
 */
namespace Tablero_Comercial.Entities.Domain
{
    enum ActionModeFormulaExcel
    {
        FormulaWithSimpleSubtotal,
        FormulaWithComplexSubtotal
    }
}
