/*
 * Selects provider or customer records through the explicit ushort values 1 and 3.
 */
namespace Tablero_Comercial.Data.Repositories
{
    public enum TypeCustomerProvider : ushort
    {
        Provider = 1, // 0x 0001
        Custumer = 3, // 0x 0003
    }
}
