/*
 * Searches the tool graph for regex matches and rewrites matched text. Search picks starting nodes
 * from the provider by scope, walks each subtree depth first and collects matching searchable
 * properties plus any parameter-value results they add. A shared parents stack tracks each node's
 * ancestors during the walk. The offered scopes depend on whether the tool is in design mode.
 */
namespace Obtanix.ToolKit.Search
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Obtanix.DataAccess;
    using Obtanix.ToolKit.ToolGraph;

    /// <summary>
    /// Provides search functionality of the Tool Graph.
    /// </summary>
    public sealed class ToolGraphSearchAndReplaceEngine : ISearchEngine, IReplaceEngine
    {
        private readonly IToolGraphSearchProvider _toolGraphSearchProvider;
        private readonly ISearchableParameterDocument _parameterDocument;
        private readonly Func<object, string, string> _getDisplayPropertyName;
        private readonly bool _isInDesignMode;
        /// <summary>
        /// Design mode offers four scopes; run mode offers only the current view and current page.
        /// </summary>
        private readonly SearchScopeEnum[] _designModeSearchScopes = new SearchScopeEnum[] { SearchScopeEnum.EntireTool, SearchScopeEnum.CurrentView, SearchScopeEnum.CurrentPage, SearchScopeEnum.Selection };
        private readonly SearchScopeEnum[] _runModeSearchScopes = new SearchScopeEnum[] { SearchScopeEnum.CurrentView, SearchScopeEnum.CurrentPage };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="toolGraphSearchProvider">The search provider containing the Tool Graph.</param>
        /// <param name="parameterDocument">The parameter document (to be used if the match string matches a parameter name).</param>
        /// <param name="isInDesignMode">Whether the Tool is in design mode.</param>
        /// <param name="getDisplayPropertyName">Function to get the display name of a property.</param>
        public ToolGraphSearchAndReplaceEngine(IToolGraphSearchProvider toolGraphSearchProvider
            , ISearchableParameterDocument parameterDocument, bool isInDesignMode, Func<object, string, string> getDisplayPropertyName)
        {
            this._toolGraphSearchProvider = toolGraphSearchProvider;
            this._getDisplayPropertyName = getDisplayPropertyName;
            // A missing document is replaced by NullParameterDocument so the walk needs no null
            // checks.
            this._parameterDocument = parameterDocument ?? new NullParameterDocument();
            this._isInDesignMode = isInDesignMode;
        }

        public bool AllowSearchFiltering
        {
            get { return true; }
        }

        public SearchScopeEnum[] AllowedSearchScopes
        {
            get { return this._isInDesignMode ? this._designModeSearchScopes : this._runModeSearchScopes; }
        }

        /// <summary>
        /// Applies the regex to the item's full text; any exception is stored on the item as its
        /// replacement error and reported as false, not thrown.
        /// </summary>
        public bool Replace(ISearchResultItem searchResultItem, Regex regex, string replaceText)
        {
            try
            {
                searchResultItem.ReplaceText(regex.Replace(searchResultItem.FullText, replaceText));
            }
            catch (Exception ex)
            {
                searchResultItem.ReplacementError = ex.Message;
                return false;
            }

            return true;
        }

        public List<ISearchResultItem> Search(Regex regex, SearchScopeEnum searchScope, SearchableProperty.PropertyCategory[] categories)
        {
            var searchResults = new List<ISearchResultItem>();
            var nodesToSearch = new List<ToolGraphNodeSearchInfo>();
            // CurrentView means all visible pages outside design mode and the whole current view
            // in design mode; a scope matching no branch leaves the list empty and returns no
            // results.
            if (searchScope == SearchScopeEnum.EntireTool)
            {
                nodesToSearch.AddRange(this._toolGraphSearchProvider.GetViews());
            }
            else if (searchScope == SearchScopeEnum.CurrentView && !this._isInDesignMode)
            {
                // Online mode: All visible pages
                nodesToSearch.AddRange(this._toolGraphSearchProvider.GetCurrentViewVisiblePages());
            }
            else if (searchScope == SearchScopeEnum.CurrentView)
            {
                // Design mode: Entire current view
                nodesToSearch.Add(this._toolGraphSearchProvider.GetCurrentView());
            }
            else if (searchScope == SearchScopeEnum.CurrentPage)
            {
                nodesToSearch.Add(this._toolGraphSearchProvider.GetCurrentPage());
            }
            else if (searchScope == SearchScopeEnum.Selection)
            {
                nodesToSearch.AddRange(this._toolGraphSearchProvider.GetCurrentSelection());
            }

            foreach (var nodeToSearch in nodesToSearch)
            {
                var results = new List<ISearchResultItem>();
                // Each starting node brings its own ancestor stack, which the walk pushes to and
                // pops back to the same state.
                this.Search(nodeToSearch.NodeToBeSearched, nodeToSearch.Parents, regex, searchScope, categories, results);
                if (results.Count > 0)
                {
                    searchResults.AddRange(results);
                }
            }

            return searchResults;
        }

        private void Search(IToolGraphNode node, Stack<IToolGraphNode> parents, Regex regex, SearchScopeEnum searchScope, SearchableProperty.PropertyCategory[] categories, List<ISearchResultItem> searchResults)
        {
            if (node is ISearchable searchableNode)
            {
                // The property search gets a separate copy of the ancestors, so later Push and Pop
                // calls on parents do not change it.
                var searchableProperties = searchableNode.GetSearchableProperties(new Stack<IToolGraphNode>(parents));
                foreach (var searchableProperty in searchableProperties)
                {
                    if (searchableProperty.IsMatch(regex, categories, this._getDisplayPropertyName))
                    {
                        searchResults.Add(searchableProperty);
                        // Parameter-value results for a match are appended right after it;
                        // properties that do not match are disposed here.
                        searchableProperty.AddParameterValueSearchResults(regex, this._parameterDocument, searchResults);
                    }
                    else
                    {
                        searchableProperty.Dispose();
                    }
                }
            }

            // Children are walked whether or not this node is searchable.
            this.AddSubNodes(node, parents, regex, searchScope, categories, searchResults);
        }

        private void AddSubNodes(IToolGraphNode parent, Stack<IToolGraphNode> parents, Regex regex, SearchScopeEnum searchScope, SearchableProperty.PropertyCategory[] categories, List<ISearchResultItem> searchResults)
        {
            // The parent is on the stack only while its children are searched, so each child sees
            // its full ancestry.
            parents.Push(parent);
            foreach (var childNode in parent.Children)
            {
                this.Search(childNode, parents, regex, searchScope, categories, searchResults);
            }
            parents.Pop();
        }
    }
}
