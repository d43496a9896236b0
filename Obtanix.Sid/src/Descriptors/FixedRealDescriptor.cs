/*
 * Converts between decimal text and a signed two's-complement device integer scaled by
 * 2^FractionSize. Writing multiplies by the scale and rounds to a long, and reading sign-extends
 * the raw bytes to Bits and divides by the scale. CanParse and the checks in ConvertToPrimitive
 * and WriteValueToStream all use the range derived from Bits, so every conversion shares the same
 * limits.
 */
using System;
using System.Globalization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A signed fixed-point number held in <see cref="WholeSize"/> + <see cref="FractionSize"/>
    /// bits: the device integer divided by 2^FractionSize.
    /// </summary>
    [Serializable]
    public class FixedRealDescriptor : NumericDescriptorBase
    {
        private readonly int _wholeSize;
        private readonly int _fractionSize;

        public FixedRealDescriptor(int wholeSize, int fractionSize)
        {
            // Sizes must be non-negative and total 1 to 64 bits, so the raw value fits a long and
            // the sign-extension shift stays within a long.
            if (wholeSize < 0 || fractionSize < 0 || wholeSize + fractionSize <= 0 || wholeSize + fractionSize > 64)
                throw new ArgumentOutOfRangeException(nameof(wholeSize), "A fixed real has 1 to 64 bits.");
            _wholeSize = wholeSize;
            _fractionSize = fractionSize;
        }

        public int WholeSize => _wholeSize;

        public int FractionSize => _fractionSize;

        private int Bits => _wholeSize + _fractionSize;

        private double Scale => Math.Pow(2, _fractionSize);

        public override int ByteCount => (Bits + 7) / 8;

        /// <summary>
        /// These are the two's-complement limits over Bits. Fixed8.8 has 16 bits and scale 256,
        /// giving -32768/256 = -128 and 32767/256 = 127.99609375.
        /// </summary>
        protected override double MinimumValue => -Math.Pow(2, Bits - 1) / Scale;

        protected override double MaximumValue => (Math.Pow(2, Bits - 1) - 1) / Scale;

        public override Type PrimitiveType => typeof(double);

        public override object PrimitiveSampleValue => 0.0;

        protected override string ToText(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        public override bool CanParse(TextValue inputValue)
        {
            if (inputValue == null || !double.TryParse(inputValue.AsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                return false;
            return v >= MinimumValue && v <= MaximumValue;
        }

        public override IConvertible ConvertToPrimitive(TextValue value)
        {
            CheckValue(value);
            return value.AsDouble();
        }

        /// <summary>Rounds to the nearest step of 2^-FractionSize.</summary>
        public override TextValue CreateValue(string value)
        {
            var textValue = base.CreateValue(value);
            // The base call validates first, so only text inside the range is rounded. With
            // FractionSize 2, the value 1.3 becomes round(5.2)/4 = 1.25.
            return new TextValue(ToText(Math.Round(textValue.AsDouble() * Scale) / Scale));
        }

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            CheckValue(value);
            long raw = (long)Math.Round(value.AsDouble() * Scale);
            dataStream.WriteSigned(raw, ByteCount);
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            long raw = dataStream.ReadSigned(ByteCount);
            // When Bits does not fill the bytes, the top bit of the field is copied upward.
            // Fixed4.8 reads 2 bytes with a shift of 52, so raw 2048 becomes -2048, which is -8.
            if (Bits < ByteCount * 8)
            {
                int shift = 64 - Bits;
                raw = (raw << shift) >> shift;
            }
            return new TextValue(ToText(raw / Scale));
        }

        protected override byte ServlinkTypeId => (byte)(_wholeSize == 8 ? 0x32 : 0x30);

        public override string ToString() => "Fixed" + _wholeSize + "." + _fractionSize;

        public override bool Equals(object obj) => obj is FixedRealDescriptor f && f._wholeSize == _wholeSize && f._fractionSize == _fractionSize;

        /// <summary>
        /// Fraction sizes are at most 64, so whole*100 + fraction keeps equal descriptors at equal
        /// hashes. Fixed8.8 hashes to 808.
        /// </summary>
        public override int GetHashCode() => _wholeSize * 100 + _fractionSize;
    }
}
