namespace Obtanix.DataAccess
{
    /// <summary>A session bound to the tool device (its SID specifications map) it stands for.</summary>
    public partial class DeviceBinding
    {
        public DeviceBinding(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
        {
            Session = session;
            ToolDeviceToSpecificationsMap = toolDeviceToSpecificationsMap;
        }

        public ISession Session { get; }

        public ToolDeviceToSidSpecificationsMap ToolDeviceToSpecificationsMap { get; }
    }
}
