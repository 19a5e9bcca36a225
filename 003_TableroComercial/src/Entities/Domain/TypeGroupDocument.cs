namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// How documents are grouped in a report.
    /// </summary>
    public enum TypeGroupDocument
    {
        ByProduct,
        ByProvider,
        ByAgent,
        ByCustumer,
        NonAgrupedbyAlterFormTable
    }
}
