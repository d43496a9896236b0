using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A view shown while connected to devices: its pages are what the run mode navigates.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class OnlineView : BaseView
    {
        [JsonConstructor]
        protected OnlineView()
        {
        }

        public OnlineView(LocalizedString name, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps)
            : base(name, toolDeviceToSidSpecificationsMaps)
        {
        }

        protected OnlineView(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The tool device that a connected device is bound to: the device of that name, or the
        /// only device of a single-device view; null when there is no such device.
        /// </summary>
        public DeviceName GetDeviceName(string designedDeviceName)
        {
            var maps = ToolDeviceToSidSpecificationsMaps.ToList();
            var match = maps.FirstOrDefault(map => map.Name != null && map.Name.DefaultName == designedDeviceName);
            if (match != null)
            {
                return match.Name;
            }
            return maps.Count == 1 ? maps[0].Name : null;
        }
    }
}
