namespace Tablero_Comercial.Domain.UseCases
{
    /// <summary>
    /// Grouping level for dated data.
    /// </summary>
    enum ModeCompress
    {
        Day, // by day
        Month, // by month
    }
}
