/*
 * Adapts a string value, reached only through a getter and a setter delegate, to search: FullText
 * reads it through the getter, and ReplaceText writes the whole replacement back through the
 * setter.
 */
using System;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Searchable property whose value is a plain string; a null value searches as empty text.
    /// </summary>
    public class StringSearchableProperty : SearchableProperty
    {
        private readonly Func<string> _getPropertyValue;
        private readonly Action<string> _setPropertyValue;

        public StringSearchableProperty(ISearchable propertyOwner, string propertyName, Func<string> getPropertyValue, Action<string> setPropertyValue, string imageResourceKey, ToolGraphNodeSearchInfo searchInfo, PropertyCategory category = PropertyCategory.Other)
            : base(propertyOwner, propertyName, imageResourceKey, searchInfo, category)
        {
            _getPropertyValue = getPropertyValue;
            _setPropertyValue = setPropertyValue;
        }

        /// <summary>
        /// A getter that returns null yields empty text, so search never sees null.
        /// </summary>
        public override string FullText => _getPropertyValue() ?? string.Empty;

        public override void ReplaceText(string replacementText)
        {
            _setPropertyValue(replacementText);
        }
    }
}
