using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public partial class SidDescriptionToSidDocumentMap
    {
        /// <summary>The descriptor of the named parameter in the map's document; null without a document or such a parameter.</summary>
        public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
        {
            var descriptors = _sidDocument?.ParameterDescriptors;
            var name = toolParameterName?.ParameterName;
            return descriptors == null || name == null || !descriptors.Contains(name) ? null : descriptors[name] as ParameterDescriptor;
        }
    }
}
