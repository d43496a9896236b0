using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Navigation
{
    /// <summary>
    /// Goes to a search result in the pages of a view: shows the page the result is on, highlights
    /// the property found and, while the view is designed (a selection service is given), selects
    /// the control that holds it.
    /// </summary>
    public class PageNavigationService : ISearchNavigationService
    {
        private readonly PagesViewModel _pagesViewModel;
        private readonly IComponentSelectionService _componentSelectionService;
        private SearchableProperty _highlightedProperty;

        /// <param name="pagesViewModel">The pages of the view searched.</param>
        /// <param name="componentSelectionService">Selects controls while the view is designed; null in run mode.</param>
        public PageNavigationService(PagesViewModel pagesViewModel, IComponentSelectionService componentSelectionService)
        {
            _pagesViewModel = pagesViewModel;
            _componentSelectionService = componentSelectionService;
        }

        public void NavigateTo(ISearchResultItem searchResultItem)
        {
            ClearNavigationSelection();
            var searchInfo = searchResultItem.NavigationObject as ToolGraphNodeSearchInfo;
            if (searchInfo == null)
            {
                return;
            }

            if (searchInfo.Page is Page page && _pagesViewModel.GetPage(page.Guid) != null)
            {
                _pagesViewModel.CurrentPage = page;
            }

            _highlightedProperty = searchResultItem as SearchableProperty;
            _highlightedProperty?.Highlight();

            if (_componentSelectionService != null && !(searchInfo.NodeToBeSearched is IPageContainer) && !(searchInfo.NodeToBeSearched is BaseView))
            {
                // The selection stack holds the path below the page down to the control: the
                // control at the bottom, the node just below the page on top.
                var selectionStack = new Stack<IToolGraphNode>();
                selectionStack.Push(searchInfo.NodeToBeSearched);
                foreach (var parent in searchInfo.Parents.Reverse().TakeWhile(parent => !(parent is IPageContainer) && !(parent is BaseView)))
                {
                    selectionStack.Push(parent);
                }

                _componentSelectionService.SelectComponent(selectionStack, () => { });
            }
        }

        public void ClearNavigationSelection()
        {
            _highlightedProperty?.ClearHighlight();
            _highlightedProperty = null;
            _componentSelectionService?.ClearSelection();
        }
    }
}
