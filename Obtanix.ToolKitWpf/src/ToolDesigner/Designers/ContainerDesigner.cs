using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using Obtanix.ToolKitWpf.ToolDesigner.ComponentAlignment;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;
using Obtanix.ToolKitWpf.ViewModels;
using Point = System.Windows.Point;
using Page = Obtanix.ToolKit.Tool.Page;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    public class ContainerDesigner : Designer, IDropTarget, IDragSource, IContainerDesigner, IDisposable
    {
        /// <summary>
        /// The designed panel. ContainerView casts it to IContainerView, so it must implement that
        /// interface.
        /// </summary>
        private readonly Panel _element;
        private readonly SelectionService _selectionService;
        /// <summary>
        /// Taken once at construction and reused for every adorner this designer adds or removes,
        /// including the alignment adorners placed on RootSurface.
        /// </summary>
        private readonly AdornerLayer _adornerLayer;
        private readonly ContainerDesigner _parentDesigner;
        private readonly WpfPresentationFactoryBase _presentationFactory;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;

        private readonly IContainerViewModel _containerViewModel;

        /// <summary>
        /// Each designable (tagged) child element mapped to its designer. Entries are added by
        /// AddDesigners, FrameworkElement_Loaded and ContainerView_VisualChildAdded; they are
        /// removed when the child leaves the view, when a moved child is dropped, and on Dispose.
        /// </summary>
        private IDictionary<FrameworkElement, Designer> _designers = new Dictionary<FrameworkElement, Designer>();
        /// <summary>
        /// Child index of each dragged descriptor at drag start. Reinsertion walks it in ascending
        /// index order. Example: children [A,B,C,D] with B (1) and D (3) dragged leaves [A,C];
        /// inserting B at 1 gives [A,B,C], then D at 3 gives [A,B,C,D].
        /// </summary>
        private IDictionary<IControlDescriptor, int> _draggedDescriptorZIndexs = new Dictionary<IControlDescriptor, int>();

        /// <summary>
        /// This is the modified control descriptors, include lists, blank control descriptors for transition controls etc.
        /// </summary>
        private List<IControlDescriptor> _droppedDescriptors = new List<IControlDescriptor>();

        /// <summary>
        /// Non-empty only while Ctrl is held during a drag that started here. It holds the dragged
        /// descriptors that AddRemoveComponentCopiesOnDrag put back into the graph so they stay
        /// behind as the copied originals.
        /// </summary>
        private List<IControlDescriptor> _descriptorsBeingCopiedDuringDrag = new List<IControlDescriptor>();

        /// <summary>
        /// This list contains all the placeholder elements displayed while a user is dragging and dropping an item(s) within the same scrollviewer
        /// Inside a scrollviewer, when you drag an item in the viewport, there is an issue with the scrollviewer not scrolling when you drag
        /// your item into its rendevous area. This is because while dragging, the item is in a adorner layer that is 'snapped' to the cursor meaning
        /// its position doesn not actually change, so the scrollviewer thinks no scrolling needs to be done.
        /// Use a placeholder in the actual scrollviewer which will stay in while the user is dragging, making the scrollviewer able to recognize
        /// the location changing, and begin scrolling
        /// </summary>
        private List<UIElement> _dragDropScrollViewerLocationPlaceholders = new List<UIElement>();

        /// <summary>
        /// Elements and designers of children dragged out of this container.
        /// ContainerView_VisualChildRemoved ignores these elements, so their designers survive the
        /// drag until ChildDropped disposes them on a move.
        /// </summary>
        private IDictionary<FrameworkElement, Designer> _draggedElementDesignerPairs = new Dictionary<FrameworkElement, Designer>();

        private ContainerDropTargetAdapter _dropTargetAdapter;
        /// <summary>
        /// Grab point of the dragged content, from DragData.MouseRelativeOffset. It is subtracted
        /// from the mouse position so the preview keeps the same spot under the cursor.
        /// </summary>
        private Point _dropPreviewAdornerOffsetPoint = new Point(0, 0);
        /// <summary>
        /// Cache for RootSurface, filled on first access.
        /// </summary>
        private CanvasContainerView _rootSurface;

        /// <summary>
        /// Re-entrancy flag for SelectionServiceResizeRequestFinished. It is per instance, so it
        /// only stops nested calls on the same designer.
        /// </summary>
        private bool _aligningOnResizeRequest = false;

        private RubberbandAdorner _rubberbandAdorner;
        private DropPreviewAdorner _dropPreviewAdorner;
        private HighlightAdorner _highlightAdorner;
        private DropPreviewCanvas _dropPreviewCanvas;

        private DragData _dragData;
        /// <summary>
        /// Last drag-over position relative to _element. OnDragOver skips all work when the new
        /// position equals it.
        /// </summary>
        private Point _dragPosition;
        /// <summary>
        /// Diagonal step, in both X and Y, that EnsureUniqueLocation adds each time a pasted
        /// control lands exactly on an existing one.
        /// </summary>
        private const int ControlPasteOffset = 5;
        private FileDropAdapter _fileDropAdapter;

        /// <summary>
        /// Tagged children that were not loaded, or had no adorner layer, when designers were
        /// built. The value is a callback stored by GetDesignerFor, or null, and
        /// FrameworkElement_Loaded runs it once the designer exists.
        /// </summary>
        private Dictionary<FrameworkElement, Action<Designer>> _pendingLoadingChildElements = new Dictionary<FrameworkElement, Action<Designer>>();

        /// <summary>
        /// Container designer constructor
        /// </summary>
        /// <param name="element"></param>
        /// <param name="viewModel"></param>
        /// <param name="selectionService"></param>
        /// <param name="parentDesigner"></param>
        /// <param name="parentStack"></param>
        /// <param name="presentationFactory"></param>
        /// <param name="serviceProvider"></param>
        /// <param name="userInteraction"></param>
        public ContainerDesigner(Panel element, IContainerViewModel viewModel, SelectionService selectionService, ContainerDesigner parentDesigner,
            Stack<IToolGraphNode> parentStack, WpfPresentationFactoryBase presentationFactory, IServiceProvider serviceProvider,
            IUserInteraction userInteraction)
            : base(element, selectionService, parentDesigner, parentStack, serviceProvider, false)
        {
            _parentDesigner = parentDesigner;
            _element = element;
            _containerViewModel = viewModel;
            _selectionService = selectionService;
            // The same SelectionService is passed down to every child designer in CreateDesigner,
            // so every nested container designer receives these resize events. Dispose detaches
            // them.
            _selectionService.ResizeRequestFinished += SelectionServiceResizeRequestFinished;
            _selectionService.ResizeCompleted += SelectionServiceResizeCompleted;
            _adornerLayer = AdornerLayer.GetAdornerLayer(_element);
            _presentationFactory = presentationFactory;
            _serviceProvider = serviceProvider;
            _userInteraction = userInteraction;
            DragDropAdorner.Cursor = Cursors.Arrow;
            ContainerView.VisualChildAdded += ContainerView_VisualChildAdded;
            ContainerView.VisualChildRemoved += ContainerView_VisualChildRemoved;
            // When the view model loads a new container node, designers are rebuilt for the
            // panel's current children.
            _containerViewModel.ContainerNodeLoaded += ContainerViewModel_ContainerNodeLoaded;
            _dropTargetAdapter = new ContainerDropTargetAdapter(DragDropAdorner, this);
            _fileDropAdapter = new FileDropAdapter(_userInteraction);

            // Designers are built for children already in the panel before Initialize runs.
            // Children that are not loaded yet are deferred to their Loaded event.
            AddDesigners();
            Initialize();
        }

        /// <summary>
        /// Pending Loaded handlers are detached first so a late Loaded event cannot create a
        /// designer after disposal. Child designers are disposed before the base designer, then
        /// every event subscription made in the constructor and LoadContainerNode is removed.
        /// </summary>
        public override void Dispose()
        {
            foreach (FrameworkElement pendingChildElement in _pendingLoadingChildElements.Keys)
            {
                pendingChildElement.Loaded -= FrameworkElement_Loaded;
            }
            _pendingLoadingChildElements.Clear();

            foreach (Designer designer in _designers.Values)
            {
                designer.Dispose();
            }
            _designers.Clear();
            base.Dispose();
            RemoveRubberbandAdorner();

            _selectionService.ResizeRequestFinished -= SelectionServiceResizeRequestFinished;
            _selectionService.ResizeCompleted -= SelectionServiceResizeCompleted;

            if (_dropTargetAdapter != null)
            {
                _dropTargetAdapter.Dispose();
                _dropTargetAdapter = null;
            }

            ContainerView.VisualChildAdded -= ContainerView_VisualChildAdded;
            ContainerView.VisualChildRemoved -= ContainerView_VisualChildRemoved;
            _containerViewModel.ContainerNodeLoaded -= ContainerViewModel_ContainerNodeLoaded;
            UnloadContainerNode();
        }

        #region IContainerDesigner Members
        /// <summary>
        /// Set only by LoadContainerNode. It stays null until that runs, and paste, delete, z-order
        /// and drag code dereference it without a check.
        /// </summary>
        private IToolGraphNode ContainerNode { get; set; }

        private IContainerView ContainerView
        {
            get { return (IContainerView)_element; }
        }

        /// <summary>
        /// Null input is rejected. Otherwise the answer comes from CanParent, which accepts
        /// everything in this class but is virtual.
        /// </summary>
        public bool CanPaste(IControlDescriptor[] descriptors)
        {
            if (descriptors == null)
            {
                return false;
            }

            return CanParent(descriptors);
        }

        /// <summary>
        /// Each descriptor is cast to Node, so it must be one. Every descriptor is inserted at
        /// index 0, which is the top of the z order, so a later descriptor in the array ends up
        /// above an earlier one.
        /// </summary>
        public void Paste(IControlDescriptor[] descriptors)
        {
            if (descriptors == null)
            {
                return;
            }

            _selectionService.ClearSelection();
            foreach (IControlDescriptor descriptor in descriptors)
            {
                // Shifted before insertion so the pasted control does not sit exactly on top of a
                // sibling, for example a copy pasted back into its own container.
                EnsureUniqueLocation(descriptor);
                // The undo operation is recorded before the graph changes, with the same node and
                // index the insert uses.
                AddChangeOperation(new AddOperation(ContainerNode, (Node)descriptor, 0));
                ContainerNode.InsertChild((Node)descriptor, 0);

                var navButtonDescriptor = descriptor as NavigationButtonDescriptor;
                if (navButtonDescriptor != null)
                {
                    // A pasted navigation button has its view-to-page GUID mappings rebuilt
                    // against the BaseView ancestors of this container, using all
                    // OfflineEditorButtonDescriptor nodes in that view's graph.
                    ContainerNode.ForEachParentInGraph<BaseView>(baseView =>
                    {
                        navButtonDescriptor.FixViewToPageGuidMappings(baseView, baseView.GetAllNodesInGraph<OfflineEditorButtonDescriptor>());
                        return true;
                    });
                }

                // The designer may not exist yet. GetDesignerFor then either defers the selection
                // until the element loads or calls back with null.
                GetDesignerFor(descriptor,
                    desinger => _selectionService.Select(desinger)
                    );

            }
        }

        /// <summary>
        /// Compares only exact equality of Location, so partial overlaps are kept. After each shift
        /// it recurses and rescans all siblings. Example: pasting at (10,10) next to controls at
        /// (10,10) and (15,15) moves the paste to (15,15), then to (20,20).
        /// </summary>
        private void EnsureUniqueLocation(IControlDescriptor descriptor)
        {
            foreach (IControlDescriptor control in ContainerNode.Children.OfType<IControlDescriptor>())
            {
                if (descriptor.Location == control.Location)
                {
                    descriptor.Location = new SerializablePoint(descriptor.Location.X + ControlPasteOffset, descriptor.Location.Y + ControlPasteOffset);
                    EnsureUniqueLocation(descriptor);
                    return;
                }
            }
        }

        /// <summary>
        /// Only selected descriptors owned by this container are copied, as deep copies. A null
        /// copy is skipped, and an empty array is returned when nothing qualifies.
        /// </summary>
        public IControlDescriptor[] Copy()
        {
            var copiedDescriptors = new List<IControlDescriptor>();
            foreach (var controlDescriptor in GetSelectedChildDescriptors())
            {
                var copiedDescriptor = controlDescriptor.DeepCopy<IControlDescriptor>();
                if (copiedDescriptor != null)
                {
                    copiedDescriptors.Add(copiedDescriptor);
                }
            }
            return copiedDescriptors.ToArray();
        }

        /// <summary>
        /// GetSelectedChildDescriptors returns an array snapshot, so removing nodes inside the loop
        /// does not disturb the enumeration.
        /// </summary>
        public void DeleteCurrentSelection()
        {
            foreach (IControlDescriptor descriptor in GetSelectedChildDescriptors())
            {
                var node = (Node)(descriptor);
                _selectionService.Deselect(node);
                // The index is read before RemoveChild so the undo operation can put the node back
                // in the same z position.
                AddChangeOperation(new RemoveOperation(ContainerNode, node, ContainerNode.IndexOf(node)));
                ContainerNode.RemoveChild(node);
            }
        }

        /// <summary>
        /// Index 0 is the front, so moving from childIndex to childIndex+1 goes one step back.
        /// Example: index 2 becomes index 3.
        /// </summary>
        public void SendBackward()
        {
            var descriptor = _selectionService.PrimarySelection;
            int childIndex = ContainerNode.IndexOf(descriptor);
            AddChangeOperation(new ZOrderOperation(ContainerNode, descriptor, childIndex, childIndex + 1));
            ContainerNode.MoveChild(descriptor, childIndex + 1);
        }

        /// <summary>
        /// The target index is the count of IControlDescriptor children minus one. Example: four
        /// descriptor children give target index 3.
        /// </summary>
        public void SendToBack()
        {
            var descriptor = _selectionService.PrimarySelection;
            int childIndex = ContainerNode.IndexOf(descriptor);
            AddChangeOperation(new ZOrderOperation(ContainerNode, descriptor, childIndex, ContainerNode.Children.OfType<IControlDescriptor>().Count() - 1));
            // for ZOrder, 0 is on top!
            ContainerNode.MoveChild(descriptor, ContainerNode.Children.OfType<IControlDescriptor>().Count() - 1);
        }

        /// <summary>
        /// Moves one step toward index 0, the front. Example: index 3 becomes index 2.
        /// </summary>
        public void BringForward()
        {
            var descriptor = _selectionService.PrimarySelection;
            int childIndex = ContainerNode.IndexOf(descriptor);
            AddChangeOperation(new ZOrderOperation(ContainerNode, descriptor, childIndex, childIndex - 1));
            ContainerNode.MoveChild(descriptor, childIndex - 1);
        }

        /// <summary>
        /// Index 0 is the topmost position in the graph's z order.
        /// </summary>
        public void BringToFront()
        {
            var descriptor = _selectionService.PrimarySelection;
            int childIndex = ContainerNode.IndexOf(descriptor);
            AddChangeOperation(new ZOrderOperation(ContainerNode, descriptor, childIndex, 0));
            ContainerNode.MoveChild(descriptor, 0);
        }

        /// <summary>
        /// Picks the first designer the dictionary enumerates. With no child designers, the
        /// container itself becomes the selection.
        /// </summary>
        public void SetPrimarySelection()
        {
            if (_designers.Values.Count > 0)
            {
                _selectionService.Select(_designers.Values.ToArray()[0]);
            }
            else
            {
                _selectionService.Select(this);
            }
        }

        /// <summary>
        /// Adds every child designer to the selection without clearing it first. The container's
        /// own designer is not selected.
        /// </summary>
        public void SelectAll()
        {
            foreach (Designer selected in _designers.Values)
            {
                _selectionService.Select(selected);
            }
        }

        #endregion //IContainerDesigner Members

        #region Selection

        /// <summary>
        /// Filters the global selection down to descriptors that are the GraphNode of one of this
        /// container's child designers. ToArray makes a snapshot that callers can iterate while
        /// editing the graph.
        /// </summary>
        private IControlDescriptor[] GetSelectedChildDescriptors()
        {
            return _selectionService.CurrentSelectedControlDescriptors.Where(controlDescriptor =>
                _designers.Values.Any(designer => designer.GraphNode == controlDescriptor)).ToArray();
        }

        #endregion //Selection

        #region Root Surface

        /// <summary>
        /// Walks up while the parent is a CanvasContainerView and caches the outermost one. With no
        /// such parent, _element itself is used, so the cast requires _element to be a
        /// CanvasContainerView in that case.
        /// </summary>
        private CanvasContainerView RootSurface
        {
            get
            {
                if (_rootSurface == null)
                {
                    Panel temp = _element;

                    while (temp?.Parent != null && temp.Parent is CanvasContainerView)
                    {
                        temp = temp.Parent as CanvasContainerView;
                    }

                    _rootSurface = (CanvasContainerView)temp;
                }

                return _rootSurface;
            }
        }

        #endregion

        #region Rubberband Adorner
        private void RemoveRubberbandAdorner()
        {
            if (_rubberbandAdorner != null)
            {
                _adornerLayer.Remove(_rubberbandAdorner);
            }
        }

        /// <summary>
        /// The first call in a drag creates the band anchored at ClickPosition and captures the
        /// mouse so moves outside the panel keep reaching it. Selection is cleared unless
        /// multiselect is on. Later calls only move the band's end point.
        /// </summary>
        private void UpdateRubberbandAdorner(Point mouseLocation)
        {
            if (_rubberbandAdorner == null)
            {
                if (!IsMultiselectEnabled)
                {
                    _selectionService.ClearSelection();
                }
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_element);
                if (layer != null)
                {
                    CaptureMouse();
                    _rubberbandAdorner = new RubberbandAdorner(_element, ClickPosition);
                    layer.Add(_rubberbandAdorner);
                }
            }
            else
            {
                _rubberbandAdorner.SetEndPoint(mouseLocation);
            }
        }
        #endregion //Rubberband Adorner

        #region Designer Members

        /// <summary>
        /// Create the ContainerSelectionAdorner to use for this designer
        /// </summary>
        protected override SelectionAdorner CreateSelectionAdorner(Page owningPage)
        {
            // The container adorner gets the parent designer and the owning page so it can act on
            // the container within its parent.
            return _selectionService.CreateContainerSelectionAdorner(_element, GraphNode, _parentDesigner, _serviceProvider, owningPage);
        }

        /// <summary>
        /// Determine if control descriptors can be 'parented' to the container
        /// </summary>
        /// <param name="descriptors"></param>
        /// <returns></returns>
        protected virtual bool CanParent(IControlDescriptor[] descriptors)
        {
            return true;
        }

        #endregion //Designer Members

        #region IContainerDesigner Members

        /// <summary>
        /// There are three outcomes. An existing designer is passed to the callback at once. An
        /// element with this descriptor as Tag that is still loading stores the callback, replacing
        /// any earlier one, to run in FrameworkElement_Loaded. Otherwise the callback receives null
        /// at once, so callbacks must handle null.
        /// </summary>
        public void GetDesignerFor(IControlDescriptor controlDescriptor, Action<Designer> designerCallback)
        {
            Designer designer = _designers.Values.FirstOrDefault(designer1 => designer1.GraphNode == controlDescriptor);
            if (designer != null)
            {
                designerCallback(designer);
            }
            else
            {
                FrameworkElement element = _pendingLoadingChildElements.Keys.FirstOrDefault(element1 => element1.Tag == controlDescriptor);
                if (element != null)
                {
                    _pendingLoadingChildElements[element] = designerCallback;
                }
                else
                {
                    designerCallback(null);
                }
            }
        }

        public Designer GetDesignerFor(FrameworkElement element)
        {
            // The dictionary indexer throws KeyNotFoundException when the element has no designer
            // yet.
            return _designers[element];
        }

        private Designer CreateDesigner(FrameworkElement element)
        {
            // The copy gets this container's node pushed on top. Re-wrapping it in a new Stack
            // reverses the order, because the constructor pushes items in the order the source
            // enumerates them (top first), so GraphNode ends up at the bottom.
            var parentStack = GetParentStackCopy(parentIsCopy: true);
            parentStack.Push(GraphNode);
            parentStack = new Stack<IToolGraphNode>(parentStack);
            // Type checks run in order and the first match decides. The DataContext casts for the
            // switchable-panel and buffered-edit views require those exact view-model types.
            var parameterGroup = element as ParameterGroupView;
            if (null != parameterGroup)
            {
                return new ParameterGroupDesigner(parameterGroup, _selectionService, this, parentStack, _presentationFactory, _serviceProvider, _userInteraction);
            }
            var switchableView = element as SwitchablePanelView;
            if (null != switchableView)
            {
                return new SwitchablePanelViewDesigner(switchableView, (SwitchablePanelViewModel)element.DataContext, _selectionService, this, parentStack,
                    _presentationFactory, _serviceProvider, _userInteraction);
            }
            var bufferedEditView = element as BufferedEditingView;
            if (null != bufferedEditView)
            {
                return new BufferedEditingViewDesigner(bufferedEditView, (BufferedEditingViewModel)element.DataContext, _selectionService, this, parentStack,
                    _presentationFactory, _serviceProvider, _userInteraction);
            }
            var toolOptionsPanel = element as ToolPropertiesPanelView;
            if (null != toolOptionsPanel)
            {
                return new ToolPropertiesDesigner(toolOptionsPanel, _selectionService, this, parentStack, _serviceProvider);
            }
            // These views can be resized in width only. Unmatched elements fall through to a
            // designer that resizes in all directions, while the help button gets one that cannot
            // be resized.
            if (element is Array1DView || element is LookupTable2DView)
            {
                return new Designer(element, _selectionService, this, parentStack, this, _serviceProvider, SelectionAdorner.ResizeDirection.WidthOnly);
            }
            if (element is LookupTable3DView)
            {
                return new LookupTable3DViewDesigner(element, _selectionService, this, parentStack, this, _serviceProvider);
            }
            var trendChart = element as TrendChartView;
            if (null != trendChart)
            {
                return new TrendChartDesigner(trendChart, _selectionService, this, parentStack, this, _serviceProvider);
            }
            var oldTrendChart = element as OldTrendChartView;
            if (null != oldTrendChart)
            {
                return new TrendChartDesigner(oldTrendChart, _selectionService, this, parentStack, this, _serviceProvider);
            }
            var barChart = element as BarChartView;
            if (null != barChart)
            {
                return new BarChartDesigner(barChart, _selectionService, this, parentStack, this, _serviceProvider);
            }
            var dataGrid = element as DataGridView;
            if (null != dataGrid)
            {
                return new DataGridDesigner(dataGrid, _selectionService, this, parentStack, this, _serviceProvider);
            }
            var helpButton = element as HelpButtonView;
            if (null != helpButton)
            {
                return new NonResizableDesigner(helpButton, _selectionService, this, parentStack, this, _serviceProvider);
            }
            return new Designer(element, _selectionService, this, parentStack, this, _serviceProvider, SelectionAdorner.ResizeDirection.All);
        }

        private void ContainerView_VisualChildAdded(FrameworkElement child)
        {
            // Changes made while the view model is loading a container node are skipped, because
            // the ContainerNodeLoaded handler rebuilds designers afterwards. Dictionary.Add throws
            // if the child already has a designer.
            if(IsNotDesignableElement(child) || _containerViewModel.LoadingContainerNode)
            {
                return;
            }
            Designer designer = CreateDesigner(child);
            _designers.Add(child, designer);

            // This is how controls just dropped here become selected: Drop and DragFailed fill
            // _droppedDescriptors before the elements are added.
            if (_droppedDescriptors.Contains<object>(child.Tag))
            {
                _selectionService.Select(designer);
            }
        }

        private void ContainerView_VisualChildRemoved(FrameworkElement child)
        {
            // Disposable children are disposed even when they are not designable, before any other
            // check.
            var disposable = child as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            // Dragged-out elements keep their designers here; ChildDropped decides later whether
            // to dispose them.
            if (IsNotDesignableElement(child) || _draggedElementDesignerPairs.ContainsKey(child))
            {
                return;
            }
            if (_designers.ContainsKey(child))
            {
                _designers[child].Dispose();
                _designers.Remove(child);
            }
            else if (_pendingLoadingChildElements.ContainsKey(child))
            {
                child.Loaded -= FrameworkElement_Loaded;
                _pendingLoadingChildElements.Remove(child);
            }
        }

        private void ContainerViewModel_ContainerNodeLoaded(IToolGraphNode containerNode)
        {
            AddDesigners();
        }

        #endregion //IContainerDesigner Members

        #region Event Handling

        /// <summary>
        /// The mouse moved within the designer
        /// </summary>
        protected override void MouseMoveOccurred(MouseEventArgs e)
        {
            base.MouseMoveOccurred(e);

            // The band starts only when the press began on the container surface itself and the
            // left button is still down.
            if (ClickOriginatedOnThisElement && e.LeftButton == MouseButtonState.Pressed)
            {
                UpdateRubberbandAdorner(e.GetPosition(_element));
            }
        }

        /// <summary>
        /// The left mouse button was released within the designer
        /// </summary>
        protected override void MouseLeftButtonUpOccurred(MouseButtonEventArgs e)
        {
            base.MouseLeftButtonUpOccurred(e);
            if (_rubberbandAdorner != null)
            {
                _adornerLayer.Remove(_rubberbandAdorner);

                if (!IsMultiselectEnabled)
                {
                    _selectionService.ClearSelection();
                }
                // Each child is cast to FrameworkElement here. Only tagged children take part in
                // the hit test.
                foreach (FrameworkElement child in _element.Children)
                {
                    if (child != null && child.Tag != null)
                    {
                        // Use the render transform to get the control relative to its own render origin.
                        var rect1 = child.RenderTransform.TransformBounds(new Rect(0, 0, child.Width, child.Height));
                        // The origin comes from the render-transformed bounds, but the size is
                        // replaced with RenderSize.
                        rect1.Size = child.RenderSize;
                        // Produce the same rect, but expressed relative to the container canvas.
                        var rect2 = child.TransformToAncestor(_element).TransformBounds(rect1);

                        if (_rubberbandAdorner.ContainsAnyPartOf(rect2))
                        {
                            // ToggleSelection is used, so with multiselect on, an already selected
                            // control inside the band becomes deselected.
                            _selectionService.ToggleSelection(GetDesignerFor(child));
                        }
                    }
                }

                _rubberbandAdorner = null;
                ReleaseMouseCapture();

                // if multiple items are selected, this designer should not display individual resize handles
                if (_selectionService.SelectionCount > 1)
                {
                    _selectionService.Deselect(GraphNode);
                }
            }
        }

        /// <summary>
        /// Returns whether or not the dataobject is allowed to be droped here. We are dropping files or DragData
        /// </summary>
        public bool AllowDrop(IDataObject dataObject)
        {
            // File drops are checked first. Otherwise the data must carry the "DragDataFormat"
            // entry that GetDraggableObject creates, with at least one descriptor that CanParent
            // accepts.
            if (_fileDropAdapter.AllowDrop(dataObject))
            {
                return true;
            }
            if (!dataObject.GetDataPresent("DragDataFormat"))
            {
                return false;
            }
            var controlDescriptors = ((DragData)dataObject.GetData("DragDataFormat")).ControlDescriptors;
            return controlDescriptors.Length > 0 && CanParent(controlDescriptors);
        }

        /// <summary>
        /// Create the drag preview adorner at the initial position of the desired location
        /// </summary>
        public void CreateDropPreviewAdorner(DragEventArgs e)
        {
            // There is at most one preview per drag, and file drags get none.
            if (_fileDropAdapter.AllowDrop(e.Data) || _dropPreviewAdorner != null)
            {
                return;
            }

            var dragData = (DragData) e.Data.GetData("DragDataFormat");
            if (dragData.ControlDescriptors.Length == 0 || !CanParent(dragData.ControlDescriptors))
            {
                return;
            }

            _dropPreviewAdornerOffsetPoint = dragData.MouseRelativeOffset;
            // _dragData is set only in the container where the drag started, so this applies the
            // current Ctrl state only when dragging over the source container.
            AddRemoveComponentCopiesOnDrag();
            // This placeholder element stays the primary selection when no preview element matches
            // dragData.PrimarySelection.
            FrameworkElement primarySelection = new FrameworkElement();
            var composedVisual = GetVisualFeedback(dragData, ref primarySelection);
            _dropPreviewAdorner = new DropPreviewAdorner(composedVisual, _element, _element.RenderSize, primarySelection);
            PositionPreviewAdorner(e.GetPosition(_element));
            _adornerLayer.Add(_dropPreviewAdorner);
        }

        /// <summary>
        /// Create the drop highlight adorner highlighting this designer / container
        /// </summary>
        public void CreateHighlightAdorner(DragEventArgs e)
        {
            // Created once per drag, only when AllowDrop accepts the data, and never for file
            // drags.
            if (_fileDropAdapter.AllowDrop(e.Data) || _highlightAdorner != null)
            {
                return;
            }

            if (AllowDrop(e.Data))
            {
                _highlightAdorner = new HighlightAdorner(_element);
                _adornerLayer.Add(_highlightAdorner);
            }
        }

        public void RemoveHighlightAdorner()
        {
            if (_highlightAdorner != null)
            {
                _adornerLayer.Remove(_highlightAdorner);
                _highlightAdorner = null;
            }
        }

        /// <summary>
        /// Adds or removes a copy of the components being dragged to the scrollviewer placeholders list.
        /// This ensures the list is empty if control is not being pressed, and filled with copies
        /// if the control key was pressed (the copies will shift the count of the children in the container by 1)
        /// </summary>
        private void AddRemoveComponentCopiesOnDrag()
        {
            if(_dragData == null)
            {
                return;
            }

            //The control key is pressed, so put a placeholder in place
            if (IsControlKeyPressed && _descriptorsBeingCopiedDuringDrag.Count == 0)
            {
                _descriptorsBeingCopiedDuringDrag.AddRange(_dragData.ControlDescriptors);
                // The originals removed in GetDraggableObject are reinserted in ascending index
                // order so each one lands at its recorded position.
                foreach (var descriptorZIndexPair in _draggedDescriptorZIndexs.OrderBy(kvp => kvp.Value))
                {
                    ContainerNode.InsertChild(descriptorZIndexPair.Key, descriptorZIndexPair.Value);
                }
            }
            //If the control key is not pressed and there are descriptors being copied, remove the copies
            else if (!IsControlKeyPressed && _descriptorsBeingCopiedDuringDrag.Count > 0)
            {
                foreach (var controlDescriptor in _descriptorsBeingCopiedDuringDrag)
                {
                    ContainerNode.RemoveChild(controlDescriptor);
                }
                _descriptorsBeingCopiedDuringDrag.Clear(); //empty the list
            }
        }

        /// <summary>
        /// The dragData has been dropped in the designer. Actually move around the control descriptors in the tool graph
        /// NOTE: this is an action that gets called after the modified control descriptors have been created. In the case of
        ///       page phantom adding, that action happens first, and the message boxes are stacked
        /// </summary>
        private void ChildDropped(IToolGraphNode dropParent)
        {
            if (!IsControlKeyPressed)
            {
                //Need the visual elements to leave these containers BEFORE we update the tool graph with the dropped
                //descriptors. If we don't get rid of the visual elements first, we'll wind up with the old control
                //being added to the new container, useless!
                foreach (KeyValuePair<FrameworkElement, Designer> draggedElementDesignerPair in _draggedElementDesignerPairs)
                {
                    draggedElementDesignerPair.Value.Dispose();
                    _designers.Remove(draggedElementDesignerPair.Key);
                }

                // Page Phantom Mapping: If the control was removed, we need to copy over the phantom mappings from the dragData to the control.
                // This copy has no real purpose, as the original control descriptors should never be used again. But we do this anyways
                // in order to make sure the original descriptors are consistent with their phantom button descriptors
                foreach (var controlDescriptor in _droppedDescriptors)
                {
                    var navButtonDescriptor = controlDescriptor as NavigationButtonDescriptor;
                    if (navButtonDescriptor != null)
                    {
                        var copy = _dragData.GetDescriptorCopy(navButtonDescriptor) as NavigationButtonDescriptor;
                        navButtonDescriptor.CopyViewToPageGuidMappingFrom(copy);
                    }
                }
            }

            // Drag bookkeeping is cleared whether the drag was a move or a copy.
            _draggedElementDesignerPairs.Clear();
            _descriptorsBeingCopiedDuringDrag.Clear();

            // Dropped back into the same node, or the drag failed: the originals return at their
            // recorded child indices.
            if (dropParent == ContainerNode)
            {
                foreach (var descriptorZIndexPair in _draggedDescriptorZIndexs.OrderBy(kvp => kvp.Value))
                {
                    ContainerNode.InsertChild(descriptorZIndexPair.Key, descriptorZIndexPair.Value);
                }
            }

            _draggedDescriptorZIndexs.Clear();
            // With _dragData null, AddRemoveComponentCopiesOnDrag no longer reacts to Ctrl.
            _dragData = null;
        }

        private Canvas GetVisualFeedback(DragData dragData, ref FrameworkElement primarySelection)
        {
            // Computes the bounding box of all dragged descriptors. Example: (10,20) with size
            // 100x30 and (50,40) with size 40x40 give X 10 to 110 and Y 20 to 80, so a 100x60
            // canvas. Callers return early on an empty list, so the extremes are never used as
            // sizes.
            double minY = double.MaxValue;
            double maxY = double.MinValue;
            double minX = double.MaxValue;
            double maxX = double.MinValue;

            foreach (var descriptor in dragData.ControlDescriptors)
            {
                minY = Math.Min(minY, descriptor.Location.Y);
                maxY = Math.Max(maxY, descriptor.Size.Height + descriptor.Location.Y);
                minX = Math.Min(minX, descriptor.Location.X);
                maxX = Math.Max(maxX, descriptor.Size.Width + descriptor.Location.X);
            }

            _dropPreviewCanvas = new DropPreviewCanvas();
            // Inherited text properties on the canvas give the preview elements the layout
            // version's default font size and the Segoe UI family.
            TextElement.SetFontSize(_dropPreviewCanvas, (double)SerializableFontSize.DefaultFontSizeDIP(_containerViewModel.LayoutVersion));
            TextElement.SetFontFamily(_dropPreviewCanvas, new FontFamily("Segoe UI"));
            _dropPreviewCanvas.Height = maxY - minY;
            _dropPreviewCanvas.Width = maxX - minX;

            var viewModel = _element.DataContext as IContainerViewModel;
            foreach (var controlDescriptor in dragData.ControlDescriptors)
            {
                // Preview elements are built from the DragData copies, not the originals, so the
                // preview visuals hold no original descriptor.
                var copiedDescriptor = dragData.GetDescriptorCopy(controlDescriptor);
                var element = _presentationFactory.BuildFrameworkElement(copiedDescriptor,
                    viewModel?.ParameterDocumentUserRegistry, viewModel?.PollingGroupProvider,
                    _serviceProvider, _userInteraction, dragData.IsMultipleDragged);

                _dropPreviewCanvas.Children.Add(element);

                if (controlDescriptor == dragData.PrimarySelection)
                {
                    primarySelection = element;
                }

            }
            return _dropPreviewCanvas;
        }

        /// <summary>
        /// Position the preview adorner
        /// </summary>
        /// <param name="dropPreviewAdornerPosition"></param>
        private void PositionPreviewAdorner(Point dropPreviewAdornerPosition)
        {
            // Example: mouse at (200,150) with grab offset (30,10) puts the preview's left edge at
            // 170 and its top at 140.
            _dropPreviewAdorner.Left = dropPreviewAdornerPosition.X - _dropPreviewAdornerOffsetPoint.X;
            _dropPreviewAdorner.Top = dropPreviewAdornerPosition.Y - _dropPreviewAdornerOffsetPoint.Y;
        }

        /// <summary>
        /// Remove drag preview adorner if it exists
        /// </summary>
        public void RemoveDropPreviewAdorner()
        {
            if (_dropPreviewAdorner != null)
            {
                _dropPreviewAdorner.StopRendering();
                _adornerLayer.Remove(_dropPreviewAdorner);
                _dropPreviewAdorner = null;
            }
            if (_dropPreviewCanvas != null)
            {
                foreach (FrameworkElement element in _dropPreviewCanvas.Children)
                {
                    WpfPresentationFactoryBase.DisposeDataContext(element);
                    var disposable = element as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                _dropPreviewCanvas = null;
            }
            RemoveAlignmentAdorners();
        }

        /// <summary>
        /// Drag over the location of the designer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnDragOver(object sender, DragEventArgs e)
        {
            // Files only need the copy effect; they get no preview or snapping.
            if(_fileDropAdapter.AllowDrop(e.Data))
            {
                e.Effects = DragDropEffects.Copy;
                return;
            }


            // Drag-over events repeat while the mouse rests, so an unchanged position skips
            // everything below.
            if (_dragPosition == e.GetPosition(_element))
            {
                return;
            }

            var previousDragPosition = new Point(_dragPosition.X, _dragPosition.Y);
            _dragPosition = e.GetPosition(_element);

            RemoveRubberbandAdorner();
            PositionPreviewAdorner(e.GetPosition(_element));

            // GetAdorners returns null when the element has no adorners; the ?? false then re-adds
            // the preview.
            if (!(_adornerLayer.GetAdorners(_element)?.Contains(_dropPreviewAdorner) ?? false))
            {
                _adornerLayer.Add(_dropPreviewAdorner);
            }

            RemoveAlignmentAdorners();

            // The check is true only when both axis deltas count as slow
            // movement. Snapping is computed only then.
            if (IsMouseMovingSlowly(previousDragPosition))
            {
                // Every visible control under the root surface becomes a snap candidate for the
                // preview's primary element. The preview is moved onto the snap position, then
                // alignment guides are drawn on the root surface.
                var controlsInView = ComponentSnapAligner.FindAllVisibleDescendantsFromRoot(RootSurface);
                var component = _dropPreviewAdorner.PrimarySelection;
                var alignerCollection = new ComponentAlignerCollection(_element);

                foreach (var controlInView in controlsInView)
                {
                    alignerCollection.AddSnapAligners(component, controlInView, _dropPreviewAdorner);
                }

                alignerCollection.MoveToSnapPosition(_dropPreviewAdorner);
                alignerCollection.AddAlignmentAdorners(_adornerLayer, RootSurface, _dropPreviewAdorner);
            }
        }

        private bool IsMouseMovingSlowly(Point prevDragPosition)
        {
            // Both the X and Y deltas from the previous drag position must pass the base class's
            // per-axis slowness test.
            return IsMouseMovingSlowly(_dragPosition.X - prevDragPosition.X) && IsMouseMovingSlowly(_dragPosition.Y - prevDragPosition.Y);
        }

        /// <summary>
        /// A failed drag is treated as a drop back into this container: ChildDropped(ContainerNode)
        /// restores the originals. Because they are listed in _droppedDescriptors,
        /// ContainerView_VisualChildAdded selects any element added afterwards that has one of them
        /// as its Tag.
        /// </summary>
        public void DragFailed(IDataObject draggedDataObject)
        {
            _droppedDescriptors.Clear();
            if (_dragData != null) // could be null if we are dragging a file
            {
                _droppedDescriptors.AddRange(_dragData.ControlDescriptors);
            }
            ChildDropped(ContainerNode);
            RemoveDropPreviewAdorner();
            RemoveDragDropPlaceholders();
        }

        public void Drop(DragEventArgs e)
        {
            // Accepts files, or descriptors that CanParent allows. Rejected data only gets the
            // cleanup below.
            if (AllowDrop(e.Data))
            {
                if (_fileDropAdapter.AllowDrop(e.Data))
                {
                    _fileDropAdapter.DropOnToolKitWindow(e.Data, (FileManagementService)_serviceProvider.GetService(typeof(FileManagementService)));
                }
                else
                {
                    // Placeholders come out of the panel before the drop finisher changes the
                    // graph.
                    RemoveDragDropPlaceholders();
                    var dragData = (DragData)e.Data.GetData("DragDataFormat");
                    _droppedDescriptors.Clear();
                    _droppedDescriptors.AddRange(dragData.ControlDescriptors);
                    _selectionService.ClearSelection();
                    dragData.SignalDropped?.Invoke(ContainerNode);
                    // The drop point is the preview's top-left corner, which already includes the
                    // grab offset and any snapping. Without a preview, the raw mouse position is
                    // used.
                    dragData.DropFinisher.DropFinished(ContainerNode, this, _dropPreviewAdorner != null ? _dropPreviewAdorner.Bounds.Location : e.GetPosition(_element), dragData, _droppedDescriptors);
                    RemoveAlignmentAdorners();
                    // Keyboard focus moves to the panel, which takes it away from the element
                    // focused before the drop.
                    Keyboard.Focus(_element);
                }
            }
            RemoveDropPreviewAdorner();
            RemoveHighlightAdorner();
            _dropPreviewAdornerOffsetPoint = new Point(0, 0); // clear out the offset, since the next drag might be from a different control
        }

        #endregion

        #region Undo/Redo

        /// <summary>
        /// Undo calls are forwarded up the ParentDesigner chain. With no parent they do nothing in
        /// this class; the methods are virtual, so a subclass can handle them.
        /// </summary>
        public virtual void BeginAggregatingChangeOperations(string aggregateName)
        {
            ParentDesigner?.BeginAggregatingChangeOperations(aggregateName);
        }

        public virtual void EndAggregatingChangeOperations()
        {
            ParentDesigner?.EndAggregatingChangeOperations();
        }

        public virtual void AddChangeOperation(IChangeOperation changeOperation)
        {
            ParentDesigner?.AddChangeOperation(changeOperation);
        }

        #endregion

        #region IDropTarget methods

        /// <summary>
        /// This method removes the drag/drop child placeholders (if there are any) in instances where a user 
        /// drag/drops a component within a scrollviewer
        /// </summary>
        private void RemoveDragDropPlaceholders()
        {
            // These are the placeholders GetDraggableObject added to _element.Children for scroll
            // tracking.
            foreach (var uiElement in _dragDropScrollViewerLocationPlaceholders)
            {
                _element.Children.Remove(uiElement);
            }
            _dragDropScrollViewerLocationPlaceholders.Clear();
        }
        #endregion //IDropTarget methods

        #region Private Methods

        /// <summary>
        /// Add designers to all of the appropriate elements in the visual tree
        /// </summary>
        private void AddDesigners()
        {
            // Children without a Tag are skipped. A tagged child gets a designer at once only if
            // it is loaded and already has an adorner layer; otherwise it waits for its Loaded
            // event with no callback.
            foreach (var child in _element.Children)
            {
                FrameworkElement frameworkElement = child as FrameworkElement;
                if (frameworkElement != null && frameworkElement.Tag != null)
                {
                    if (frameworkElement.IsLoaded && AdornerLayer.GetAdornerLayer(frameworkElement) != null)
                    {
                        _designers.Add(frameworkElement, CreateDesigner(frameworkElement));
                    }
                    else
                    {
                        _pendingLoadingChildElements.Add(frameworkElement, null);
                        frameworkElement.Loaded += FrameworkElement_Loaded;
                    }
                }
            }
        }

        private void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            // The handler is detached first so a later Loaded of the same element cannot add a
            // second designer.
            element.Loaded -= FrameworkElement_Loaded;
            Designer designer = CreateDesigner(element);
            _designers.Add(element, designer);
            // Runs a selection callback that GetDesignerFor stored while the element was loading,
            // if there is one.
            _pendingLoadingChildElements[element]?.Invoke(designer);
            _pendingLoadingChildElements.Remove(element);
            // Z indexes are assigned only once no child is pending, because SetChildAdornersZOrder
            // looks up a designer for every element it finds.
            if (_pendingLoadingChildElements.Count == 0)
            {
                SetChildAdornersZOrder();
            }
        }

        private void RemoveAlignmentAdorners()
        {
            // Alignment adorners are attached to RootSurface, not to this panel. GetAdorners
            // returns null when there are none.
            Adorner[] adorners = _adornerLayer.GetAdorners(RootSurface);

            if (adorners == null)
            {
                return;
            }

            foreach (var alignmentAdorner in adorners.OfType<AlignmentAdorner>())
            {
                _adornerLayer.Remove(alignmentAdorner);
            }
        }

        /// <summary>
        /// Only adorners over non-Panel elements start a drag, so a container's own adorner does
        /// not.
        /// </summary>
        public bool IsDraggable(FrameworkElement dragItem)
        {
            var adorner = dragItem as Adorner;
            if (adorner == null)
            {
                return false;
            }

            var element = adorner.AdornedElement as FrameworkElement;
            return element != null && !(element is Panel);
        }

        /// <summary>
        /// Read each time it is queried, so the effect follows the Ctrl key during the drag.
        /// </summary>
        public DragDropEffects SupportedEffects => IsControlKeyPressed ? DragDropEffects.Copy : DragDropEffects.Move;

        public System.Windows.IDataObject GetDraggableObject(Point dragStartPoint, FrameworkElement elementDragged)
        {
            List<IControlDescriptor> descriptors = new List<IControlDescriptor>();

            // Only selected descriptors that are direct children of this node are dragged. First
            // throws if one of them has no designer.
            foreach (var controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
            {
                if (ContainerNode.Children.Contains((Node) controlDescriptor))
                {
                    descriptors.Add(controlDescriptor);
                    KeyValuePair<FrameworkElement, Designer> designerElementPair = _designers.First(designerElementPair1 => designerElementPair1.Value.DesignsFor(controlDescriptor));

                    // The callback lets the child designer apply a Ctrl change during the drag to
                    // the graph.
                    designerElementPair.Value.PrepareForDrag(AddRemoveComponentCopiesOnDrag); // Tell the designer that it was registered as draggable
                    _draggedElementDesignerPairs.Add(designerElementPair);
                    _draggedDescriptorZIndexs.Add(controlDescriptor, ContainerNode.Children.IndexOf(controlDescriptor));
                }
            }

            // The press point is converted from the dragged element's coordinates into this
            // panel's coordinates before it goes into DragData.
            Point dragStartPointRelativeToContainer = elementDragged.TranslatePoint(dragStartPoint, _element);

            // ChildDropped is handed over as the callback the drop side invokes. The last flag is
            // true when more than one descriptor is dragged.
            _dragData = new DragData(descriptors, null, ContainerNode, this, dragStartPointRelativeToContainer, ChildDropped, descriptors.Count > 1, _selectionService.PrimarySelectionAsControlDescriptor, null);
            if (!IsControlKeyPressed)
            {
                foreach (var controlDescriptor in _draggedDescriptorZIndexs.Keys)
                {
                    // On a move, the originals leave the graph now. Their elements' designers stay
                    // alive because ContainerView_VisualChildRemoved skips elements in
                    // _draggedElementDesignerPairs.
                    ContainerNode.RemoveChild(controlDescriptor);

                    // Create a placeholder that will actually be in the scroll viewer to get auto-scrolling behavior if necessary
                    DragDropPlaceholder child = new DragDropPlaceholder(controlDescriptor);
                    _element.Children.Add(child);
                    _dragDropScrollViewerLocationPlaceholders.Add(child); //Store the components added while dragging, so they can be removed afterwards
                }
            }

            RemoveDropPreviewAdorner();
            RemoveAlignmentAdorners();
            // The custom "DragDataFormat" key is the one AllowDrop, CreateDropPreviewAdorner and
            // Drop read back.
            return new DataObject("DragDataFormat", _dragData);
        }

        /// <summary>
        /// Detaches the handlers tied to the current node and to pending children. Existing
        /// designers are not disposed here.
        /// </summary>
        protected void UnloadContainerNode()
        {
            if (ContainerNode != null)
            {
                ContainerNode.ChildrenOrderChanged -= SetChildAdornersZOrder;
            }
            foreach (FrameworkElement pendingChildElement in _pendingLoadingChildElements.Keys)
            {
                pendingChildElement.Loaded -= FrameworkElement_Loaded;
            }

            _pendingLoadingChildElements.Clear();
        }

        /// <summary>
        /// The old node is unloaded first so its ChildrenOrderChanged handler does not outlive it.
        /// The new node then triggers z-index refreshes whenever its children are reordered.
        /// </summary>
        protected void LoadContainerNode(IToolGraphNode newContainerNode, Stack<IToolGraphNode> parentStack)
        {
            UnloadContainerNode();
            UpdateParentStack(parentStack);
            ContainerNode = newContainerNode;
            if (ContainerNode != null)
            {
                ContainerNode.ChildrenOrderChanged += SetChildAdornersZOrder;
            }
        }

        /// <summary>
        /// The graph puts the front at index 0 while WPF draws higher ZIndex on top, so the list is
        /// walked in reverse. Example: children [A,B,C] give C=0, B=1, A=2, so A is drawn on top.
        /// Descriptors without an element get no index, so the indexes stay consecutive.
        /// </summary>
        private void SetChildAdornersZOrder()
        {
            var zIndex = 0;
            foreach (var child in ContainerNode.Children.OfType<IControlDescriptor>().Reverse())
            {
                FrameworkElement element = GetElement(child);
                if (element != null)
                {
                    // The index is written only when it differs from the current value.
                    if (Panel.GetZIndex(element) != zIndex)
                    {
                        Panel.SetZIndex(element, zIndex);
                    }
                    _designers[element].RefreshAdorners();
                    zIndex += 1;
                }
            }
        }

        public override void RefreshAdorners()
        {
            base.RefreshAdorners();
            // The base adorners are refreshed first, then each child designer's adorners.
            foreach (var designer in _designers.Values)
            {
                designer.RefreshAdorners();
            }
        }

        /// <summary>
        /// Linear search by Tag; every child is cast to FrameworkElement. Returns null when no
        /// element shows the descriptor.
        /// </summary>
        private FrameworkElement GetElement(IControlDescriptor node)
        {
            foreach (FrameworkElement element in _element.Children)
            {
                if (element != null && element.Tag == node)
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// When resizing on other components in a container, we need more information than we
        /// get from preview mouse move.  We need the delta of the X and Y axes, plus the direction
        /// of the cursor (that is, local x.y to local x-y for example)  Rely on the alignment aligners'
        /// ability to get that and send that logic
        /// </summary>
        /// <param name="eventArgs">The resize event data of the component being resized</param>
        private void SelectionServiceResizeRequestFinished(SelectionAdornerEventArgs eventArgs)
        {
            if (_aligningOnResizeRequest)
            {
                return;
            }

            // Set for the duration of the handler so a nested call on this instance returns at
            // once.
            _aligningOnResizeRequest = true;

            RemoveAlignmentAdorners();

            // Snapping is computed only when both the horizontal and vertical resize changes count
            // as slow. Otherwise only the old guides are removed.
            if (IsMouseMovingSlowly(eventArgs.HorizontalChange) && IsMouseMovingSlowly(eventArgs.VerticalChange))
            {
                var controlsInView = ComponentSnapAligner.FindAllVisibleDescendantsFromRoot(RootSurface);
                var alignerCollection = new ComponentAlignerCollection(_element);

                foreach (var controlInView in controlsInView)
                {
                    //Don't add if it's also being resized
                    if (_selectionService.SelectedObjects.Contains(controlInView.Tag))
                    {
                        continue;
                    }

                    // The snap direction is taken from the cursor of the resize thumb being
                    // dragged.
                    alignerCollection.AddSnapAligners(eventArgs.AdornedElement, controlInView, eventArgs.ResizeThumb.Cursor);
                }

                // Snaps the size through the selection service, then draws guides for the matches
                // on the root surface.
                alignerCollection.ResizeToSnapPosition(_selectionService);
                alignerCollection.AddAlignmentAdorners(_adornerLayer, RootSurface);
            }

            _aligningOnResizeRequest = false;
        }

        /// <summary>
        /// Resizing has completely ended. Remove the alignment adorners (if they exist)
        /// </summary>
        private void SelectionServiceResizeCompleted()
        {
            RemoveAlignmentAdorners();
        }

        private bool IsNotDesignableElement(FrameworkElement element)
        {
            // The Tag holds the control descriptor, as GetElement and GetDesignerFor show, so
            // untagged children get no designer.
            return (element.Tag == null);
        }
        #endregion //Private Methods

        /// <summary>
        /// Read live from the keyboard each time it is used, so one drag can switch between copy
        /// and move as Ctrl is pressed or released.
        /// </summary>
        private bool IsControlKeyPressed => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
    }
}
