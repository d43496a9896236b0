/*
 * Exposes the switchable panels as a List that callers can read and change.
 */
using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool
{
    public interface ISwitchablePanelService
    {
        List<SwitchablePanel> Panels { get; }
    }
}
