using System;
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Lets a property grid edit a <see cref="RangeLimitDescriptor"/> as text: a number is a
    /// constant limit, other text names the parameter whose value is the limit, and empty text is
    /// no limit. The limit being replaced keeps its inclusiveness.
    /// </summary>
    public class RangeLimitDescriptorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string text)) return base.ConvertFrom(context, culture, value);
            if (string.IsNullOrEmpty(text)) return null;
            bool inclusive = (context?.PropertyDescriptor?.GetValue(context.Instance) as RangeLimitDescriptor)?.Inclusive ?? true;
            var constant = new TextValue(text);
            return constant.IsNumeric ? new RangeLimitDescriptor(inclusive, constant) : new RangeLimitDescriptor(inclusive, null, new ParameterName(text));
        }
    }
}
