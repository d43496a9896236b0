using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public partial interface IDescriptorProvider
    {
        /// <summary>
        /// The descriptor of a basic (non-array) parameter; null if unknown.
        /// </summary>
        ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName);
    }
}
