using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKitWpf.Converters
{
    /// <summary>
    /// A tool image as WPF shows it: a raster image is decoded from its data. A vector (SVG)
    /// image has no WPF decoder here and gives no picture.
    /// </summary>
    public class SerializableImageToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var image = value as ISerializableImage;
            if (image?.Data == null || image.Data.Length == 0 || image.ImageType != ImageType.Raster)
            {
                return null;
            }
            var bitmap = new BitmapImage();
            using (var stream = new MemoryStream(image.Data))
            {
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
            }
            bitmap.Freeze();
            return bitmap;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
