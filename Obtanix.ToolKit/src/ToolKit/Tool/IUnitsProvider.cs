using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A descriptor that shows its parameter's units; units the SID assigns cannot be changed.
    /// </summary>
    public interface IUnitsProvider
    {
        LocalizedString Units { get; set; }
    }
}
