using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>A tool device as the tool designer lists it: its map of SID specifications and the SID document of the default one.</summary>
    [Serializable]
    public partial class DesignedDeviceApplication : ToolDeviceToSidSpecificationsMap
    {
        public DesignedDeviceApplication(DeviceName name, ISidDocument sidDocument)
            : base(name, sidDocument)
        {
        }

        public ISidDocument SidDocument => DefaultSidDescriptionToSidDocumentMap?.SidDocument;
    }
}
