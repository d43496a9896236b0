using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Converters
{
    /// <summary>
    /// Collapses an element while the bound flag is true (e.g. a status icon while the tool is
    /// designed) and shows it while the flag is false.
    /// </summary>
    public class BooleanTrueToVisibilityCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Collapsed;
        }
    }
}
