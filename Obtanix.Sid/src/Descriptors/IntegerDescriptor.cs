/*
 * Describes a signed or unsigned integer type of 1 to 64 bits. Text is accepted only as a whole
 * invariant-culture number inside the range the bits allow, and that range also gives the default
 * range limits and the double bounds the numeric base class uses. Writing turns the text into a
 * long and passes it to the stream as ByteCount signed or unsigned bytes. Reading takes the same
 * byte count back and trims or sign-extends it to the declared bits before returning text.
 */
using System;
using System.Globalization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>A signed or unsigned integer of <see cref="Size"/> bits.</summary>
    [Serializable]
    public class IntegerDescriptor : NumericDescriptorBase
    {
        private readonly int _size;
        private readonly bool _isSigned;

        public IntegerDescriptor(int size, bool isSigned)
        {
            // The bounds, the shifts and the masks below all assume 1 to 64 bits.
            if (size <= 0 || size > 64)
                throw new ArgumentOutOfRangeException(nameof(size), "An integer has 1 to 64 bits.");
            _size = size;
            _isSigned = isSigned;
        }

        /// <summary>Bits.</summary>
        public int Size => _size;

        public bool IsSigned => _isSigned;

        /// <summary>
        /// Rounds the bits up to whole bytes: 12 bits give (12 + 7) / 8 = 2 bytes, and 8 bits give
        /// 1 byte.
        /// </summary>
        public override int ByteCount => (_size + 7) / 8;

        /// <summary>
        /// A signed 8-bit type runs from -2^7 = -128 to 127. An unsigned 8-bit type runs from 0 to
        /// 255.
        /// </summary>
        public decimal MinimumInteger => _isSigned ? -(decimal)Math.Pow(2, _size - 1) : 0m;

        public decimal MaximumInteger => _isSigned ? (decimal)Math.Pow(2, _size - 1) - 1 : (decimal)Math.Pow(2, _size) - 1;

        protected override double MinimumValue => (double)MinimumInteger;

        protected override double MaximumValue => (double)MaximumInteger;

        public override Type PrimitiveType
        {
            get
            {
                // Picks the smallest primitive that holds the bits, so 12 bits map to short or
                // ushort.
                if (_size <= 8) return _isSigned ? typeof(sbyte) : typeof(byte);
                if (_size <= 16) return _isSigned ? typeof(short) : typeof(ushort);
                if (_size <= 32) return _isSigned ? typeof(int) : typeof(uint);
                return _isSigned ? typeof(long) : typeof(ulong);
            }
        }

        public override object PrimitiveSampleValue => Convert.ChangeType(0, PrimitiveType, CultureInfo.InvariantCulture);

        public override bool SupportsTextSearch => false;

        /// <summary>
        /// Rounding uses Math.Round's default to-even rule, so 2.5 becomes 2. The decimal
        /// conversion makes large values print as plain digits, not in exponent form.
        /// </summary>
        protected override string ToText(double value) => ((decimal)Math.Round(value)).ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Keeps each step whole and at least 1: a base step of 0.3 rounds to 0 and becomes 1.
        /// </summary>
        protected override double Step(double value, uint percentage) => Math.Max(1.0, Math.Round(base.Step(value, percentage)));

        public override RangeLimitDescriptor DefaultMinimumRangeLimit()
            => new RangeLimitDescriptor(true, new TextValue(MinimumInteger.ToString(CultureInfo.InvariantCulture)));

        public override RangeLimitDescriptor DefaultMaximumRangeLimit()
            => new RangeLimitDescriptor(true, new TextValue(MaximumInteger.ToString(CultureInfo.InvariantCulture)));

        /// <summary>A whole number in the range of the type's bits.</summary>
        public override bool CanParse(TextValue inputValue)
        {
            return inputValue != null && TryParseInteger(inputValue.AsString(), out _);
        }

        protected bool TryParseInteger(string text, out decimal value)
        {
            value = 0;
            if (text == null) return false;
            // Only a leading sign is allowed, after trimming. "12.0", "1e3" and "1,000" all fail.
            if (!decimal.TryParse(text.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
                return false;
            return value >= MinimumInteger && value <= MaximumInteger;
        }

        public override IConvertible ConvertToPrimitive(TextValue value)
        {
            CheckValue(value);
            return (IConvertible)Convert.ChangeType(decimal.Parse(value.AsString().Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture),
                PrimitiveType, CultureInfo.InvariantCulture);
        }

        public override TextValue CreateValue(string value)
        {
            // Other text is left to CanParse, which a subclass may widen (SID Builder's
            // enumerations take element names).
            if (!TryParseInteger(value, out var v))
                return base.CreateValue(value);
            // Stores the text in normal form, so "+007" becomes "7".
            return new TextValue(v.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            WriteInteger(ToDeviceInteger(value), dataStream);
        }

        /// <summary>The integer the device holds for a value's text.</summary>
        protected virtual long ToDeviceInteger(TextValue value)
        {
            if (value == null || !TryParseInteger(value.AsString(), out var v))
                throw new FormatException("'" + value + "' is not a valid " + this + " value.");
            // An unsigned value above long.MaxValue keeps its bit pattern through ulong.
            // WriteInteger casts it back to ulong.
            return _isSigned ? (long)v : unchecked((long)(ulong)v);
        }

        protected void WriteInteger(long value, DataStream dataStream)
        {
            if (_isSigned)
                dataStream.WriteSigned(value, ByteCount);
            else
                dataStream.WriteUnsigned(unchecked((ulong)value), ByteCount);
        }

        protected string ReadIntegerText(DataStream dataStream)
        {
            if (_isSigned)
            {
                long v = dataStream.ReadSigned(ByteCount);
                // Sign-extend from the declared bit size when it is not a whole number of bytes.
                if (_size < ByteCount * 8)
                {
                    int shift = 64 - _size;
                    // With 12 bits the shift is 52: moving the 12 bits to the top and shifting
                    // back copies bit 11 upward, so 0xFFF reads as -1.
                    v = (v << shift) >> shift;
                }
                return v.ToString(CultureInfo.InvariantCulture);
            }
            ulong u = dataStream.ReadUnsigned(ByteCount);
            // The mask keeps only the declared bits. It is skipped at 64 bits because C# reduces a
            // 64-bit shift count to 0, which would make the mask 0.
            if (_size < 64) u &= (1UL << _size) - 1;
            return u.ToString(CultureInfo.InvariantCulture);
        }

        public override TextValue ReadValueFromStream(DataStream dataStream) => new TextValue(ReadIntegerText(dataStream));

        protected override byte ServlinkTypeId
        {
            get
            {
                switch (_size)
                {
                    case 8: return (byte)(_isSigned ? 0x82 : 0x02);
                    case 16: return (byte)(_isSigned ? 0x03 : 0x83);
                    case 32: return (byte)(_isSigned ? 0x04 : 0x84);
                    // Only 8, 16 and 32 bits have an id; any other size yields 0.
                    default: return 0;
                }
            }
        }

        /// <summary>
        /// Compares the values as numbers, so "10" sorts after "9".
        /// </summary>
        public override int Compare(TextValue value1, TextValue value2) => value1.AsDecimal().CompareTo(value2.AsDecimal());

        public override string ToString() => (_isSigned ? "Int" : "UInt") + _size;

        public override bool Equals(object obj)
        {
            // Requires the exact runtime type, so a subclass never equals a plain integer type of
            // the same bits.
            return obj != null && obj.GetType() == GetType() && ((IntegerDescriptor)obj)._size == _size && ((IntegerDescriptor)obj)._isSigned == _isSigned;
        }

        /// <summary>
        /// Matches Equals: Int16 hashes to 33 and UInt16 to 32.
        /// </summary>
        public override int GetHashCode() => _size * 2 + (_isSigned ? 1 : 0);
    }
}
