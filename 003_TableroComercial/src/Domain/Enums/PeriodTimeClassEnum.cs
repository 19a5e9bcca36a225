/*
 * Empty class with no fields, properties or methods.
 */
namespace  Tablero_Comercial.Domain.Enums
{
    class PeriodTimeClassEnum
    {
    }
}
