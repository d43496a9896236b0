/*
 * Reads a numeric attribute through the base extractor and reduces it to the text of one of its
 * bits.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>One bit of a bit vector attribute: "1" when it is set, else "0".</summary>
    public class BitValueExtractor : ValueExtractor
    {
        private readonly int _bitPosition;

        public BitValueExtractor(int bitPosition)
        {
            _bitPosition = bitPosition;
        }

        public override TextValue ExtractValue(IEventStatusParameter parameter, IStructure eventData, IEventAttributeDescriptor attribute)
        {
            TextValue value = base.ExtractValue(parameter, eventData, attribute);
            // A missing or non-numeric value gives null, not "0".
            if (value == null || !value.IsNumeric)
            {
                return null;
            }
            // Bits count from the least significant one: 6 (binary 110) at position 1 gives 6 >> 1
            // = 3, 3 & 1 = 1, so "1"; at position 0, 6 & 1 = 0, so "0".
            return new TextValue(((value.AsLong() >> _bitPosition) & 1L) == 1L ? "1" : "0");
        }
    }
}
