/*
 * Presents a run of bits of an integer base parameter as a parameter of its own. A private derived
 * cache computes the value from the base's NumericValue by masking and shifting. A written value
 * is merged into the current base value, and the result is written through the base parameter. The
 * position comes from the bit field descriptor and the width from its bit count, and boolean
 * fields are one bit wide.
 */
using System;
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Some bits of an integer base parameter (a bit vector), shown as a parameter of its own.
    /// Writing it writes the base parameter with only those bits changed.
    /// </summary>
    public partial class BitFieldParameter : BasicParameter
    {
        public BitFieldParameter(ParameterDescriptor descriptor, INumericParameter baseParameter)
            : base(new BitFieldValueCache(descriptor, baseParameter), descriptor, baseParameter.ParameterDocument)
        {
            BaseParameter = baseParameter;
        }

        public INumericParameter BaseParameter { get; }

        /// <summary>The bit field's value within the base value.</summary>
        public static TextValue ExtractBits(ParameterDescriptor bitDescriptor, ulong baseValue)
        {
            int position = Position(bitDescriptor);
            // E.g. position 4 and width 3 give mask 0x70, so base 0xD5 yields (0xD5 & 0x70) >> 4 =
            // 5.
            ulong bits = (baseValue & Mask(bitDescriptor)) >> position;
            if (bitDescriptor.DataTypeDescriptor is BitFieldBooleanDescriptor)
            {
                // A boolean field yields "True" when its bit is set, else "False".
                return new TextValue(bits != 0 ? "True" : "False");
            }
            return new TextValue(bits.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>The base value with the bit field set to the value.</summary>
        /// <exception cref="OverflowException">The value does not fit in the bit field.</exception>
        public static ulong MergeBits(ParameterDescriptor bitDescriptor, ulong baseValue, TextValue value)
        {
            ulong bits = bitDescriptor.DataTypeDescriptor is BitFieldBooleanDescriptor
                ? (value.AsBoolean() ? 1UL : 0UL)
                : value.AsULong();
            int position = Position(bitDescriptor);
            ulong mask = Mask(bitDescriptor);
            // Bits landing outside the mask mean the value is too wide; e.g. 9 into a 3-bit field
            // at position 4 gives 0x90, whose bit 0x80 is outside mask 0x70.
            if (((bits << position) & ~mask) != 0)
            {
                throw new OverflowException(value + " does not fit in bit field " + bitDescriptor.Name + ".");
            }
            // Clears the field in the base value and ORs in the new bits; e.g. base 0xD5, position
            // 4, width 3 and value 2 give 0x85 | 0x20 = 0xA5.
            return (baseValue & ~mask) | (bits << position);
        }

        private static int Position(ParameterDescriptor bitDescriptor)
        {
            // Descriptors that are not bit field types start at bit 0.
            return (bitDescriptor.DataTypeDescriptor as IBitFieldDataTypeDescriptor)?.BitPosition ?? 0;
        }

        private static ulong Mask(ParameterDescriptor bitDescriptor)
        {
            // The width is clamped to 1..63 so that the shift below stays in range; a boolean
            // field is one bit wide.
            int width = bitDescriptor.DataTypeDescriptor is BitFieldBooleanDescriptor
                ? 1
                : Math.Max(1, Math.Min(63, bitDescriptor.DataTypeDescriptor.BitCount()));
            return ((1UL << width) - 1) << Position(bitDescriptor);
        }

        /// <summary>
        /// Overrides the DerivedValueCache hooks. Extract reads the field from the base, Merge
        /// builds the base value to write, and WriteSource writes that value to the base parameter.
        /// </summary>
        private sealed class BitFieldValueCache : DerivedValueCache
        {
            private readonly ParameterDescriptor _descriptor;
            private readonly INumericParameter _base;

            public BitFieldValueCache(ParameterDescriptor descriptor, INumericParameter baseParameter)
                : base(baseParameter)
            {
                _descriptor = descriptor;
                _base = baseParameter;
            }

            public override IBasicParameterValueCache Clone()
            {
                // The new cache is built over the same descriptor and base, so the clone follows
                // the same base parameter.
                return new BitFieldValueCache(_descriptor, _base);
            }

            protected override TextValue Extract()
            {
                return ExtractBits(_descriptor, _base.NumericValue);
            }

            protected override TextValue Merge(TextValue value)
            {
                // The merged base value is passed on as invariant-culture decimal text.
                return new TextValue(MergeBits(_descriptor, _base.NumericValue, value).ToString(CultureInfo.InvariantCulture));
            }

            protected override void WriteSource(TextValue sourceValue, WriteFinishedDelegate writeFinished, object writeLock)
            {
                _base.WriteValue(sourceValue, writeFinished, writeLock);
            }
        }
    }
}
