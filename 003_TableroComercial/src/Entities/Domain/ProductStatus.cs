/*
 * Filters products as active, inactive or all, with Active as the default.
 */
namespace Tablero_Comercial.Entities.Domain
{
    public enum ProductStatus
    {
        Active,
        Inactive,
        All
    }
}
