using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Shows the tool's image by its name ("(none)" without one); the image itself is chosen with
    /// the tool image editor.
    /// </summary>
    public class ToolImageConverter : TypeConverter
    {
        public const string NoImage = "(none)";

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return (value as ISerializableImage)?.Name ?? NoImage;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
