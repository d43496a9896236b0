/*
 * Converts a trend plot limit between uint and text. uint.MaxValue is shown as the word
 * "Unlimited", and that word can also be typed.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Shows the trend plot limit as a number, and the largest number as "Unlimited" (which may
    /// also be typed).
    /// </summary>
    public class TrendPlotLimitTypeConverter : UInt32Converter
    {
        public const string Unlimited = "Unlimited";

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Trims the text and ignores case, so " unlimited " gives uint.MaxValue. Any other
            // text goes to UInt32Converter, where "4294967295" gives the same value.
            if (value is string text && string.Equals(text.Trim(), Unlimited, StringComparison.OrdinalIgnoreCase))
            {
                return uint.MaxValue;
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only the exact maximum maps to the word. For example, 4294967294 is still shown as a
            // number.
            if (destinationType == typeof(string) && value is uint limit && limit == uint.MaxValue)
            {
                return Unlimited;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
