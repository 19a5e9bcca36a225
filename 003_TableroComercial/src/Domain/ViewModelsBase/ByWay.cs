/*
 * Lists seven ways a report can be organised; the default value is Document.
 */
namespace Tablero_Comercial.Domain.ViewModelsBase
{
    enum ByWay
    {
        Document,
        Agent,
        Product,
        Customer,
        CustomerAnnual,
        CustomerProducts,
        ProductsOfAgent,
    }
}
