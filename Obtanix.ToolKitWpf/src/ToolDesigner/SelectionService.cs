/*
 * Keeps the designer's ordered list of selected designers, each optionally seen through a
 * switchable panel, with the first entry as the primary selection, and reports changes through
 * SelectionChanged, PrimarySelectionChanged and PropertyChanged. Select, Deselect, ToggleSelection
 * and ClearSelection edit the list and then refresh the primary and SelectedObject before raising
 * SelectionChanged. It also builds selection adorners and subscribes to their resize and rotation
 * requests, relaying each as its own event while wrapping a drag in one aggregated change
 * operation on a parent designer, begun on the first step and ended when the adorner reports
 * completion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;
using IDragSource = Obtanix.ToolKitWpf.ToolDesigner.DragDrop.IDragSource;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// This service acts as a central place to track object selections within the designer design surface.
    /// </summary>
    public class SelectionService : INotifyPropertyChanged, IDisposable
    {
        #region Class Fields
        /// <summary>
        /// Operation names handed to a parent designer when an aggregated change operation is begun
        /// for a resize or a rotation.
        /// </summary>
        private const string ResizeOperationText = "Resize components";
        private const string RotateOperationText = "Rotate components";
        
        /// <summary>
        /// The node last reported through PrimarySelectionChanged; SetPrimarySelection compares it
        /// with the head of the list so the event fires only on a real change.
        /// </summary>
        private IToolGraphNode _primarySelection;

        public IServiceProvider ServiceProvider;


        /// <summary>
        /// The pages view model
        /// </summary>
        public PagesViewModel PagesViewModel;
        #endregion

        #region Events
        /// <summary>
        /// Raised with the new primary node first and the previous one second; either can be null
        /// when the selection starts or ends empty.
        /// </summary>
        public event Action<IToolGraphNode, IToolGraphNode> PrimarySelectionChanged;

        // A bunch of delegates that allow objects to be independent from the designer.  A couple
        // of special classes subscribe to these events and hand them off to the object in
        // design-time mode.  This makes sure that objects don't reference anything they should not.
        public event Action<SelectionAdornerEventArgs> TopLeftResizeRequested;
        public event Action<SelectionAdornerEventArgs> TopRightResizeRequested;
        public event Action<SelectionAdornerEventArgs> BottomLeftResizeRequested;
        public event Action<SelectionAdornerEventArgs> BottomRightResizeRequested;
        public event Action<SelectionAdornerEventArgs> TopResizeRequested;
        public event Action<SelectionAdornerEventArgs> RightResizeRequested;
        public event Action<SelectionAdornerEventArgs> BottomResizeRequested;
        public event Action<SelectionAdornerEventArgs> LeftResizeRequested;
        public event Action<SelectionAdornerEventArgs> ResizeRequestFinished;
        public event Action ResizeCompleted;
        public event Action<double> RotationAngleChangeRequested;
        public event Action RotationCompleted;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing delegate of SelectionChanged, raised after every Select that adds an entry,
        /// every Deselect that removes one and every ClearSelection.
        /// </summary>
        private event Action<SelectionService> _selectionChanged;

        #endregion

        /// <summary>
        /// Set only while a resize handler runs, so a handler for one edge that synchronously
        /// triggers a resize of the opposite edge finds that nested call skipped; for example,
        /// while a right-edge request runs, a nested Left, TopLeft or BottomLeft request raises
        /// nothing.
        /// </summary>
        private bool _isResizingTop;
        private bool _isResizingBottom;
        private bool _isResizingLeft;
        private bool _isResizingRight;

        /// <summary>
        /// Pairs a selected designer with the switchable panel it was selected through, if any; the
        /// panel, when present, stands in for the designer as the selected node.
        /// </summary>
        private class Selection
        {
            public Selection(Designers.Designer designer)
                : this(designer, null)
            {
            }

            public Selection(Designers.Designer designer, SwitchablePanel switchablePanel)
            {
                Designer = designer;
                _switchablePanel = switchablePanel;
            }

            private SwitchablePanel _switchablePanel;

            public Designers.Designer Designer { get; private set; }

            /// <summary>
            /// This is the node that SelectionContains, Deselect, GetParent and
            /// ChangePrimarySelection compare against.
            /// </summary>
            public IToolGraphNode Node
            {
                get
                {
                    // Return the panel on a designer if it's there.
                    if (_switchablePanel == null)
                    {
                        return Designer.GraphNode;
                    }
                    else
                    {
                        return _switchablePanel;
                    }
                }
            }

            /// <summary>
            /// Node of the parent designer, or null for a designer without one; GetParent returns
            /// this.
            /// </summary>
            public IToolGraphNode Parent
            {
                get
                {
                    if (Designer.ParentDesigner != null)
                    {
                        return Designer.ParentDesigner.GraphNode;
                    }

                    return null;
                }
            }

            /// <summary>
            /// Builds a new stack on each read: the panel (if any) lies deepest, then the
            /// designer's node, then each entry popped from the designer's parent stack copy is
            /// pushed on top, so the entry popped last ends on top.
            /// </summary>
            public Stack<IToolGraphNode> FullPath
            {
                get
                {
                    Stack<IToolGraphNode> path = new Stack<IToolGraphNode>();

                    if (_switchablePanel != null)
                    {
                        path.Push(_switchablePanel);
                    }

                    path.Push(Designer.GraphNode);

                    Stack<IToolGraphNode> parentStackCopy = Designer.GetParentStackCopy(true);
                    while (parentStackCopy.Count > 0)
                    {
                        IToolGraphNode item = parentStackCopy.Pop();

                        // A switchable panel view descriptor gets the panel active at the time of
                        // this read pushed just beneath it.
                        if (item is SwitchablePanelViewDescriptor)
                        {
                            path.Push(((SwitchablePanelViewDescriptor)item).ActivePanel);
                        }

                        path.Push(item);
                    }

                    return path;
                }
            }
        }
        /// <summary>
        /// Selection order with index 0 as primary; the Select overloads refuse an entry whose Node
        /// is already present, so no two entries share a Node.
        /// </summary>
        private List<Selection> _selections = new List<Selection>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public SelectionService(IServiceProvider serviceProvider, PagesViewModel pagesViewModel)
        {
            ServiceProvider = serviceProvider;
            PagesViewModel = pagesViewModel;
        }

        /// <summary>
        /// Drops the subscribers of the adorner relay events and PropertyChanged;
        /// PrimarySelectionChanged and SelectionChanged subscribers are kept.
        /// </summary>
        public void Dispose()
        {
            TopLeftResizeRequested = null;
            TopRightResizeRequested = null;
            BottomLeftResizeRequested = null;
            BottomRightResizeRequested = null;
            TopResizeRequested = null;
            RightResizeRequested = null;
            BottomResizeRequested = null;
            LeftResizeRequested = null;
            ResizeRequestFinished = null;
            ResizeCompleted = null;
            PropertyChanged = null;
            RotationAngleChangeRequested = null;
            RotationCompleted = null;
        }

        /// <summary>
        /// Holds the node only while exactly one is selected, otherwise null; SetSelectedObject
        /// updates it.
        /// </summary>
        public object SelectedObject { get; private set; }

        public event Action<SelectionService> SelectionChanged
        {
            add
            {
                _selectionChanged += value;

                // A new handler is called at once if anything is selected, so a late subscriber
                // sees the current selection without waiting for a change; removal makes no such
                // call.
                if (PrimarySelection != null)
                {
                    value(this);
                }
            }

            remove
            {
                _selectionChanged -= value;
            }
        }

        /// <summary>
        /// Each read builds a new array of the selected nodes in selection order, the primary
        /// first.
        /// </summary>
        public object[] SelectedObjects
        {
            get
            {
                return CurrentSelection;
            }
        }

        /// <summary>
        /// Only the nodes that are control descriptors, kept in selection order; an empty array
        /// when there are none.
        /// </summary>
        internal IControlDescriptor[] CurrentSelectedControlDescriptors
        {
            get
            {
                List<IControlDescriptor> controlDescriptors = 
                    new List<IControlDescriptor>();
                _selections.ForEach(
                    delegate(Selection selection)
                    {
                        if (selection.Node is IControlDescriptor)
                        {
                            controlDescriptors.Add((IControlDescriptor)(selection.Node));
                        }
                    });
                return controlDescriptors.ToArray();
            }
        }

        /// <summary>
        /// Designers in selection order; one designer can appear twice if it was selected once
        /// directly and once through a panel.
        /// </summary>
        internal Designer[] CurrentSelectedDesigners
        {
            get
            {
                return
                    _selections.ConvertAll<Designer>(
                        delegate(Selection selection) 
                        { 
                            return selection.Designer; 
                        }).ToArray();
            }
        }

        /// <summary>
        /// Nodes in selection order, each the panel when one was used, otherwise the designer's
        /// graph node.
        /// </summary>
        internal IToolGraphNode[] CurrentSelection
        {
            get
            {
                return
                    _selections.ConvertAll<IToolGraphNode>(
                        delegate(Selection selection) 
                        { 
                            return selection.Node; 
                        }).ToArray();
            }
        }

        /// <summary>
        /// One full path per entry, in the same order as CurrentSelection.
        /// </summary>
        internal Stack<IToolGraphNode>[] CurrentSelectionStacks
        {
            get
            {
                return
                    _selections.ConvertAll<Stack<IToolGraphNode>>(
                        delegate(Selection selection) 
                        { 
                            return selection.FullPath; 
                        }).ToArray();
            }
        }

        /// <summary>
        /// Null when nothing is selected or the primary node is not a control descriptor.
        /// </summary>
        internal IControlDescriptor PrimarySelectionAsControlDescriptor
        {
            get
            {
                if (_selections.Count > 0 && _selections[0].Node is IControlDescriptor)
                {
                    return (IControlDescriptor)(_selections[0].Node);
                }

                return null;
            }
        }

        public IToolGraphNode PrimarySelection
        {
            get
            {
                if (_selections.Count > 0)
                {
                    return _selections[0].Node;
                }

                return null;
            }
        }

        public Designer PrimarySelectionDesigner
        {
            get
            {
                if (_selections.Count > 0)
                {
                    return _selections[0].Designer;
                }

                return null;
            }
        }

        public int SelectionCount
        {
            get { return _selections.Count; }
        }

        /// <summary>
        /// Compares nodes by reference; a designer selected through a panel is stored under the
        /// panel, so its own graph node is not found here.
        /// </summary>
        public bool SelectionContains(IToolGraphNode node)
        {
            return _selections.FirstOrDefault(delegate(Selection selection) { return selection.Node == node; }) != null;
        }

        internal void ToggleSelection(Designers.Designer designer)
        {
            // Matches by designer, so a designer selected through a switchable panel is found too.
            Selection existingSelection = _selections.FirstOrDefault(delegate(Selection selection) { return selection.Designer == designer; });
            if (existingSelection != null)
            {
                // Deselects by the stored node, which is the panel when the designer was selected
                // through one.
                Deselect(existingSelection.Node);
            }
            else
            {
                Select(designer);
            }
        }

        internal void Select(Designers.Designer designer)
        {
            // Checks only the designer's own node, so a designer already selected through a
            // switchable panel gets a second entry.
            if (SelectionContains(designer.GraphNode))
            {
                return;
            }

            // Appended, so the primary selection changes only when the list was empty.
            _selections.Add(new Selection(designer));

            SetPrimarySelection();
            SetSelectedObject();

            if (_selectionChanged != null)
            {
                _selectionChanged(this);
            }
        }

        internal void Select(Designers.Designer designer, SwitchablePanel switchablePanel)
        {
            // A null panel falls back to the designer's node, matching the one-argument overload.
            if (SelectionContains(switchablePanel ?? designer.GraphNode))
            {
                return;
            }

            _selections.Add(new Selection(designer, switchablePanel));

            SetPrimarySelection();
            SetSelectedObject();

            if (_selectionChanged != null)
            {
                _selectionChanged(this);
            }

        }

        /// <summary>
        /// A node that isn't selected is ignored and no event is raised.
        /// </summary>
        internal void Deselect(IToolGraphNode node)
        {
            Selection existingSelection =
                _selections.FirstOrDefault(delegate(Selection selection) { return selection.Node == node; });

            if (existingSelection == null)
            {
                return;
            }

            // Removing the first entry promotes the next one: with [A, B, C], deselecting A makes
            // B primary and raises PrimarySelectionChanged(B, A).
            _selections.Remove(existingSelection);

            SetPrimarySelection();
            SetSelectedObject();

            if (_selectionChanged != null)
            {
                _selectionChanged(this);
            }
        }

        private void SetSelectedObject()
        {
            // One selected node becomes SelectedObject; zero or several give null. Both property
            // names are raised every time, even when nothing changed.
            SelectedObject = _selections.Count == 1 ? PrimarySelection : null;

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("SelectedObject"));
                PropertyChanged(this, new PropertyChangedEventArgs("SelectedObjects"));
            }
        }

        /// <summary>
        /// Null when the node isn't selected or its designer has no parent designer.
        /// </summary>
        internal IToolGraphNode GetParent(IToolGraphNode node)
        {
            Selection existingSelection =
                _selections.FirstOrDefault(delegate(Selection selection) { return selection.Node == node; });

            if (existingSelection == null)
            {
                return null;
            }

            return existingSelection.Parent;
        }

        internal void ClearSelection()
        {
            Stack<IToolGraphNode>[] path = _selections.ConvertAll<Stack<IToolGraphNode>>(
                        delegate(Selection selection) 
                        { 
                            return selection.FullPath; 
                        }).ToArray();
            _selections.Clear();

            // SelectedObject becomes null before PrimarySelectionChanged reports the empty
            // selection; SelectionChanged is raised even if the list was already empty.
            SetSelectedObject();
            SetPrimarySelection();

            if (_selectionChanged != null)
            {
                _selectionChanged(this);
            }
        }

        internal void ChangePrimarySelection(IToolGraphNode node)
        {
            // If the node is not selected, nothing changes.
            Selection existingSelection = _selections.FirstOrDefault(delegate(Selection selection) { return selection.Node == node; });

            if (existingSelection == null)
            {
                return;
            }

            // Moved to the front with the rest kept in order: with [A, B, C], choosing C gives [C,
            // A, B] and raises PrimarySelectionChanged(C, A). SelectedObject and SelectionChanged
            // are not refreshed here.
            _selections.Remove(existingSelection);
            _selections.Insert(0, existingSelection);

            SetPrimarySelection();
        }

        private void SetPrimarySelection()
        {
            IToolGraphNode newPrimarySelection = (_selections.Count == 0 ? null : _selections[0].Node);
            // Reference comparison, so making the current primary primary again raises nothing.
            if (_primarySelection == newPrimarySelection)
            {
                return;
            }

            IToolGraphNode oldPrimarySelection = _primarySelection;
            _primarySelection = newPrimarySelection;

            if (PrimarySelectionChanged != null)
            {
                PrimarySelectionChanged(_primarySelection, oldPrimarySelection);
            }
        }

        internal SelectionAdorner CreateSelectionAdorner(FrameworkElement element,
                                                               IToolGraphNode node,
                                                               SelectionAdorner.ResizeDirection allowResizeDirection,
                                                               IServiceProvider serviceProvider,
                                                               Page owningPage)
        {
            // Whether the adorner belongs to the primary node is decided once, from the primary at
            // creation time, and the PagesViewModel field is passed as it stands then.
            SelectionAdorner selectionAdorner = new SelectionAdorner(element,
                                                                     node == _primarySelection,
                                                                     allowResizeDirection,
                                                                     serviceProvider,
                                                                     PagesViewModel,
                                                                     owningPage
                                                                     );

            // Routes the adorner's resize and rotation requests to this service;
            // UnregisterSelectionAdornerResizeEvents removes them again.
            RegisterSelectionAdornerResizeEvents(selectionAdorner);

            // Needed for mouse evnets to reach the adorners children
            selectionAdorner.EnableIsHitTestVisibleForThumbs();

            return selectionAdorner;
        }

        internal SelectionAdorner CreateContainerSelectionAdorner(FrameworkElement element,
                                                               IToolGraphNode node,
                                                               IDragSource dragSource,
                                                               IServiceProvider serviceProvider,
                                                               Page owningPage)
        {
            // Same wiring as CreateSelectionAdorner, but the container adorner takes a drag source
            // in place of a resize direction.
            ContainerSelectionAdorner selectionAdorner = new ContainerSelectionAdorner(element,
                                                                     node == _primarySelection,
                                                                     dragSource,
                                                                     serviceProvider,
                                                                     PagesViewModel,
                                                                     owningPage
                                                                     );

            RegisterSelectionAdornerResizeEvents(selectionAdorner);

            // Needed for mouse events to reach the adorner children
            selectionAdorner.EnableIsHitTestVisibleForThumbs();

            return selectionAdorner;
        }

        /// <summary>
        /// Removes exactly the handlers RegisterSelectionAdornerResizeEvents adds; a handler added
        /// there but not removed here keeps the adorner calling into this service.
        /// </summary>
        internal void UnregisterSelectionAdornerResizeEvents(SelectionAdorner selectionAdorner)
        {
            selectionAdorner.TopLeftResizeRequested   -= ResizeSelectedElementsTopLeft;
            selectionAdorner.TopRightResizeRequested  -= ResizeSelectedElementsTopRight;
            selectionAdorner.BottomLeftResizeRequested-= ResizeSelectedElementsBottomLeft;
            selectionAdorner.BottomRightResizeRequested-= ResizeSelectedElementsBottomRight;
            selectionAdorner.TopResizeRequested       -= ResizeSelectedElementsTop;
            selectionAdorner.BottomResizeRequested    -= ResizeSelectedElementsBottom;
            selectionAdorner.LeftResizeRequested      -= ResizeSelectedElementsLeft;
            selectionAdorner.RightResizeRequested     -= ResizeSelectedElementsRight;
            selectionAdorner.ResizeCompleted          -= ResizeSelectedElementCompleted;
            selectionAdorner.RotationAngleChangeRequested -= ChangeRotationAngle;
            selectionAdorner.RotationCompleted        -= RotateSelectedElementCompleted;
        }

        /// <summary>
        /// Each call adds another subscription, so registering one adorner twice makes every
        /// request run twice.
        /// </summary>
        private void RegisterSelectionAdornerResizeEvents(SelectionAdorner selectionAdorner)
        {
            selectionAdorner.TopLeftResizeRequested += ResizeSelectedElementsTopLeft;
            selectionAdorner.TopRightResizeRequested += ResizeSelectedElementsTopRight;
            selectionAdorner.BottomLeftResizeRequested += ResizeSelectedElementsBottomLeft;
            selectionAdorner.BottomRightResizeRequested += ResizeSelectedElementsBottomRight;
            selectionAdorner.TopResizeRequested += ResizeSelectedElementsTop;
            selectionAdorner.BottomResizeRequested += ResizeSelectedElementsBottom;
            selectionAdorner.LeftResizeRequested += ResizeSelectedElementsLeft;
            selectionAdorner.RightResizeRequested += ResizeSelectedElementsRight;
            selectionAdorner.ResizeCompleted += ResizeSelectedElementCompleted;
            selectionAdorner.RotationAngleChangeRequested += ChangeRotationAngle;
            selectionAdorner.RotationCompleted += RotateSelectedElementCompleted;
        }

        private void ResizeSelectedElementCompleted()
        {
            if (ResizeCompleted != null)
            {
                ResizeCompleted();
            }

            // Subscribers run before the step ends, so changes they make still fall inside it; End
            // does nothing when no step was begun.
            EndAggregatingChangeOperations();
        }

        internal void ResizeSelectedElementsRight(SelectionAdornerEventArgs args)
        {
            _isResizingRight = true;

            // Skipped while a left-edge resize is running further up this call stack.
            if (!_isResizingLeft)
            {
                // Begin is called on every resize step but End only once on completion; only the
                // first step begins the undo step.
                BeginAggregatingChangeOperations(ResizeOperationText);
                if (RightResizeRequested != null) RightResizeRequested(args);
                if (ResizeRequestFinished != null) ResizeRequestFinished(args);
            }
            
            // Cleared, not restored, so a nested call that shares this edge also clears the flag
            // an outer corner call had set.
            _isResizingRight = false;
        }
        
        internal void ResizeSelectedElementsLeft(SelectionAdornerEventArgs args)
        {
            // Mirror of the right-edge handler: skipped while a right-edge resize is running.
            _isResizingLeft = true;

            if (!_isResizingRight)
            {
                BeginAggregatingChangeOperations(ResizeOperationText);
                if (LeftResizeRequested != null) LeftResizeRequested(args);
                if (ResizeRequestFinished != null) ResizeRequestFinished(args);
            }
            
            _isResizingLeft = false;
        }

        internal void ResizeSelectedElementsBottom(SelectionAdornerEventArgs args)
        {
            // Skipped while a top-edge resize is running.
            _isResizingBottom = true;

            if (!_isResizingTop)
            {
                BeginAggregatingChangeOperations(ResizeOperationText);
                if (BottomResizeRequested != null) BottomResizeRequested(args);
                if (ResizeRequestFinished != null) ResizeRequestFinished(args);
            }

            _isResizingBottom = false;
        }

        internal void ResizeSelectedElementsTop(SelectionAdornerEventArgs args)
        {
            // Skipped while a bottom-edge resize is running.
            _isResizingTop = true;

            if (!_isResizingBottom)
            {
                BeginAggregatingChangeOperations(ResizeOperationText);
                if (TopResizeRequested != null) TopResizeRequested(args);
                if (ResizeRequestFinished != null) ResizeRequestFinished(args);
            }

            _isResizingTop = false;
        }

        internal void ResizeSelectedElementsBottomRight(SelectionAdornerEventArgs args)
        {
            // Sets and checks no flags, so a bottom-right request is never skipped.
            BeginAggregatingChangeOperations(ResizeOperationText);
            if (BottomRightResizeRequested != null) BottomRightResizeRequested(args);
            if (ResizeRequestFinished != null) ResizeRequestFinished(args);
        }

        internal void ResizeSelectedElementsBottomLeft(SelectionAdornerEventArgs args)
        {
            // Marks both edges; skipped while the top or right edge is being resized.
            _isResizingBottom = _isResizingLeft = true;

            if (!_isResizingTop && !_isResizingRight)
            {
                BeginAggregatingChangeOperations(ResizeOperationText);
                if (BottomLeftResizeRequested != null) BottomLeftResizeRequested(args);
                if (ResizeRequestFinished != null) ResizeRequestFinished(args);
            }

            _isResizingBottom = _isResizingLeft = false;
        }

        internal void ResizeSelectedElementsTopRight(SelectionAdornerEventArgs args)
        {
            // Marks both edges; skipped while the bottom or left edge is being resized.
            _isResizingTop = _isResizingRight = true;

            if (!_isResizingBottom && !_isResizingLeft)
            {
                BeginAggregatingChangeOperations(ResizeOperationText);
                if (TopRightResizeRequested != null) TopRightResizeRequested(args);
                if (ResizeRequestFinished != null) ResizeRequestFinished(args);
            }

            _isResizingTop = _isResizingRight = false;
        }

        internal void ResizeSelectedElementsTopLeft(SelectionAdornerEventArgs args)
        {
            // Marks both edges; skipped while the bottom or right edge is being resized.
            _isResizingTop = _isResizingLeft = true;

            if (!_isResizingBottom && !_isResizingRight)
            {
                BeginAggregatingChangeOperations(ResizeOperationText);
                if (TopLeftResizeRequested != null) TopLeftResizeRequested(args);
                if (ResizeRequestFinished != null) ResizeRequestFinished(args);
            }

            _isResizingTop = _isResizingLeft = false;
        }

        /// <summary>
        /// Handle the angle change request.
        /// </summary>
        /// <param name="angleChange"></param>
        internal void ChangeRotationAngle(double angleChange)
        {
            // If a resize step is already open, the rotation joins it and the rotate operation
            // text is not used.
            BeginAggregatingChangeOperations(RotateOperationText);
            if (RotationAngleChangeRequested != null) RotationAngleChangeRequested(angleChange);
        }

        private void RotateSelectedElementCompleted()
        {
            // Raised before the step ends, as on resize completion, and ends whatever step is
            // open, including one a resize began.
            if (RotationCompleted != null)
            {
                RotationCompleted();
            }

            EndAggregatingChangeOperations();
        }

        #region Begin/End Aggregate Methods (Private)

        /// <summary>
        /// The parent designer whose undo step a resize or rotation is recorded in, from its first
        /// step until it completes.
        /// </summary>
        private IContainerDesigner _aggregatingParentDesigner;

        /// <summary>
        /// Every resize or rotation step calls this and only completion ends it, so the step is
        /// begun once: on the parent of the first selected designer that has one, so all selected
        /// items share one undo step even when their parents differ.
        /// </summary>
        private void BeginAggregatingChangeOperations(string operationText)
        {
            // Already open: later steps of the same drag add nothing here.
            if (_aggregatingParentDesigner != null)
            {
                return;
            }
            // Scans in selection order; if no selected designer has a parent designer, nothing is
            // begun and the next step tries again.
            foreach (Designer designer in CurrentSelectedDesigners)
            {
                if (designer.ParentDesigner != null)
                {
                    _aggregatingParentDesigner = designer.ParentDesigner;
                    _aggregatingParentDesigner.BeginAggregatingChangeOperations(operationText);
                    break;
                }
            }
        }

        /// <summary>
        /// Ends the step on the parent that began it, even if the selection changed meanwhile.
        /// </summary>
        private void EndAggregatingChangeOperations()
        {
            var parentDesigner = _aggregatingParentDesigner;
            // Cleared before the call, so even if End throws, the next resize or rotation begins a
            // fresh step.
            _aggregatingParentDesigner = null;
            parentDesigner?.EndAggregatingChangeOperations();
        }

        #endregion
    }
}
