namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Where a search looks (the tool, a view, a page, the selection, the connections), and the
    /// property kinds the search window remembers as its last choice.
    /// </summary>
    public enum SearchScopeEnum
    {
        EntireTool,
        CurrentView,
        CurrentPage,
        Selection,
        ActiveView,
        Connections,
        AllProperties,
        Identifier
    }
}
