/*
 * Turns a System.Drawing.Bitmap into a WPF BitmapImage for image bindings by writing it to an
 * in-memory PNG and decoding that back. Any other input gives null, and converting back is not
 * supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.IO;
using System.Drawing;

namespace Tablero_Comercial.Domain.Converters
{
    /// <summary>
    /// Convertidor Drawing.Bitmap a Controles
    /// </summary>
    public class BitmapToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is System.Drawing.Bitmap bitmap)
            {
                using (var memory = new MemoryStream())
                {
                    bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                    // Save leaves the stream at its end, so it is rewound for the decoder to read
                    // from the first byte.
                    memory.Position = 0;

                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = memory;
                    // OnLoad decodes the whole image during EndInit, so the returned image still
                    // works after the using block disposes the stream.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // The decode size equals the source size, so the image is not scaled.
                    bitmapImage.DecodePixelWidth = bitmap.Width;
                    bitmapImage.DecodePixelHeight = bitmap.Height;
                    bitmapImage.EndInit();

                    return bitmapImage;
                }
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
