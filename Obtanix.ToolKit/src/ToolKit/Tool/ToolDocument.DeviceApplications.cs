using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The devices the designer builds components for: those of the current online view.
    /// </summary>
    public partial class ToolDocument : IDeviceApplicationsProvider
    {
        public DeviceApplications DeviceApplications => CurrentOnlineView?.DeviceApplications;
    }
}
