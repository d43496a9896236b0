using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Settings
{
    public partial class SettingsView
    {
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderSettingsView(Name, IsShared, ToolDeviceToSidSpecificationsMaps);
        }
    }
}
