using System;
using System.Globalization;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// The opposite of a flag, both ways: e.g. a panel enabled while its view model is not read only.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }
}
