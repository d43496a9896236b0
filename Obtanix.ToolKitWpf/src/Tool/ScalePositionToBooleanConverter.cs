/*
 * Binds a plot's scale position to a boolean. Any position except None reads as true, and true
 * always converts back to Left, so a Right position that is switched off and on returns as Left.
 */
using Obtanix.ToolKit.Tool;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Tool
{
    public class ScalePositionToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((Plot.VerticalAxisPosition)value == Plot.VerticalAxisPosition.None);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool)value) ? Plot.VerticalAxisPosition.Left : Plot.VerticalAxisPosition.None;
        }
    }
}
