namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Whether the search window was opened to find or to replace.
    /// </summary>
    public enum SearchMode
    {
        FindNext,
        Replace
    }
}
