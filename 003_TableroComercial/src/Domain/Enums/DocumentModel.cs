/*
 * Document models with explicit values 3 to 6, so int casts must use these numbers.
 */
namespace Tablero_Comercial.Domain.Enums
{
    public enum DocumentModel
    {
        Remision = 3,
        Factura = 4,
        DevolucionFactura = 5,
        DevolucionRemision = 6,

    }
}
