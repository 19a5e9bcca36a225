/*
 * Two-value layout direction, with Vertical first, so default(Orientation) is Vertical.
 */
namespace Tablero_Comercial.Domain.Enums
{
    enum Orientation
    {
        Vertical,
        Horizontal
    }
}
