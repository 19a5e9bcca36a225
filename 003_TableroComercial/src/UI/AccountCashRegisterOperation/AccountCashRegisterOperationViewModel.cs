namespace Tablero_Comercial.UI.AccountCashRegisterOperation
{
    /// <summary>
    /// Formats of the cash amounts that the reports give their Excel columns.
    /// </summary>
    internal static class AccountCashRegisterOperationViewModel
    {
        /// <summary>
        /// Mexican peso currency format (locale 080A, es-MX), negatives in red between brackets.
        /// </summary>
        internal const string Currency_formatMXN = "[$$-80A]#,##0.00_);[Red]([$$-80A]#,##0.00)";
    }
}
