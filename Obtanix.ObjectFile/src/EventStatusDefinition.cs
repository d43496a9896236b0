using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile
{
    /// <summary>
    /// Offers a one-dimensional array of structures as an event status "occurred events" array:
    /// one constant attribute (the event's name, given per event in the SID project), then one
    /// variable attribute per structure member, in record order.
    /// </summary>
    internal static class EventStatusDefinition
    {
        private const int NameLength = 64;

        public static void Offer(IObjectFileParserListener listener, string name, ulong address, StructureType record)
        {
            if (record.Members.Count == 0 ||
                record.Members.Any(m => m.IsBitField || m.Name == null || !(m.Type is DataType || m.Type is EnumerationType)))
            {
                return;
            }

            List<EventStatusDescriptor.AttributeDescriptor> attributes = new List<EventStatusDescriptor.AttributeDescriptor>
            {
                new EventStatusDescriptor.AttributeDescriptor("Name", true, new StringDescriptor(Encoding.ASCII, NameLength), null)
            };
            foreach (StructureType.Member member in record.Members)
            {
                attributes.Add(new EventStatusDescriptor.AttributeDescriptor(member.Name, false, Descriptor(member.Type), null));
            }
            listener.OnEventsStatusDefinition(new EventStatusDescriptor(new ParameterName(name), attributes, null, null), (uint)address);
        }

        /// <summary>
        /// An enumeration member is offered as its integer: a SID project keeps an event attribute's
        /// type without enumerations, so an enumerated one would differ on every reopening.
        /// </summary>
        private static IDataTypeDescriptor Descriptor(VariableType type)
        {
            DataType basic = type as DataType ?? ((EnumerationType)type).Integer;
            switch (basic.DataTypeEncoding)
            {
                case DataTypeEncodings.Float:
                    return new FloatDescriptor(basic.BitCount == 64 ? FloatDescriptor.PrecisionEnum.Double : FloatDescriptor.PrecisionEnum.Single);
                default:
                    return new IntegerDescriptor(basic.BitCount, basic.DataTypeEncoding == DataTypeEncodings.Signed);
            }
        }
    }
}
