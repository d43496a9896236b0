/*
 * Graph node that acts as a control descriptor for a structured parameter. It keeps the
 * parameter's name and the descriptors of its member controls as given at construction. Only the
 * placement properties and the empty default property name are public.
 */
namespace Obtanix.ToolKit.Tool.Structure
{
    using Obtanix.DataAccess;
    using Obtanix.ToolKit.ToolGraph;

    public class StructureControlDescriptor : Node, IControlDescriptor
    {
        private readonly ToolParameterName _name;
        private readonly IControlDescriptor[] _controlDescriptors;

        public StructureControlDescriptor(ToolParameterName name, IControlDescriptor[] controlDescriptors)
        {
            _name = name;
            _controlDescriptors = controlDescriptors;
        }

        public string DefaultPropertyName => string.Empty;

        public SerializablePoint Location { get; set; }

        public SerializableSize Size { get; set; }
    }
}
