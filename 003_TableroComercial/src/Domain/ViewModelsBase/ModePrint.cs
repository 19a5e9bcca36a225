namespace Tablero_Comercial.Domain.ViewModelsBase
{
    /// <summary>
    /// Whether an inventory row is judged on its own or as part of the product total.
    /// </summary>
    enum ModePrint
    {
        Individually,
        Total
    }
}
