/*
 * Lists report generation modes; the first member, summarized, is lowercase and is the default
 * value.
 */
namespace Tablero_Comercial.Domain.ViewModelsBase
{
    enum ModeReportGeneration
    {
        summarized,
        Detailed,
        DCAP,
        DocumentsProductShipment,
        AgentProducts,
        ADP,
        CustomerProducts,
        CDP,
        DocumentsConcept,
        ProductsOfAgent,
        ProductsOfCustomer,
    }
}
