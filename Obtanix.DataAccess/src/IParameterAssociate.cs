using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>A part of a tool that shows or uses one parameter of a device.</summary>
    public partial interface IParameterAssociate
    {
        ParameterName ParameterName { get; }

        DeviceName DeviceName { get; }
    }
}
