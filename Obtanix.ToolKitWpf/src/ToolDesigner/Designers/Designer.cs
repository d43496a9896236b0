using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;
using Page = Obtanix.ToolKit.Tool.Page;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    /// <summary>
    /// Design-time wrapper around one control of a page: the element's Tag is the control's node.
    /// It lays a transparent drag-drop adorner over the element that takes the mouse (a click
    /// selects the control, Ctrl or Shift adds it to the selection, a drag moves it through the
    /// parent's drag source), an outline adorner, a sharing adorner while the node is shared, and
    /// a selection adorner with resize thumbs while the node is selected.
    /// </summary>
    public class Designer : IDesigner
    {
        /// <summary>
        /// A drag step smaller than this (device-independent units) counts as slow movement; snapping
        /// to other controls is worked out only then.
        /// </summary>
        private const double SlowMouseMovement = 5;

        private readonly FrameworkElement _element;
        private readonly SelectionService _selectionService;
        private readonly IDragSource _dragSource;
        private readonly IServiceProvider _serviceProvider;
        private readonly SelectionAdorner.ResizeDirection _resizeDirection;
        private readonly AdornerLayer _adornerLayer;

        /// <summary>
        /// Top is the outermost ancestor; GetParentStackCopy(true) hands out the reverse.
        /// </summary>
        private Stack<IToolGraphNode> _parentStack;
        private OutlineAdorner _outlineAdorner;
        private SharingAdorner _sharingAdorner;
        private SelectionAdorner _selectionAdorner;
        private DragSourceAdapter _dragSourceAdapter;
        private bool _isDisposed;
        private bool _isInitialized;

        /// <summary>
        /// A designer whose control is dragged through the parent container (the drag source).
        /// </summary>
        public Designer(FrameworkElement element, SelectionService selectionService, IContainerDesigner parentDesigner, Stack<IToolGraphNode> parentStack,
            IDragSource dragSource, IServiceProvider serviceProvider, SelectionAdorner.ResizeDirection resizeDirection)
        {
            _element = element;
            _selectionService = selectionService;
            ParentDesigner = parentDesigner;
            _parentStack = parentStack ?? new Stack<IToolGraphNode>();
            _dragSource = dragSource;
            _serviceProvider = serviceProvider;
            _resizeDirection = resizeDirection;
            _adornerLayer = AdornerLayer.GetAdornerLayer(element);
            LoadGraphNode(element.Tag as IToolGraphNode);
            AddAdorners();
            // A container finishes its own set-up once its child designers exist (ContainerDesigner
            // calls Initialize last), so their adorners lie above its own.
            if (!(this is IContainerDesigner))
            {
                Initialize();
            }
        }

        /// <summary>
        /// A designer that is not dragged by a drag source (a container moves through the thumb of
        /// its selection adorner); isResizable gives it resize thumbs on every side.
        /// </summary>
        protected Designer(FrameworkElement element, SelectionService selectionService, IContainerDesigner parentDesigner, Stack<IToolGraphNode> parentStack,
            IServiceProvider serviceProvider, bool isResizable)
            : this(element, selectionService, parentDesigner, parentStack, null, serviceProvider,
                isResizable ? SelectionAdorner.ResizeDirection.All : SelectionAdorner.ResizeDirection.None)
        {
        }

        /// <summary>
        /// Follows the selection from now on: the selection adorner is shown while the node is
        /// selected.
        /// </summary>
        protected void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;
            _selectionService.SelectionChanged += SelectionServiceSelectionChanged;
            _selectionService.TopLeftResizeRequested += ResizeTopLeft;
            _selectionService.TopRightResizeRequested += ResizeTopRight;
            _selectionService.BottomLeftResizeRequested += ResizeBottomLeft;
            _selectionService.BottomRightResizeRequested += ResizeBottomRight;
            _selectionService.TopResizeRequested += ResizeTop;
            _selectionService.BottomResizeRequested += ResizeBottom;
            _selectionService.LeftResizeRequested += ResizeLeft;
            _selectionService.RightResizeRequested += ResizeRight;
            _selectionService.RotationAngleChangeRequested += Rotate;
            UpdateSelectionAdorner();
        }

        public IContainerDesigner ParentDesigner { get; }

        public IToolGraphNode GraphNode { get; private set; }

        /// <summary>
        /// The element designed.
        /// </summary>
        public FrameworkElement Element => _element;

        /// <summary>
        /// The transparent adorner over the element that takes the mouse; null when a subclass lays
        /// its own.
        /// </summary>
        internal DragDropAdorner DragDropAdorner { get; private set; }

        /// <summary>
        /// Ctrl or Shift held: a click adds to or takes from the selection instead of replacing it.
        /// </summary>
        protected bool IsMultiselectEnabled => Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

        /// <summary>
        /// Where the last press was, relative to the element.
        /// </summary>
        protected Point ClickPosition { get; private set; }

        /// <summary>
        /// True from a press on this designer's own adorner until the button is released.
        /// </summary>
        protected bool ClickOriginatedOnThisElement { get; private set; }

        public virtual void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            _selectionService.SelectionChanged -= SelectionServiceSelectionChanged;
            _selectionService.TopLeftResizeRequested -= ResizeTopLeft;
            _selectionService.TopRightResizeRequested -= ResizeTopRight;
            _selectionService.BottomLeftResizeRequested -= ResizeBottomLeft;
            _selectionService.BottomRightResizeRequested -= ResizeBottomRight;
            _selectionService.TopResizeRequested -= ResizeTop;
            _selectionService.BottomResizeRequested -= ResizeBottom;
            _selectionService.LeftResizeRequested -= ResizeLeft;
            _selectionService.RightResizeRequested -= ResizeRight;
            _selectionService.RotationAngleChangeRequested -= Rotate;
            if (GraphNode != null)
            {
                GraphNode.SharingChanged -= GraphNodeSharingChanged;
            }
            RemoveAdorners();
        }

        public bool DesignsFor(IControlDescriptor controlDescriptor)
        {
            return GraphNode == controlDescriptor;
        }

        /// <summary>
        /// The control is about to be dragged: while the drag lasts, the callback is run whenever
        /// the keys change (drag and drop asks whether to go on), so the container can switch
        /// between moving and copying as Ctrl is pressed or released.
        /// </summary>
        public void PrepareForDrag(Action requestToCopyOnDragChanged)
        {
            var window = Window.GetWindow(_element);
            if (window == null)
            {
                return;
            }
            QueryContinueDragEventHandler continueDrag = null;
            continueDrag = (sender, e) =>
            {
                if (e.Action != DragAction.Continue)
                {
                    window.RemoveHandler(System.Windows.DragDrop.QueryContinueDragEvent, continueDrag);
                    return;
                }
                requestToCopyOnDragChanged();
            };
            window.AddHandler(System.Windows.DragDrop.QueryContinueDragEvent, continueDrag, true);
        }

        public void EnableDragDropAdorner()
        {
            if (DragDropAdorner != null)
            {
                DragDropAdorner.IsHitTestVisible = true;
            }
        }

        public void DisableDragDropAdorner()
        {
            if (DragDropAdorner != null)
            {
                DragDropAdorner.IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// Lays the adorners again, so their order in the layer follows the order of the controls.
        /// </summary>
        public virtual void RefreshAdorners()
        {
            if (_isDisposed)
            {
                return;
            }
            RemoveAdorners();
            AddAdorners();
            if (_isInitialized)
            {
                UpdateSelectionAdorner();
            }
        }

        public bool CaptureMouse()
        {
            return DragDropAdorner != null ? DragDropAdorner.CaptureMouse() : _element.CaptureMouse();
        }

        public void ReleaseMouseCapture()
        {
            if (DragDropAdorner != null)
            {
                DragDropAdorner.ReleaseMouseCapture();
            }
            _element.ReleaseMouseCapture();
        }

        /// <summary>
        /// The nodes above this designer's node. With parentIsCopy the nearest parent is on top (the
        /// order a path is built in); without it the copy keeps the stored order, outermost on top,
        /// the order a designer is given.
        /// </summary>
        public Stack<IToolGraphNode> GetParentStackCopy(bool parentIsCopy)
        {
            var nearestOnTop = new Stack<IToolGraphNode>(_parentStack);
            return parentIsCopy ? nearestOnTop : new Stack<IToolGraphNode>(nearestOnTop);
        }

        /// <summary>
        /// Takes a new parent stack, outermost ancestor on top.
        /// </summary>
        protected void UpdateParentStack(Stack<IToolGraphNode> parentStack)
        {
            _parentStack = parentStack ?? new Stack<IToolGraphNode>();
        }

        /// <summary>
        /// Designs another node in the same element (a page designer when the page changes).
        /// </summary>
        protected void LoadGraphNode(IToolGraphNode graphNode)
        {
            if (GraphNode != null)
            {
                GraphNode.SharingChanged -= GraphNodeSharingChanged;
            }
            GraphNode = graphNode;
            if (GraphNode != null)
            {
                GraphNode.SharingChanged += GraphNodeSharingChanged;
            }
            if (_adornerLayer != null && DragDropAdorner != null)
            {
                RemoveSharingAdorner();
                if (GraphNode != null && GraphNode.IsSharedAtAnyLevel)
                {
                    AddSharingAdorner();
                }
            }
        }

        protected static bool IsMouseMovingSlowly(double change)
        {
            return Math.Abs(change) < SlowMouseMovement;
        }

        #region Adorners

        /// <summary>
        /// The selection adorner of this designer: resize thumbs in the designer's directions.
        /// </summary>
        protected virtual SelectionAdorner CreateSelectionAdorner(Page owningPage)
        {
            return _selectionService.CreateSelectionAdorner(_element, GraphNode, _resizeDirection, _serviceProvider, owningPage);
        }

        protected virtual void AddOutlineAdorner(AdornerLayer adornerLayer)
        {
            _outlineAdorner = new OutlineAdorner(_element);
            adornerLayer.Add(_outlineAdorner);
        }

        protected virtual void RemoveOutlineAdorner(AdornerLayer adornerLayer)
        {
            if (_outlineAdorner != null)
            {
                adornerLayer.Remove(_outlineAdorner);
                _outlineAdorner = null;
            }
        }

        protected virtual void AddDragDropAdorner(AdornerLayer adornerLayer, FrameworkElement element)
        {
            DragDropAdorner = new DragDropAdorner(element);
            DragDropAdorner.PreviewMouseLeftButtonDown += DragDropAdornerMouseLeftButtonDown;
            DragDropAdorner.MouseMove += DragDropAdornerMouseMove;
            DragDropAdorner.MouseLeftButtonUp += DragDropAdornerMouseLeftButtonUp;
            if (_dragSource != null)
            {
                _dragSourceAdapter = new DragSourceAdapter(DragDropAdorner, _dragSource);
            }
            adornerLayer.Add(DragDropAdorner);
        }

        protected virtual void RemoveDragDropAdorner(AdornerLayer adornerLayer)
        {
            if (DragDropAdorner == null)
            {
                return;
            }
            _dragSourceAdapter?.Dispose();
            _dragSourceAdapter = null;
            DragDropAdorner.PreviewMouseLeftButtonDown -= DragDropAdornerMouseLeftButtonDown;
            DragDropAdorner.MouseMove -= DragDropAdornerMouseMove;
            DragDropAdorner.MouseLeftButtonUp -= DragDropAdornerMouseLeftButtonUp;
            adornerLayer.Remove(DragDropAdorner);
        }

        protected virtual void AddSelectionAdorner(AdornerLayer adornerLayer, SelectionAdorner selectionAdorner)
        {
            _selectionAdorner = selectionAdorner;
            adornerLayer.Add(_selectionAdorner);
        }

        protected virtual void RemoveSelectionAdorner(AdornerLayer adornerLayer)
        {
            if (_selectionAdorner == null)
            {
                return;
            }
            _selectionService.UnregisterSelectionAdornerResizeEvents(_selectionAdorner);
            adornerLayer.Remove(_selectionAdorner);
            _selectionAdorner.Dispose();
            _selectionAdorner = null;
        }

        protected virtual void AddSharingAdorner()
        {
            _sharingAdorner = new SharingAdorner(_element, GraphNode);
            _adornerLayer.Add(_sharingAdorner);
        }

        protected virtual void RemoveSharingAdorner()
        {
            if (_sharingAdorner != null)
            {
                _adornerLayer.Remove(_sharingAdorner);
                _sharingAdorner = null;
            }
        }

        private void AddAdorners()
        {
            if (_adornerLayer == null)
            {
                return;
            }
            AddOutlineAdorner(_adornerLayer);
            AddDragDropAdorner(_adornerLayer, _element);
            if (GraphNode != null && GraphNode.IsSharedAtAnyLevel)
            {
                AddSharingAdorner();
            }
        }

        private void RemoveAdorners()
        {
            if (_adornerLayer == null)
            {
                return;
            }
            RemoveSelectionAdorner(_adornerLayer);
            RemoveSharingAdorner();
            RemoveDragDropAdorner(_adornerLayer);
            RemoveOutlineAdorner(_adornerLayer);
        }

        /// <summary>
        /// A selected node shows the selection adorner; one that is made primary gets it anew, so
        /// the primary thumbs move with the primary selection.
        /// </summary>
        private void UpdateSelectionAdorner()
        {
            if (_adornerLayer == null || GraphNode == null)
            {
                return;
            }
            RemoveSelectionAdorner(_adornerLayer);
            if (_selectionService.SelectionContains(GraphNode))
            {
                AddSelectionAdorner(_adornerLayer, CreateSelectionAdorner(OwningPage));
            }
        }

        /// <summary>
        /// The page the node is on: the nearest page among the parents, else the current page.
        /// </summary>
        private Page OwningPage
        {
            get
            {
                var page = (GraphNode as Page) ?? GetParentStackCopy(true).OfType<Page>().FirstOrDefault();
                return page ?? _selectionService.PagesViewModel?.CurrentPage;
            }
        }

        private void SelectionServiceSelectionChanged(SelectionService selectionService)
        {
            if (!_isDisposed)
            {
                UpdateSelectionAdorner();
            }
        }

        private void GraphNodeSharingChanged(bool isShared)
        {
            RemoveSharingAdorner();
            if (GraphNode.IsSharedAtAnyLevel)
            {
                AddSharingAdorner();
            }
        }

        #endregion

        #region Resize and rotation

        // A thumb of any selected control resizes every selected control alike (the selection
        // service passes the request on inside one undo step); each designer resizes its own node
        // on the sides it may be resized on.
        private void ResizeTopLeft(SelectionAdornerEventArgs args) { Resize(args.HorizontalChange, args.VerticalChange, -args.HorizontalChange, -args.VerticalChange); }
        private void ResizeTopRight(SelectionAdornerEventArgs args) { Resize(0, args.VerticalChange, args.HorizontalChange, -args.VerticalChange); }
        private void ResizeBottomLeft(SelectionAdornerEventArgs args) { Resize(args.HorizontalChange, 0, -args.HorizontalChange, args.VerticalChange); }
        private void ResizeBottomRight(SelectionAdornerEventArgs args) { Resize(0, 0, args.HorizontalChange, args.VerticalChange); }
        private void ResizeTop(SelectionAdornerEventArgs args) { Resize(0, args.VerticalChange, 0, -args.VerticalChange); }
        private void ResizeBottom(SelectionAdornerEventArgs args) { Resize(0, 0, 0, args.VerticalChange); }
        private void ResizeLeft(SelectionAdornerEventArgs args) { Resize(args.HorizontalChange, 0, -args.HorizontalChange, 0); }
        private void ResizeRight(SelectionAdornerEventArgs args) { Resize(0, 0, args.HorizontalChange, 0); }

        /// <summary>
        /// Moves the node's left and top edges and changes its size; a side is not pulled past the
        /// opposite one (the size stays at least one unit).
        /// </summary>
        private void Resize(double leftChange, double topChange, double widthChange, double heightChange)
        {
            if (!(GraphNode is IControlDescriptor descriptor) || _resizeDirection == SelectionAdorner.ResizeDirection.None ||
                !_selectionService.SelectionContains(GraphNode))
            {
                return;
            }
            if (_resizeDirection == SelectionAdorner.ResizeDirection.WidthOnly)
            {
                topChange = 0;
                heightChange = 0;
            }
            var size = descriptor.Size;
            var location = descriptor.Location;
            double width = Math.Max(1, size.Width + widthChange);
            double height = Math.Max(1, size.Height + heightChange);
            // When the width stops at its minimum the left side stops with it.
            double left = leftChange != 0 ? location.X + (size.Width - width) : location.X;
            double top = topChange != 0 ? location.Y + (size.Height - height) : location.Y;
            if (left != location.X || top != location.Y)
            {
                descriptor.Location = new SerializablePoint(left, top);
            }
            if (width != size.Width || height != size.Height)
            {
                descriptor.Size = new SerializableSize(width, height);
            }
        }

        /// <summary>
        /// Turns a selected control that keeps a rotation angle; the change is taken off the angle,
        /// which stays within 0 to 360.
        /// </summary>
        private void Rotate(double angleChange)
        {
            if (GraphNode == null || !_selectionService.SelectionContains(GraphNode))
            {
                return;
            }
            var rotationAngle = GraphNode.GetType().GetProperty("RotationAngle");
            if (rotationAngle == null || !rotationAngle.CanWrite)
            {
                return;
            }
            double angle = (Convert.ToDouble(rotationAngle.GetValue(GraphNode)) - angleChange) % 360;
            rotationAngle.SetValue(GraphNode, angle < 0 ? angle + 360 : angle);
        }

        #endregion

        #region Mouse

        /// <summary>
        /// Remembers where the press was and that it began on this designer.
        /// </summary>
        protected void CaptureStateOnMouseDown(MouseButtonEventArgs e)
        {
            ClickPosition = e.GetPosition(_element);
            ClickOriginatedOnThisElement = true;
            _element.Focus();
        }

        /// <summary>
        /// A press selects the control alone; with Ctrl or Shift it is added to or taken from the
        /// selection.
        /// </summary>
        protected virtual void MouseDownOccurred(MouseButtonEventArgs e)
        {
            CaptureStateOnMouseDown(e);
            if (IsMultiselectEnabled)
            {
                _selectionService.ToggleSelection(this);
            }
            else if (!_selectionService.SelectionContains(GraphNode))
            {
                _selectionService.ClearSelection();
                _selectionService.Select(this);
            }
            else
            {
                // A press on a control already selected makes it the primary selection and keeps
                // the others, so they can be dragged together.
                _selectionService.ChangePrimarySelection(GraphNode);
            }
        }

        protected virtual void MouseMoveOccurred(MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                ClickOriginatedOnThisElement = false;
            }
        }

        protected virtual void MouseLeftButtonUpOccurred(MouseButtonEventArgs e)
        {
            ClickOriginatedOnThisElement = false;
        }

        private void DragDropAdornerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseDownOccurred(e);
        }

        private void DragDropAdornerMouseMove(object sender, MouseEventArgs e)
        {
            MouseMoveOccurred(e);
        }

        private void DragDropAdornerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MouseLeftButtonUpOccurred(e);
        }

        #endregion
    }
}
