/*
 * Type converter shared by the function descriptor classes for display in a property grid. A
 * descriptor is shown by its escaped name and can be expanded into its properties, while
 * conversion from other types is left entirely to ExpandableObjectConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.Sid;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
    public class FunctionDescriptorConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Type destinationType)
        {
            // Reports IFunctionDescriptor as a supported destination; the base class decides every
            // other destination.
            if (destinationType == typeof(IFunctionDescriptor))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destinationType)
        {
            // Only string output for an IFunctionDescriptor value is handled here, and the is test
            // also rejects null; everything else falls through to the base class.
            if (destinationType == typeof(string) &&
                value != null && value is IFunctionDescriptor)
            {
                return ((IFunctionDescriptor)value).Name.EscapedName;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Type sourceType)
        {
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            return base.ConvertFrom(context, culture, value);
        }

    }
}
