namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Where a navigation button goes: to a chosen page of the current view, or to the next or
    /// previous page.
    /// </summary>
    public enum PageNavigationAction
    {
        Page,
        Next,
        Previous
    }
}
