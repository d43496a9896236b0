using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Obtanix.Localize
{
    /// <summary>
    /// A list of localized strings that shows as one comma-separated line in a property grid.
    /// </summary>
    public class LocalizedStringCollection : List<LocalizedString>
    {
        #region Private Constants

        private const string CommaSeperator = ", ";
        #endregion
        #region Overrides of Object

        public override string ToString()
        {
            var listAsString = string.Empty;

            // An empty list gives an empty string, so the trailing separator is removed only when
            // at least one item was added.
            if (Count > 0)
            {
                foreach (var locString in this)
                {
                    listAsString += locString.ToString() + CommaSeperator;
                }

                //Remove last comma and space
                listAsString = listAsString.Remove(listAsString.Length - CommaSeperator.Length);
            }

            return listAsString;
        }

        #endregion
    }

    /// <summary>
    /// Expands a collection into one read-only row per string, and each row shows that string's
    /// localization index.
    /// </summary>
    public class LocalizedStringCollectionConverter : ExpandableObjectConverter
    {
        #region Overrides of ExpandableObjectConverter
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // Rows are shown only when a localization add-in is assigned.
            return LocalizationProvider.AddInAssigned;
        }

        /// <summary>
        /// Creates a read-only property descriptor for each localized string in the collection
        /// </summary>
        /// <param name="context">Type descriptor context</param>
        /// <param name="value">LocalizedStringCollection instance</param>
        /// <param name="attributes">Property Descriptor attributes to add to the ExpandableObjectConverter</param>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var locStrings = (LocalizedStringCollection)value;
            var pdc = new PropertyDescriptorCollection(null);
            if (locStrings != null)
                foreach (var locString in locStrings)
                {
                    // Each row is named by its default text. Duplicate default texts give rows
                    // with the same name, and those rows show the first match's index.
                    pdc.Add(new LocalizedStringPropertyDescriptor(locString.DefaultText));
                }

            return pdc;
        }
        #endregion

        private class LocalizedStringPropertyDescriptor : TypeConverter.SimplePropertyDescriptor
        {
            private readonly string _defaultText;

            // A member name must not be empty, so an empty default text gets the row name " ".
            public LocalizedStringPropertyDescriptor(string defaultText)
                : base(typeof(LocalizedStringCollection), string.IsNullOrEmpty(defaultText) ? " " : defaultText, typeof(string))
            {
                _defaultText = defaultText;
            }

            #region Overrides of SimplePropertyDescriptor

            /// <summary>
            /// Returns the localization index of the LocalizedString whose default text matches the Descriptor's Name
            /// </summary>
            /// <param name="component"></param>
            /// <returns></returns>
            public override object GetValue(object component)
            {
                var locStrings = (LocalizedStringCollection)component;
                foreach (var locString in locStrings)
                {
                    // Finds the first string whose default text matches the row's. If none
                    // matches, the row shows null.
                    if (locString.DefaultText.Equals(_defaultText))
                    {
                        return locString.LocalizationIndex;
                    }
                }

                return null;
            }

            /// <summary>
            /// Not implemented since the PropertyDescriptor is ReadOnly
            /// </summary>
            /// <param name="component"></param>
            /// <param name="value"></param>
            public override void SetValue(object component, object value)
            {
                throw new NotImplementedException();
            }

            #endregion

            /// <summary>
            /// Every row is read-only, so SetValue is never reached through the grid.
            /// </summary>
            public override string Category { get { return "Appearance"; } }
            public override bool IsReadOnly { get { return true; } }
        }
    }
}
