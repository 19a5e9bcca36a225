namespace Tablero_Comercial.Domain.ViewModelsBase
{
    /// <summary>
    /// Kind of row of the inventory query (its TypeMovement column, numbered as ReportProducts
    /// does): the product summary (1), the lot rows (2, layers; 4, series) and the characteristic
    /// rows (3).
    /// </summary>
    enum TypeMovementForReport
    {
        INVENTORY = 1,
        ASSEMBLE = 2,
        CHANGE = 3,
        DECOMPOSE = 4
    }
}
