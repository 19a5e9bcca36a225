namespace Tablero_Comercial.UI.Utility.ProductProfit.Dgv
{
    /// <summary>
    /// Binding paths (SortMemberPath) of the product grid columns that the view sizes or hides by
    /// permission.
    /// </summary>
    internal static class View
    {
        #region Columns
        public const string Name = nameof(Name);
        public const string AmountCost = nameof(AmountCost);
        public const string Utility = nameof(Utility);
        public const string Margin = nameof(Margin);
        #endregion
    }
}
