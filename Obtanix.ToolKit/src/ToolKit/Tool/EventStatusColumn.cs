/*
 * Defines one column of an event-status table: which attribute it shows, its width, its visibility
 * and its localized header text. It also turns an event's attribute value into a typed EventValue
 * for sorting. State persists through binary ISerializable, with a version switch for
 * pre-localization headers, and through Json.NET opt-in fields. The Width, HeaderText and Visible
 * setters record EditOperations and signal them through the Node base, and the localization
 * methods rebuild HeaderText through that setter. Subclasses customize Name, the value extractor
 * and ExtractValue.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using Obtanix.DataSerialization;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class EventStatusColumn : Node, ILocalizable, ISerializable
    {
        /// <summary>
        /// Sentinel width that means auto-size. It is the default for new columns, and
        /// ColumnWidthTypeConverter shows it as "Auto".
        /// </summary>
        public const int AutoSizeWidthValue = -2;

        [JsonProperty(PropertyName = "AttributeDescriptor")]
        private readonly EventStatusDescriptor.AttributeDescriptor _attributeDescriptor;
        [JsonProperty(PropertyName = "Width")]
        private int _width = AutoSizeWidthValue;
        [JsonProperty(PropertyName = "Visible")]
        private bool _visible = true;
        /// <summary>
        /// Not persisted in either format; each instance gets a fresh extractor from this
        /// initializer.
        /// </summary>
        private ValueExtractor _valueExtractor = new ValueExtractor();
        [JsonProperty(PropertyName = "HeaderText")]
        private LocalizedString _headerText = new LocalizedString(string.Empty);


        public EventStatusColumn([NotNull] EventStatusDescriptor.AttributeDescriptor attribute)
        {
            // The header starts as the attribute name, without a localization index.
            _headerText = new LocalizedString(attribute.Name);
            _attributeDescriptor = attribute;
        }

        [JsonConstructor]
        public EventStatusColumn() {}
       
        protected EventStatusColumn([NotNull] SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The streaming context must carry a DocumentSerializationContext or null, or the cast
            // throws. Null is read as the newest format.
            var documentContext = (DocumentSerializationContext)context.Context;

            _width = info.GetInt32("_width");
            _visible = info.GetBoolean("_visible");
            _attributeDescriptor = info.Get<EventStatusDescriptor.AttributeDescriptor>("_attributeDescriptor");

            // Version 31 and later store a LocalizedString. Earlier versions stored a plain string
            // under the same key.
            if (documentContext == null || documentContext.Version > 30) // localized objects
            {
                _headerText = info.Get<LocalizedString>("_headerText");
            }
            else  // pre-localization
            {
                _headerText = new LocalizedString(info.GetString("_headerText"));
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_width", _width);
            info.AddValue("_visible", _visible);
            info.AddValue("_headerText", _headerText);
            info.AddValue("_attributeDescriptor", _attributeDescriptor);
        }

        [NotNull]
        public EventStatusDescriptor.AttributeDescriptor Descriptor => _attributeDescriptor;

        public virtual string Name => _attributeDescriptor.Name;

        public int Width
        {
            get => _width; 
            set
            {
                // An unchanged width returns early, so no edit operation is recorded. HeaderText
                // and Visible have no such check and record an operation on every set.
                if (_width == value) { return; }
                // The operation captures the old value before the field changes, so undo can
                // restore it.
                var operation = new EditOperation<int>(this, "Width", _width, value);
                _width = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString HeaderText
        {
            get => _headerText;
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "HeaderText", _headerText, value);
                _headerText = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool Visible
        {
            get => _visible;
            set
            {
                var operation = new EditOperation<bool>(this, "Visible", _visible, value);
                _visible = value;
                SignalPropertyChanged(operation);
            }
        }

        public virtual bool IsNumeric  => _attributeDescriptor.DataTypeDescriptor is FloatDescriptor 
            || _attributeDescriptor.DataTypeDescriptor is IntegerDescriptor
            || _attributeDescriptor.DataTypeDescriptor is WgTimeDescriptor;


        public virtual EventValue ExtractValue(IEventStatusParameter param, IStructure eventStatusStructure)
        {
            if (_attributeDescriptor.Name == null)
            {
                return null;
            }

            var value = ValueExtractor.ExtractValue(param, eventStatusStructure, _attributeDescriptor);
            // A missing value becomes an empty string, so after the name check this method never
            // returns null.
            var stringValue = value == null ? string.Empty : value.AsString();

            // Float, enumerated-integer and integer attributes get a NumericEventValue. WgTime
            // attributes get a DateEventValue, ordered by parsed date. Everything else is a plain
            // EventValue.
            if (_attributeDescriptor.DataTypeDescriptor is FloatDescriptor || 
                _attributeDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor || 
                _attributeDescriptor.DataTypeDescriptor is IntegerDescriptor)
            {
                return new NumericEventValue(stringValue);
            }

            if(_attributeDescriptor.DataTypeDescriptor is WgTimeDescriptor)
            {
                return new DateEventValue(stringValue);
            }

            return new EventValue(stringValue);
        }

        protected virtual IValueExtractor ValueExtractor => _valueExtractor;

        public virtual EventStatusColumn DeepClone()
        {
            // Fields are assigned directly, so cloning records no edit operations. The clone's
            // extractor is a fresh instance from the initializer.
            return new EventStatusColumn(_attributeDescriptor) {_width = _width, _visible = _visible, _headerText = _headerText};
        }

        public virtual void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(HeaderText.LocalizationIndex);
        }

        public virtual void AssignLocalizationIndices()
        {
          // Keeps the default text and attaches an index from LocalizationProvider. It goes
          // through the setter, so the change is recorded as an edit operation.
          HeaderText = new LocalizedString(
            HeaderText.DefaultText,
            LocalizationProvider.GetLocalizationIndex(null, HeaderText.DefaultText));
        }

        public virtual void ClearLocalizationIndices()
        {
            // Drops the index by rebuilding the header from its default text alone.
            HeaderText = new LocalizedString(HeaderText.DefaultText);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Passes the overridable Name, so bit-vector columns render with their bit suffix.
            formatter.RenderEventStatusColumn(Name, HeaderText, Width, Visible);
        }
    }
}
