/*
 * A searchable property holding a ParameterName, read and written through delegates supplied by
 * the owner. It also exposes SynchronizationInfo, which maps each parent of the searched node that
 * is a parameter-name synchronizable with at least one synchronizer to its synchronizers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Search
{
    public class ParameterNameSearchableProperty : SearchableProperty
    {
        private readonly Func<ParameterName> _getPropertyValue;
        private readonly Action<ParameterName> _setPropertyValue;

        public ParameterNameSearchableProperty(ISearchable propertyOwner, string propertyName, Func<ParameterName> getPropertyValue, Action<ParameterName> setPropertyValue, string imageResourceKey, ToolGraphNodeSearchInfo searchInfo, PropertyCategory category = PropertyCategory.Other)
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
                // A null value is searched as the text of ParameterName.NullParameterName.
                return value == null ? ParameterName.NullParameterName.ToString() : value.ToString();
            }
        }

        public override void ReplaceText(string replacementText)
        {
            // IsDirty becomes true once the owner reports a change to this property after the
            // search. Replacement is then skipped silently instead of overwriting the newer value.
            if (!IsDirty)
            {
                _setPropertyValue(new ParameterName(replacementText));
            }
        }

        public Dictionary<IParameterNameSynchronizable, IList<IParameterNameSynchronizer>> SynchronizationInfo
        {
            get
            {
                // A new dictionary is built on every read. Dictionary.Add throws if the same
                // parent is listed twice in Parents.
                var synchronizationInfoDictionary = new Dictionary<IParameterNameSynchronizable, IList<IParameterNameSynchronizer>>();
                foreach (var parameterNameSynchronizable in NodeSearchInfo.NodeToBeSearched.Parents.OfType<IParameterNameSynchronizable>())
                {
                    // Parents whose synchronizer list is empty are left out of the map.
                    if (parameterNameSynchronizable.ParameterNameSynchronizers.Count() > 0)
                    {
                        synchronizationInfoDictionary.Add(parameterNameSynchronizable, parameterNameSynchronizable.ParameterNameSynchronizers);
                    }
                }
                return synchronizationInfoDictionary;
            }
        }
    }
}
