using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Converters
{
    /// <summary>
    /// Shows a value of a range as the percentage of the range it stands at: with a range of 0 to
    /// 20, 5 is "25%"; and reads such a percentage back as a value of the range.
    /// </summary>
    public class ProportionToPercentConverter : IValueConverter
    {
        private readonly double _minimum;
        private readonly double _maximum;

        public ProportionToPercentConverter(RangeAttribute range)
        {
            _minimum = System.Convert.ToDouble(range.Minimum, CultureInfo.InvariantCulture);
            _maximum = System.Convert.ToDouble(range.Maximum, CultureInfo.InvariantCulture);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double proportion = (System.Convert.ToDouble(value, culture) - _minimum) / (_maximum - _minimum);
            return proportion.ToString("P0", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = (value as string ?? string.Empty).Trim().TrimEnd('%').Trim();
            double percent = double.Parse(text, NumberStyles.Float, culture);
            return _minimum + percent / 100.0 * (_maximum - _minimum);
        }
    }
}
