/*
 * Describes an online view to a graph renderer by name, sharing flag and device maps.
 */
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public partial class OnlineView
    {
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderOnlineView(Name, IsShared, ToolDeviceToSidSpecificationsMaps);
        }
    }
}
