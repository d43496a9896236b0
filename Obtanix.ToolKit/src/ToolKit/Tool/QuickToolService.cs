/*
 * Exposes page and item editing for a quick tool, mostly by delegating to the pages view model,
 * and supplies device parameters for the current view. The constructor registers the instance in
 * the shared service container under its runtime type. It then listens to the document provider,
 * so it is also registered as IDeviceParametersProvider while a quick tool document is open. Item
 * moves act on the current page's first DataGridDescriptor child, using the selection from the
 * service's own RunModeSelectionService. Item moves and the layout flip re-check their guards and
 * do nothing when a guard fails.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;

using Obtanix.ToolKit.Tool.ReferenceLine;

namespace Obtanix.ToolKit.Tool
{
    public class QuickToolService : IDeviceParametersProvider
    {
        private const String DefaultTrendPageName = "Trend Chart";
        private readonly Navigation.PagesViewModel _pagesViewModel;
        private readonly IServiceContainer _serviceContainer;
        private readonly Action _flipLayout;
        private IToolDocumentProvider _toolDocumentProvider;

        public QuickToolService(Navigation.PagesViewModel pagesViewModel, IServiceContainer serviceContainer, IToolDocumentProvider toolDocumentProvider, Action flipLayout)
        {
            SelectionService = new RunModeSelectionService();
            _pagesViewModel = pagesViewModel;
            _serviceContainer = serviceContainer;
            _flipLayout = flipLayout;
            // The key is GetType(), so an instance of a subclass is registered under the subclass
            // type rather than under QuickToolService.
            _serviceContainer.AddService(GetType(), this);
            _toolDocumentProvider = toolDocumentProvider;
            // New and existing documents share one handler, so either kind of open can register
            // the provider.
            _toolDocumentProvider.NewToolDocumentOpened += ToolDocumentOpened;
            _toolDocumentProvider.ToolDocumentOpened += ToolDocumentOpened;
            _toolDocumentProvider.ToolDocumentClosed += ToolDocumentClosed;
        }

        private void ToolDocumentClosed(ToolDocument obj)
        {
            if (obj.IsQuickTool)
            {
                // Only quick tool documents remove the registration, which matches the condition
                // under which ToolDocumentOpened adds it.
                _serviceContainer.RemoveService(typeof(IDeviceParametersProvider));
            }
        }

        private void ToolDocumentOpened()
        {
            if (_toolDocumentProvider.ToolDocument.IsQuickTool)
            {
                _serviceContainer.AddService(typeof(IDeviceParametersProvider), this);
            }
        }

        public Obtanix.ToolKit.Interfaces.IRunModeSelectionService SelectionService { get; }

        /// <summary>
        /// CurrentPage property.
        /// </summary>
        public Page CurrentPage
        {
            get { return _pagesViewModel.CurrentPage; }
        }

        public ToolDocument CreateToolDocument(Obtanix.Sid.ISidDocument sidDocument)
        {
            // The new document gets the shared service container, so services registered here are
            // visible to it.
            return new ToolDocument(sidDocument, _serviceContainer, true);
        }

        public bool CanAddPage()
        {
            return _pagesViewModel.CanInsertPageAfter();
        }

        public Page AddBlankPage()
        {
            // The name is made unique from the base "Page" before the page is inserted after the
            // current page.
            var blankPage = new Page(_pagesViewModel.GetUniquePageContainerName("Page"));

            _pagesViewModel.InsertPageAfter(blankPage);

            return blankPage;
        }

        public Page AddTrendChartPage()
        {
            var trendChartPage = new Page(_pagesViewModel.GetUniquePageContainerName(DefaultTrendPageName));

            _pagesViewModel.InsertPageAfter(trendChartPage);

            // If no columns configuration provider is registered, the optional chaining passes
            // null to the chart descriptor.
            var containerProvider = _serviceContainer.GetService(typeof(Settings.IColumnsConfigurationProvider)) as Settings.IColumnsConfigurationProvider;
            // The columns configuration is deep-copied, so later edits to the chart do not change
            // the provider's configuration. Size and location are left as NaN rather than fixed
            // values.
            trendChartPage.AddChild(new TrendChartDescriptor(containerProvider?.TrendChartColumnsConfiguration.DeepCopy()) { Size = new SerializableSize(Double.NaN, Double.NaN), Location = new SerializablePoint(Double.NaN, Double.NaN) });

            return trendChartPage;
        }

        public void DeletePage()
        {
            _pagesViewModel.DeleteCurrentPage();
        }

        public bool CanDeletePage()
        {
            return _pagesViewModel.CanDeleteCurrentPage();
        }

        public bool CanMovePageUp()
        {
            return _pagesViewModel.CanMovePageUp();
        }

        public void MovePageUp()
        {
            _pagesViewModel.MovePageUp();
        }

        public bool CanMovePageDown()
        {
            return _pagesViewModel.CanMovePageDown();
        }

        public void MovePageDown()
        {
            _pagesViewModel.MovePageDown();
        }

        public bool CanMoveItemsUp()
        {
            // CanMoveItems must run first, because DefaultPageChildNode dereferences CurrentPage
            // and would throw when no page is current.
            if (!CanMoveItems()) return false;
            return DefaultPageChildNode.CanMoveChildrenUp(SelectionService.SelectedNodes);
        }

        public void MoveItemsUp()
        {
            // The guard is checked again, so a direct call with an empty selection or no data grid
            // does nothing.
            if (!CanMoveItemsUp()) return;
            DefaultPageChildNode.MoveChildrenUp(SelectionService.SelectedNodes);
        }

        public bool CanMoveItemsDown()
        {
            if (!CanMoveItems()) return false;
            return DefaultPageChildNode.CanMoveChildrenDown(SelectionService.SelectedNodes);
        }

        public void MoveItemsDown()
        {
            if (!CanMoveItemsDown()) return;
            DefaultPageChildNode.MoveChildrenDown(SelectionService.SelectedNodes);
        }

        public bool CanFlipLayout()
        {
            if (_pagesViewModel != null && _pagesViewModel.CurrentPage != null)
            {
                // Only direct children of a top-level GridLayoutDescriptor count. A 3D lookup
                // table chart nested deeper does not enable the flip.
                return _pagesViewModel.CurrentPage.Children.Any(child => (child is GridLayoutDescriptor) && (child.Children.Any(gridLayoutChild => gridLayoutChild is LookupTable3DChartDescriptor)));
            }

            return false;
        }

        public void FlipLayout()
        {
            if (!CanFlipLayout()) return;

            _flipLayout();
        }

        private bool CanMoveItems()
        {
            // The order matters: the null page check has to come before DefaultPageChildNode is
            // read.
            if (SelectionService.SelectedCount == 0) return false;

            if (_pagesViewModel.CurrentPage == null) return false;

            return DefaultPageChildNode != null;
        }

        public System.Collections.Generic.IEnumerable<Obtanix.Sid.IParameterDescriptor> GetAllDeviceParametersForSelection(ICompatibleTypesFilterProvider typesFilterProvider)
        {
            var toolDeviceToSidSpecificationsMap = _pagesViewModel.CurrentView.GetToolDeviceToSidSpecificationsMap(typesFilterProvider.DeviceName);
            if (toolDeviceToSidSpecificationsMap != null)
            {
                // The result is the visible parameters of the default SID description for the
                // filter's device name.
                return toolDeviceToSidSpecificationsMap.DefaultSidDescriptionToSidDocumentMap.VisibleParameters;
            }

            // An unknown device yields an empty list rather than null, so callers can enumerate it
            // directly.
            return new System.Collections.Generic.List<Obtanix.Sid.IParameterDescriptor>();
        }

        private ToolGraph.IToolGraphNode DefaultPageChildNode
        {
            get
            {
                // This yields the first DataGridDescriptor child of the current page, or null when
                // there is none.
                if (_pagesViewModel.CurrentPage.Children.Any(child => child is DataGridDescriptor))
                {
                    return _pagesViewModel.CurrentPage.Children.FirstOrDefault(child => child is DataGridDescriptor);
                }
                return null;
            }
        }
    }
}
