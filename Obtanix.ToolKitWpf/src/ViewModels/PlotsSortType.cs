/*
 * Ways to sort plots, by label or by source name, each with a localized caption.
 */
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public enum PlotsSortType
    {
        [LocalizeValue("SortTypeResources.PlotsSortType.Label")]
        Label,

        [LocalizeValue("SortTypeResources.PlotsSortType.SourceName")]
        SourceName
    }
}
