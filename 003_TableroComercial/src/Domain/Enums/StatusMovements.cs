namespace Tablero_Comercial.Domain.Enums
{
    /// <summary>
    /// Package rows of the inventory query; they share the TypeMovement column with
    /// TypeMovementForReport, so their values follow it.
    /// </summary>
    enum StatusMovements
    {
        OutputPackage = 5,
        EntryPackage = 6
    }
}
