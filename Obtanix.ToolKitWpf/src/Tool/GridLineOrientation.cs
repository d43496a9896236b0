/*
 * Selects whether grid lines run horizontally or vertically.
 */
namespace Obtanix.ToolKitWpf.Tool
{
    public enum GridLineOrientation
    {
        Horizontal,
        Vertical
    }
}
