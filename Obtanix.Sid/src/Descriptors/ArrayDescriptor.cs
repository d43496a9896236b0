/*
 * Describes arrays and structures of data types, and converts their values between text,
 * primitives and a device byte stream. ArrayDescriptor holds an element type, a count and an
 * optional expression. When the expression has an effect, users see float elements, and
 * UserToDevice and DeviceToUser map each element through it. The stream methods always use the
 * device element type. MultiParameterArrayDescriptor takes its size from its element names.
 * StructureDescriptor holds one descriptor per field, and it checks, reads and writes the fields
 * in their declared order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A fixed number of values of one element type, stored back to back on the device. With an
    /// expression, user values are device values scaled by it.
    /// </summary>
    [Serializable]
    public class ArrayDescriptor : DataTypeDescriptorBase, IArrayDescriptor, ICompoundDataTypeDescriptor
    {
        /// <summary>
        /// The device element type. It is never null, because the constructor throws for null.
        /// </summary>
        private readonly IDataTypeDescriptor _elementType;
        private readonly int _size;
        /// <summary>
        /// May be null, which means no scaling.
        /// </summary>
        private readonly ExpressionDescriptor _expression;

        public ArrayDescriptor(IDataTypeDescriptor elementType, int size)
            : this(elementType, size, null)
        {
        }

        public ArrayDescriptor(IDataTypeDescriptor elementType, int size, ExpressionDescriptor expression)
        {
            _elementType = elementType ?? throw new ArgumentNullException(nameof(elementType));
            _size = size;
            _expression = expression;
        }

        public int Size => _size;

        /// <summary>The element type as the user sees it (float when an expression scales it).</summary>
        public IDataTypeDescriptor DataTypeDescriptor
            => HasScaling ? new FloatDescriptor(FloatDescriptor.PrecisionEnum.Full) : _elementType;

        /// <summary>The element type the device holds.</summary>
        public override IDataTypeDescriptor DeviceDataType => _elementType;

        public ExpressionDescriptor Expression => _expression;

        /// <summary>
        /// A null expression, or one with no effect, leaves user and device values identical.
        /// </summary>
        private bool HasScaling => _expression != null && _expression.HasAnEffect;

        /// <summary>
        /// For example, a 2-byte element with size 10 gives 20 bytes.
        /// </summary>
        public override int ByteCount => _elementType.ByteCount * _size;

        /// <summary>
        /// Follows the user-facing type, so a scaled array reports float primitives.
        /// </summary>
        public override Type PrimitiveType => DataTypeDescriptor.PrimitiveType;

        public override object PrimitiveSampleValue => DataTypeDescriptor.PrimitiveSampleValue;

        public override RangeLimitDescriptor DefaultMinimumRangeLimit() => DataTypeDescriptor.DefaultMinimumRangeLimit();

        public override RangeLimitDescriptor DefaultMaximumRangeLimit() => DataTypeDescriptor.DefaultMaximumRangeLimit();

        /// <summary>
        /// A value that already has Size elements, or is an array, is used as it is. Anything else
        /// is split as space-delimited text, so "1 2 3" becomes three elements.
        /// </summary>
        private TextValue Elements(TextValue value)
            => value.ElementCount == _size || value.IsArray ? value : TextValue.FromSpaceDelimited(value.AsString());

        /// <summary>A whole array value: Size elements, each valid; an element value is checked as one element.</summary>
        public override bool CanParse(TextValue inputValue)
        {
            if (inputValue == null) return false;
            var elements = Elements(inputValue);
            // A single element on an array longer than one is checked as an element value, which
            // lets one cell be validated alone.
            if (elements.ElementCount == 1 && _size != 1)
                return DataTypeDescriptor.CanParse(elements[0]);
            return elements.ElementCount == _size && elements.Elements.All(DataTypeDescriptor.CanParse);
        }

        /// <summary>
        /// The user element type is cast to IBasicDataTypeDescriptor, so an element type that does
        /// not implement it gives an InvalidCastException. The count is checked first.
        /// </summary>
        public IConvertible[] ConvertToPrimitive(TextValue value)
        {
            var elements = Elements(value);
            if (elements.ElementCount != _size)
                throw new ArgumentException("The value has " + elements.ElementCount + " elements, the array " + _size + ".");
            return elements.Elements.Select(e => ((IBasicDataTypeDescriptor)DataTypeDescriptor).ConvertToPrimitive(e)).ToArray();
        }

        /// <summary>A device value of an element (or of all elements) from the user value.</summary>
        public override TextValue UserToDevice(TextValue userValue)
        {
            // Without scaling, the same value object is returned.
            if (!HasScaling) return userValue;
            // An array value is converted element by element through this same method. A single
            // element is inverted through the expression and then formatted for the device type.
            if (userValue.IsArray)
                return new TextValue(userValue.Elements.Select(UserToDevice).ToArray());
            return new TextValue(FormatDevice(_expression.InverseEvaluate(userValue.AsDouble())));
        }

        public override TextValue DeviceToUser(TextValue deviceValue, string format, CultureInfo cultureInfo)
        {
            if (!HasScaling) return deviceValue;
            if (deviceValue.IsArray)
                return new TextValue(deviceValue.Elements.Select(e => DeviceToUser(e, format, cultureInfo)).ToArray());
            // The expression is applied to the device element to get the user value.
            return _expression.Evaluate(deviceValue);
        }

        /// <summary>
        /// Integer element types are rounded with Math.Round, which rounds halves to even, so 2.5
        /// gives "2" and 3.5 gives "4". The "R" format with the invariant culture keeps the text
        /// round-trippable.
        /// </summary>
        private string FormatDevice(double value)
            => _elementType is IntegerDescriptor ? Math.Round(value).ToString("R", CultureInfo.InvariantCulture) : value.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>Writes one element value, or all elements of an array value, in device units.</summary>
        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // Uses the device element type rather than the float user type, so the value must
            // already be in device units.
            foreach (var element in value.Elements)
                _elementType.WriteValueToStream(element, dataStream);
        }

        /// <summary>Reads Size elements (device units).</summary>
        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            // Reads exactly Size elements in sequence, advancing the stream by ByteCount.
            var values = new TextValue[_size];
            for (int i = 0; i < _size; i++)
                values[i] = _elementType.ReadValueFromStream(dataStream);
            return new TextValue(values);
        }

        /// <summary>The element values of an array value.</summary>
        public IEnumerable<TextValue> ExtractValues(TextValue value) => Elements(value).Elements;

        /// <summary>
        /// Compares element by element, and the first element that differs decides. For example, [1
        /// 2] against [1 3] compares 2 with 3 and comes out negative. If one array is a prefix of
        /// the other, the shorter sorts first.
        /// </summary>
        public override int Compare(TextValue value1, TextValue value2)
        {
            var a = Elements(value1).Elements;
            var b = Elements(value2).Elements;
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                int c = DataTypeDescriptor.Compare(a[i], b[i]);
                if (c != 0) return c;
            }
            return a.Length.CompareTo(b.Length);
        }

        public override TextValue CreateValue(string value)
        {
            // Splits on spaces and needs exactly Size parts. Each part is created by the
            // user-facing type, which throws for an invalid element.
            var elements = TextValue.FromSpaceDelimited(value);
            if (elements.ElementCount != _size)
                throw new ArgumentException("The value has " + elements.ElementCount + " elements, the array " + _size + ".", nameof(value));
            return new TextValue(elements.Elements.Select(e => DataTypeDescriptor.CreateValue(e.AsString())).ToArray());
        }

        /// <summary>
        /// For example, eight-bit boolean elements with size 4 give "Boolean8[4]".
        /// </summary>
        public override string ToString() => _elementType + "[" + _size + "]";
    }

    /// <summary>An array whose elements are separate device parameters of one type.</summary>
    [Serializable]
    public class MultiParameterArrayDescriptor : ArrayDescriptor
    {
        /// <summary>
        /// Null element names give an array of size 0 with an empty ElementNames.
        /// </summary>
        public MultiParameterArrayDescriptor(IDataTypeDescriptor elementType, ParameterName[] elementNames, ExpressionDescriptor expression)
            : base(elementType, elementNames?.Length ?? 0, expression)
        {
            ElementNames = elementNames ?? new ParameterName[0];
        }

        public ParameterName[] ElementNames { get; }
    }

    /// <summary>Values of several types stored back to back, as one value of several elements.</summary>
    [Serializable]
    public class StructureDescriptor : DataTypeDescriptorBase, ICompoundDataTypeDescriptor
    {
        /// <summary>
        /// Never null after construction. The order of the fields is the order on the device.
        /// </summary>
        private readonly IDataTypeDescriptor[] _fields;

        public StructureDescriptor(IDataTypeDescriptor[] fields)
        {
            _fields = fields ?? new IDataTypeDescriptor[0];
        }

        public IDataTypeDescriptor[] Fields => _fields;

        /// <summary>
        /// For example, fields of 1, 2 and 4 bytes give 7.
        /// </summary>
        public override int ByteCount => _fields.Sum(f => f.ByteCount);

        public override Type PrimitiveType => typeof(IConvertible[]);

        /// <summary>
        /// One slot per field, each null.
        /// </summary>
        public override object PrimitiveSampleValue => new IConvertible[_fields.Length];

        /// <summary>
        /// Structures have no default limits and are never range constrained.
        /// </summary>
        public override RangeLimitDescriptor DefaultMinimumRangeLimit() => null;

        public override RangeLimitDescriptor DefaultMaximumRangeLimit() => null;

        public override bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum) => false;

        public override bool CanParse(TextValue inputValue)
        {
            // The field count must match exactly. Unlike arrays, no space-delimited splitting is
            // tried here.
            if (inputValue == null || inputValue.ElementCount != _fields.Length) return false;
            for (int i = 0; i < _fields.Length; i++)
                if (!_fields[i].CanParse(inputValue[i])) return false;
            return true;
        }

        public IConvertible[] ConvertToPrimitive(TextValue value)
        {
            CheckValue(value);
            // Each field type must implement IBasicDataTypeDescriptor for the cast to succeed.
            return _fields.Select((f, i) => ((IBasicDataTypeDescriptor)f).ConvertToPrimitive(value[i])).ToArray();
        }

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // An invalid value throws a FormatException before any byte is written.
            CheckValue(value);
            for (int i = 0; i < _fields.Length; i++)
                _fields[i].WriteValueToStream(value[i], dataStream);
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            // Reads the fields in the same order that WriteValueToStream writes them.
            return new TextValue(_fields.Select(f => f.ReadValueFromStream(dataStream)).ToArray());
        }

        public override TextValue CreateValue(string value)
        {
            var elements = TextValue.FromSpaceDelimited(value);
            if (elements.ElementCount != _fields.Length)
                throw new ArgumentException("The value has " + elements.ElementCount + " fields, the structure " + _fields.Length + ".", nameof(value));
            // Each field's own CreateValue checks and may normalize its part. For example, a
            // Boolean field given "1" becomes "True".
            return new TextValue(_fields.Select((f, i) => f.CreateValue(elements[i].AsString())).ToArray());
        }

        public override string ToString() => "Structure(" + string.Join(", ", _fields.Select(f => f.ToString())) + ")";
    }
}
