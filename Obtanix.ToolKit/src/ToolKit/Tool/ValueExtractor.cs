using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>The attribute's value as the event status parameter reads it out of the event.</summary>
    public class ValueExtractor : IValueExtractor
    {
        public virtual TextValue ExtractValue(IEventStatusParameter parameter, IStructure eventData, IEventAttributeDescriptor attribute)
        {
            return parameter.ExtractAttributeValue(eventData, attribute);
        }
    }
}
