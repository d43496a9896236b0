using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Offers the panels that a value of the switching parameter can be mapped to.
    /// </summary>
    public interface ISwitchablePanelsProvider
    {
        IEnumerable<SwitchablePanel> Panels { get; }
    }
}
