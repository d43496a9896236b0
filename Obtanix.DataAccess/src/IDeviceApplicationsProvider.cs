namespace Obtanix.DataAccess
{
    /// <summary>Offers the devices of a tool (a view or a tool document).</summary>
    public partial interface IDeviceApplicationsProvider
    {
        DeviceApplications DeviceApplications { get; }
    }
}
