/*
 * Holds the Continue and Add choices of a default-values selection; each attribute gives the
 * resource key for its displayed text.
 */
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Settings
{
    public enum UseDefaultValuesSelection
    {
        [LocalizeValue("SettingsResolutionService.UseDefaultValuesSelectionType.Continue")]
        Continue,

        [LocalizeValue("SettingsResolutionService.UseDefaultValuesSelectionType.Add")]
        Add
    }
}
