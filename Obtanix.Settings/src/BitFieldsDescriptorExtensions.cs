using System.Collections.Generic;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    internal static class BitFieldsDescriptorExtensions
    {
        /// <summary>
        /// The value of a bit fields parameter with the given bit fields set: the other bits keep
        /// the initial value (none when it has none).
        /// </summary>
        public static TextValue CreateValue(this BitFieldsDescriptor descriptor, IDictionary<ParameterDescriptor, TextValue> bitFieldValues, TextValue initialValue)
        {
            ulong value = initialValue == null ? 0 : initialValue.AsULong();
            foreach (var bitField in bitFieldValues)
                value = BitFieldParameter.MergeBits(bitField.Key, value, bitField.Value);
            return new TextValue(value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
