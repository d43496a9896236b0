/*
 * Converts column widths between integers and the strings shown in a property editor. The
 * auto-size sentinel EventStatusColumn.AutoSizeWidthValue (-2) appears as the word "Auto", and
 * typing "Auto" stores the sentinel again. Every other width passes through as a plain number.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.ToolKit.Tool
{
    public class ColumnWidthTypeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(int))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is int)
            {
                // Example: the sentinel -2 is shown as "Auto", while a width of 120 is shown as
                // "120".
                if ((int)value == EventStatusColumn.AutoSizeWidthValue)
                {
                    return "Auto";
                }

                return value.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var valueStr = (value as string);
            if (valueStr == null)
            {
                // Non-string input goes to the base converter, which throws NotSupportedException.
                return base.ConvertFrom(context, culture, value);
            }

            // The "Auto" match is ordinal and case-sensitive, so "auto" reaches int.Parse and
            // throws FormatException; numbers outside the int range throw OverflowException.
            return valueStr.Equals("Auto") ? EventStatusColumn.AutoSizeWidthValue : int.Parse(valueStr);
        }
    }
}
