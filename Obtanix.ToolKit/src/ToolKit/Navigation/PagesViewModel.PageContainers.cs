using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Navigation
{
    /// <summary>
    /// The pages and folders of the view as the page list shows them: all of them while designing,
    /// otherwise only those that their visibility rules (a parameter's value, the home page
    /// setting) leave shown. The rules read their parameters from the parameter documents handed
    /// in through ParameterDocumentAvailable.
    /// </summary>
    public partial class PagesViewModel
    {
        private readonly Dictionary<Guid, bool> _pageContainerVisibilities = new Dictionary<Guid, bool>();
        private readonly List<IPageContainerVisibilityController> _visibilityControllers = new List<IPageContainerVisibilityController>();
        private ParameterDocumentUserRegistry _visibilityRegistry;
        private IParameterPollingGroupProvider _visibilityPollingGroupProvider;
        private VisiblePageContainerCollection _visiblePageContainers;
        private bool _buildingVisibilityControllers;

        /// <summary>
        /// Raised with the pages and folders now shown, and whether the view is being designed,
        /// when the page list was rebuilt: the view, the mode, the pages or their visibility
        /// changed.
        /// </summary>
        public event Action<IPageContainerCollection, bool> PageContainersChanged;

        /// <summary>
        /// The pages and folders shown on the top level of the view; null without a view.
        /// </summary>
        public IPageContainerCollection PageContainers
        {
            get
            {
                if (_currentView == null)
                {
                    return null;
                }
                return Designing ? (IPageContainerCollection)_currentView.PageContainers : _visiblePageContainers;
            }
        }

        /// <summary>
        /// The collection the page list manages, made from the shown one by
        /// CreatePageContainerCollection; null when the shown collection is not a managed one.
        /// </summary>
        public PageContainerCollection PageContainerCollection { get; private set; }

        /// <summary>
        /// The shown pages and folders inside the given folder; with none given, those on the
        /// top level.
        /// </summary>
        public IPageContainerCollection GetChildPageContainers(IPageContainer parentContainer)
        {
            var pageContainers = PageContainers;
            if (parentContainer == null || pageContainers == null)
            {
                return pageContainers;
            }
            return GetChildren(pageContainers, parentContainer);
        }

        /// <summary>
        /// The nodes above the page, nearest on top: the view, then the folders that lead to it.
        /// </summary>
        public Stack<IToolGraphNode> GetParentPageContainerStack(Page page)
        {
            var parentStack = new Stack<IToolGraphNode>();
            if (_currentView == null)
            {
                return parentStack;
            }

            parentStack.Push(_currentView);
            if (page != null)
            {
                // The hierarchy holds the page on top and the outermost folder at the bottom.
                foreach (var folder in _currentView.PageContainerHierarchy.GetParentHierarchy(page).Skip(1).Reverse())
                {
                    parentStack.Push(folder);
                }
            }
            return parentStack;
        }

        /// <summary>
        /// Walks the pages and folders shown on the top level.
        /// </summary>
        public IEnumerator<IPageContainer> GetPageContainerEnumerator()
        {
            return (PageContainers ?? Enumerable.Empty<IPageContainer>()).ToList().GetEnumerator();
        }

        /// <summary>
        /// The page or folder of that name, at any depth; null when the name is empty or nothing
        /// has it.
        /// </summary>
        public IPageContainer GetPage(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            IPageContainerCollection pageContainers = PageContainerCollection ?? PageContainers;
            return pageContainers == null ? null : Flatten(pageContainers).FirstOrDefault(container => container.DisplayName == name);
        }

        /// <summary>
        /// A device's parameters can now be read: the visibility rules on its parameters apply.
        /// </summary>
        public void ParameterDocumentAvailable(IParameterDocument parameterDocument)
        {
            VisibilityRegistry.ParametersAvailable(parameterDocument);
        }

        public void ParameterDocumentUnavailable(IParameterDocument parameterDocument)
        {
            VisibilityRegistry.ParametersUnavailable(parameterDocument);
        }

        /// <summary>
        /// Shows the given pages and folders in the page list, folders with what they hold.
        /// </summary>
        protected void SetPageCollection(IPageContainerCollection pageContainers)
        {
            PageContainerCollection = pageContainers == null ? null : CreatePageContainerCollection(pageContainers);
            PageContainerViewModels.Clear();
            if (pageContainers != null)
            {
                foreach (var pageContainer in pageContainers)
                {
                    PageContainerViewModels.Add(CreatePageContainerViewModel(pageContainers, pageContainer));
                }
            }
            PageContainersChanged?.Invoke(pageContainers, Designing);
        }

        /// <summary>
        /// The collection that the page list manages for the shown one: the shown collection when
        /// it is a full one; none when only the visible pages are shown.
        /// </summary>
        protected virtual PageContainerCollection CreatePageContainerCollection(IPageContainerCollection pageContainers)
        {
            return pageContainers as PageContainerCollection;
        }

        /// <summary>
        /// The pages that next and previous go through: the shown pages, folders entered, in order.
        /// </summary>
        private IEnumerable<Page> VisiblePages => PageContainers == null ? Enumerable.Empty<Page>() : Flatten(PageContainers).OfType<Page>();

        /// <summary>
        /// The shown page after the given one; with no page given, the first.
        /// </summary>
        private Page GetNextVisiblePage(Page page)
        {
            var pages = VisiblePages.ToList();
            int index = pages.IndexOf(page);
            return index + 1 < pages.Count ? pages[index + 1] : null;
        }

        private Page GetPreviousVisiblePage(Page page)
        {
            var pages = VisiblePages.ToList();
            int index = pages.IndexOf(page);
            return index > 0 ? pages[index - 1] : null;
        }

        private ParameterDocumentUserRegistry VisibilityRegistry => _visibilityRegistry ?? (_visibilityRegistry = new ParameterDocumentUserRegistry());

        /// <summary>
        /// The view's rules are built for it when it is set; the home page rule applies when the
        /// view shows the tool's home page.
        /// </summary>
        private void ViewSet(BaseView view)
        {
            DisposeVisibilityControllers();
            if (view == null)
            {
                _visiblePageContainers = null;
                return;
            }

            _visiblePageContainers = new VisiblePageContainerCollection(view.PageContainers, _pageContainerVisibilities);
            BuildVisibilityControllers(view);
        }

        /// <summary>
        /// One controller per visibility rule of the view, registered for the parameter documents
        /// handed in, and one for the home page when the view shows it. Each tells at once what it
        /// decides; the page list is built after.
        /// </summary>
        private void BuildVisibilityControllers(BaseView view)
        {
            var guids = Flatten(view.PageContainers).Select(container => container.Guid).ToList();
            var toolDocument = ToolDocument ?? view.GetService(typeof(ToolDocument)) as ToolDocument;
            _buildingVisibilityControllers = true;
            try
            {
                _visibilityControllers.AddRange(PageContainersVisibilityControllerFactory.Build(view.PageContainersVisibilityConfigurations, guids,
                    VisibilityRegistry, VisibilityPollingGroupProvider, toolDocument));
                foreach (var controller in _visibilityControllers)
                {
                    controller.PageContainerVisibilityChanged += PageContainerVisibilityChanged;
                }
            }
            finally
            {
                _buildingVisibilityControllers = false;
            }
        }

        private void Disposing()
        {
            DisposeVisibilityControllers();
            _visibilityRegistry?.Dispose();
            _visibilityRegistry = null;
        }

        private void PageContainerVisibilityChanged(Guid guid, bool visible)
        {
            _pageContainerVisibilities[guid] = visible;
            if (_buildingVisibilityControllers || Designing)
            {
                return;
            }

            SetPageCollection(PageContainers);
            PageAvailabilityChanged?.Invoke();
            if (_currentPage == null || !VisiblePages.Contains(_currentPage))
            {
                CurrentPage = VisiblePages.FirstOrDefault();
            }
        }

        private IParameterPollingGroupProvider VisibilityPollingGroupProvider()
        {
            if (_visibilityPollingGroupProvider == null)
            {
                var networkProvider = ServiceProvider?.GetService(typeof(INetworkProvider)) as INetworkProvider;
                _visibilityPollingGroupProvider = networkProvider?.Network?.CreatePollingGroupProvider();
            }
            return _visibilityPollingGroupProvider;
        }

        private void DisposeVisibilityControllers()
        {
            foreach (var controller in _visibilityControllers)
            {
                controller.PageContainerVisibilityChanged -= PageContainerVisibilityChanged;
                controller.Dispose();
            }
            _visibilityControllers.Clear();
            _pageContainerVisibilities.Clear();
            _visibilityPollingGroupProvider?.Dispose();
            _visibilityPollingGroupProvider = null;
        }

        private PageContainerViewModel CreatePageContainerViewModel(IPageContainerCollection level, IPageContainer pageContainer)
        {
            var viewModel = new PageContainerViewModel(pageContainer, Designing);
            if (!(pageContainer is Page))
            {
                var children = GetChildren(level, pageContainer);
                foreach (var child in children)
                {
                    viewModel.Children.Add(CreatePageContainerViewModel(children, child));
                }
            }
            return viewModel;
        }

        private static IPageContainerCollection GetChildren(IPageContainerCollection level, IPageContainer pageContainer)
        {
            return level is VisiblePageContainerCollection visible ? (IPageContainerCollection)visible.GetChildren(pageContainer) : pageContainer.PageContainers;
        }

        private static IEnumerable<IPageContainer> Flatten(IPageContainerCollection level)
        {
            foreach (var pageContainer in level)
            {
                yield return pageContainer;
                if (!(pageContainer is Page))
                {
                    foreach (var child in Flatten(GetChildren(level, pageContainer)))
                    {
                        yield return child;
                    }
                }
            }
        }
    }
}
