/*
 * Names an axis direction, with a resource key giving each value's displayed label.
 */
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Tool
{
    public enum AxisOrientation
    {
        [LocalizeValue("AxisOrientation.Horizontal")]
        Horizontal,

        [LocalizeValue("AxisOrientation.Vertical")]
        Vertical
    }
}
