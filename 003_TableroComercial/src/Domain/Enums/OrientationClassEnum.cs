/*
 * Two empty classes with no members and no behaviour.
 */
namespace Tablero_Comercial.Domain.Enums
{
    class OrientationClassEnum
    {
    }

    class RepresentationAmountsClassEnum
    {
    }
}
