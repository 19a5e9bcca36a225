/*
 * Shows amounts as imports or as units; the default is Imports.
 */
namespace Tablero_Comercial.Domain.Enums
{
    enum RepresentationAmounts
    {
        Imports,
        Units
    }
}
