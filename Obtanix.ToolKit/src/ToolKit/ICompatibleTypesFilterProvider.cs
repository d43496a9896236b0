using System;
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// A component that can be bound to some device parameters only: the filter tells which
    /// parameters of its device fit it.
    /// </summary>
    public interface ICompatibleTypesFilterProvider
    {
        DeviceName DeviceName { get; }

        Func<IParameterDescriptor, bool> CompatibleDescriptorFilter { get; }
    }
}
