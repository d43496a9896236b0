namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The direction in which a chart's bars grow.
    /// </summary>
    public enum ChartOrientation
    {
        Horizontal,
        Vertical
    }
}
