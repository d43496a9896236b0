using System.Collections.Generic;
using Obtanix.Sid;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Lists the parameters of the device a component is bound to, for choosing a new parameter
    /// for it.
    /// </summary>
    public interface IDeviceParametersProvider
    {
        IEnumerable<IParameterDescriptor> GetAllDeviceParametersForSelection(ICompatibleTypesFilterProvider typesFilterProvider);
    }
}
