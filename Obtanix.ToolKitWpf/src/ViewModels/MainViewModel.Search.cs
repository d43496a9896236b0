using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// Searching the open tool (Find and Replace of the ribbon): the search window goes through the
    /// views and pages of the tool as this view model shows them, and goes to a result in the
    /// pages shown (selecting its control while designing).
    /// </summary>
    public partial class MainViewModel : IToolGraphSearchProvider, IDesignEnvironmentProvider
    {
        private SearchWindowService _searchWindowService;

        /// <summary>
        /// The design environment while the tool is designed; null in run mode.
        /// </summary>
        public IDesignEnvironment DesignEnvironment => _designEnvironment;

        public bool CanSearch()
        {
            return ToolOpen;
        }

        /// <summary>
        /// Opens the search window on the open tool.
        /// </summary>
        public void Search()
        {
            ShowSearchView(false);
        }

        /// <summary>
        /// Opens the search window on the open tool, to replace the texts found.
        /// </summary>
        public void Replace()
        {
            if (CanReplace())
            {
                ShowSearchView(true);
            }
        }

        private SearchWindowService SearchWindowService => _searchWindowService;

        /// <summary>
        /// Called from the constructor: the search window service is registered, so the settings
        /// editors open their searches through it too.
        /// </summary>
        private void CreateSearchWindowService()
        {
            _searchWindowService = new SearchWindowService(this, this, RetargetSearchView, CreateSearchNavigationService, _telemetry, _serviceContainer);
            _serviceContainer.AddService(typeof(ToolKit.Settings.ISearchWindowService), _searchWindowService);
        }

        private void ShowSearchView(bool replacing)
        {
            if (!ToolOpen)
            {
                return;
            }

            SearchWindowService.DisplaySearchView(this, SearchableParameterDocument, CreateSearchNavigationService(), () => IsConnected, replacing);
        }

        /// <summary>
        /// Once another window searched has closed, the search goes back to the open tool.
        /// </summary>
        private void RetargetSearchView()
        {
            if (ToolOpen)
            {
                SearchWindowService.RetargetSearchView(this, SearchableParameterDocument, CreateSearchNavigationService());
            }
        }

        /// <summary>
        /// The search is started anew when the mode changes, so it selects controls only while
        /// designing.
        /// </summary>
        private ISearchNavigationService CreateSearchNavigationService()
        {
            return new PageNavigationService(PagesViewModel, Designing ? this : null);
        }

        /// <summary>
        /// The devices of the view shown: their parameter names and values are searched too.
        /// </summary>
        private ISearchableParameterDocument SearchableParameterDocument => _fileManagementService.ToolDocument?.CurrentOnlineView?.ToolDeviceToSidSpecificationsMaps;

        private void CloseSearchView()
        {
            _searchWindowService?.CloseSearchView();
        }

        private void DisposeSearch()
        {
            CloseSearchView();
            _serviceContainer.RemoveService(typeof(ToolKit.Settings.ISearchWindowService));
        }

        #region IToolGraphSearchProvider

        public ToolGraphNodeSearchInfo[] GetViews()
        {
            var toolDocument = _fileManagementService.ToolDocument;
            if (toolDocument == null)
            {
                return new ToolGraphNodeSearchInfo[0];
            }

            return toolDocument.OnlineViews.Select(view => new ToolGraphNodeSearchInfo(view, new Stack<IToolGraphNode>())).ToArray();
        }

        public ToolGraphNodeSearchInfo[] GetCurrentViewVisiblePages()
        {
            var pages = new List<ToolGraphNodeSearchInfo>();
            var currentView = PagesViewModel.CurrentView;
            if (currentView == null)
            {
                return pages.ToArray();
            }

            var pageContainers = PagesViewModel.GetPageContainerEnumerator();
            while (pageContainers.MoveNext())
            {
                var path = new Stack<IToolGraphNode>();
                path.Push(currentView);
                pages.Add(new ToolGraphNodeSearchInfo(pageContainers.Current, path));
            }

            return pages.ToArray();
        }

        public ToolGraphNodeSearchInfo GetCurrentView()
        {
            return new ToolGraphNodeSearchInfo(PagesViewModel.CurrentView, new Stack<IToolGraphNode>());
        }

        public ToolGraphNodeSearchInfo GetCurrentPage()
        {
            var path = new Stack<IToolGraphNode>();
            path.Push(PagesViewModel.CurrentView);
            return new ToolGraphNodeSearchInfo(PagesViewModel.CurrentPage, path);
        }

        /// <summary>
        /// The controls selected in the designer; none in run mode.
        /// </summary>
        public ToolGraphNodeSearchInfo[] GetCurrentSelection()
        {
            return _designEnvironment == null ? new ToolGraphNodeSearchInfo[0] : _designEnvironment.GetCurrentSelection();
        }

        #endregion
    }
}
