namespace Tablero_Comercial.Domain.Models.Const
{
    /// <summary>
    /// Binding paths (SortMemberPath) of the document grid columns that are hidden without sales
    /// utility access.
    /// </summary>
    internal static class DocMetadata
    {
        #region Columns
        public const string AmountCost = nameof(AmountCost);
        public const string Utility = nameof(Utility);
        public const string Margin = nameof(Margin);
        #endregion
    }
}
