/*
 * Adds descriptor lookups, one typed lookup per parameter kind, to the general Descriptor lookup
 * of IDescriptorProvider.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>Descriptor lookups by tool parameter name, for search and design.</summary>
    public partial interface ISearchableParameterDocument : IDescriptorProvider
    {
        /// <summary>
        /// Has the same signature as IDescriptorProvider.ParameterDescriptor, so one public method
        /// implements both.
        /// </summary>
        ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName);

        LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName);

        /// <summary>
        /// Arrays also use ParameterDescriptor, so the array kind needs this lookup of its own.
        /// </summary>
        ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName);

        EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName);

        IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName);

        LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName);
    }
}
