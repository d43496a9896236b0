namespace Obtanix.DataAccess
{
    /// <summary>A part of a tool that belongs to one of the tool's devices.</summary>
    public partial interface IDeviceAssociate
    {
        DeviceName DeviceName { get; }
    }
}
