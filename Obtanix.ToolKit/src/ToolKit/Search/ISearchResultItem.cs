namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// One hit of a search, as the search window lists it and as replace and navigation use it.
    /// </summary>
    public interface ISearchResultItem
    {
        string FullText { get; }

        string DisplayablePropertyName { get; }

        string ImageResourceKey { get; }

        /// <summary>
        /// What navigation goes to when the hit is selected.
        /// </summary>
        object NavigationObject { get; }

        string PageName { get; }

        string ViewName { get; }

        /// <summary>
        /// Set when a replace of this hit failed, with the reason.
        /// </summary>
        string ReplacementError { get; set; }

        bool MayNotBeVisible { get; }

        SearchContext SearchContext { get; set; }

        void ReplaceText(string replacementText);
    }
}
