/*
 * Actions that can be applied to a plot legend configuration.
 */
namespace Obtanix.ToolKitWpf.ViewModels
{
    public enum PlotLegendConfigurationAction
    {
        SetAsDefault,
        RestoreDefault,
        All
    }
}
