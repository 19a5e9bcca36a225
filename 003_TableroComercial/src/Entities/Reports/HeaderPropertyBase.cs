namespace Tablero_Comercial.Entities.Reports
{
    /// <summary>
    /// One column of a report worksheet. The layout classes of Reports.Auxiliars describe a sheet
    /// as one property of this type per column, in column order, and AliasName is the name of
    /// that property, so code can find a column with nameof.
    /// </summary>
    internal class HeaderPropertyBase
    {
        public string AliasName { get; set; }
    }
}
