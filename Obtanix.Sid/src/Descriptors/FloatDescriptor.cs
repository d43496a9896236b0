/*
 * Describes an IEEE floating-point device value. Single precision uses 4 bytes and float limits,
 * while every other precision, including Full and PrecisionHigh, uses 8 bytes and double limits.
 * Text is written with the round-trip "R" format in the invariant culture, and CanParse,
 * ConvertToPrimitive and the stream methods all branch on the same single-or-other split.
 */
using System;
using System.Globalization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>An IEEE floating-point number: 4 bytes for Single, 8 for Double.</summary>
    [Serializable]
    public class FloatDescriptor : NumericDescriptorBase
    {
        public enum PrecisionEnum
        {
            Single,
            Double,
            /// <summary>Values computed on the host (scaled values); kept as double.</summary>
            Full,
            PrecisionHigh,
        }

        private readonly PrecisionEnum _precision;

        public FloatDescriptor(PrecisionEnum precision)
        {
            _precision = precision;
        }

        public PrecisionEnum Precision => _precision;

        private bool IsSingle => _precision == PrecisionEnum.Single;

        /// <summary>
        /// Only Single is 4 bytes; Double, Full and PrecisionHigh all take 8.
        /// </summary>
        public override int ByteCount => IsSingle ? 4 : 8;

        protected override double MinimumValue => IsSingle ? float.MinValue : double.MinValue;

        protected override double MaximumValue => IsSingle ? float.MaxValue : double.MaxValue;

        public override Type PrimitiveType => IsSingle ? typeof(float) : typeof(double);

        public override object PrimitiveSampleValue => IsSingle ? (object)0f : 0.0;

        /// <summary>
        /// Narrowing to float before formatting gives the shortest float text. The value 0.1f
        /// printed as a double would be 0.100000001490116, but printed as a float it is 0.1.
        /// </summary>
        protected override string ToText(double value)
            => IsSingle ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : value.ToString("R", CultureInfo.InvariantCulture);

        public override bool CanParse(TextValue inputValue)
        {
            if (inputValue == null || !double.TryParse(inputValue.AsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                return false;
            if (IsSingle) v = (float)v; // the single limits written with "R" parse just outside (double)float.MinValue/MaxValue
            // A number beyond float range becomes infinity after the single cast, so text such as
            // 1e39 is rejected here rather than accepted as infinity.
            if (double.IsNaN(v) || double.IsInfinity(v)) return false;
            return v >= MinimumValue && v <= MaximumValue;
        }

        public override IConvertible ConvertToPrimitive(TextValue value)
        {
            CheckValue(value);
            return IsSingle ? (IConvertible)value.AsFloat() : value.AsDouble();
        }

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            CheckValue(value);
            if (IsSingle)
                dataStream.WriteSingle(value.AsFloat());
            else
                dataStream.WriteDouble(value.AsDouble());
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            return new TextValue(IsSingle
                ? dataStream.ReadSingle().ToString("R", CultureInfo.InvariantCulture)
                : dataStream.ReadDouble().ToString("R", CultureInfo.InvariantCulture));
        }

        protected override byte ServlinkTypeId => 0x20;

        public override string ToString() => IsSingle ? "Float" : "Double";

        /// <summary>
        /// Only the single-or-other split is compared, so a Double and a Full descriptor are equal
        /// and share hash 2.
        /// </summary>
        public override bool Equals(object obj) => obj is FloatDescriptor f && f.IsSingle == IsSingle;

        public override int GetHashCode() => IsSingle ? 1 : 2;
    }
}
