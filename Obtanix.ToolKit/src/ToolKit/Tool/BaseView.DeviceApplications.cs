using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The view as the designer's components panel works with it: its devices, each with the SID
    /// document of its default specification, following the view's device maps as devices are
    /// added and removed.
    /// </summary>
    public abstract partial class BaseView : IView
    {
        [NonSerialized]
        private DeviceApplications _deviceApplications;

        public DeviceApplications DeviceApplications
        {
            get
            {
                if (_deviceApplications == null)
                {
                    _deviceApplications = new DeviceApplications();
                    UpdateDeviceApplications();
                    _toolDeviceToSidSpecificationsMaps.Changed += UpdateDeviceApplications;
                }
                return _deviceApplications;
            }
        }

        /// <summary>
        /// A page can be shared into the view when it is not in the view already.
        /// </summary>
        public bool AllowShare(Node sharedNode)
        {
            return sharedNode is Page page && page.AllowShare(this);
        }

        private void UpdateDeviceApplications()
        {
            foreach (var device in _deviceApplications.ToList().Where(device => _toolDeviceToSidSpecificationsMaps[device.Name]?.Name?.Equals(device.Name) != true))
            {
                _deviceApplications.Remove(device);
            }
            foreach (var map in _toolDeviceToSidSpecificationsMaps.Where(map => _deviceApplications.All(device => !device.Name.Equals(map.Name))))
            {
                _deviceApplications.Add(new DesignedDeviceApplication(map.Name, map.DefaultSidDescriptionToSidDocumentMap?.SidDocument));
            }
        }
    }
}
