using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Obtanix.Sid
{
    /// <summary>
    /// A parameter value as text, culture-neutral (invariant culture numbers, "True"/"False").
    /// A value is either a single text or a list of element values (arrays, structures, tables).
    /// Json.NET writes it by its fields: the text a property grid edits has no elements.
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(TextValueConverter))]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public class TextValue : IEquatable<TextValue>
    {
        /// <summary>
        /// Exactly one of _text and _elements is set: the text constructors leave _elements null,
        /// the element constructors leave _text null. A null _elements is what marks a single
        /// value.
        /// </summary>
        private readonly string _text;
        private readonly TextValue[] _elements;

        public TextValue(string value)
        {
            _text = value ?? string.Empty;
        }

        public TextValue(TextValue[] elements)
        {
            _elements = elements ?? new TextValue[0];
        }

        public TextValue(string[] elements)
            : this(elements == null ? new TextValue[0] : elements.Select(e => new TextValue(e)).ToArray())
        {
        }

        /// <summary>Element values typed in <paramref name="culture"/>.</summary>
        public TextValue(string[] elements, CultureInfo culture)
            : this(elements == null ? new TextValue[0] : elements.Select(e => new TextValue(e, culture)).ToArray())
        {
        }

        public TextValue(IConvertible value)
            : this(ToInvariantText(value))
        {
        }

        /// <summary>
        /// A value typed in <paramref name="culture"/>: a number is stored culture-neutral, other
        /// text as it is.
        /// </summary>
        public TextValue(string value, CultureInfo culture)
        {
            _text = value ?? string.Empty;
            // Only text that parses as a number in the given culture is rewritten. For example,
            // "1.234,5" in German becomes "1234.5". Any other text is stored as typed.
            if (culture != null && double.TryParse(_text, NumberStyles.Float | NumberStyles.AllowThousands, culture, out var number))
            {
                // Integers are tried as long first so their digits stay exact. Going through
                // double would turn 9007199254740993 into 9007199254740992.
                _text = long.TryParse(_text, NumberStyles.Integer | NumberStyles.AllowThousands, culture, out var whole)
                    ? whole.ToString(CultureInfo.InvariantCulture)
                    : number.ToString("R", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Splits "1 2  3" into a value of three elements.</summary>
        public static TextValue FromSpaceDelimited(string value)
        {
            // RemoveEmptyEntries keeps runs of whitespace from making empty elements. Null or
            // blank input gives an array of zero elements, not a single empty value.
            var parts = (value ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return new TextValue(parts);
        }

        private static string ToInvariantText(IConvertible value)
        {
            if (value == null) return string.Empty;
            switch (value)
            {
                // "R" keeps enough digits for AsDouble to read back the same double.
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                // "o" keeps the DateTime kind, which AsDateTime restores with RoundtripKind.
                case DateTime t: return t.ToString("o", CultureInfo.InvariantCulture);
                default: return value.ToString(CultureInfo.InvariantCulture);
            }
        }

        public bool IsArray => _elements != null;

        /// <summary>The element values; a single value is its own only element.</summary>
        public TextValue[] Elements => _elements ?? new[] { this };

        /// <summary>
        /// A single value counts as 1. An array can count 0.
        /// </summary>
        public int ElementCount => _elements?.Length ?? 1;

        public TextValue this[int index] => Elements[index];

        public string AsString()
        {
            // Nested arrays flatten into one space-separated line. An element that itself contains
            // a space makes the line split differently than it was built.
            return _elements == null ? _text : string.Join(" ", _elements.Select(e => e.AsString()));
        }

        /// <exception cref="FormatException">The text is not an integer.</exception>
        /// <exception cref="OverflowException">The integer does not fit.</exception>
        public int AsInt() => int.Parse(Single(), NumberStyles.Integer, CultureInfo.InvariantCulture);

        public byte AsByte() => byte.Parse(Single(), NumberStyles.Integer, CultureInfo.InvariantCulture);

        public sbyte AsSByte() => sbyte.Parse(Single(), NumberStyles.Integer, CultureInfo.InvariantCulture);

        public short AsShort() => short.Parse(Single(), NumberStyles.Integer, CultureInfo.InvariantCulture);

        public ushort AsUShort() => ushort.Parse(Single(), NumberStyles.Integer, CultureInfo.InvariantCulture);

        public uint AsUInt() => uint.Parse(Single(), NumberStyles.Integer, CultureInfo.InvariantCulture);

        public long AsLong() => long.Parse(Single(), NumberStyles.Integer, CultureInfo.InvariantCulture);

        public ulong AsULong() => ulong.Parse(Single(), NumberStyles.Integer, CultureInfo.InvariantCulture);

        /// <summary>
        /// Float allows no thousands separators, but stored numbers never have them, because the
        /// culture constructor writes invariant text.
        /// </summary>
        public double AsDouble() => double.Parse(Single(), NumberStyles.Float, CultureInfo.InvariantCulture);

        public float AsFloat() => float.Parse(Single(), NumberStyles.Float, CultureInfo.InvariantCulture);

        public decimal AsDecimal() => decimal.Parse(Single(), NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>"True"/"False" in any case, or an integer (non-zero is true).</summary>
        public bool AsBoolean()
        {
            // Trim is needed for the long fallback. For example, " -1 " reads as true and "0" as
            // false.
            var text = Single().Trim();
            if (bool.TryParse(text, out var b)) return b;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) return n != 0;
            throw new FormatException("'" + text + "' is not a boolean value.");
        }

        public DateTime AsDateTime() => DateTime.Parse(Single(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

        public TimeSpan AsTimeSpan() => TimeSpan.Parse(Single(), CultureInfo.InvariantCulture);

        /// <summary>True when the (single) value reads as a number.</summary>
        public bool IsNumeric => _elements == null && double.TryParse(_text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

        /// <summary>
        /// A one-element array is unwrapped, recursively. Zero or several elements throw a
        /// FormatException.
        /// </summary>
        private string Single()
        {
            if (_elements != null)
            {
                if (_elements.Length == 1) return _elements[0].Single();
                throw new FormatException("A value of " + _elements.Length + " elements is not a single value.");
            }
            return _text;
        }

        public override string ToString() => AsString();

        public bool Equals(TextValue other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            // A single value and a one-element array holding the same text are unequal, although
            // AsString gives the same text for both.
            if ((_elements == null) != (other._elements == null)) return false;
            if (_elements == null) return string.Equals(_text, other._text, StringComparison.Ordinal);
            return _elements.SequenceEqual(other._elements);
        }

        public override bool Equals(object obj) => Equals(obj as TextValue);

        public override int GetHashCode()
        {
            // Equal values give equal hashes, because the array hash is built from the element
            // hashes in order, as (17*31 + h0)*31 + h1 for two elements.
            if (_elements == null) return _text.GetHashCode();
            int hash = 17;
            foreach (var e in _elements) hash = hash * 31 + e.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Two nulls are equal. A null and a non-null value are not.
        /// </summary>
        public static bool operator ==(TextValue a, TextValue b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(TextValue a, TextValue b) => !(a == b);
    }
}
