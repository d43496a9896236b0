/*
 * Hands a page's name, Guid and sharing flag to a graph renderer.
 */
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public partial class Page
    {
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderPage(Name, Guid, IsShared);
        }
    }
}
