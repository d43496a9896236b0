/*
 * Defines an event status column that shows one attribute's value, replaced by localized text when
 * its constant-string set matches the parameter being displayed. The set is saved both through
 * JSON and through ISerializable, under different key names. The column subscribes to the current
 * set's Changed event so that edits to the set are raised as a "ConstantStrings" property change.
 * The subscription moves whenever the property is set, is restored after deserialization, and is
 * removed on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class EventStatusConstantStringColumn : EventStatusColumn, ISerializable
    {
        [JsonProperty(PropertyName = "ConstantStrings")]
        private LocalizedEventStatusConstantString _constantStrings;

        public EventStatusConstantStringColumn(EventStatusDescriptor.AttributeDescriptor attribute,
            LocalizedEventStatusConstantString constantStrings)
            : base(attribute)
        {
            ConstantStrings = constantStrings;
        }

        [JsonConstructor]
        public EventStatusConstantStringColumn()
        {
        }

        protected EventStatusConstantStringColumn(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This key must match the one written in GetObjectData, not the JSON name. The field
            // is assigned directly here, so no subscription is made until the OnDeserialized
            // callback runs.
            _constantStrings = info.Get<LocalizedEventStatusConstantString>("_localizedEventStatusConstantString");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_localizedEventStatusConstantString", _constantStrings);
        }

        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            // Both deserialization paths write the field without using the setter, so the Changed
            // handler has to be attached here.
            Subscribe_constantString_Changed();
        }

        public override void Dispose()
        {
            Unsubscribe_constantString_Changed();
            base.Dispose();
        }

        public LocalizedEventStatusConstantString ConstantStrings
        {
            get { return _constantStrings; }
            set
            {
                // Detaching from the old set first stops it from notifying this column after it is
                // replaced. A null old or new value simply skips that step.
                Unsubscribe_constantString_Changed();
                _constantStrings = value;
                Subscribe_constantString_Changed();
                SignalPropertyChanged("ConstantStrings");
            }
        }

        public override EventStatusColumn DeepClone()
        {
            // The constant strings are cloned so that the copy and this column do not share one
            // mutable set.
            return new EventStatusConstantStringColumn(Descriptor, _constantStrings.DeepClone())
            {
                Width = Width,
                Visible = Visible,
                HeaderText = HeaderText
            };
        }

        public override EventValue ExtractValue(IEventStatusParameter param, IStructure eventStatusStructure)
        {
            // A column without an attribute name, or an extraction that returns null, gives a null
            // value instead of an empty one.
            if (Descriptor.Name == null) return null;

            var value = ValueExtractor.ExtractValue(param, eventStatusStructure, Descriptor);
            if (value == null) return null;

            // If the set describes a different parameter, the raw value is shown as its plain
            // string.
            if (!_constantStrings.Descriptor.Equals(param.Descriptor))
                return new EventValue(value.AsString());

            // The lookup uses the first element of the structure's Value, read as an int, together
            // with the extracted value.
            return new EventValue(_constantStrings.GetLocalizedText(eventStatusStructure.Value[0].AsInt(), value).AsString());
        }

        #region Event subscription and handling

        /// <summary>
        /// Handles a change of the constant strings.
        ///  Converts it into a property change notification
        /// </summary>
        private void _localizedEventStatusConstantString_Changed(LocalizedEventStatusConstantString sender)
        {
            SignalPropertyChanged("ConstantStrings");
        }

        private void Subscribe_constantString_Changed()
        {
            if (_constantStrings != null)
            {
                _constantStrings.Changed += _localizedEventStatusConstantString_Changed;
            }
        }

        private void Unsubscribe_constantString_Changed()
        {
            if (_constantStrings != null)
            {
                _constantStrings.Changed -= _localizedEventStatusConstantString_Changed;
            }
        }  

        #endregion

        #region ILocalizable Methods

        public override void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Base indices are added first, then the indices of the constant strings.
            base.AddLocalizationIndicesTo(indices);
            _constantStrings.AddLocalizationIndicesTo(indices);
        }

        public override void AssignLocalizationIndices()
        {
            base.AssignLocalizationIndices();
            _constantStrings.AssignLocalizationIndices();
        }

        public override void ClearLocalizationIndices()
        {
            base.ClearLocalizationIndices();
            _constantStrings.ClearLocalizationIndicies();
        }

        #endregion
    }
}
