/*
 * Names the three values an ABC analysis ranks by: net, units and utility.
 */
namespace Tablero_Comercial.Domain.Enums
{
    enum ABCPropertyValue
    {
        Net,
        Units,
        Utility
    }
}
