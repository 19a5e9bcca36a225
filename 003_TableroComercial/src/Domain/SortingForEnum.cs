namespace Tablero_Comercial.Domain
{
    /// <summary>
    /// Sort direction of a list built by ReporteroAvanzado.
    /// </summary>
    enum SortingForEnum
    {
        ASC,
        DESC
    }
}
