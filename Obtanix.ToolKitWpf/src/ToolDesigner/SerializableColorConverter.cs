using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// Defines how to convert to and from a <see cref="SerializableColor"/> object.
    /// </summary>
    public class SerializableColorConverter : TypeConverter
    {
        /// <summary>
        /// Determines whether this TypeConverter can convert from a given type.
        /// </summary>
        /// <param name="context">The ITypeDescriptorContext of the conversion invocation.</param>
        /// <param name="sourceType">The Type you wish to convert from.</param>
        /// <returns>True if the TypeConverter can convert from the source type; otherwise false.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Performs the actual type conversion from a given source object to a SerializableColor
        /// </summary>
        /// <param name="context">The ITypeDescriptorContext of the conversion invocation.</param>
        /// <param name="culture">The CultureInfo of the conversion invocation.</param>
        /// <param name="value">The object to be converted.</param>
        /// <returns>The converted object.</returns>
        /// <exception cref="InvalidCastException">Thrown if the converter cannot convert the argument.</exception>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                TypeConverter intConverter = TypeDescriptor.GetConverter(typeof(int));

                // Leading and trailing spaces are ignored, so " #FF0000 " parses the same as
                // "#FF0000".
                string valueString = (value as string).Trim();
                // Empty or all-blank text falls through to the base converter, which throws rather
                // than returning a default colour.
                if (valueString.Length == 0)
                {
                    return base.ConvertFrom(context, culture, value);
                }
                else if (Regex.IsMatch(valueString, "^[a-zA-Z]"))
                {
                    // Convert from Named Color
                    var color = System.Drawing.Color.FromName(valueString);
                    if (!color.IsKnownColor)
                    {
                        return base.ConvertFrom(context, culture, value);
                    }
                    return new SerializableColor(color.A, color.R, color.G, color.B);
                }
                else if (valueString.Length == 7 && valueString[0] == '#'
                    || valueString.Length == 8 && (valueString.StartsWith("0x") || valueString.StartsWith("0X"))
                    || valueString.Length == 8 && (valueString.StartsWith("&h") || valueString.StartsWith("&H")))
                {
                    // Convert to Serializable Color
                    return new SerializableColor((uint)(int)intConverter.ConvertFromString(context, culture, valueString) | 0xFF000000);
                }
                else if (valueString.Length == 9 && valueString[0] == '#'
                    || valueString.Length == 10 && (valueString.StartsWith("0x") || valueString.StartsWith("0X"))
                    || valueString.Length == 10 && (valueString.StartsWith("&h") || valueString.StartsWith("&H")))
                {
                    // Convert to SerializableColor
                    return new SerializableColor((uint)(int)intConverter.ConvertFromString(context, culture, valueString));
                }

            }
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Performs the actual type conversion from a given SerializableColor to a specified destinationType.
        /// </summary>
        /// <param name="context">The ITypeDescriptorContext of the conversion invocation.</param>
        /// <param name="culture">The CultureInfo of the conversion invocation.</param>
        /// <param name="value">The object to be converted.</param>
        /// <param name="destinationType">The Type you wish to convert to.</param>
        /// <returns>The converted object.</returns>
        /// <exception cref="InvalidCastException">Thrown if the converter cannot convert the argument.</exception>
        /// <exception cref="ArgumentNullException">Thrown if the destinationType is null.</exception>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }
            if (destinationType == typeof(string))
            {
                // The string form is whatever SerializableColor.ToString produces, so ConvertFrom
                // can read it back only if that output matches one of the accepted forms.
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
