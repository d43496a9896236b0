/*
 * Yields true only when a bound bool is true and a bound Int32 count exceeds zero, in either
 * order; one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Ribbon
{
    public class EmptyListToFalseMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is bool) {
                return (bool)values[0] && values[1] is Int32 && ((Int32)values[1] > 0);
            }

            // Swapped order: {5, true} gives true, {0, true} gives false.
            return (bool)values[1] && values[0] is Int32 && ((Int32)values[0] > 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
