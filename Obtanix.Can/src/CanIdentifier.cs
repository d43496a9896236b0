/*
 * Holds a CAN frame identifier as a size (standard or extended) plus a numeric value. It
 * range-checks the value on construction, compares by value and formats as hex. It converts to and
 * from a single uint whose top bit flags extended ids. Serialization works both through Json.NET
 * attributes and through ISerializable, using "Size" and "Value" entries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Runtime.Serialization;

namespace Obtanix.Can
{
    [JsonObject(MemberSerialization.OptIn), Serializable]
    public class CanIdentifier : IEquatable<CanIdentifier>, ISerializable
    {
        public enum SizeEnum { Standard, Extended }

        private const uint ExtendedMaxValue = 0x1FFFFFFF;  // 29 bits
        private const uint StandardMaxValue = 0x07FF;  // 11 bits
        private const uint MostSignficantBitMask = 0x80000000;  // 32nd bit

        [JsonProperty(PropertyName = "Size"), JsonConverter(typeof(StringEnumConverter))]
        public SizeEnum Size { get; set; }

        [JsonProperty(PropertyName = "Value")]
        public uint Value { get; set; }

        public CanIdentifier(SizeEnum size, uint value)
        {
            // Standard ids allow 0 to 0x7FF and extended ids allow 0 to 0x1FFFFFFF. For example, a
            // standard id of 0x800 throws, while the same value as extended is accepted.
            uint maxValue = (size == SizeEnum.Extended) ? ExtendedMaxValue : StandardMaxValue;
            if (value > maxValue)
                throw new ArgumentOutOfRangeException("value", string.Format("Invalid {0} CAN id value (0x{1:X}).", size, value));

            Size = size;
            Value = value;
        }

        public CanIdentifier(bool isExtended, uint value)
            : this(isExtended ? SizeEnum.Extended : SizeEnum.Standard, value)
        {
        }

        /// <summary>
        /// Copies Size and Value as they are, without rerunning the range check.
        /// </summary>
        public CanIdentifier(CanIdentifier otherCanIdentifier)
        {
            Size = otherCanIdentifier.Size;
            Value = otherCanIdentifier.Value;
        }

        /// <summary>
        /// Leaves Size at Standard (the enum's first value) and Value at 0. The public setters also
        /// bypass the range check.
        /// </summary>
        public CanIdentifier()
        {
        }

        public CanIdentifier(SerializationInfo info, StreamingContext context)
        {
            Size = (SizeEnum)info.GetValue("Size", typeof(SizeEnum));
            Value = (uint)info.GetValue("Value", typeof(uint));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Size", Size);
            info.AddValue("Value", Value);
        }

        public bool Equals(CanIdentifier other)
        {
            if (other == null)
                return false;
            return (Size == other.Size) && (Value == other.Value);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CanIdentifier);
        }

        public override int GetHashCode()
        {
            // Size and Value are combined by XOR, so identifiers that are Equal produce equal
            // hashes.
            return Size.GetHashCode() ^ Value.GetHashCode();
        }

        public bool IsExtended
        {
            get { return (Size == SizeEnum.Extended); }
            set { Size = value ? SizeEnum.Extended : SizeEnum.Standard; }
        }

        public override string ToString()
        {
            // Extended ids print as 8 hex digits and standard ids as 3. For example, 0x12 prints
            // as "00000012" when extended and "012" when standard.
            return string.Format(IsExtended ? "{0:X8}" : "{0:X3}", Value);
        }

        public static CanIdentifier FromUInt(uint idAsUInt)
        {
            // Bit 31 marks an extended id and is stripped from the value. For example, 0x80000123
            // gives extended 0x123 and 0x00000123 gives standard 0x123. A result outside the range
            // for its size throws from the constructor.
            bool isExtended = ((idAsUInt & MostSignficantBitMask) != 0);
            uint value = idAsUInt & (~MostSignficantBitMask);
            return new CanIdentifier(isExtended, value);
        }

        public uint AsUint
        {
            get
            {
                // Inverse of FromUInt: extended 0x123 becomes 0x80000123, and standard values pass
                // through unchanged.
                uint result = Value;
                if (IsExtended)
                    result |= MostSignficantBitMask;

                return result;
            }
        }
    }
}
