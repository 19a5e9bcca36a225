/*
 * Graph orientation; unlike Orientation, Horizontal comes first here and is the default.
 */
namespace Tablero_Comercial.Entities.Domain
{
    public enum OrientationGraph
    {
        Horizontal,
        Vertical,
    }
}
