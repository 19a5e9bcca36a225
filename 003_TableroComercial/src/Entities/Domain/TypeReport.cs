/*
 * Enumerates the report kinds: utility, profit, document, buy and sell, and ABC variants. The
 * members have no explicit values, so each number follows declaration order: inserting a member
 * shifts every later one, and ProductABC is 15.
 */
namespace Tablero_Comercial.Entities.Domain
{
    public enum TypeReport
    {
        DocumentUtility,
        DocumentUtilityDate,
        ProductProfit,
        ProfitAgent,
        ProfitCustumer,
        ProfitCustumerAnnual,
        DocumentAgent,
        ProductAgent,
        DocumentProduct,
        DocumentProductAgent,
        DocumentProductCustumer,
        DocumentCustomer,
        ProductCustomer,
        DocumentBuy,
        DocumentSell,
        ProductABC,
        CustomerABC,
        AgentABC
    }
}
