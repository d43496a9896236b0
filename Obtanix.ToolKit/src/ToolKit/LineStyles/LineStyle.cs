namespace Obtanix.ToolKit.LineStyles
{
    /// <summary>
    /// The dash pattern of a drawn line.
    /// </summary>
    public enum LineStyle
    {
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot
    }
}
