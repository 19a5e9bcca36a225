/*
 * Lists three entity kinds, customer, agent and product, with Customer as the default.
 */
namespace Tablero_Comercial.Domain.Enums
{
    enum DataAbstractionEntity
    {
        Customer,
        Agent,
        Product
    }
}
