using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Shows an element while the bound flag is false (e.g. the editor of a value that is not read
    /// only) and collapses it while the flag is true.
    /// </summary>
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility != Visibility.Visible;
        }
    }
}
