using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// A descriptor's colour as the brush a control paints with; no colour leaves the control's own.
    /// </summary>
    public class SerializableColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = value as SerializableColor;
            if (color == null)
            {
                return Binding.DoNothing;
            }
            var brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
