/*
 * Chooses whether a split container divides its area horizontally or vertically.
 */
namespace Obtanix.ToolKit.WpfUtility
{
    public enum SplitContainerOrientation
    {
        Horizontal, Vertical
    }
}
