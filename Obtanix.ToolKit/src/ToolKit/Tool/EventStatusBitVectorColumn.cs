/*
 * Column that shows a single bit of a bit-vector event-status attribute. The bit position is saved
 * by both binary ISerializable and Json.NET. Each path rebuilds a BitValueExtractor for that
 * position, because the extractor itself is not persisted. The column name appends the bit's
 * display name, or the raw position when the attribute has no BitVectorDescriptor. Extracted
 * values are plain, non-numeric EventValues.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class EventStatusBitVectorColumn : EventStatusColumn
    {
        /// <summary>
        /// Holds -1 after the parameterless constructor until Json.NET fills it from "BitPosition".
        /// </summary>
        [JsonProperty(PropertyName = "BitPosition")]
        private readonly int _bitPosition = -1;
        /// <summary>
        /// Not persisted; the constructors and Deserialized recreate it from _bitPosition.
        /// </summary>
        IValueExtractor _valueExtractor;

        public EventStatusBitVectorColumn(EventStatusDescriptor.AttributeDescriptor attribute, int bitPosition)
            : base(attribute)
        {
            _bitPosition = bitPosition;
            _valueExtractor = new BitValueExtractor(_bitPosition);
            // Uses the overridden Name. Example: attribute "Flags", bit 3 and no bit names give
            // the header "Flags:3".
            HeaderText = new LocalizedString(Name);
        }

        [JsonConstructor]
        public EventStatusBitVectorColumn() : base() {}

        protected EventStatusBitVectorColumn(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
            _bitPosition = info.GetInt32("_bitPosition");
            _valueExtractor = new BitValueExtractor(_bitPosition);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_bitPosition", _bitPosition);
            
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // Only the Json.NET path needs this. The binary path already rebuilt the extractor in
            // its constructor, while the JSON constructor left it null.
            if (context.UsingJsonSerialization())
            {
                _valueExtractor = new BitValueExtractor(_bitPosition);
            }
        }

        public override string Name
        {
            get
            {
                var bitVectorDescriptor = Descriptor.DataTypeDescriptor as BitVectorDescriptor;
                if (bitVectorDescriptor != null)
                {
                    // Indexes BitNames directly by position, so the position must lie within that
                    // list.
                    return base.Name + ":" + bitVectorDescriptor.BitNames[_bitPosition].DisplayName;
                }
                return base.Name + ":" + _bitPosition.ToString();
            }
        }

        public override EventValue ExtractValue(IEventStatusParameter param, IStructure eventStatusStructure)
        {
            if (Descriptor.Name == null) { return null; }

            var value = ValueExtractor.ExtractValue(param, eventStatusStructure, Descriptor);

            // Unlike the base class, a missing value yields null rather than an empty value, and
            // the result is never numeric or date-typed.
            return value == null ? null : new EventValue(value.AsString());
        }

        protected override IValueExtractor ValueExtractor => _valueExtractor;

        public override bool IsNumeric => false;

        public override EventStatusColumn DeepClone()
        {
            // The constructor rebuilds the extractor and sets a header from Name, which the
            // initializer then replaces with the source's header. These assignments go through the
            // property setters, so the clone records edit operations.
            return new EventStatusBitVectorColumn(Descriptor, _bitPosition)
                       {
                           Width = Width,
                           Visible = Visible,
                           HeaderText = HeaderText
                       };
        }
    }
}
