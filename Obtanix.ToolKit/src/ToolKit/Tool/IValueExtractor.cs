using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>Takes the value an event list column shows out of one event.</summary>
    public interface IValueExtractor
    {
        /// <summary>The value; null when the event does not hold the attribute.</summary>
        TextValue ExtractValue(IEventStatusParameter parameter, IStructure eventData, IEventAttributeDescriptor attribute);
    }
}
