using System;
using System.Globalization;
using System.Windows.Data;
using Obtanix.ToolKit.Fonts;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// A descriptor's font size as the size, in device-independent pixels, WPF draws text in; no
    /// size leaves the control's own.
    /// </summary>
    public class SerializableFontSizeToPixelsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fontSize = value as SerializableFontSize;
            return fontSize == null || fontSize.AsPixels <= 0 ? Binding.DoNothing : (object)(double)fontSize.AsPixels;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
