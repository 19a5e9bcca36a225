/*
 * Chooses how tops are calculated, by import, utility or margin; Import is the default.
 */
namespace Tablero_Comercial.UI.Dashboard.SalesandTops
{
    enum CalculateFormTop
    {
       Import,
       Utility,
       Margin
    }
}
