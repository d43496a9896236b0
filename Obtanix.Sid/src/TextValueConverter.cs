using System;
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.Sid
{
    /// <summary>
    /// Lets a property grid edit a <see cref="TextValue"/> as its text; empty text is no value.
    /// </summary>
    public class TextValueConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            => value is string text ? (string.IsNullOrEmpty(text) ? null : new TextValue(text)) : base.ConvertFrom(context, culture, value);
    }
}
