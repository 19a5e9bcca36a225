namespace Tablero_Comercial.Domain.Enums
{
    /// <summary>
    /// Representations offered by the profit per agent chart; the value is the ID of its combo
    /// entry.
    /// </summary>
    enum ProfitPerAgentGraphRepresentation
    {
        General,
        ByCost,
        DownwardsByUtility
    }
}
