namespace Tablero_Comercial.Domain.Enums
{
    /// <summary>
    /// Representations offered by the product profit chart; the value is the ID of its combo
    /// entry, and the chart builds its sales entry with ID 2.
    /// </summary>
    enum ModeOfRepresentation
    {
        Ventas = 2,
        Costo,
        Utilidad
    }
}
