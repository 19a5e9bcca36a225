/*
 * Formats numeric binding values for display, with the format chosen by the converter parameter.
 * "Units" uses number format, while "Cost" and "Price" use currency format; all three take their
 * decimal counts from RuntimeEnvironment. Any other string parameter is used directly as the
 * format. ConvertBack parses the edited text back to a double.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Tablero_Comercial.Domain.Converters
{
    class DecimalFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string numDecimals = "";

            if (parameter != null && parameter is string)
            {
                numDecimals = (string)parameter;
            }
            // 2 is the fallback when the configured count is negative. For example, "Cost" with
            // CostDecimals 3 gives "C3", and with -1 gives "C2".
            int numDecimal = 2;
            switch (numDecimals)
            {
                case "Units":
                    numDecimal = RuntimeEnvironment.UnitsDecimals >= 0
                        ? RuntimeEnvironment.UnitsDecimals : numDecimal;
                    numDecimals = $"N{numDecimal}";
                    break;
                case "Cost":
                    numDecimal = RuntimeEnvironment.CostDecimals >= 0
                        ? RuntimeEnvironment.CostDecimals : numDecimal;
                    numDecimals = $"C{numDecimal}";
                    break;
                case "Price":
                    numDecimal = RuntimeEnvironment.PriceDecimals >= 0
                        ? RuntimeEnvironment.PriceDecimals : numDecimal;
                    numDecimals = $"C{numDecimal}";
                    break;
                // An unrecognised parameter keeps its own text, so "P1" acts as a .NET format
                // string. With no parameter the format is empty and the type's default format
                // applies.
                default:
                    break;
            }

            if (value is decimal)
            {
                decimal decimalValue = (decimal)value;
                return decimalValue.ToString($"{numDecimals}", culture);
            }
            else if (value is double)
            {
                double doubleValue = (double)value;
                return doubleValue.ToString($"{numDecimals}", culture);
            }
            else if (value is int)
            {
                int valor = (int)value;
                // The whitespace test also covers the empty case. An empty or blank format falls
                // back to ToString without the binding culture.
                if (!string.IsNullOrEmpty(numDecimals) && !string.IsNullOrWhiteSpace(numDecimals))
                {
                    return valor.ToString(numDecimals, culture);
                }
                else
                {
                    return valor.ToString();
                }
            }
            else
            {
                // Reached for null and for other types. On null, value.ToString() throws
                // NullReferenceException, which is caught here to show empty text.
                try
                {
                    return value.ToString();
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parses with the binding culture, accepting currency symbols; unparseable text is returned as is.
            if (double.TryParse(value.ToString(), NumberStyles.Any, culture, out double valueDouble))
            {
                return valueDouble;
            }
            return value;
        }
    }
}
