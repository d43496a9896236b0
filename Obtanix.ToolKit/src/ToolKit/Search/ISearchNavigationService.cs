namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Brings a search hit into view (selects its page and control) and clears that selection.
    /// </summary>
    public interface ISearchNavigationService
    {
        void NavigateTo(ISearchResultItem searchResultItem);

        void ClearNavigationSelection();
    }
}
