/*
 * Maps a label text direction to a rotation angle in degrees and back. VERTICAL_BOTTOM maps to
 * 270, VERTICAL_TOP to 90 and HORIZONTAL_INVERTED to 180. Every other direction maps to 0, and
 * every other angle maps to HORIZONTAL, so these four cases round-trip.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    public class TextDirectionToAngleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ToolLabelDescriptor.TextDir)
            {
                // The default case covers HORIZONTAL and any unnamed enum value.
                switch ((ToolLabelDescriptor.TextDir)value)
                {
                    case ToolLabelDescriptor.TextDir.VERTICAL_BOTTOM:
                        return 270d;
                    case ToolLabelDescriptor.TextDir.VERTICAL_TOP:
                        return 90d;
                    case ToolLabelDescriptor.TextDir.HORIZONTAL_INVERTED:
                        return 180d;
                    default:
                        return 0d;
                }
            }

            // Null or a value of another type also yields 0 degrees.
            return 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double is recognised, and it is matched by exact equality. So 270.5,
            // -90 or a boxed int 90 all come back as HORIZONTAL.
            if (value is double angle)
            {
                if (angle == 270d)
                {
                    return ToolLabelDescriptor.TextDir.VERTICAL_BOTTOM;
                }

                if (angle == 90d)
                {
                    return ToolLabelDescriptor.TextDir.VERTICAL_TOP;
                }

                if (angle == 180d)
                {
                    return ToolLabelDescriptor.TextDir.HORIZONTAL_INVERTED;
                }

                return ToolLabelDescriptor.TextDir.HORIZONTAL;
            }

            return ToolLabelDescriptor.TextDir.HORIZONTAL;
        }
    }
}
