/*
 * Base classes for the data-type descriptors. DataTypeDescriptorBase passes values through
 * unchanged between user and device, compares them as ordinal text, and builds and checks values
 * through the abstract CanParse. A subclass therefore mainly defines parsing, size, range limits
 * and stream handling. NumericDescriptorBase adds arithmetic for numbers. Each operation works in
 * double, clamps the result to MinimumValue..MaximumValue and turns it into the type's text with
 * ToText. It then formats that text through ConvertToPrimitive and FormatValue.
 */
using System;
using System.Globalization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Shared behaviour of the data-type descriptors: text values are culture-neutral, the
    /// device value equals the user value unless a type scales it.
    /// </summary>
    [Serializable]
    public abstract class DataTypeDescriptorBase : IDataTypeDescriptor
    {
        public abstract int ByteCount { get; }

        /// <summary>
        /// Types without a separate device representation return themselves.
        /// </summary>
        public virtual IDataTypeDescriptor DeviceDataType => this;

        public virtual bool SupportsTextSearch => false;

        public abstract Type PrimitiveType { get; }

        public abstract object PrimitiveSampleValue { get; }

        public virtual TextValue UserToDevice(TextValue userValue) => userValue;

        public virtual TextValue DeviceToUser(TextValue deviceValue, string format, CultureInfo cultureInfo) => deviceValue;

        public abstract RangeLimitDescriptor DefaultMinimumRangeLimit();

        public abstract RangeLimitDescriptor DefaultMaximumRangeLimit();

        public abstract bool CanParse(TextValue inputValue);

        /// <summary>
        /// Empty text counts as valid partial input, so a field can be cleared while typing. Any
        /// other text must parse in full.
        /// </summary>
        public virtual bool IsPartialInputValid(TextValue value) => value != null && (value.AsString().Length == 0 || CanParse(value));

        /// <summary>A range is constrained when a limit is given and differs from the type's default.</summary>
        public virtual bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            // A null limit counts as unconstrained. A limit equal to the type's default, compared
            // with RangeLimitDescriptor.Equals, also counts as unconstrained.
            return (minimum != null && !minimum.Equals(DefaultMinimumRangeLimit()))
                || (maximum != null && !maximum.Equals(DefaultMaximumRangeLimit()));
        }

        public abstract void WriteValueToStream(TextValue value, DataStream dataStream);

        public abstract TextValue ReadValueFromStream(DataStream dataStream);

        /// <summary>Writes the one-byte Servlink type code of this type.</summary>
        public virtual void WriteServlinkTypeIdToStream(DataStream dataStream) => dataStream.WriteUInt8(ServlinkTypeId);

        /// <summary>
        /// Zero unless a subclass overrides it; BooleanDescriptor uses 0x01.
        /// </summary>
        protected virtual byte ServlinkTypeId => 0;

        /// <summary>
        /// An ordinal text comparison. A null value compares as a null string, which sorts before
        /// any text.
        /// </summary>
        public virtual int Compare(TextValue value1, TextValue value2) => string.CompareOrdinal(value1?.AsString(), value2?.AsString());

        /// <summary>
        /// Throws ArgumentException for invalid text, while CheckValue throws FormatException.
        /// </summary>
        public virtual TextValue CreateValue(string value)
        {
            var textValue = new TextValue(value);
            if (!CanParse(textValue))
                throw new ArgumentException("'" + value + "' is not a valid " + this + " value.", nameof(value));
            return textValue;
        }

        protected void CheckValue(TextValue value)
        {
            if (value == null || !CanParse(value))
                throw new FormatException("'" + value + "' is not a valid " + this + " value.");
        }
    }

    /// <summary>Shared arithmetic and formatting of the numeric types, done in double.</summary>
    [Serializable]
    public abstract class NumericDescriptorBase : DataTypeDescriptorBase, INumericDescriptor, IBasicDataTypeDescriptor
    {
        /// <summary>
        /// The default is 10.
        /// </summary>
        private uint _maximumPercentageChange = 10;

        public uint MaximumPercentageChange
        {
            get => _maximumPercentageChange;
            set => _maximumPercentageChange = value;
        }

        public abstract IConvertible ConvertToPrimitive(TextValue value);

        /// <summary>
        /// MinimumValue and MaximumValue bound the default range limits and clamp every arithmetic
        /// result.
        /// </summary>
        protected abstract double MinimumValue { get; }

        protected abstract double MaximumValue { get; }

        /// <summary>Text of a number of this type; rounds or truncates as the type needs.</summary>
        protected abstract string ToText(double value);

        public override RangeLimitDescriptor DefaultMinimumRangeLimit() => new RangeLimitDescriptor(true, new TextValue(ToText(MinimumValue)));

        public override RangeLimitDescriptor DefaultMaximumRangeLimit() => new RangeLimitDescriptor(true, new TextValue(ToText(MaximumValue)));

        public override bool IsPartialInputValid(TextValue value)
        {
            if (value == null) return false;
            var text = value.AsString();
            // Accepts the opening of a number, such as a lone sign or point, so typing can
            // continue.
            if (text.Length == 0 || text == "-" || text == "+" || text == "." || text == "-.") return true;
            // Parsed with the invariant culture and no thousands separators, so "1,5" is rejected.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// Compares the values as doubles rather than as text.
        /// </summary>
        public override int Compare(TextValue value1, TextValue value2) => value1.AsDouble().CompareTo(value2.AsDouble());

        public string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            // ConvertToPrimitive must return an IFormattable for this cast to succeed.
            return FormatValue((IFormattable)ConvertToPrimitive(value), numberFormat, provider);
        }

        public virtual string FormatValue(IFormattable value, CultureInfo cultureInfo) => FormatValue(value, null, cultureInfo);

        protected virtual string FormatValue(IFormattable value, string numberFormat, IFormatProvider provider)
        {
            // An empty format becomes null, which gives general formatting. A null provider falls
            // back to the current culture.
            return value.ToString(string.IsNullOrEmpty(numberFormat) ? null : numberFormat, provider ?? CultureInfo.CurrentCulture);
        }

        public string[] FormatValues(IFormattable[] values, CultureInfo cultureInfo)
        {
            var result = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
                result[i] = FormatValue(values[i], cultureInfo);
            return result;
        }

        /// <summary>
        /// Adds the given percentage of the value (at least one unit for integers), staying in
        /// the type's range, and formats the result.
        /// </summary>
        public string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            // For example, 50 with 10 percent gives a step of 5 and so 55, before clamping.
            double v = value.AsDouble();
            return Result(v + Step(v, incrementPercentage), numberFormat, cultureInfo);
        }

        public string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            double v = value.AsDouble();
            return Result(v - Step(v, decrementPercentage), numberFormat, cultureInfo);
        }

        public string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue)
            => Result(value.AsDouble() + addValue.AsDouble(), numberFormat, cultureInfo);

        public string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue)
            => Result(value.AsDouble() - subtractValue.AsDouble(), numberFormat, cultureInfo);

        public string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue)
            => Result(value.AsDouble() * multiplyValue.AsDouble(), numberFormat, cultureInfo);

        /// <exception cref="DivideByZeroException">The divisor is zero.</exception>
        public string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue)
        {
            // Only an exact zero throws. A very small divisor can still produce a result that is
            // then clamped to the range.
            double d = divideValue.AsDouble();
            if (d == 0) throw new DivideByZeroException();
            return Result(value.AsDouble() / d, numberFormat, cultureInfo);
        }

        protected virtual double Step(double value, uint percentage)
        {
            // The step is proportional to the absolute value, so -20 at 10 percent gives 2, and 0
            // gives 0 in this base version.
            return Math.Abs(value) * percentage / 100.0;
        }

        private string Result(double value, string numberFormat, CultureInfo cultureInfo)
        {
            // For example, with a maximum of 255, 250 plus 10 becomes 255.
            value = Math.Max(MinimumValue, Math.Min(MaximumValue, value));
            // ToText rounds or truncates before formatting, so the formatted text shows the stored
            // value.
            return Format(new TextValue(ToText(value)), numberFormat, cultureInfo);
        }
    }
}
