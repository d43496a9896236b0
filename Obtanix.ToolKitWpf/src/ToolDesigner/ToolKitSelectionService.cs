/*
 * Tracks what is selected in a tool designer and keeps page navigation, component selection
 * services and a tool tree in step. Graph selections are stored as root-to-leaf arrays of tool
 * graph nodes. NavigateToAndSelect records one such path, walks its view and page containers to
 * switch the online page or a settings editor, then hands the remaining nodes to a component
 * selection service; the step that finishes this can run later, in a callback.
 * SignalUserSelectionInDesignerChanged works the other way round: it rebuilds selections from
 * stacks reported by the designer and raises UserSelectionInDesignerChanged with only the
 * difference. A flag set during navigation and clears makes designer notifications be ignored
 * until that work completes, and stacks reported from inside offline editors are prefixed with
 * parent paths recorded when those editors were activated.
 */
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    public class ToolKitSelectionService
    {
        #region Types

        /// <summary>
        /// Holds one selection path as an array ordered root first and selected node last, which is
        /// how Stack.ToArray orders a navigation stack whose root is on top. Two instances are
        /// equal when their arrays match element by element, which lets Except compare old and new
        /// selection lists.
        /// </summary>
        private class GraphNodeSelection
        {
            private readonly IToolGraphNode[] _selectionHierarchy;
            /// <summary>
            /// XOR of every node hash, computed once; equal arrays always give equal hashes, while
            /// arrays holding the same nodes in another order collide and are told apart by Equals.
            /// </summary>
            private readonly int _hashCode;

            public GraphNodeSelection(IToolGraphNode[] selectionHierarchy)
            {
                _selectionHierarchy = selectionHierarchy;

                foreach (IToolGraphNode node in _selectionHierarchy)
                {
                    _hashCode = _hashCode ^ node.GetHashCode();
                }
            }

            /// <summary>
            /// Builds a fresh stack on each call so callers may pop it freely; pushing the reversed
            /// array puts the root back on top, e.g. array [View, Page, Item] gives a stack that
            /// pops View, then Page, then Item.
            /// </summary>
            public Stack<IToolGraphNode> SelectionStack
            {
                get
                {
                    return new Stack<IToolGraphNode>(_selectionHierarchy.Reverse());
                }
            }

            /// <summary>
            /// The leaf of the path.
            /// </summary>
            public IToolGraphNode SelectedNode
            {
                get
                {
                    return _selectionHierarchy.Last();
                }
            }

            /// <summary>
            /// Root node cast to BaseView; null when the root is not a BaseView.
            /// </summary>
            public BaseView RootView
            {
                get
                {
                    return _selectionHierarchy.First() as BaseView;
                }
            }

            public override bool Equals(object obj)
            {
                GraphNodeSelection selectionToCompare = obj as GraphNodeSelection;

                if (selectionToCompare == null)
                {
                    return false;
                }

                return _selectionHierarchy.SequenceEqual(selectionToCompare._selectionHierarchy);
            }

            public override int GetHashCode()
            {
                return _hashCode;
            }

            /// <summary>
            /// True only when the given array is exactly this path, not a prefix or part of it.
            /// </summary>
            public bool Contains(IToolGraphNode[] selectionHierarchy)
            {
                return _selectionHierarchy.SequenceEqual(selectionHierarchy);                
            }

            /// <summary>
            /// True when the node appears anywhere in the path.
            /// </summary>
            public bool Contains(IToolGraphNode node)
            {
                return _selectionHierarchy.Contains(node);
            }
        }

        /// <summary>
        /// Selection of an arbitrary object made through Select, kept with its owner so Deselect
        /// can find it again.
        /// </summary>
        private class NonGraphNodeSelection
        {
            public readonly object Owner;
            public readonly object Selection;

            public NonGraphNodeSelection(object owner, object selection)
            {
                Owner = owner;
                // A null selection is replaced by an empty placeholder, so CurrentSelections
                // reports an object for this owner rather than null.
                Selection = selection ?? new NoPropertiesObject();
            }
        }

        /// <summary>
        /// Placeholder with no members, used when an owner selects nothing in particular.
        /// </summary>
        private class NoPropertiesObject
        { }

        #endregion Types

        #region Fields

        private readonly ToolDocument _toolDocument;
        private readonly PagesViewModel _onlinePagesViewModel;
        private readonly ISettingsManagerService _settingsManagerService;
        private readonly IComponentSelectionService _onlineComponentSelectionService;
        private readonly PageViewModel _onlinePageViewModel;
        /// <summary>
        /// Set at the start of a navigation, select or clear and cleared when it finishes; while
        /// set, SignalUserSelectionInDesignerChanged ignores designer notifications. For deferred
        /// navigation it stays set until the finishing callback runs.
        /// </summary>
        private bool _navigationOrClearInProcess;
        /// <summary>
        /// Stored when a navigation finishes; when true, the next NavigateToAndSelect first
        /// deselects everything.
        /// </summary>
        private bool _lastSelectionInitiatedOutsideToolTree;

        /// <summary>
        /// Current graph selections; its count decides Navigate.
        /// </summary>
        private List<GraphNodeSelection> _currentGraphNodeSelections = new List<GraphNodeSelection>();
        private List<NonGraphNodeSelection> _currentNonGraphNodeSelections = new List<NonGraphNodeSelection>();
        /// <summary>
        /// For each offline editor button, the path from the root down to, but not including, the
        /// button, recorded when its editor is activated for designing; used to turn stacks
        /// reported from inside that editor into full paths.
        /// </summary>
        private Dictionary<OfflineEditorButtonDescriptor, GraphNodeSelection> _offlineEditorParentStacks = 
            new Dictionary<OfflineEditorButtonDescriptor, GraphNodeSelection>();

        /// <summary>
        /// Raised after each change to either selection list and when a navigation finishes.
        /// </summary>
        public System.Action SelectionChanged;
        /// <summary>
        /// Backing delegate for UserSelectionInDesignerChanged; the arguments are the selected
        /// stacks and the deselected stacks, each with the root on top.
        /// </summary>
        private event System.Action<ICollection<Stack<IToolGraphNode>>,
                                    ICollection<Stack<IToolGraphNode>>> _userSelectionInDesignerChanged;

        #endregion Fields

        #region Constructor

        public ToolKitSelectionService(ToolDocument toolDocument, ISettingsManagerService settingsManagerService, PagesViewModel onlinePagesViewModel, PageViewModel onlinePageViewModel, IComponentSelectionService onlineComponentSelectionService)
        {
            _toolDocument = toolDocument;
            _onlinePagesViewModel = onlinePagesViewModel;
            _settingsManagerService = settingsManagerService;
            _onlinePageViewModel = onlinePageViewModel;
            _onlineComponentSelectionService = onlineComponentSelectionService;
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Adding a handler replays the current graph selections as selected, so a new subscriber
        /// starts in step; every existing subscriber receives the replay too, and SelectionChanged
        /// is raised as well.
        /// </summary>
        public event System.Action<ICollection<Stack<IToolGraphNode> >, ICollection<Stack<IToolGraphNode>>> UserSelectionInDesignerChanged
        {
            add
            {
                _userSelectionInDesignerChanged += value;
                SynchronizeToolTreeWithCurrentSelections();
            }
            remove
            {
                _userSelectionInDesignerChanged -= value;
            }
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// Non-graph selections come first, then the leaf of each graph selection; returns null
        /// rather than an empty array when nothing is selected.
        /// </summary>
        public object[] CurrentSelections
        {
            get
            {
                List<object> selections = new List<object>();
                selections.AddRange(_currentNonGraphNodeSelections.ConvertAll(selection => selection.Selection));
                selections.AddRange(_currentGraphNodeSelections.ConvertAll(selection => selection.SelectedNode));

                if (selections.Count == 0)
                { 
                    return null;
                }

                return selections.ToArray();
            }
        }

        public bool NavigationOrClearInProcess
        {
            get
            {
                return _navigationOrClearInProcess;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Uses the first graph selection whose leaf is the object or whose leaf's Children contain
        /// it, and returns that path's root as BaseView; null when nothing matches or the root is
        /// not a BaseView.
        /// </summary>
        public BaseView GetRootViewForSelection(object selection)
        {
            foreach (GraphNodeSelection graphNodeSelection in _currentGraphNodeSelections)
            {
                if ((graphNodeSelection.SelectedNode == selection) ||
                    (graphNodeSelection.SelectedNode.Children.Contains(selection)))
                {
                    return graphNodeSelection.RootView;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches selections like GetRootViewForSelection but returns the BaseView nearest the
        /// leaf instead of the root.
        /// </summary>
        public BaseView GetBaseViewForSelection(object selection)
        {
            foreach (GraphNodeSelection graphNodeSelection in _currentGraphNodeSelections)
            {
                if ((graphNodeSelection.SelectedNode == selection) ||
                    (graphNodeSelection.SelectedNode.Children.Contains(selection)))
                {
                    // Copying the stack reverses it, so the leaf is on top and the loop meets the
                    // deepest BaseView first; e.g. in [ViewA, Page, ViewB, Item] with both views
                    // BaseViews, ViewB is returned.
                    foreach (IToolGraphNode toolGraphNode in new Stack<IToolGraphNode>(graphNodeSelection.SelectionStack))
                    {
                        BaseView baseView = toolGraphNode as BaseView;
                        if (baseView != null)
                        {
                            return baseView;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a fresh stack of the first selection whose leaf is this page container, or null.
        /// </summary>
        internal Stack<IToolGraphNode> GetSelectionStack(IPageContainer pageContainer)
        {
            foreach (GraphNodeSelection graphNodeSelection in _currentGraphNodeSelections)
            {
                if (graphNodeSelection.SelectedNode == pageContainer)
                {
                    return graphNodeSelection.SelectionStack;
                }
            }

            return null;
        }

        /// <summary>
        /// Records the path, then pops its root view: an online view switches the current view and
        /// online page, a settings view opens its editor on the page. Page containers are consumed
        /// and the remaining component nodes go to a component selection service in
        /// FinishNavigation, which may run later from a page-change event or an editor callback.
        /// </summary>
        public void NavigateToAndSelect(Stack<IToolGraphNode> navigationStack, bool initiatedOutsideToolTree = false)
        {
            // Selections from outside the tool tree replace the whole selection, and so does the
            // first tree selection after one; consecutive tree selections accumulate, which makes
            // Navigate false.
            if (initiatedOutsideToolTree ||
                _lastSelectionInitiatedOutsideToolTree)
            {
                DeselectAll();
            }

            // Taken before popping so the stored path is complete, root first.
            IToolGraphNode[] selectionHierarchy = navigationStack.ToArray();

            _currentGraphNodeSelections.Add(new GraphNodeSelection(selectionHierarchy));
            // Set before any navigation so designer notifications caused by it are ignored until
            // FinishNavigation clears it.
            _navigationOrClearInProcess = true;

            IToolGraphNode node = navigationStack.Pop();
            IComponentSelectionService componentSelectionService = null;

            // True when anything follows the root view; only then are components selected.
            bool pageWasInStack = (navigationStack.Count > 0);           

            if (node is OnlineView)
            {
                // When the path passes through an offline editor button that is not the leaf, the
                // current online view is left as it is and page switching below is skipped.
                bool offlineEditorFound = NaviagteToOfflineEditor(selectionHierarchy);
                if (!offlineEditorFound)
                { 
                    _toolDocument.CurrentOnlineView = (OnlineView)node;
                }

                // Defaults to the current page; the deepest Page among the consumed containers
                // replaces it.
                Page currentOnlinePage = _onlinePagesViewModel.CurrentPage;

                // Pops the leading run of page containers, leaving only component nodes on the
                // stack.
                while (navigationStack.Count > 0 && (navigationStack.Peek() is IPageContainer))
                {
                    IToolGraphNode tempNode = navigationStack.Pop();
                    if (tempNode is Page)
                    {
                        currentOnlinePage = (Page)tempNode;
                    }
                    else if (tempNode is PageFolderDescriptor &&
                             navigationStack.Count == 0)
                    {
                        // A page folder that ends the path is put back, and navigation finishes
                        // without component selection.
                        navigationStack.Push(tempNode);
                        FinishNavigation(false, initiatedOutsideToolTree, componentSelectionService, navigationStack);
                        return;
                    }
                }

                componentSelectionService = _onlineComponentSelectionService;

                // Page switching happens only for a sole selection with nodes past the view.
                if (Navigate && pageWasInStack)
                {
                    // No page change will happen here, so there is no event to wait for.
                    if ((_onlinePageViewModel.CurrentPage == currentOnlinePage) ||
                        offlineEditorFound)
                    {
                        FinishNavigation(pageWasInStack, initiatedOutsideToolTree, componentSelectionService, navigationStack);
                        return;
                    }
                    else
                    {
                        // One-shot handler that unsubscribes itself and finishes once the page
                        // view model reports the page change set below.
                        System.Action<Page> pageChangedHandler = null;
                        pageChangedHandler = (Page page) =>
                        {
                            _onlinePageViewModel.CurrentPageChanged -= pageChangedHandler;

                            FinishNavigation(pageWasInStack, initiatedOutsideToolTree, componentSelectionService, navigationStack);
                        };

                        _onlinePageViewModel.CurrentPageChanged += pageChangedHandler;
                    }

                    // The handler is attached before this set so the change event cannot be
                    // missed.
                    _onlinePagesViewModel.CurrentPage = currentOnlinePage;
                }
                else
                {
                    FinishNavigation(pageWasInStack, initiatedOutsideToolTree, componentSelectionService, navigationStack);
                }
            }
            else 
            {
                // The page defaults to the editor's current one and is overridden by the deepest
                // Page found in the path.
                SettingsView settingsView = node as SettingsView;

                Page page = _settingsManagerService.GetCurrentSettingsEditorPage(settingsView);

                while (navigationStack.Count > 0 && (navigationStack.Peek() is IPageContainer))
                {
                    IToolGraphNode tempNode = navigationStack.Pop();
                    if (tempNode is Page)
                    {
                        page = (Page)tempNode;
                    }
                }

                // With a sole selection the editor is activated on that page and finishing waits
                // for its callback, which supplies the component selection service; otherwise only
                // an already open editor is used, and its service may be null.
                if (Navigate)
                {
                    _settingsManagerService.ActivateDesignedSettingsEditorToPage(settingsView, page, (selectionService) =>
                    {
                        FinishNavigation(pageWasInStack, initiatedOutsideToolTree, selectionService, navigationStack);
                    }); 
                }
                else
                {
                    componentSelectionService = _settingsManagerService.ActivateDesignedSettingsEditorIfOpen(settingsView);

                    FinishNavigation(pageWasInStack, initiatedOutsideToolTree, componentSelectionService, navigationStack);
                }
            }            
        }

        /// <summary>
        /// Ends a navigation: when a page was in the path and a service exists, components are
        /// selected and the bookkeeping runs in the service's callback; otherwise it runs at once.
        /// Bookkeeping raises SelectionChanged, stores the outside flag and clears the in-process
        /// flag.
        /// </summary>
        private void FinishNavigation(bool pageWasInStack, bool initiatedOutsideToolTree, IComponentSelectionService componentSelectionService, Stack<IToolGraphNode> navigationStack)
        {
            if (pageWasInStack)
            {
                if (initiatedOutsideToolTree &&
                    (componentSelectionService != null))
                {
                    // Outside selections replace whatever the editor had selected.
                    componentSelectionService.ClearSelection();
                }

                if (componentSelectionService != null)
                {
                    componentSelectionService.SelectComponent(navigationStack,
                         () =>
                         {
                             if (initiatedOutsideToolTree)
                             {
                                 // Outside selections are pushed to the tool tree, which did not
                                 // originate them.
                                 SynchronizeToolTreeWithCurrentSelections();
                             }

                             SelectionChanged?.Invoke();

                             _lastSelectionInitiatedOutsideToolTree = initiatedOutsideToolTree;
                             _navigationOrClearInProcess = false;
                         });
                }
                else
                {
                    SelectionChanged?.Invoke();

                    _lastSelectionInitiatedOutsideToolTree = initiatedOutsideToolTree;
                    _navigationOrClearInProcess = false;
                }               
            }
            else
            {
                SelectionChanged?.Invoke();

                _lastSelectionInitiatedOutsideToolTree = initiatedOutsideToolTree;
                _navigationOrClearInProcess = false;
            }
        }

        /// <summary>
        /// True when the path contains an offline editor button that is not its last node; e.g.
        /// [View, Page, Button, Page2, Item] finds index 2, not 4, so true, while [View, Page,
        /// Button] gives false.
        /// </summary>
        private bool NaviagteToOfflineEditor(IToolGraphNode[] navigationNodes)
        {
            IToolGraphNode offlineEditorNode = navigationNodes.FirstOrDefault(node => (node is OfflineEditorButtonDescriptor));

            return (offlineEditorNode != null) && (System.Array.IndexOf(navigationNodes, offlineEditorNode) != (navigationNodes.Length -1));
        }

        /// <summary>
        /// Adds a non-graph selection; repeated calls for one owner add separate entries.
        /// </summary>
        public void Select(object owner, object selection = null)
        {
            _navigationOrClearInProcess = true;

            _currentNonGraphNodeSelections.Add(new NonGraphNodeSelection(owner, selection));
            SelectionChanged?.Invoke();
            _navigationOrClearInProcess = false;
        }

        public void Deselect(object owner)
        {
            _navigationOrClearInProcess = true;

            // Removes only the first entry for the owner, compared by reference; with no entry
            // Remove gets null and nothing changes, but SelectionChanged still fires.
            _currentNonGraphNodeSelections.Remove(_currentNonGraphNodeSelections.FirstOrDefault(ngnSelection => ngnSelection.Owner == owner));
            SelectionChanged?.Invoke();
            _navigationOrClearInProcess = false;
        }

        /// <summary>
        /// Tells the tool tree every graph selection is deselected before clearing, because the
        /// stacks are built from the list about to be cleared.
        /// </summary>
        private void DeselectAll()
        {
            _navigationOrClearInProcess = true;

            _userSelectionInDesignerChanged?.Invoke(new List<Stack<IToolGraphNode>>(),
                                                   _currentGraphNodeSelections.ConvertAll(selection => selection.SelectionStack));

            _currentNonGraphNodeSelections.Clear();
            _currentGraphNodeSelections.Clear();

            SelectionChanged?.Invoke();
            _navigationOrClearInProcess = false;
        }

        /// <summary>
        /// Returns false and leaves the stack untouched unless it leads into an offline editor
        /// through a button that is not the leaf. Otherwise it pops through the button and the page
        /// containers after it, then opens the editor on the last page container or deselects in an
        /// already open one, passing the remaining component nodes, and returns true.
        /// </summary>
        public bool CheckForOfflineEditor(Stack<IToolGraphNode> navigationStack, bool deselecting)
        {
            if (navigationStack.Count == 0)
            {
                return false;
            }

            IToolGraphNode[] selectionHierarchy = navigationStack.ToArray();

            // Stack.ToArray puts the top first, so the last element is the leaf; a button as leaf
            // means the button itself is selected, not something inside its editor.
            if (!selectionHierarchy.Any(arrayNode => (arrayNode is OfflineEditorButtonDescriptor)) ||
                (selectionHierarchy[selectionHierarchy.Length-1] is OfflineEditorButtonDescriptor))
            {
                return false;
            }

            // Discards the nodes above the button; the check above ensures a button exists and
            // something follows it.
            IToolGraphNode node = navigationStack.Pop();

            while (!(node is OfflineEditorButtonDescriptor))
            {
                node = navigationStack.Pop();
            }

            OfflineEditorButtonDescriptor offlineEditorNode = (OfflineEditorButtonDescriptor)node;

            // Null when the node after the button is not a page container.
            IPageContainer leafNode = (navigationStack.Pop() as IPageContainer);

            while (navigationStack.Count > 0 && (navigationStack.Peek() is IPageContainer))
            {
                leafNode = (IPageContainer)navigationStack.Pop();
            }

            // As in NavigateToAndSelect, activation for designing happens only for a sole
            // selection, and only when the containers end on a Page.
            if (Navigate && !deselecting && (leafNode is Page))
            {
                // Looked up now, so the parent path recorded in the callback is the selection
                // current at activation.
                GraphNodeSelection currentGraphNodeSelection = _currentGraphNodeSelections.FirstOrDefault(selection => selection.Contains(offlineEditorNode));

                _settingsManagerService.ActivateOfflineSettingsEditorForDesigning(offlineEditorNode, (Page)leafNode, (selectionService) =>
                {
                    AddOfflineEditorButtonParentStack(offlineEditorNode, currentGraphNodeSelection);

                    FinishOfflineEditorSelection(deselecting, selectionService, navigationStack);
                });
            }
            else
            {
                if (deselecting)
                {
                    IComponentSelectionService componentSelectionService = _settingsManagerService.ActivateOfflineSettingsEditorIfOpen(offlineEditorNode, null);

                    FinishOfflineEditorSelection(deselecting, componentSelectionService, navigationStack);
                }
                else
                {
                    // Nothing is activated; listeners are only notified.
                    SelectionChanged?.Invoke();
                }
            }

            return true;
        }

        /// <summary>
        /// When deselecting, SelectionChanged is raised whether or not a service exists; when
        /// selecting without a service, nothing is selected and it is not raised.
        /// </summary>
        private void FinishOfflineEditorSelection(bool deselecting, IComponentSelectionService componentSelectionService, Stack<IToolGraphNode> navigationStack)
        {
            if (deselecting)
            {
                if (componentSelectionService != null)
                {
                    componentSelectionService.DeselectComponent(navigationStack);
                }

                SelectionChanged?.Invoke();
            }
            else
            {
                if (componentSelectionService != null)
                {
                    componentSelectionService.ClearSelection();

                    componentSelectionService.SelectComponent(navigationStack,
                         () =>
                         {
                             SelectionChanged?.Invoke();
                         });
                }
            }
        }

        public void CloseOfflineSettingsEditor(OfflineEditorButtonDescriptor offlineEditorButtonDescriptor)
        {
            _settingsManagerService.CloseOfflineSettingsEditor(offlineEditorButtonDescriptor);
        }

        /// <summary>
        /// Rebuilds the graph selection list from stacks reported by the designer and raises
        /// UserSelectionInDesignerChanged with only what was added and removed. Ignored while a
        /// navigation or clear is in process, since those changes start here.
        /// </summary>
        public void SignalUserSelectionInDesignerChanged(ICollection<Stack<IToolGraphNode>> selections)
        {
            if (_navigationOrClearInProcess)
            {
                return;
            }

            List<GraphNodeSelection> newSelections = new List<GraphNodeSelection>();

            foreach (Stack<IToolGraphNode> stack in selections)
            {
                // A stack inside an offline editor, with a button that is not the leaf, is
                // completed by prefixing the parent path recorded for the first button in it; with
                // no recorded parent the stack is dropped.
                if (stack.Any(node => node is OfflineEditorButtonDescriptor) &&
                    !(stack.Last() is OfflineEditorButtonDescriptor))
                {
                    OfflineEditorButtonDescriptor offlineEditorButtonDescriptor = (OfflineEditorButtonDescriptor)stack.First(node => node is OfflineEditorButtonDescriptor);

                    if (_offlineEditorParentStacks.ContainsKey(offlineEditorButtonDescriptor))
                    {
                        List<IToolGraphNode> nodeHierarchy = new List<IToolGraphNode>();

                        // The parent path stops just before the button and the reported nodes
                        // follow in stack order, e.g. parent [View, Page] plus a reported [Button,
                        // Page2, Item] gives [View, Page, Button, Page2, Item].
                        nodeHierarchy.AddRange(_offlineEditorParentStacks[offlineEditorButtonDescriptor].SelectionStack.ToArray());
                        nodeHierarchy.AddRange(stack.ToArray());

                        newSelections.Add(new GraphNodeSelection(nodeHierarchy.ToArray()));
                    }
                }
                else
                {
                    newSelections.Add(new GraphNodeSelection(stack.ToArray()));
                }
            }

            // Set difference relies on GraphNodeSelection equality, so a path counts as unchanged
            // only when every node matches in order.
            List<GraphNodeSelection> selected   = newSelections.Except(_currentGraphNodeSelections).ToList();
            List<GraphNodeSelection> deselected = _currentGraphNodeSelections.Except(newSelections).ToList();

            // No events when the designer reports the same selection again.
            if (selected.Count == 0 &&
                deselected.Count == 0)
            {
                return;
            }

            _currentGraphNodeSelections = newSelections;

            _userSelectionInDesignerChanged?.Invoke(selected.ConvertAll(selection => selection.SelectionStack),
                                                   deselected.ConvertAll(selection => selection.SelectionStack));

            SelectionChanged?.Invoke();
        }

        /// <summary>
        /// Reports every current graph selection as selected and nothing as deselected, then raises
        /// SelectionChanged.
        /// </summary>
        public void SynchronizeToolTreeWithCurrentSelections()
        {
            _userSelectionInDesignerChanged?.Invoke(_currentGraphNodeSelections.ConvertAll(selection => selection.SelectionStack),
                                                   new List<Stack<IToolGraphNode>>());
            SelectionChanged?.Invoke();
        }

        /// <summary>
        /// Removes the graph selection whose path equals the given stack and deselects its
        /// components in the matching service, consuming the stack; SelectionChanged fires even
        /// when nothing matched.
        /// </summary>
        public void ClearSelection(Stack<IToolGraphNode> navigationStack)
        {
            _navigationOrClearInProcess = true;

            // Requires the whole path to match, not a prefix.
            GraphNodeSelection toRemove = _currentGraphNodeSelections.FirstOrDefault(selection => selection.Contains(navigationStack.ToArray()));

            if (toRemove != null)
            {
                _currentGraphNodeSelections.Remove(toRemove);

                // The root view chooses the service; the next node is popped and discarded, so
                // only the nodes below it reach DeselectComponent.
                IToolGraphNode node = navigationStack.Pop();
                IComponentSelectionService componentSelectionService = null;

                if (navigationStack.Count > 0)
                {     
                    navigationStack.Pop();
                }

                if (node is OnlineView)
                {
                    componentSelectionService = _onlineComponentSelectionService;
                }
                else
                {
                    // For settings views only an editor that is already open is used; a null
                    // service leaves components untouched.
                    componentSelectionService = _settingsManagerService.ActivateDesignedSettingsEditorIfOpen((SettingsView)node);
                }

                if (componentSelectionService != null)
                {
                    componentSelectionService.DeselectComponent(navigationStack);
                }
                
            }

            SelectionChanged?.Invoke();
            _navigationOrClearInProcess = false;
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// True only with exactly one graph selection; NavigateToAndSelect adds its path first, so
        /// this holds when that path is the sole selection, and multi-selections skip page
        /// switching and editor activation.
        /// </summary>
        public bool Navigate
        {
            get
            {
                return (_currentGraphNodeSelections.Count == 1);
            }
        }

        #endregion Properties

        /// <summary>
        /// Records the root-to-button prefix of the selection for this button, replacing any
        /// earlier entry; does nothing when no selection was found.
        /// </summary>
        private void AddOfflineEditorButtonParentStack(OfflineEditorButtonDescriptor offlineEditorButtonDescriptor, GraphNodeSelection currentGraphNodeSelection)
        {
            if (currentGraphNodeSelection == null)
            {
                return;
            }

            Stack<IToolGraphNode> navigationStack = currentGraphNodeSelection.SelectionStack;

            List<IToolGraphNode> nodeList = new List<IToolGraphNode>();

            // Pops from the root until the button is on top; the selection was found by containing
            // the button, so the loop reaches it before the stack runs out.
            while (navigationStack.Peek() != offlineEditorButtonDescriptor)
            {
                nodeList.Add(navigationStack.Pop());
            }

            GraphNodeSelection offlineEditorStackSelection = new GraphNodeSelection(nodeList.ToArray());

            if (_offlineEditorParentStacks.Keys.Contains(offlineEditorButtonDescriptor))
            {
                _offlineEditorParentStacks[offlineEditorButtonDescriptor] = offlineEditorStackSelection;
            }
            else
            {
                _offlineEditorParentStacks.Add(offlineEditorButtonDescriptor, offlineEditorStackSelection);
            }
        }
    }
}
