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

    /// <summary>
    /// FilterReport.GroupDocument is not nullable, so the Value the sales report reads from it is
    /// the grouping itself.
    /// </summary>
    internal static class TypeGroupDocumentExtensions
    {
        extension(TypeGroupDocument typeGroupDocument)
        {
            public TypeGroupDocument Value => typeGroupDocument;
        }
    }
}
