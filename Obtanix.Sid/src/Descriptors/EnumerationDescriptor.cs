using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Named integer values. Values with no element are shown as <see cref="ElseText"/> when
    /// the enumeration has one. Json.NET writes it by its fields, as the binary formatter does.
    /// </summary>
    [Serializable]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public class EnumerationDescriptor
    {
        [Serializable]
        public class EnumerationElement
        {
            public EnumerationElement(string name, long value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; }

            public long Value { get; }

            public override string ToString() => Name;
        }

        public static readonly EnumerationDescriptor NullEnumerationDescriptor = new EnumerationDescriptor(string.Empty, new EnumerationElement[0]);

        private readonly ParameterName _name;
        private readonly EnumerationElement[] _elements;

        [NonSerialized]
        private object _translations;

        public EnumerationDescriptor(string name, EnumerationElement[] elements)
            : this(name, elements, null)
        {
        }

        public EnumerationDescriptor(string name, EnumerationElement[] elements, string elseText)
        {
            _name = new ParameterName(name ?? string.Empty);
            _elements = elements ?? new EnumerationElement[0];
            ElseText = elseText;
        }

        /// <summary>From element names and values (an object-file enumeration: name to value).</summary>
        public EnumerationDescriptor(string name, IDictionary elements)
            : this(name, elements.Cast<DictionaryEntry>()
                .Select(e => new EnumerationElement(Convert.ToString(e.Key, CultureInfo.InvariantCulture), Convert.ToInt64(e.Value, CultureInfo.InvariantCulture)))
                .ToArray())
        {
        }

        public ParameterName Name => _name;

        public EnumerationElement[] Elements => _elements;

        /// <summary>True when the element (by name and value) is one of this enumeration's.</summary>
        public bool IsDefined(EnumerationElement element)
        {
            return element != null && System.Array.Exists(_elements, e => e.Name == element.Name && e.Value == element.Value);
        }

        /// <summary>Text shown for a value that has no element; null when there is none.</summary>
        public string ElseText { get; }

        /// <summary>An enumeration without elements: its values are shown as numbers.</summary>
        public bool IsAnalog => _elements.Length == 0;

        /// <summary>Localized texts of the elements, kept here by the localization layer.</summary>
        public object Translations
        {
            get => _translations;
            set => _translations = value;
        }

        public RangeLimitDescriptor MinimumRangeLimit
            => _elements.Length == 0 ? null : new RangeLimitDescriptor(true, new TextValue(_elements.Min(e => e.Value).ToString(CultureInfo.InvariantCulture)));

        public RangeLimitDescriptor MaximumRangeLimit
            => _elements.Length == 0 ? null : new RangeLimitDescriptor(true, new TextValue(_elements.Max(e => e.Value).ToString(CultureInfo.InvariantCulture)));

        public EnumerationElement FindElement(string name) => _elements.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.Ordinal));

        public EnumerationElement FindElement(long value) => _elements.FirstOrDefault(e => e.Value == value);

        /// <summary>The number of a value given by element name or as a number.</summary>
        /// <exception cref="FormatException">The text is neither an element name nor a number.</exception>
        public double GetValue(TextValue value)
        {
            var element = FindElement(value.AsString());
            if (element != null) return element.Value;
            if (value.IsNumeric) return value.AsDouble();
            throw new FormatException("'" + value + "' is not an element of enumeration " + _name.DisplayName + ".");
        }

        /// <summary>The element name of a number, else the else text, else the number.</summary>
        public string GetName(long value)
        {
            var element = FindElement(value);
            if (element != null) return element.Name;
            return ElseText ?? value.ToString(CultureInfo.InvariantCulture);
        }

        public override string ToString() => _name.DisplayName;

        public override bool Equals(object obj)
        {
            if (!(obj is EnumerationDescriptor other)) return false;
            return _name.Equals(other._name) && ElseText == other.ElseText && _elements.Length == other._elements.Length
                && _elements.Zip(other._elements, (a, b) => a.Name == b.Name && a.Value == b.Value).All(x => x);
        }

        public override int GetHashCode() => _name.GetHashCode();
    }

    /// <summary>An integer shown as the names of an enumeration. Text values are element names.</summary>
    [Serializable]
    public class EnumeratedIntegerDescriptor : IntegerDescriptor
    {
        private readonly EnumerationDescriptor _enumeration;

        public EnumeratedIntegerDescriptor(int size, EnumerationDescriptor enumeration, bool isSigned)
            : base(size, isSigned)
        {
            _enumeration = enumeration ?? EnumerationDescriptor.NullEnumerationDescriptor;
        }

        public EnumerationDescriptor Enumeration => _enumeration;

        public override Type PrimitiveType => typeof(string);

        public override object PrimitiveSampleValue => _enumeration.Elements.Length > 0 ? _enumeration.Elements[0].Name : string.Empty;

        /// <summary>An element name, or a number the integer can hold.</summary>
        public override bool CanParse(TextValue inputValue)
        {
            if (inputValue == null) return false;
            return _enumeration.FindElement(inputValue.AsString()) != null || TryParseInteger(inputValue.AsString(), out _);
        }

        public override IConvertible ConvertToPrimitive(TextValue value)
        {
            CheckValue(value);
            return _enumeration.GetName(ToDeviceInteger(value));
        }

        public override TextValue CreateValue(string value)
        {
            if (!CanParse(new TextValue(value)))
                throw new ArgumentException("'" + value + "' is not an element of enumeration " + _enumeration.Name.DisplayName + ".", nameof(value));
            return new TextValue(_enumeration.GetName(ToDeviceInteger(new TextValue(value))));
        }

        protected override long ToDeviceInteger(TextValue value)
        {
            var element = value == null ? null : _enumeration.FindElement(value.AsString());
            if (element != null) return element.Value;
            return base.ToDeviceInteger(value);
        }

        public override TextValue UserToDevice(TextValue userValue) => new TextValue(ToDeviceInteger(userValue).ToString(CultureInfo.InvariantCulture));

        public override TextValue DeviceToUser(TextValue deviceValue, string format, CultureInfo cultureInfo)
            => new TextValue(_enumeration.GetName(ToDeviceInteger(deviceValue)));

        /// <summary>Reads the integer and returns its element name.</summary>
        public override TextValue ReadValueFromStream(Obtanix.Utility.DataStream dataStream)
        {
            var number = long.Parse(ReadIntegerText(dataStream), CultureInfo.InvariantCulture);
            return new TextValue(_enumeration.GetName(number));
        }

        public override int Compare(TextValue value1, TextValue value2) => ToDeviceInteger(value1).CompareTo(ToDeviceInteger(value2));

        public override string ToString() => (IsSigned ? "Int" : "UInt") + Size + " Enum";

        public override bool Equals(object obj) => base.Equals(obj) && Equals(((EnumeratedIntegerDescriptor)obj)._enumeration, _enumeration);

        public override int GetHashCode() => base.GetHashCode() ^ _enumeration.GetHashCode();
    }
}
