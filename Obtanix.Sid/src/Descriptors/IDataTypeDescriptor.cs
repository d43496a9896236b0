using System;
using System.Globalization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The type of a parameter value: how its text is checked and parsed, how it is encoded to
    /// and decoded from device bytes, and its default range. Json.NET writes a type by its fields,
    /// as the binary formatter does: its properties are computed (<see cref="DeviceDataType"/> may
    /// be the type itself).
    /// </summary>
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public interface IDataTypeDescriptor
    {
        /// <summary>Bytes the value takes on the device.</summary>
        int ByteCount { get; }

        /// <summary>The type the device holds (differs from this type when values are scaled).</summary>
        IDataTypeDescriptor DeviceDataType { get; }

        bool SupportsTextSearch { get; }

        Type PrimitiveType { get; }

        object PrimitiveSampleValue { get; }

        TextValue UserToDevice(TextValue userValue);

        TextValue DeviceToUser(TextValue deviceValue, string format, CultureInfo cultureInfo);

        RangeLimitDescriptor DefaultMinimumRangeLimit();

        RangeLimitDescriptor DefaultMaximumRangeLimit();

        /// <summary>True when the text is a valid value of this type.</summary>
        bool CanParse(TextValue inputValue);

        /// <summary>True when the text can still become a valid value as the user types on.</summary>
        bool IsPartialInputValid(TextValue value);

        bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum);

        /// <exception cref="FormatException">The value is not valid for this type.</exception>
        void WriteValueToStream(TextValue value, DataStream dataStream);

        TextValue ReadValueFromStream(DataStream dataStream);

        void WriteServlinkTypeIdToStream(DataStream dataStream);

        int Compare(TextValue value1, TextValue value2);

        /// <summary>Parses culture-neutral text into a value of this type.</summary>
        /// <exception cref="ArgumentException">The text is not a valid value.</exception>
        TextValue CreateValue(string value);
    }

    /// <summary>A type whose value is a single primitive.</summary>
    public interface IBasicDataTypeDescriptor : IDataTypeDescriptor
    {
        IConvertible ConvertToPrimitive(TextValue value);
    }

    /// <summary>A type made of several element values.</summary>
    public interface ICompoundDataTypeDescriptor : IDataTypeDescriptor
    {
        IConvertible[] ConvertToPrimitive(TextValue value);
    }

    public interface INumericDescriptor : IDataTypeDescriptor
    {
        uint MaximumPercentageChange { get; set; }

        string Format(TextValue value, string numberFormat, IFormatProvider provider);

        string FormatValue(IFormattable value, CultureInfo cultureInfo);

        string[] FormatValues(IFormattable[] values, CultureInfo cultureInfo);

        string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage);

        string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage);

        string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue);

        string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue);

        string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue);

        string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue);
    }

    public interface IArrayDescriptor : IDataTypeDescriptor
    {
        int Size { get; }

        /// <summary>The element type.</summary>
        IDataTypeDescriptor DataTypeDescriptor { get; }
    }

    /// <summary>A type read from some bits of a base parameter.</summary>
    public interface IBitFieldDataTypeDescriptor : IDataTypeDescriptor
    {
        int BitPosition { get; }
    }
}
