/*
 * A WPF binding converter between an int source and the text of a numeric text box.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Tablero_Comercial.Domain.Converters
{

    internal class ConverterIntStringForNumericTextBox : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-int values, including null, show as an empty box.
            var numText = "";
            if (value is int)
            {
                numText = value.ToString();
            }
            return numText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string textToParse && int.TryParse(textToParse, out int numeroModificado))
            {
                    return numeroModificado;
            }
            // A non-string value, or text that is not a valid integer, writes 0 back to the
            // source.
            return 0;
        }
    }
}
