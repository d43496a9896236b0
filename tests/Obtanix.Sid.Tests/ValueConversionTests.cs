/*
 * Pins down how the SID data-type descriptors turn host text into device bytes and back. Each test
 * encodes a TextValue into a MemoryDataStream of a chosen byte order, or decodes bytes read from
 * one. It then checks the same descriptor's CanParse, CreateValue and Format on good and bad text.
 * ParameterName and TextValue, which the descriptors work with, get their own small test classes
 * for name escaping and culture-neutral text.
 */
using System;
using System.Globalization;
using System.Text;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.Sid.Tests
{
    public class ValueConversionTests
    {
        /// <summary>
        /// Writes the text through the descriptor into a fresh stream of the given byte order and
        /// returns the bytes it gathered. Text the descriptor cannot take makes this throw, as the
        /// rejection tests expect.
        /// </summary>
        private static byte[] Encode(IDataTypeDescriptor type, string value, bool isLittleEndian)
        {
            var stream = new MemoryDataStream(isLittleEndian, true);
            type.WriteValueToStream(new TextValue(value), stream);
            return stream.EncodedData;
        }

        /// <summary>
        /// The inverse of Encode: reads one value of the descriptor's type from the bytes and gives
        /// its host text.
        /// </summary>
        private static string Decode(IDataTypeDescriptor type, byte[] bytes, bool isLittleEndian)
        {
            return type.ReadValueFromStream(new MemoryDataStream(bytes, isLittleEndian)).AsString();
        }

        /// <summary>
        /// -2 in 16 bits is 0xFFFE, so little-endian gives FE FF and big-endian gives FF FE.
        /// 4294967295 is 2^32 − 1, all ones when unsigned, and -128 is 0x80 in 8 signed bits. Each
        /// case must also decode back to exactly the same text.
        /// </summary>
        [Theory]
        [InlineData(16, true, "-2", true, new byte[] { 0xFE, 0xFF })]
        [InlineData(16, true, "-2", false, new byte[] { 0xFF, 0xFE })]
        [InlineData(32, false, "4294967295", false, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF })]
        [InlineData(8, true, "-128", true, new byte[] { 0x80 })]
        public void IntegersRoundTripThroughDeviceBytes(int size, bool signed, string value, bool isLittleEndian, byte[] expected)
        {
            var type = new IntegerDescriptor(size, signed);
            Assert.Equal(expected, Encode(type, value, isLittleEndian));
            Assert.Equal(value, Decode(type, expected, isLittleEndian));
        }

        /// <summary>
        /// A signed 16-bit integer holds -32768 to 32767, so 32768 and -32769 fall just outside; a
        /// fraction, a word and empty text cannot be parsed at all. Each rejection must show three
        /// ways: CanParse false, CreateValue throwing ArgumentException, and encoding throwing
        /// FormatException.
        /// </summary>
        [Theory]
        [InlineData("32768")]
        [InlineData("-32769")]
        [InlineData("12.5")]
        [InlineData("ten")]
        [InlineData("")]
        public void IntegerRejectsBadAndOutOfRangeText(string text)
        {
            var type = new IntegerDescriptor(16, true);
            Assert.False(type.CanParse(new TextValue(text)));
            Assert.Throws<ArgumentException>(() => type.CreateValue(text));
            Assert.Throws<FormatException>(() => Encode(type, text, true));
        }

        [Fact]
        public void FixedRealScalesByItsFractionBits()
        {
            // Eight integer and eight fraction bits: 1.5 × 256 = 384 = 0x0180, written big-endian
            // as 01 80. Read back, 0xFE80 as signed 16 bits is -384, and -384 / 256 = -1.5.
            var type = new FixedRealDescriptor(8, 8);
            Assert.Equal(new byte[] { 0x01, 0x80 }, Encode(type, "1.5", false));
            Assert.Equal("-1.5", Decode(type, new byte[] { 0xFE, 0x80 }, false));
            // 1.50001 × 256 = 384.0026, which the fixed-point value cannot keep, so the text comes
            // back as 1.5.
            Assert.Equal("1.5", type.CreateValue("1.50001").AsString());
            // The largest value is 32767 / 256, just under 128, while -128 is -32768 / 256 and
            // still fits.
            Assert.False(type.CanParse(new TextValue("128")));
            Assert.True(type.CanParse(new TextValue("-128")));
        }

        [Fact]
        public void FloatUsesItsPrecisionAndFormatsInTheGivenCulture()
        {
            var single = new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single);
            // Compared with BitConverter in the host's own byte order, so the expected bytes hold
            // on any machine.
            Assert.Equal(BitConverter.GetBytes(2.5f), Encode(single, "2.5", BitConverter.IsLittleEndian));
            Assert.Equal("2.5", Decode(single, BitConverter.GetBytes(2.5f), BitConverter.IsLittleEndian));
            // F2 asks for two decimals, and de-DE writes them after a comma.
            Assert.Equal("2,50", single.Format(new TextValue("2.5"), "F2", CultureInfo.GetCultureInfo("de-DE")));
            // 1e39 is above the largest single-precision value, about 3.4e38.
            Assert.False(single.CanParse(new TextValue("1e39")));
            Assert.Equal(8, new FloatDescriptor(FloatDescriptor.PrecisionEnum.Double).ByteCount);
        }

        [Fact]
        public void EnumerationValuesAreNamesOnTheHostAndNumbersOnTheDevice()
        {
            var enumeration = new EnumerationDescriptor("Mode", new[]
            {
                new EnumerationDescriptor.EnumerationElement("Off", 0),
                new EnumerationDescriptor.EnumerationElement("Run", 2),
            }, "Unknown");
            var type = new EnumeratedIntegerDescriptor(16, enumeration, false);

            // On the host the value is the element's name, on the device its number: Run is 2,
            // big-endian 00 02. A number with no element, here 5, decodes to the default name
            // given last to the enumeration.
            Assert.Equal(new byte[] { 0x00, 0x02 }, Encode(type, "Run", false));
            Assert.Equal("Run", Decode(type, new byte[] { 0x00, 0x02 }, false));
            Assert.Equal("Unknown", Decode(type, new byte[] { 0x00, 0x05 }, false));
            Assert.Equal("2", type.UserToDevice(new TextValue("Run")).AsString());
            Assert.Equal(2.0, enumeration.GetValue(new TextValue("Run")));
            // A name outside the enumeration is refused the same way as bad integer text.
            Assert.False(type.CanParse(new TextValue("Walk")));
            Assert.Throws<FormatException>(() => Encode(type, "Walk", false));
        }

        [Fact]
        public void StringsMustFitTheirFieldWithTheTerminator()
        {
            // The maximum size of 5 counts the terminating zero, leaving room for four characters.
            var type = StringDescriptor.CreateWithNullInMaxSize(Encoding.ASCII, 5);
            Assert.Equal(new byte[] { 0x70, 0x75, 0x6D, 0x70, 0x00 }, Encode(type, "pump", true));
            Assert.Equal("pump", Decode(type, new byte[] { 0x70, 0x75, 0x6D, 0x70, 0x00 }, true));
            // pumps needs five characters plus the terminator, six bytes, one more than the field
            // holds.
            Assert.False(type.CanParse(new TextValue("pumps")));
            Assert.Throws<FormatException>(() => Encode(type, "pumps", true));
            Assert.Equal(4, type.PreSidSchema22MaxSize);
        }

        [Fact]
        public void BooleansAcceptWordsAndDigits()
        {
            var type = new BooleanDescriptor(8);
            // The word true encodes as 1; any nonzero byte, here 7, reads as True, and the digit 0
            // reads as False.
            Assert.Equal(new byte[] { 1 }, Encode(type, "true", true));
            Assert.Equal("True", Decode(type, new byte[] { 7 }, true));
            Assert.Equal("False", type.CreateValue("0").AsString());
            Assert.False(type.CanParse(new TextValue("yes")));
        }

        [Fact]
        public void ComputedValuesInvertToTheBaseType()
        {
            // The text holds the parameter name followed by two numbers; the name alone is a
            // FormatException.
            var expression = ExpressionDescriptor.Parse("Motor.Speed 0.05 0");
            Assert.Equal(new ParameterName("Motor.Speed"), expression.ParameterName);
            // 12,5 in de-DE is 12.5, and 12.5 / 0.05 = 250, the base value asserted. By the same
            // step 5000 gives 100000, past 32767, so that inverse is refused with
            // ArgumentException.
            var baseValue = expression.InverseEvaluate(new TextValue("12,5"), CultureInfo.GetCultureInfo("de-DE"), new IntegerDescriptor(16, true));
            Assert.Equal("250", baseValue.AsString());
            Assert.Throws<ArgumentException>(() => expression.InverseEvaluate(new TextValue("5000"), CultureInfo.InvariantCulture, new IntegerDescriptor(16, true)));
            Assert.Throws<FormatException>(() => ExpressionDescriptor.Parse("Motor.Speed"));
        }
    }

    public class ParameterNameTests
    {
        [Fact]
        public void EscapedDotsStayInsideTheirSubName()
        {
            // A doubled dot stands for a dot inside a sub-name, so this name has two sub-names.
            // DisplayName shows single dots while EscapedName keeps the doubles, which is what
            // lets the escaped form rebuild an equal name.
            var name = new ParameterName("ctrl..c._Gain");
            Assert.Equal(new[] { "ctrl.c", "_Gain" }, name.AsArray);
            Assert.Equal("_Gain", name.LastSubName);
            Assert.Equal("ctrl.c._Gain", name.DisplayName);
            Assert.Equal("ctrl..c._Gain", name.EscapedName);
            Assert.Equal(name, new ParameterName(name.EscapedName));
        }
    }

    public class TextValueTests
    {
        [Fact]
        public void CultureTextBecomesNeutralAndBadNumbersThrow()
        {
            // de-DE uses the dot for grouping and the comma for decimals, so 1.234,5 becomes the
            // neutral 1234.5. Text that is no number is kept as it is.
            Assert.Equal("1234.5", new TextValue("1.234,5", CultureInfo.GetCultureInfo("de-DE")).AsString());
            Assert.Equal("hello", new TextValue("hello", CultureInfo.GetCultureInfo("de-DE")).AsString());
            // Runs of spaces and the outer spaces separate nothing, leaving three elements.
            var array = TextValue.FromSpaceDelimited(" 1  2 3 ");
            Assert.Equal(3, array.ElementCount);
            Assert.Equal(2, array[1].AsInt());
            Assert.Throws<FormatException>(() => new TextValue("x").AsInt());
            // 300 is above the byte maximum of 255, and an array of three has no single integer
            // value.
            Assert.Throws<OverflowException>(() => new TextValue("300").AsByte());
            Assert.Throws<FormatException>(() => array.AsInt());
        }
    }
}
