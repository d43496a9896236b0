/*
 * Shows a WPF Color as text and parses text back into a colour. Convert prefers a colour name from
 * System.Drawing's ColorConverter but keeps the hex form when the name is only the hex digits,
 * while ConvertBack uses WPF's own colour parser.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Controls
{
    [ValueConversion(typeof(System.Windows.Media.Color), typeof(string))]
    public class ColorToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                ColorConverter converter = new ColorConverter();
                string mediaColorString = value.ToString();
                // Color here is System.Drawing.Color because of the using directive. The WPF
                // colour's "#AARRGGBB" text is parsed by the System.Drawing converter to get its
                // Name.
                string colorName = ((Color)(converter.ConvertFromString(value.ToString()))).Name;

                // The leading '#' is dropped before comparing. For "#FF112233", if Name is
                // "ff112233" the upper-cased name matches and the hex text "#FF112233" is
                // returned. A real name such as "Red" would not match and is returned instead.
                if (mediaColorString.Substring(1, mediaColorString.Length - 1) == colorName.ToUpper())
                    return mediaColorString;

                return colorName;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Accepts the forms the WPF parser knows, such as names or hex strings.
                return System.Windows.Media.ColorConverter.ConvertFromString(value.ToString());
            }
            catch
            {
                // Any parse failure returns a default-constructed Color instead of throwing. A
                // null value ends up here too, because value.ToString() throws.
                return new Color();
            }
        }
    }
}
