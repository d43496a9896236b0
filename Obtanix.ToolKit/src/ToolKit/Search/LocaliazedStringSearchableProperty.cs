/*
 * A searchable property whose value is a LocalizedString. It is read and written through getter
 * and setter delegates supplied by the owner, so search and replacement both go through the
 * owner's own property.
 */
using System;
using Obtanix.Localize;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Search
{
    public class LocaliazedStringSearchableProperty : SearchableProperty
    {
        private readonly Func<LocalizedString> _getPropertyValue;
        private readonly Action<LocalizedString> _setPropertyValue;

        public LocaliazedStringSearchableProperty(ISearchable propertyOwner, string propertyName, Func<LocalizedString> getPropertyValue, Action<LocalizedString> setPropertyValue, string imageResourceKey, ToolGraphNodeSearchInfo searchInfo, PropertyCategory category = PropertyCategory.Other)
            : base(propertyOwner, propertyName, imageResourceKey, searchInfo, category)
        {
            _getPropertyValue = getPropertyValue;
            _setPropertyValue = setPropertyValue;
        }

        public override string FullText
        {
            get
            {
                var value = _getPropertyValue();
                // A null value is searched as an empty string, so IsMatch works on empty text
                // rather than null.
                return value == null ? string.Empty : value.ToString();
            }
        }

        public override void ReplaceText(string replacementText)
        {
            // Replacement wraps the new text in a new LocalizedString. Unlike
            // ParameterNameSearchableProperty, it does not check IsDirty before writing.
            _setPropertyValue(new LocalizedString(replacementText));
        }
    }
}
