/*
 * Converts a SerializableColor from the source into a WPF Color for display and turns a picked WPF
 * Color back into a SerializableColor. On the way back, a system-colour selector passed as the
 * converter parameter takes priority over the picked value.
 */
using System;
using System.Windows.Data;
using SciChart.Charting3D.Extensions;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKitWpf.Controls
{
    [ValueConversion(typeof(System.Windows.Media.Color), typeof(SerializableColor))]
    public class ColorToSerializableColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                SerializableColor serializableColor = value as SerializableColor;
                if (serializableColor != null)
                {
                    return System.Windows.Media.Color.FromArgb(serializableColor.A, serializableColor.R,
                        serializableColor.G, serializableColor.B);
                }
            }
            // Null input, and any value that is not a SerializableColor, produce null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var colorSelector = parameter as ISystemColorSelector;
            if (colorSelector != null)
            {
                if (colorSelector.IsSystemColorSelected)
                {
                    // When the selector reports a system colour, the picked value is ignored and
                    // the selector's own SystemColor is returned.
                    return colorSelector.SystemColor;
                }
            }

            if (value != null)
            {
                // ToArgb comes from the imported SciChart extensions and packs the channels into
                // one integer that SerializableColor is built from.
                return new SerializableColor(((System.Windows.Media.Color)value).ToArgb());
            }

            return value;
        }
    }
}
