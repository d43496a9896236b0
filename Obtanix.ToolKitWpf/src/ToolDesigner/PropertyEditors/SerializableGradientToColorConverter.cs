/*
 * One-way converter that extracts one color of a serializable gradient as a WPF Color. The
 * converter parameter picks the color by its string, "PrimaryColor" or "SecondaryColor", and the
 * stored alpha, red, green and blue channels are copied across. Other values or parameters give
 * null.
 */
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class SerializableGradientToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is SerializableGradient)
            {
                // The parameter must be non-null whenever the value is a gradient, since ToString
                // is called on it.
                if (parameter.ToString() == "PrimaryColor")
                {
                    SerializableColor colorRepresentation = ((SerializableGradient)value).PrimaryColor;
                    return Color.FromArgb(colorRepresentation.A, colorRepresentation.R, colorRepresentation.G, colorRepresentation.B);
                }
                else if (parameter.ToString() == "SecondaryColor")
                {
                    SerializableColor colorRepresentation = ((SerializableGradient)value).SecondaryColor;
                    return Color.FromArgb(colorRepresentation.A, colorRepresentation.R, colorRepresentation.G, colorRepresentation.B);
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion back to a gradient is not supported, so this always throws.
            throw new System.ArgumentException("Unsupported brush", "value");
        }
    }
}
