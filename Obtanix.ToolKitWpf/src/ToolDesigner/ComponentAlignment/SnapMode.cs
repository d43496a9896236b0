/*
 * Which component edge snaps to which edge of another: four horizontal, four vertical pairings.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.ComponentAlignment
{
    public enum SnapMode
    {
        LeftToLeft,
        RightToLeft,
        RightToRight,
        LeftToRight,

        TopToTop,
        BottomToTop,
        BottomToBottom,
        TopToBottom
    }
}
