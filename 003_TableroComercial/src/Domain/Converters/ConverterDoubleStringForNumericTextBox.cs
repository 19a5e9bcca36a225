/*
 * Binds a double to a text box and keeps text the user is still typing, which formatting the
 * parsed number would otherwise lose. ConvertBack records that text and the next Convert hands it
 * back once.
 */
using System;
using System.Windows.Data;

namespace Tablero_Comercial.Domain.Converters
{
    class ConverterDoubleStringForNumericTextBox : IValueConverter
    {
        /// <summary>
        /// Set by ConvertBack and cleared by the next Convert, so the typed text is returned
        /// exactly once.
        /// </summary>
        bool _islastEntryPoint = false;

        private string _valueRepresentative = "";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = "";

            if (value is double rcValue)
            {
                result = double.IsNaN(rcValue) ? "" : rcValue.ToString();
            }

            if (_islastEntryPoint)
            {
                _islastEntryPoint = false;

                var rcLast = _valueRepresentative;

                _valueRepresentative = "";

                return rcLast;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (value is string rcValue && double.TryParse(rcValue, out var parseResult))
            {

                // Example: "12." parses to 12, which would show as "12" and drop the point, and
                // "1.50" would show as "1.5"; both are kept as typed.
                _islastEntryPoint = rcValue.EndsWith(".") || (rcValue.Contains(".") && rcValue.EndsWith("0"));

                if (_islastEntryPoint)
                {
                    _valueRepresentative = rcValue;
                }

                return parseResult;
            }

            return double.NaN;
        }
    }
}
