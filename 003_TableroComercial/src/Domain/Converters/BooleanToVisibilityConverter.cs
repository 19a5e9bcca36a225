/*
 * Maps a bound boolean to element visibility, one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Tablero_Comercial.Domain.Converters
{
    class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed true shows the element; false, null or any non-bool value collapses it
            // rather than hiding it.
            if (value is bool booleanValue && booleanValue)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
