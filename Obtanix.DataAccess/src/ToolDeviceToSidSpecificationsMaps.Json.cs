using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    public partial class ToolDeviceToSidSpecificationsMaps
    {
        public ToolDeviceToSidSpecificationsMaps()
        {
        }

        /// <summary>
        /// The maps read back from a saved tool (JSON reads the devices as a list, then makes the
        /// collection from it).
        /// </summary>
        public ToolDeviceToSidSpecificationsMaps(IEnumerable<ToolDeviceToSidSpecificationsMap> maps)
        {
            _maps.AddRange(maps);
        }
    }
}
