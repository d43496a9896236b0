namespace Obtanix.ToolKit
{
    /// <summary>
    /// The parameters an export writes: those the chart shows, or all that were logged.
    /// </summary>
    public enum TrendExportParameters
    {
        ChartScope,
        All
    }
}
