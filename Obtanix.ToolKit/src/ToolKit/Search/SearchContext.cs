/*
 * Wraps one search engine, an optional replace engine and a navigation service behind a single
 * object, together with fixed option flags a search user interface can read. Each operation
 * forwards straight to the matching service without any state of its own beyond those references
 * and flags. Callers query the flags and scopes, run Search, then pass chosen result items to
 * Replace or NavigateTo.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obtanix.ToolKit.Search
{
    public class SearchContext
    {
        private readonly ISearchEngine _searchEngine;
        private readonly IReplaceEngine _replaceEngine;
        private readonly ISearchNavigationService _searchNavigationService;

        /// <summary>
        /// Every dependency and flag is fixed here; the flag properties are get-only, so a
        /// context's settings cannot change after construction.
        /// </summary>
        public SearchContext(ISearchEngine searchEngine,
                             IReplaceEngine replaceEngine,
                             ISearchNavigationService searchNavigationService,
                             SearchMode mode,
                             bool allowHelpPropertyFiltering,
                             bool allowParameterNamePropertyFiltering,
                             bool searchResultsMayNotBeVisible,
                             bool displayPropertyNames,
                             bool allowParameterValuePropertyFiltering,
                             bool allowDescriptionPropertyFiltering)
        {
            _searchEngine = searchEngine;
            _replaceEngine = replaceEngine;
            _searchNavigationService = searchNavigationService;

            SearchMode = mode;
            AllowHelpPropertyFiltering = allowHelpPropertyFiltering;
            AllowParameterNamePropertyFiltering = allowParameterNamePropertyFiltering;
            SearchResultsMayNotBeVisible = searchResultsMayNotBeVisible;
            DisplayPropertyNames = displayPropertyNames;
            AllowParameterValuePropertyFiltering = allowParameterValuePropertyFiltering;
            AllowDescriptionPropertyFiltering = allowDescriptionPropertyFiltering;
        }

        /// <summary>
        /// Read from the search engine on each access rather than captured at construction.
        /// </summary>
        public SearchScopeEnum[] AllowedSearchScopes => _searchEngine.AllowedSearchScopes;
        /// <summary>
        /// Replace support is signalled only by whether a replace engine was supplied.
        /// </summary>
        public bool AllowReplace => _replaceEngine != null;

        public bool AllowHelpPropertyFiltering { get; }
        public bool AllowParameterNamePropertyFiltering { get; }
        public bool AllowDescriptionPropertyFiltering { get; }
        public bool AllowParameterValuePropertyFiltering { get; }
        public bool SearchResultsMayNotBeVisible { get; }
        public bool DisplayPropertyNames { get; }

        public SearchMode SearchMode {get;}

        public List<ISearchResultItem> Search(Regex regex, SearchScopeEnum searchScope, SearchableProperty.PropertyCategory[] categories) => _searchEngine.Search(regex, searchScope, categories);

        /// <summary>
        /// Calls the replace engine directly, so callers should check AllowReplace first; with a
        /// null engine this throws NullReferenceException.
        /// </summary>
        public bool Replace(ISearchResultItem searchResultItem, Regex regex, string replaceText) => _replaceEngine.Replace(searchResultItem, regex, replaceText);

        public void ClearNavigationSelection() => _searchNavigationService.ClearNavigationSelection();

        /// <summary>
        /// Compares by reference, so a distinct service instance that is equal by value does not
        /// count as associated.
        /// </summary>
        public bool IsAssociatedWith(ISearchNavigationService searchNavigationService) => ReferenceEquals(_searchNavigationService, searchNavigationService);

        public void NavigateTo(ISearchResultItem searchResultItem) => _searchNavigationService.NavigateTo(searchResultItem);
    }
}
