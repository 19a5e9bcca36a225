namespace Tablero_Comercial.UI.Dashboard.SalesandTops
{
    /// <summary>
    /// Presents values as imports or as units, with Imports as the default.
    /// </summary>
    enum ModePresentation
    {
        Imports,
        Units
    }
}
