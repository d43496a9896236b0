using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.ToolKit.Fonts;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// Defines how to convert to and from a <see cref="SerializableFontSize"/> object.
    /// </summary>
    public class SerializableFontSizeConverter : TypeConverter
    {
        /// <summary>
        /// Determines whether this TypeConverter can convert from a given type.
        /// </summary>
        /// <param name="context">The ITypeDescriptorContext of the conversion invocation.</param>
        /// <param name="sourceType">The Type you wish to convert from.</param>
        /// <returns>True if the TypeConverter can convert from the source type; otherwise false.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if(sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Performs the actual type conversion from a given source object to a SerializableFontSize
        /// </summary>
        /// <param name="context">The ITypeDescriptorContext of the conversion invocation.</param>
        /// <param name="culture">The CultureInfo of the conversion invocation.</param>
        /// <param name="value">The object to be converted.</param>
        /// <returns>The converted object.</returns>
        /// <exception cref="InvalidCastException">Thrown if the converter cannot convert the argument.</exception>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if(value is string)
            {
                // Leading and trailing spaces are ignored.
                string valueString = (value as string).Trim();

                // An empty or all-blank size is rejected outright instead of being passed to the
                // base converter.
                if(valueString.Length == 0)
                {
                    throw new ArgumentOutOfRangeException("Font Size", "Value cannot be empty");
                }

                // Parsing uses the current thread culture, not the culture argument, so "10,5" or
                // "10.5" is read according to the system settings. Units are not accepted: "12pt"
                // fails to parse and falls through to the base converter, which throws.
                if(Double.TryParse(valueString, out double doubleValue))
                {
                    // A plain number is always taken as points. For example, "12" becomes 12 pt.
                    return new SerializableFontSize(doubleValue, SerializableFontSize.Units.Points);
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Performs the actual type conversion from a given SerializableFontSize to a specified destinationType.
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
            // A null value is handed to the base converter instead of calling ToString on it.
            if (value != null && destinationType == typeof(string))
            {
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
