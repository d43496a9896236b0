/*
 * Lets a property grid show a SerializableLineStyle as text and pick it from a fixed list holding
 * one entry per LineStyle value. ConvertFrom parses an enum name without regard to case into a new
 * SerializableLineStyle, and GetStandardValues builds the list around the property's current value
 * so that its entry is the current object itself.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Globalization;
using Obtanix.ToolKit.LineStyles;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// Converter for String
    /// </summary>
    public class SerializableLineStyleTypeConverter : StringConverter
    {
        #region Methods

        /// <summary>
        /// Determine if a value can be converted.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings are accepted; other source types are refused without consulting the
            // base converter.
            return
                sourceType == typeof(string);
        }

        /// <summary>
        /// Bool value indicating if we support a standard values collection. 
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Bool value indicating exclusive values (TypeConverter interface)
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Marks the list as exclusive: the valid values are only those it contains.
            return true;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
                                         object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // The text comes from the value's own ToString.
                return value.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Convert from string.
        /// Only LineStyle enumeration names are supported.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object ConvertFrom(ITypeDescriptorContext context,
                                           CultureInfo culture,
                                           object value)
        {
            // Null, empty and non-string input skip parsing and return LineStyle.Solid.
            if (value is string && !String.IsNullOrEmpty((string)value))
            {
                try
                {
                    string stringValue = (string)value;
                    // Enum.Parse also accepts numeric text, so a string of digits parses even
                    // though it isn't a name; an unknown name throws and is rewrapped below.
                    return new SerializableLineStyle((LineStyle)Enum.Parse(typeof(LineStyle), stringValue, true /* ignoreCase */));
                }
                catch (Exception e)
                {
                    // Any parse failure becomes a FormatException carrying the input text and the
                    // original exception.
                    throw new FormatException(
                        String.Format("Unable to convert {0} to the proper LineStyle enumeration value.",
                                      (string)value),
                                      e);
                }
            }

            return LineStyle.Solid;
        }

        /// <summary>
        /// Standard Values Collection. 
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            SerializableLineStyle selectedProperty = null;
            // Without an instance and property descriptor, or when reading the value throws or
            // yields something other than a SerializableLineStyle, the list is built with no
            // current value.
            if ((context.Instance != null) && (context.PropertyDescriptor != null))
            {
                try
                {
                    selectedProperty = context.PropertyDescriptor.GetValue(context.Instance) as SerializableLineStyle;
                }
                catch (Exception) { }
            }
            return GetStandardValuesCollection(selectedProperty);
        }

        /// <summary>
        /// Standard Values Collection. 
        /// </summary>
        /// <param name="selectedProperty"></param>
        /// <returns></returns>
        private StandardValuesCollection GetStandardValuesCollection(SerializableLineStyle selectedProperty)
        {
            ArrayList list = new ArrayList();
            // The two checks below are complementary, so each LineStyle value adds exactly one
            // entry, in the order Enum.GetValues returns.
            foreach (LineStyle lineStyle in Enum.GetValues(typeof(LineStyle)))
            {
                if ((selectedProperty != null) &&
                    (selectedProperty.LineStyle == lineStyle))
                {
                    // The current object stands in for its own style, so the list holds the
                    // property's existing value rather than a new instance.
                    list.Add(selectedProperty);
                }

                if ((selectedProperty == null) ||
                    (selectedProperty.LineStyle != lineStyle))
                {
                    list.Add(new SerializableLineStyle(lineStyle));
                }
            }

            return new StandardValuesCollection(list);
        }

        #endregion        
    }
}
