/*
 * Side tabs a view can select, plus None.
 */
namespace Obtanix.ToolKitWpf.ViewModels
{
    public enum SideTab
    {
        None, PageHistory, Parameters, Pages, Properties
    }
}
