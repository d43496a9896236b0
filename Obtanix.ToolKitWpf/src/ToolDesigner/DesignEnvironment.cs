/*
 * Puts a page view into design mode. It marks the presentation factory as designing, creates a
 * SelectionService, registers itself and related services in the shared service container, builds
 * the page designer and command adapter, and starts with the page designer selected. Dispose
 * undoes these steps and restores tab navigation. It also translates between graph-node selection
 * stacks and designers. Stacks coming from outside are consumed top-first and walked down through
 * container designers by callbacks. Selection changes are sent back to ToolKitSelectionService
 * with the current view pushed onto each stack. SID documents are reassigned to the tool's devices
 * whenever the SID file folders change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Commands;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;
using Page = Obtanix.ToolKit.Tool.Page;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    public class DesignEnvironment : IDesignEnvironment, IDisposable, IDeviceParametersProvider
    {
        private readonly Window _window;
        private readonly PageViewModel _pageViewModel;
        private readonly IServiceContainer _serviceContainer;
        private readonly WpfPresentationFactoryBase _presentationFactory;
        private readonly Panel _pageView;
        /// <summary>
        /// Invoked on each use, so stacks are built with whatever view is current at that moment.
        /// </summary>
        private readonly Func<BaseView> _currentViewProvider;
        private readonly DesignToolsViewProvider _designToolsViewProvider;

        private readonly PageDesigner _pageDesigner;
        private readonly DesignCommandsAdapter _designCommandsAdapter;
        private readonly ToolDocument _toolDocument;
        private readonly IUserInteraction _userInteraction;
        private readonly SidDocumentAssigner _sidDocumentAssigner;

        public DesignEnvironment(Window hostWindow, Func<BaseView> currentViewProvider, Panel pageView, PageViewModel pageViewModel, PagesViewModel pagesViewModel, IServiceContainer serviceContainer, WpfPresentationFactoryBase presentationFactory, IUserInteraction userInteraction, ToolDocument toolDocument, ToolKitSelectionService toolKitSelectionService, DesignToolsViewProvider designToolsViewProvider)
        {
            _window = hostWindow;
            _currentViewProvider = currentViewProvider;
            _pageView = pageView;
            _pageViewModel = pageViewModel;
            _serviceContainer = serviceContainer;
            _presentationFactory = presentationFactory;
            // Set before the page designer is created and reset at the end of Dispose.
            _presentationFactory.IsDesigning = true;
            SelectionService = new SelectionService(_serviceContainer, _pageViewModel.PagesViewModel);
            ToolKitSelectionService = toolKitSelectionService;

            // Registered before the page designer and command adapter are constructed, since both
            // receive this container. Dispose removes these four services again.
            _serviceContainer.AddService(typeof(IDesignEnvironment), this);
            _serviceContainer.AddService(typeof(IDeviceParametersProvider), this);
            _serviceContainer.AddService(typeof(SelectionService), SelectionService);
            _serviceContainer.AddService(typeof(Obtanix.DataAccess.IToolDeviceToSidSpecificationsMapsProvider), toolDocument);
            _designToolsViewProvider = designToolsViewProvider;
            _pageDesigner = new PageDesigner(_pageView, _pageViewModel, pagesViewModel, SelectionService, toolKitSelectionService, presentationFactory, _serviceContainer, userInteraction);
            _designCommandsAdapter = new DesignCommandsAdapter(_window, SelectionService, _pageDesigner, pagesViewModel, this,serviceContainer, userInteraction);

            // Subscribed before the initial Select, so selecting the page designer already
            // notifies ToolKitSelectionService.
            SelectionService.SelectionChanged += SelectionServiceSelectionChanged;

            // Tab navigation is switched off inside the page view while designing, and Dispose
            // sets it back to Cycle.
            KeyboardNavigation.SetTabNavigation(_pageView, KeyboardNavigationMode.None);
            SelectionService.Select(_pageDesigner);

            // The devices of a tool read from its file get their SID documents before the design
            // tools list their parameters, and again when the SID file folders change.
            _toolDocument = toolDocument;
            _userInteraction = userInteraction;
            _sidDocumentAssigner = new SidDocumentAssigner(_serviceContainer);
            ApplicationProperties.Singleton.SidFileDirectoriesChanged += SidFileDirectoriesChanged;
            _sidDocumentAssigner.AssignSidDocuments(userInteraction, toolDocument);
        }

        public void Dispose()
        {
            // The selection is cleared while the handler is still attached, so listeners see the
            // empty selection before the handler is detached.
            ApplicationProperties.Singleton.SidFileDirectoriesChanged -= SidFileDirectoriesChanged;
            SelectionService.ClearSelection();
            SelectionService.SelectionChanged -= SelectionServiceSelectionChanged;
            SelectionService.Dispose();
            _designToolsViewProvider.RemoveSelectionService(_serviceContainer);
            _serviceContainer.RemoveService(typeof(IDesignEnvironment));
            _serviceContainer.RemoveService(typeof(IDeviceParametersProvider));
            _serviceContainer.RemoveService(typeof(SelectionService));
            _serviceContainer.RemoveService(typeof(Obtanix.DataAccess.IToolDeviceToSidSpecificationsMapsProvider));
            _designCommandsAdapter.Dispose();
            KeyboardNavigation.SetTabNavigation(_pageView, KeyboardNavigationMode.Cycle);
            _pageDesigner?.Dispose();
            _presentationFactory.IsDesigning = false;
        }

        private void SidFileDirectoriesChanged()
        {
            // Reruns the same assignment the constructor performs, using the stored user
            // interaction and tool document.
            _sidDocumentAssigner.AssignSidDocuments(_userInteraction, _toolDocument);
        }

        public SelectionService SelectionService { get; }
        public ToolKitSelectionService ToolKitSelectionService { get; }

        public void ChangeDesigningView(IUserInteraction userInteraction, BaseView view)
        {
            // The user interaction is updated only when a UserInteractionProvider is registered in
            // the container.
            if (_serviceContainer.GetService(typeof(UserInteractionProvider)) is UserInteractionProvider userInteractionProvider)
            {
                userInteractionProvider.UserInteraction = userInteraction;
            }
            _designToolsViewProvider.ChangeDesigningView(view, SelectionService);
            // Calls the change handler directly so the current selection is published again with
            // the new view on its stacks.
            SelectionServiceSelectionChanged(SelectionService);
        }

        /// <summary>
        /// Each stack goes through three constructor copies, and each copy reverses the order.
        /// Example: a stack holding P on top, then C, then N gives N as the selected node and a
        /// path stack C, P, V from top to bottom, where V is the current view. The selected node is
        /// therefore the bottom element of the source stack. The view ends at the bottom of the
        /// path, and the other nodes appear in reversed order.
        /// </summary>
        public ToolGraphNodeSearchInfo[] GetCurrentSelection()
        {
            var searchInfos = new List<ToolGraphNodeSearchInfo>();

            foreach (var selectionStack in SelectionService.CurrentSelectionStacks)
            {
                var stackCopy = new Stack<IToolGraphNode>(selectionStack);
                var selectedNode = stackCopy.Pop();

                var pageAndStack = new Stack<IToolGraphNode>(stackCopy);
                pageAndStack.Push(_currentViewProvider.Invoke());

                searchInfos.Add(new ToolGraphNodeSearchInfo(selectedNode, new Stack<IToolGraphNode>(pageAndStack)));
            }

            return searchInfos.ToArray();
        }

        public IEnumerable<Sid.IParameterDescriptor> GetAllDeviceParametersForSelection(ICompatibleTypesFilterProvider typesFilterProvider)
        {
            // The filter provider is cast to IDeviceAssociate for its device name. The map is
            // looked up on the root view of the selection, and when no map is found the result is
            // an empty list.
            var toolDeviceToSidMaps = ToolKitSelectionService.GetRootViewForSelection(typesFilterProvider).GetToolDeviceToSidSpecificationsMap(((Obtanix.DataAccess.IDeviceAssociate)typesFilterProvider).DeviceName);
            if (toolDeviceToSidMaps != null)
                return toolDeviceToSidMaps.DefaultSidDescriptionToSidDocumentMap.VisibleParameters;
            return new List<Sid.IParameterDescriptor>();
        }

        public DesignToolsViewProvider CreateDesignToolsWindow(IToolDocumentProvider toolDocProvider, IServiceProvider serviceProvider)
        {
            // Returns the same provider instance that was passed to the constructor.
            _designToolsViewProvider.CreateDesignToolsWindow(toolDocProvider, serviceProvider);
            return _designToolsViewProvider;
        }

        public void ShowDesignToolsWindow(IToolDocumentProvider toolDocProvider, IServiceProvider selectionServiceServiceProvider)
        {
            _designToolsViewProvider.ShowDesignToolsWindow(toolDocProvider, selectionServiceServiceProvider);
        }

        public void SelectComponent(Stack<IToolGraphNode> selectionStack, Action selectionFinished)
        {
            SelectControl(selectionStack, _pageDesigner, selectionFinished);
        }

        /// <summary>
        /// Consumes the stack top-first, and every path either calls selectionFinished or hands it
        /// on to the next step. An offline-editor hit finishes at once, and an empty stack selects
        /// the page designer. Otherwise the designer for the popped descriptor is fetched
        /// asynchronously through the parent. A null designer finishes, a switchable panel view
        /// continues below, and a container with nodes left recurses with its own designer as the
        /// new parent. Anything else is selected.
        /// </summary>
        private void SelectControl(Stack<IToolGraphNode> selectionStack, IContainerDesigner parentDesigner, Action selectionFinished)
        {
            if (ToolKitSelectionService.CheckForOfflineEditor(selectionStack, false))
            {
                selectionFinished();
                return;
            }

            if (selectionStack.Count == 0)
            {
                SelectionService.ClearSelection();
                SelectionService.Select(_pageDesigner);
                selectionFinished();
                return;
            }
            var controlDescriptor = GetControlDescriptor(selectionStack);
            parentDesigner.GetDesignerFor(controlDescriptor, designer =>
            {
                if (designer == null)
                {
                    selectionFinished();
                    return;
                }

                if (controlDescriptor is SwitchablePanelViewDescriptor)
                {
                    SelectSwitchablePanel(selectionStack, (SwitchablePanelViewDescriptor)controlDescriptor, (SwitchablePanelViewDesigner)designer, selectionFinished);
                    return;
                }
                if (controlDescriptor is IContainerControlDescriptor && selectionStack.Count > 0)
                {
                    parentDesigner.GetDesignerFor(controlDescriptor, containerDesigner =>
                    {
                        SelectControl(selectionStack, (IContainerDesigner)containerDesigner, selectionFinished);
                    });
                    return;
                }

                SelectionService.Select(designer);
                selectionFinished();
            });
        }

        /// <summary>
        /// Continues the walk after 250 ms. The await resumes on the captured synchronization
        /// context, and the switchable panel view designer acts as the parent.
        /// </summary>
        private async void SelectControlOnSwitchablePanelAsync(Stack<IToolGraphNode> selectionStack, IContainerDesigner parentDesigner, Action selectionFinished)
        {
            await Task.Delay(250);
            SelectControl(selectionStack, parentDesigner, selectionFinished);
        }

        private IControlDescriptor GetControlDescriptor(Stack<IToolGraphNode> selectionStack)
        {
            // If the popped node is not a control descriptor, one more node is popped when
            // available. The result is null when that node is not a descriptor either.
            var node = selectionStack.Pop();
            if (!(node is IControlDescriptor) && selectionStack.Count > 0)
                node = selectionStack.Pop();
            return node as IControlDescriptor;
        }

        private void SelectSwitchablePanel(Stack<IToolGraphNode> selectionStack, SwitchablePanelViewDescriptor switchablePanelViewDescriptor, SwitchablePanelViewDesigner switchablePanelViewDesigner, Action selectionFinished)
        {
            SwitchablePanel switchablePanel = null;
            // The next node must be a SwitchablePanel, and it becomes the active panel. When the
            // stack was already empty, the view designer is selected with a null panel.
            if (selectionStack.Count > 0)
            {
                switchablePanel = (SwitchablePanel) selectionStack.Pop();
                switchablePanelViewDescriptor.ActivePanel = switchablePanel;
            }
            if (selectionStack.Count == 0)
            {
                SelectionService.Select(switchablePanelViewDesigner, switchablePanel);
                selectionFinished();
                return;
            }
            SelectControlOnSwitchablePanelAsync(selectionStack, switchablePanelViewDesigner, selectionFinished);
        }

        public void DeselectComponent(Stack<IToolGraphNode> selectionStack)
        {
            DeselectControl(selectionStack);
        }

        public void ClearSelection()
        {
            SelectionService.ClearSelection();
        }

        /// <summary>
        /// Mirrors SelectControl without callbacks, and it deselects nodes rather than designers.
        /// An empty stack deselects the current page, and a container with nodes left recurses on
        /// the rest of the stack.
        /// </summary>
        private void DeselectControl(Stack<IToolGraphNode> selectionStack)
        {
            if (ToolKitSelectionService.CheckForOfflineEditor(selectionStack, true))
            {
                return;
            }

            if (selectionStack.Count == 0)
            {
                SelectionService.Deselect(_pageViewModel.CurrentPage);
                return;
            }
            var node = selectionStack.Pop();
            if (!(node is IControlDescriptor) && selectionStack.Count > 0)
                node = selectionStack.Pop();
            if (node is SwitchablePanelViewDescriptor)
            {
                DeselectSwitchablePanel(selectionStack, (SwitchablePanelViewDescriptor)node);
                return;
            }
            if (node is IContainerControlDescriptor && selectionStack.Count > 0)
            {
                DeselectControl(selectionStack);
                return;
            }
            SelectionService.Deselect(node);
        }

        private void DeselectSwitchablePanel(Stack<IToolGraphNode> selectionStack, SwitchablePanelViewDescriptor switchablePanelViewDescriptor)
        {
            if (selectionStack.Count > 0)
            {
                // The popped panel is only taken off the stack so the walk can continue with the
                // node below it.
                SwitchablePanel switchablePanel = (SwitchablePanel)selectionStack.Pop();
            }
            if (selectionStack.Count == 0)
            {
                SelectionService.Deselect(switchablePanelViewDescriptor);
                return;
            }
            DeselectControl(selectionStack);
        }

        public void RemoveKeyboardCommandBindings()
        {
            _designCommandsAdapter.RemoveKeyboardCommandBindings();
        }

        public void AddKeyboardCommandBindings()
        {
            _designCommandsAdapter.AddKeyboardCommandBindings();
        }

        private void SelectionServiceSelectionChanged(SelectionService selectionService)
        {
            // Prompts WPF to query CanExecute again, so cut, copy, paste and delete availability
            // follows the new selection.
            CommandManager.InvalidateRequerySuggested();
            var selectionStacks = SelectionService.CurrentSelectionStacks;
            foreach (var selectionStack in selectionStacks)
            {
                // The current view is pushed on top of each stack before the stacks are passed on.
                selectionStack.Push(_currentViewProvider());
            }

            ToolKitSelectionService.SignalUserSelectionInDesignerChanged(selectionStacks);
        }
    }
}
