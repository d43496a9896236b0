using System;
using System.Collections;
using System.Globalization;
using System.ComponentModel;

namespace Obtanix.Localize
{
    /// <summary>
    /// Provides support for expanding LocalizedStrings in a property grid
    /// </summary>
    public class LocalizedStringConverter : ExpandableObjectConverter
    {
        #region Overrides of Object
        /// <summary>
        ///     Indicates whether a new LocalizedString can be created from property values.
        /// </summary>
        /// <returns>Returns <c>true</c> when a localization add-in is assigned.</returns>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            // A new instance can be built from grid values only while an add-in is assigned,
            // matching when the properties are shown.
            return LocalizationProvider.AddInAssigned;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            // Only the default text is used, so the new instance has no localization index.
            return new LocalizedString((string)propertyValues["DefaultText"]);
        }
        #endregion

        #region Overrides of ExpandableObjectConverter
        /// <summary>
        /// Instructs the designer to display the properties even though the componetn is a singe value.
        /// </summary>
        /// <param name="context">Type descriptor context</param>
        /// <returns>Returns true when a localization add-in is assigned.</returns>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return LocalizationProvider.AddInAssigned;
        }
        #endregion

        #region Overrides of TypeConverter

        /// <summary>
        /// Determines whether this converter object supports conversion of a value to LocalizedString
        /// </summary>
        /// <returns>Return true if the source type if a string.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings are accepted from the grid, and the typed text becomes the default
            // text.
            return (sourceType == typeof(string));
        }

        /// <summary>
        /// Converts a string value to a LocalizedString object
        /// </summary>
        /// <param name="value">The default text, or null.</param>
        /// <returns>A new LocalizedString if the input value is a string or null, otherwise the base conversion.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Null is accepted too and becomes an empty default text through the LocalizedString
            // constructor.
            if (value == null || value is String)
            {
                return new LocalizedString(value as string);
            }

            return base.ConvertFrom(context, culture, value);
        }
        #endregion
    }
}
