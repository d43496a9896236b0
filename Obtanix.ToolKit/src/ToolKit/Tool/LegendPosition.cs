namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Where a chart shows its legend.
    /// </summary>
    public enum LegendPosition
    {
        Right,
        Bottom,
        BottomLeft
    }
}
