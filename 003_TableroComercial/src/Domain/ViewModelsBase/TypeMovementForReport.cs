namespace Tablero_Comercial.Domain.ViewModelsBase
{
    /// <summary>
    /// Kind of row of the inventory query (its TypeMovement column): the product summary, the lot
    /// rows of assemblies and disassemblies, and the characteristic rows.
    /// </summary>
    enum TypeMovementForReport
    {
        INVENTORY = 1,
        ASSEMBLE = 2,
        DECOMPOSE = 3,
        CHANGE = 4
    }
}
