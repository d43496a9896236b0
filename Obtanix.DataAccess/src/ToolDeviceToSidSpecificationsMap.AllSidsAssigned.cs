using System.Linq;

namespace Obtanix.DataAccess
{
    public partial class ToolDeviceToSidSpecificationsMap
    {
        /// <summary>
        /// Whether a SID file was found for every specification of the device.
        /// </summary>
        public bool AllSidsAssigned => _maps.All(map => map.SidDocument != null);
    }
}
