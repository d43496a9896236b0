namespace Obtanix.ToolKit
{
    /// <summary>
    /// The samples an export writes: all of them, those in the visible time range, or those
    /// between the two cursors. VisibleX and OnlyBetweenCursors are the names the trend chart
    /// uses for the last two.
    /// </summary>
    public enum TrendExportSamples
    {
        AllSamples,
        Visible,
        Cursor,
        VisibleX = Visible,
        OnlyBetweenCursors = Cursor
    }
}
