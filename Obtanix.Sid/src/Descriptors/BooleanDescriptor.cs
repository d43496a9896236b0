using System;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>A boolean held in <see cref="Size"/> bits: zero is false, anything else true. Text is "True"/"False".</summary>
    [Serializable]
    public class BooleanDescriptor : DataTypeDescriptorBase, IBasicDataTypeDescriptor
    {
        private readonly int _size;

        public BooleanDescriptor(int size)
        {
            _size = size <= 0 ? 8 : size;
        }

        /// <summary>Bits.</summary>
        public int Size => _size;

        public override int ByteCount => (_size + 7) / 8;

        public override Type PrimitiveType => typeof(bool);

        public override object PrimitiveSampleValue => false;

        public override RangeLimitDescriptor DefaultMinimumRangeLimit() => new RangeLimitDescriptor(true, new TextValue(bool.FalseString));

        public override RangeLimitDescriptor DefaultMaximumRangeLimit() => new RangeLimitDescriptor(true, new TextValue(bool.TrueString));

        /// <summary>"True"/"False" in any case, 0 or 1.</summary>
        public override bool CanParse(TextValue inputValue)
        {
            if (inputValue == null) return false;
            var text = inputValue.AsString().Trim();
            return bool.TryParse(text, out _) || text == "0" || text == "1";
        }

        public override TextValue CreateValue(string value)
        {
            var textValue = base.CreateValue(value);
            return new TextValue(textValue.AsBoolean().ToString());
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            CheckValue(value);
            return value.AsBoolean();
        }

        public override int Compare(TextValue value1, TextValue value2) => value1.AsBoolean().CompareTo(value2.AsBoolean());

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            CheckValue(value);
            dataStream.WriteUnsigned(value.AsBoolean() ? 1UL : 0UL, ByteCount);
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            return new TextValue((dataStream.ReadUnsigned(ByteCount) != 0).ToString());
        }

        protected override byte ServlinkTypeId => 0x01;

        public override string ToString() => "Boolean" + _size;

        public override bool Equals(object obj) => obj != null && obj.GetType() == GetType() && ((BooleanDescriptor)obj)._size == _size;

        public override int GetHashCode() => _size;
    }

    /// <summary>One bit of a base integer parameter, read as a boolean.</summary>
    [Serializable]
    public class BitFieldBooleanDescriptor : BooleanDescriptor, IBitFieldDataTypeDescriptor
    {
        public BitFieldBooleanDescriptor(IntegerDescriptor baseDataType, int bitPosition)
            : base(1)
        {
            BaseDataType = baseDataType;
            BitPosition = bitPosition;
        }

        /// <summary>The type of the parameter the bit is read from.</summary>
        public IntegerDescriptor BaseDataType { get; }

        public int BitPosition { get; }

        public override IDataTypeDescriptor DeviceDataType => BaseDataType;

        /// <summary>The bit's value in a base value.</summary>
        public TextValue Extract(TextValue baseValue)
        {
            ulong v = unchecked((ulong)baseValue.AsLong());
            return new TextValue((((v >> BitPosition) & 1UL) != 0).ToString());
        }

        /// <summary>The base value with this bit set to <paramref name="value"/>.</summary>
        public TextValue Insert(TextValue baseValue, TextValue value)
        {
            long v = baseValue.AsLong();
            long mask = 1L << BitPosition;
            v = value.AsBoolean() ? (v | mask) : (v & ~mask);
            return new TextValue(v.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public override string ToString() => "Bit " + BitPosition;
    }

    /// <summary>An integer of named bits; each named bit is also offered as a boolean parameter "Name-Field".</summary>
    [Serializable]
    public class BitFieldsDescriptor : IntegerDescriptor
    {
        private readonly string[] _bitFieldNames;

        public BitFieldsDescriptor(int size, bool isSigned)
            : this(size, isSigned, DefaultNames(size))
        {
        }

        public BitFieldsDescriptor(int size, bool isSigned, string[] bitFieldNames)
            : base(size, isSigned)
        {
            _bitFieldNames = bitFieldNames ?? DefaultNames(size);
        }

        private static string[] DefaultNames(int size)
        {
            var names = new string[size];
            for (int i = 0; i < size; i++) names[i] = "BitField" + i;
            return names;
        }

        /// <summary>One name a bit position; null where the bit is unnamed.</summary>
        public string[] BitFieldNames => _bitFieldNames;

        /// <summary>Bit fields are never range constrained.</summary>
        public override bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum) => false;

        public override string ToString() => "BitFields " + Size;
    }

    /// <summary>Several bits of a base integer parameter, read as an unsigned integer.</summary>
    [Serializable]
    public class BitFieldIntegerDescriptor : IntegerDescriptor, IBitFieldDataTypeDescriptor
    {
        public BitFieldIntegerDescriptor(int bitPosition, int size)
            : base(size, false)
        {
            BitPosition = bitPosition;
        }

        public int BitPosition { get; }
    }

    /// <summary>Several bits of a base integer parameter, read as an enumeration.</summary>
    [Serializable]
    public class BitFieldEnumeratedIntegerDescriptor : EnumeratedIntegerDescriptor, IBitFieldDataTypeDescriptor
    {
        public BitFieldEnumeratedIntegerDescriptor(int bitPosition, int size, EnumerationDescriptor enumeration)
            : base(size, enumeration, false)
        {
            BitPosition = bitPosition;
        }

        public int BitPosition { get; }
    }

    /// <summary>An integer whose bits are named events or flags.</summary>
    [Serializable]
    public class BitVectorDescriptor : IntegerDescriptor
    {
        private readonly ParameterName[] _bitNames;

        public BitVectorDescriptor(int size, bool isSigned, ParameterName[] bitNames)
            : base(size, isSigned)
        {
            _bitNames = bitNames ?? new ParameterName[size];
        }

        /// <summary>One name a bit position; null where the bit is unnamed.</summary>
        public ParameterName[] BitNames => _bitNames;

        public override string ToString() => "BitVector " + Size;
    }

    /// <summary>A named bit of a bit vector.</summary>
    [Serializable]
    public class BitDescriptor
    {
        public BitDescriptor(ParameterName name, int position)
        {
            Name = name;
            Position = position;
        }

        public ParameterName Name { get; }

        public int Position { get; }
    }
}
