using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace Obtanix.ToolKitWpf.Tool {

    #region Custom type converter

    /// <summary>
    /// Custom type converter for proportion to percent conversion.
    /// </summary>
    public class PortionControlTypeConverter :
        TypeConverter {

        #region Type converter overrides

        /// <summary>
        /// Neither direction is reported as supported. ConvertTo still converts when it is called
        /// directly.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            return false;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            return false;
        }

        /// <summary>
        /// Converts only a double to a string, and only for a property that carries a
        /// RangeAttribute. All other cases go to the base conversion.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
            // Get the provided RangeAttribute from the System.ComponentModel.DataAnnotations namespace. This will define
            // the range of values between which we will convert.
            RangeAttribute range = (RangeAttribute)context.PropertyDescriptor.Attributes[typeof( RangeAttribute )];

            // Perform the conversion.
            if (destinationType == typeof( string ) && value is Double && range != null) {
                // If the percent converter throws, the result falls back to the default string
                // conversion instead of failing.
                try {
                    var converter = new Obtanix.ToolKitWpf.Converters.ProportionToPercentConverter( range );
                    return converter.Convert( value, destinationType, null, culture );
                } catch {
                    return base.ConvertTo( context, culture, value, destinationType );
                }
            } else {
                return base.ConvertTo( context, culture, value, destinationType );
            }
        }

        #endregion
    }

    #endregion // Custom type converter
}
