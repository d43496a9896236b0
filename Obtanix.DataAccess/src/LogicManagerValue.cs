/*
 * Models a logic manager value and converts it between three forms: the binary device layout in a
 * DataStream, the ten-element TextValue, and display text. Operators are kept as enums, while each
 * input is resolved to an element of the descriptor's input enumeration for that position, or null
 * for no input. The stream constructor and WriteToStream share one field order, as do the
 * TextValue constructor and ToTextValue, so each pair must change together. IsValid checks a value
 * against a descriptor afterwards, because the stream and text constructors accept operator
 * numbers that the enums do not define.
 */
using System;
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The value of a logic manager: three inputs, each chosen from an enumeration of the
    /// descriptor and passed through a unary operator, combined left to right by two binary
    /// operators, with an on delay and an off delay applied to the result.
    /// On the device (and in a TextValue) the fields are, in order: delay on, delay off, unary 1,
    /// binary 1, unary 2, binary 2, unary 3, input 1, input 2, input 3; in a stream the delays are
    /// UInt32, operators UInt8 and inputs Int32 enumeration values.
    /// </summary>
    [Serializable]
    public partial class LogicManagerValue : IEquatable<LogicManagerValue>
    {
        /// <summary>None and Always ignore the input: false and true.</summary>
        public enum UnaryOperator : byte
        {
            /// <summary>
            /// These numbers are the bytes stored on the device and in the stream.
            /// </summary>
            None = 0,
            Always = 1,
            Input = 2,
            NotInput = 3
        }

        public enum BinaryOperator : byte
        {
            And = 0,
            Or = 1,
            Xor = 2,
            Nand = 3,
            Nor = 4,
            Xnor = 5
        }

        /// <summary>
        /// The number of elements in the TextValue form, checked by the TextValue constructor.
        /// </summary>
        private const int FieldCount = 10;

        public LogicManagerValue(uint delayOn, uint delayOff,
            UnaryOperator unaryOperator1, BinaryOperator binaryOperator1,
            UnaryOperator unaryOperator2, BinaryOperator binaryOperator2,
            UnaryOperator unaryOperator3,
            string inputSelector1, string inputSelector2, string inputSelector3,
            LogicManagerDescriptor descriptor)
        {
            DelayOn = delayOn;
            DelayOff = delayOff;
            UnaryOperator1 = unaryOperator1;
            BinaryOperator1 = binaryOperator1;
            UnaryOperator2 = unaryOperator2;
            BinaryOperator2 = binaryOperator2;
            UnaryOperator3 = unaryOperator3;
            // Inputs are looked up by name, or by number written as text. An empty name gives
            // null, and a name found in neither way throws ArgumentException.
            InputSelector1 = FindInput(descriptor, 0, inputSelector1);
            InputSelector2 = FindInput(descriptor, 1, inputSelector2);
            InputSelector3 = FindInput(descriptor, 2, inputSelector3);
        }

        /// <summary>Reads the device form from the stream.</summary>
        public LogicManagerValue(DataStream dataStream, LogicManagerDescriptor descriptor)
        {
            // Must read in the same order WriteToStream writes: 4 + 4 bytes of delays, 5 operator
            // bytes and 3 × 4 bytes of inputs, 25 bytes in all.
            DelayOn = dataStream.ReadUInt32();
            DelayOff = dataStream.ReadUInt32();
            // The byte is cast unchecked, so an undefined operator such as 9 is kept as it is.
            UnaryOperator1 = (UnaryOperator)dataStream.ReadUInt8();
            BinaryOperator1 = (BinaryOperator)dataStream.ReadUInt8();
            UnaryOperator2 = (UnaryOperator)dataStream.ReadUInt8();
            BinaryOperator2 = (BinaryOperator)dataStream.ReadUInt8();
            UnaryOperator3 = (UnaryOperator)dataStream.ReadUInt8();
            // An input number with no element becomes null if it is 0. Otherwise it becomes a new
            // element named after the number, for example 7 becomes "7".
            InputSelector1 = FindInput(descriptor, 0, dataStream.ReadInt32());
            InputSelector2 = FindInput(descriptor, 1, dataStream.ReadInt32());
            InputSelector3 = FindInput(descriptor, 2, dataStream.ReadInt32());
        }

        /// <summary>From the text form (ten elements, see the class summary), e.g. a descriptor's initial value.</summary>
        public LogicManagerValue(TextValue value, LogicManagerDescriptor descriptor)
        {
            // Checks the field count before any element is read, so a short TextValue fails with a
            // clear message instead of an index error.
            if (value.ElementCount != FieldCount)
            {
                throw new FormatException("A logic manager value has " + FieldCount + " fields, not " + value.ElementCount + ".");
            }
            DelayOn = value[0].AsUInt();
            DelayOff = value[1].AsUInt();
            // Operator names are parsed ignoring case. Enum.Parse also accepts numeric text, so
            // "2" gives Input, and "9" gives an undefined operator rather than an error.
            UnaryOperator1 = ParseOperator<UnaryOperator>(value[2]);
            BinaryOperator1 = ParseOperator<BinaryOperator>(value[3]);
            UnaryOperator2 = ParseOperator<UnaryOperator>(value[4]);
            BinaryOperator2 = ParseOperator<BinaryOperator>(value[5]);
            UnaryOperator3 = ParseOperator<UnaryOperator>(value[6]);
            InputSelector1 = FindInput(descriptor, 0, value[7].AsString());
            InputSelector2 = FindInput(descriptor, 1, value[8].AsString());
            InputSelector3 = FindInput(descriptor, 2, value[9].AsString());
        }

        public LogicManagerValue(LogicManagerValue other)
        {
            DelayOn = other.DelayOn;
            DelayOff = other.DelayOff;
            UnaryOperator1 = other.UnaryOperator1;
            BinaryOperator1 = other.BinaryOperator1;
            UnaryOperator2 = other.UnaryOperator2;
            BinaryOperator2 = other.BinaryOperator2;
            UnaryOperator3 = other.UnaryOperator3;
            // The inputs refer to the same element objects as the source value; only the
            // references are copied.
            InputSelector1 = other.InputSelector1;
            InputSelector2 = other.InputSelector2;
            InputSelector3 = other.InputSelector3;
        }

        public uint DelayOn { get; set; }

        public uint DelayOff { get; set; }

        public UnaryOperator UnaryOperator1 { get; set; }

        public UnaryOperator UnaryOperator2 { get; set; }

        public UnaryOperator UnaryOperator3 { get; set; }

        public BinaryOperator BinaryOperator1 { get; set; }

        public BinaryOperator BinaryOperator2 { get; set; }

        public EnumerationDescriptor.EnumerationElement InputSelector1 { get; set; }

        public EnumerationDescriptor.EnumerationElement InputSelector2 { get; set; }

        public EnumerationDescriptor.EnumerationElement InputSelector3 { get; set; }

        /// <summary>The logic as text, e.g. "(NotInput(A) And Input(B)) Or Always".</summary>
        public string DefaultText
        {
            get
            {
                // The parentheses show that the first binary operator is applied before the
                // second. For Input(A), And, NotInput(B), Or and Always the result is "(Input(A)
                // And NotInput(B)) Or Always".
                return "(" + Term(UnaryOperator1, InputSelector1) + " " + BinaryOperator1 + " " + Term(UnaryOperator2, InputSelector2) + ") "
                    + BinaryOperator2 + " " + Term(UnaryOperator3, InputSelector3);
            }
        }

        public string DelayOnAsString(string numberFormat, IFormatProvider formatProvider)
        {
            // Formats the raw unit count. For example, 1500 with "N2" and an en-US culture gives
            // "1,500.00".
            return DelayOn.ToString(numberFormat, formatProvider);
        }

        public string DelayOffAsString(string numberFormat, IFormatProvider formatProvider)
        {
            return DelayOff.ToString(numberFormat, formatProvider);
        }

        /// <summary>
        /// True when every input that its operator uses is an element of the descriptor's input
        /// enumeration.
        /// </summary>
        public static bool IsValid(LogicManagerValue value, LogicManagerDescriptor descriptor)
        {
            // A null value or descriptor is invalid. Each unary operator must be defined, and
            // Input and NotInput need an input whose name is in that position's enumeration. Both
            // binary operators must be defined.
            if (value == null || descriptor == null)
            {
                return false;
            }
            return IsValidInput(descriptor, 0, value.UnaryOperator1, value.InputSelector1)
                && IsValidInput(descriptor, 1, value.UnaryOperator2, value.InputSelector2)
                && IsValidInput(descriptor, 2, value.UnaryOperator3, value.InputSelector3)
                && Enum.IsDefined(typeof(BinaryOperator), value.BinaryOperator1)
                && Enum.IsDefined(typeof(BinaryOperator), value.BinaryOperator2);
        }

        public void WriteToStream(DataStream dataStream)
        {
            dataStream.WriteUInt32(DelayOn);
            dataStream.WriteUInt32(DelayOff);
            dataStream.WriteUInt8((byte)UnaryOperator1);
            dataStream.WriteUInt8((byte)BinaryOperator1);
            dataStream.WriteUInt8((byte)UnaryOperator2);
            dataStream.WriteUInt8((byte)BinaryOperator2);
            dataStream.WriteUInt8((byte)UnaryOperator3);
            // A null input is written as 0. The stream constructor turns 0 back into null only
            // when the enumeration has no element with value 0.
            dataStream.WriteInt32(InputValue(InputSelector1));
            dataStream.WriteInt32(InputValue(InputSelector2));
            dataStream.WriteInt32(InputValue(InputSelector3));
        }

        public TextValue ToTextValue()
        {
            // Delays use the invariant culture, so the text form does not depend on the user's
            // culture. Null inputs become empty strings, which the TextValue constructor reads
            // back as null.
            return new TextValue(new[]
            {
                DelayOn.ToString(CultureInfo.InvariantCulture), DelayOff.ToString(CultureInfo.InvariantCulture),
                UnaryOperator1.ToString(), BinaryOperator1.ToString(), UnaryOperator2.ToString(),
                BinaryOperator2.ToString(), UnaryOperator3.ToString(),
                InputSelector1?.Name ?? string.Empty, InputSelector2?.Name ?? string.Empty, InputSelector3?.Name ?? string.Empty
            });
        }

        public bool Equals(LogicManagerValue other)
        {
            // Inputs are compared by name and value through SameInput rather than by reference, so
            // copies and re-read values can still be equal.
            return other != null
                && DelayOn == other.DelayOn && DelayOff == other.DelayOff
                && UnaryOperator1 == other.UnaryOperator1 && UnaryOperator2 == other.UnaryOperator2 && UnaryOperator3 == other.UnaryOperator3
                && BinaryOperator1 == other.BinaryOperator1 && BinaryOperator2 == other.BinaryOperator2
                && SameInput(InputSelector1, other.InputSelector1) && SameInput(InputSelector2, other.InputSelector2)
                && SameInput(InputSelector3, other.InputSelector3);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LogicManagerValue);
        }

        public override int GetHashCode()
        {
            // Uses only the delays and the first two operators. Every field used here is also
            // compared by Equals, so equal values get equal hashes.
            return (int)DelayOn ^ ((int)DelayOff << 8) ^ ((int)UnaryOperator1 << 16) ^ ((int)BinaryOperator1 << 20);
        }

        public override string ToString()
        {
            return DefaultText;
        }

        private static string Term(UnaryOperator op, EnumerationDescriptor.EnumerationElement input)
        {
            // None and Always use no input, so none is shown even if one is set.
            if (op == UnaryOperator.None || op == UnaryOperator.Always)
            {
                return op.ToString();
            }
            // Input or NotInput with no input shows "?", for example "Input(?)".
            return op + "(" + (input == null ? "?" : input.Name) + ")";
        }

        private static T ParseOperator<T>(TextValue text) where T : struct
        {
            return (T)Enum.Parse(typeof(T), text.AsString(), true);
        }

        private static int InputValue(EnumerationDescriptor.EnumerationElement input)
        {
            return input == null ? 0 : (int)input.Value;
        }

        private static bool SameInput(EnumerationDescriptor.EnumerationElement a, EnumerationDescriptor.EnumerationElement b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            return a.Name == b.Name && a.Value == b.Value;
        }

        private static EnumerationDescriptor InputEnumeration(LogicManagerDescriptor descriptor, int index)
        {
            // With no descriptor, no enumeration array, or an index past its end, the result is
            // null, and callers then find no element.
            var enumerations = descriptor?.InputEnumerations;
            return enumerations == null || index >= enumerations.Length ? null : enumerations[index];
        }

        private static EnumerationDescriptor.EnumerationElement FindInput(LogicManagerDescriptor descriptor, int index, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            var enumeration = InputEnumeration(descriptor, index);
            var element = enumeration?.FindElement(name);
            if (element == null)
            {
                long number;
                // If no element has the name itself, the name is tried as a number in the
                // invariant culture: "3" finds the element with value 3.
                if (enumeration != null && long.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    element = enumeration.FindElement(number);
                }
            }
            if (element == null)
            {
                // With a null descriptor, the message has an empty descriptor name.
                throw new ArgumentException("'" + name + "' is not an input of " + descriptor?.Name.DisplayName + ".");
            }
            return element;
        }

        /// <summary>The element of the value; 0 with no element of its own is no input (null).</summary>
        private static EnumerationDescriptor.EnumerationElement FindInput(LogicManagerDescriptor descriptor, int index, int value)
        {
            var enumeration = InputEnumeration(descriptor, index);
            var element = enumeration?.FindElement(value);
            // A 0 that matches no element, including when there is no enumeration, means no input.
            if (element == null && value == 0)
            {
                return null;
            }
            return element ?? new EnumerationDescriptor.EnumerationElement(value.ToString(CultureInfo.InvariantCulture), value);
        }

        private static bool IsValidInput(LogicManagerDescriptor descriptor, int index, UnaryOperator op, EnumerationDescriptor.EnumerationElement input)
        {
            if (!Enum.IsDefined(typeof(UnaryOperator), op))
            {
                return false;
            }
            if (op == UnaryOperator.None || op == UnaryOperator.Always)
            {
                return true;
            }
            var enumeration = InputEnumeration(descriptor, index);
            // Checks by name only, so an element made up from an unknown number, such as "7", is
            // valid only if the enumeration has an element with that name.
            return input != null && enumeration != null && enumeration.FindElement(input.Name) != null;
        }
    }
}
