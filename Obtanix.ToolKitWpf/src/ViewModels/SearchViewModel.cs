/*
 * Extends the toolkit search view model so that search results show as WPF groups, with replace
 * and skip actions that work on a whole group. Each Search call clears ResultsView. SearchFinished
 * then builds a new CollectionViewSource over SearchResults and groups it by ViewName, by
 * PageName, or by both, depending on the selected scope and on whether any result belongs to an
 * offline editor. The group commands get the group as an untyped object and cast it to
 * CollectionViewGroup. They then walk nested subgroups down to the bottom level to reach the
 * result items, which are replaced as one batch or removed one at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class SearchViewModel : Obtanix.ToolKit.Search.SearchViewModel
    {
        /// <summary>
        /// A reference of its own, so the group commands can record telemetry before they act.
        /// </summary>
        private readonly ITelemetry _telemetry;

        /// <summary>
        /// Passes null for the design environment provider and the application state service.
        /// </summary>
        public SearchViewModel(
            SearchContext entireToolSearchContext,
            SearchContext activeViewSearchContext,
            IUserInteraction userInteraction,
            ITelemetry telemetry,
            ISearchApplicationProperties applicationProperties,
            Func<bool> isConnected)
            : this(entireToolSearchContext, activeViewSearchContext, userInteraction, telemetry, applicationProperties, null, null, isConnected)
        { }

        public SearchViewModel(
            SearchContext entireToolSearchContext,
            SearchContext activeViewSearchContext,
            IUserInteraction userInteraction,
            ITelemetry telemetry,
            ISearchApplicationProperties applicationProperties,
            IDesignEnvironmentProvider designEnvironmentProvider,
            IApplicationStateService applicationStateService,
            Func<bool> isConnected)
            : base(entireToolSearchContext, activeViewSearchContext, userInteraction, telemetry, applicationProperties,
                designEnvironmentProvider, applicationStateService, isConnected)
        {
            _telemetry = telemetry;
        }

        /// <summary>
        /// Enabled only when the group holds at least one item. An argument that is not a
        /// CollectionViewGroup makes the cast throw InvalidCastException.
        /// </summary>
        public bool CanReplaceGroupText(object collectionGroup)
        {
            return ((CollectionViewGroup)collectionGroup).ItemCount > 0;
        }
        
        public void ReplaceGroupText(object collectionGroup)
        {
            // The replace is recorded before it starts, with "Group" as the scope.
            _telemetry.Replace(LastSearchText, ReplacementText, "Group");
            // Replaces every result under the group in one call, including results inside nested
            // subgroups.
            ReplaceAndShowErrorsAsync(GetGroupSearchResults((CollectionViewGroup)collectionGroup));
        }
        
        private ISearchResultItem[] GetGroupSearchResults(CollectionViewGroup collectionGroup)
        {
            var searchResults = new List<ISearchResultItem>();
            RecursiveGetGroupResults(collectionGroup, searchResults);
            return searchResults.ToArray();
        }
        
        /// <summary>
        /// In a bottom-level group, Items holds result items; otherwise it holds subgroups. For
        /// example, a ViewName group with two PageName groups of 3 and 2 results fills the list
        /// with 5 items, in grouping order.
        /// </summary>
        private void RecursiveGetGroupResults(CollectionViewGroup group, List<ISearchResultItem> searchResults)
        {
            if (group.IsBottomLevel)
            {
                foreach (var searchResult in group.Items.Cast<ISearchResultItem>())
                {
                    searchResults.Add(searchResult);
                }
            }
            else
            {
                foreach (var subGroup in group.Items.ToArray())
                {
                    RecursiveGetGroupResults((CollectionViewGroup)subGroup, searchResults);
                }
            }
        }

        public bool CanRemoveGroupResults(object collectionGroup)
        {
            return ((CollectionViewGroup)collectionGroup).ItemCount > 0;
        }

        /// <summary>
        /// Because this method calls itself for each subgroup, SkipReplace is recorded once for
        /// this group and once more for every nested group.
        /// </summary>
        public void RemoveGroupResults(object collectionGroup)
        {
            _telemetry.SkipReplace(LastSearchText, ReplacementText, "Group");
            var group = (CollectionViewGroup) collectionGroup;
            if (group.IsBottomLevel)
            {
                // Items is copied to an array first, so the loop runs over a fixed list even if
                // removing a result changes the group.
                foreach (var searchResult in group.Items.ToArray())
                {
                    RemoveResult((ISearchResultItem)searchResult);
                }
            }
            else
            {
                foreach (var subGroup in group.Items.ToArray())
                {
                    RemoveGroupResults(subGroup);
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so offline-editor results alone are enough to turn on
        /// view grouping. Otherwise scope selection must be allowed and the scope must be
        /// EntireTool or Connections.
        /// </summary>
        private bool ShowViewGroup
        {
            get
            {
                return SearchResultsContainOfflineEditorResults || 
                       AllowScopeSelection && (SelectedSearchScope.Scope == SearchScopeEnum.EntireTool ||
                                               SelectedSearchScope.Scope == SearchScopeEnum.Connections);
            }
        }

        /// <summary>
        /// Page grouping is turned off only when scope selection is allowed, no offline-editor
        /// result is present, and the scope is none of EntireTool, ActiveView or Connections.
        /// </summary>
        private bool ShowPageGroup
        {
            get
            {
                return SearchResultsContainOfflineEditorResults ||
                    !AllowScopeSelection ||
                    SelectedSearchScope.Scope == SearchScopeEnum.EntireTool ||
                    SelectedSearchScope.Scope == SearchScopeEnum.ActiveView ||
                    SelectedSearchScope.Scope == SearchScopeEnum.Connections;
            }
        }

        /// <summary>
        /// True when any result is a SearchableProperty whose node has an
        /// OfflineEditorButtonDescriptor among its parents. This turns on both groupings whatever
        /// the scope.
        /// </summary>
        private bool SearchResultsContainOfflineEditorResults
        {
            get
            {
                return SearchResults.Any(searchResult =>
                    searchResult is SearchableProperty && ((SearchableProperty)searchResult).NodeSearchInfo.Parents
                    .Any(parent => (parent is OfflineEditorButtonDescriptor)));
            }
        }
        public ICollectionView ResultsView
        {
            get;
            private set;
        }

        public override void Search(object searchText)
        {
            // The previous view is dropped without a change notification; only SearchFinished
            // publishes a new one.
            ResultsView = null;
            base.Search(searchText);
        }

        protected override void SearchFinished()
        {
            var viewSource = new CollectionViewSource();
            viewSource.Source = SearchResults;
            if (ShowViewGroup)
            {
                // The order in which descriptions are added sets the nesting. With both flags
                // true, ViewName is the outer level and PageName is nested inside it. With only
                // the page flag, there is a single level of page groups.
                viewSource.GroupDescriptions.Add(new PropertyGroupDescription("ViewName"));
            }

            if (ShowPageGroup)
            {
                viewSource.GroupDescriptions.Add(new PropertyGroupDescription("PageName"));
            }

            ResultsView = viewSource.View;
            // The private auto-property setter raises nothing, so the binding is told about the
            // new view here.
            SignalPropertyChanged(nameof(ResultsView));
        }
    }

}
