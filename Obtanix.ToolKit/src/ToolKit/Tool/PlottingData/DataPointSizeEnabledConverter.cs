/*
 * WPF multi-binding converter that decides whether the data-point-size control is enabled. It
 * enables the control when exactly one series is shown, or when more than one is shown and the
 * size flag is set.
 */
namespace Obtanix.ToolKit.Tool.PlottingData
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class DataPointSizeEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Expects values[0] to be the bool flag and values[1] to be the int series count.
                // For example, (false, 1) gives true, (false, 3) gives false, (true, 3) gives
                // true, and any count of 0 or less gives false.
                var dataPointSizeKey = (bool)values[0];
                var allSeriesStats = (int)values[1];

                if (allSeriesStats == 1)
                {
                    return true;
                }
                else if (allSeriesStats > 1 && dataPointSizeKey)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                // A wrong type, a null or a too-short values array gives null instead of throwing,
                // so the binding gets no usable value.
                return null;
            }
        }

        /// <summary>
        /// Conversion back is not supported, and it always returns null.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
