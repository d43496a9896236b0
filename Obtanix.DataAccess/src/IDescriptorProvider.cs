using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>Finds the descriptor of any kind of parameter by its tool parameter name; null if unknown.</summary>
    public partial interface IDescriptorProvider
    {
        IParameterDescriptor Descriptor(ToolParameterName toolParameterName);
    }
}
