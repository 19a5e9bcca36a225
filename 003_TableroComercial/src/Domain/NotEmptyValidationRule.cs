/*
 * Rejects a value that is null, empty or only whitespace once converted with ToString, returning
 * the message 'El campo es requerido.'; anything else is valid.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Tablero_Comercial.Domain
{
    internal class NotEmptyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return !string.IsNullOrWhiteSpace((value ?? "").ToString())
                ? ValidationResult.ValidResult
                : new ValidationResult(false, "El campo es requerido.");
        }
    }
}
