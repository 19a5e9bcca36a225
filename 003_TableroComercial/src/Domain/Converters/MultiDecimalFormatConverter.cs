/*
 * A multi-binding converter where values[0] is the number and values[1] selects its format. A
 * decimal uses values[1] as a format string. A double maps "Units", "Cost" and "Price" to
 * RuntimeEnvironment decimal counts. An int uses values[1] as its format, and other values are
 * returned unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Tablero_Comercial.Domain.Converters
{
    public class MultiDecimalFormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is decimal)
            {
                decimal convertedValue = (decimal)values[0];
                // If values[1] is not a string, a decimal fails the double and int checks and is
                // returned unformatted at the end.
                if (values[1] is string formatString)
                {
                    return convertedValue.ToString(formatString, culture);
                }
            }
            if (values[0] is double)
            {
                double convertedValue = (double)values[0];
                int numDecimals = 2;
                string param = values[1] as string;
                switch (param)
                {
                    // "Units" returns number format. "Cost", "Price" and any other parameter fall
                    // through to currency, so an unknown parameter yields "C2".
                    case "Units":
                        numDecimals = RuntimeEnvironment.UnitsDecimals;
                        return convertedValue
                            .ToString($"N{numDecimals}", culture);
                    case "Cost":
                        numDecimals = RuntimeEnvironment.CostDecimals;
                        break;
                    case "Price":
                        numDecimals = RuntimeEnvironment.PriceDecimals;
                        break;
                    default:
                        break;
                }
                return convertedValue.ToString($"C{numDecimals}", culture);
            }
            if (values[0] is int)
            {
                int valor = (int)values[0];
                string param = values[1] as string;
                // An empty or blank format gives the plain ToString without the binding culture.
                if (!string.IsNullOrEmpty(param) && !string.IsNullOrWhiteSpace(param))
                {
                    return valor.ToString(param, culture);
                }
                else
                {
                    return valor.ToString();
                }
            }

            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // This overload parses with the current culture, not the binding culture. The second
            // element writes "" back to the format source.
            if (double.TryParse(value.ToString(), out double valueDouble))
            {
                return new object[] {valueDouble, "" };
            }
            else
            {
                return new object[] { value, "" };
            }
        }

    }
}
