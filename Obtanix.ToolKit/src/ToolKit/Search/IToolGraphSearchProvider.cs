namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Where a search of the tool graph starts for each scope: the views of the tool, the pages
    /// shown of the current view, the current view, the current page, or the selected nodes.
    /// </summary>
    public interface IToolGraphSearchProvider
    {
        ToolGraphNodeSearchInfo[] GetViews();

        ToolGraphNodeSearchInfo[] GetCurrentViewVisiblePages();

        ToolGraphNodeSearchInfo GetCurrentView();

        ToolGraphNodeSearchInfo GetCurrentPage();

        ToolGraphNodeSearchInfo[] GetCurrentSelection();
    }
}
