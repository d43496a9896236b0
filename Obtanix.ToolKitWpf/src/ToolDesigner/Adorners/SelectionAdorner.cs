/*
 * Draws the selection frame around a designed control and the thumbs used to change it. The
 * constructor builds only the thumbs the resize direction allows, storing in each thumb's Tag the
 * action that raises its own side's event, so one DragDelta handler serves all of them. Drag
 * completion raises ResizeCompleted, and the rotate thumb's events are forwarded as rotation
 * events. ArrangeOverride places the thumbs on the corners and side midpoints on each layout pass,
 * OnRender draws the frame, and Dispose unhooks the handlers and drops the thumbs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Marks a selected control: a frame with resize thumbs on the sides the control may be resized
    /// on (the primary selection's thumbs stand out), and a rotate thumb for a control that has a
    /// rotation angle. Dragging a thumb raises the resize or rotation request of that side; the
    /// selection service hands it to every selected designer.
    /// </summary>
    public class SelectionAdorner : Adorner, IDisposable
    {
        /// <summary>
        /// The sides a control may be resized on.
        /// </summary>
        public enum ResizeDirection
        {
            /// <summary>
            /// No thumbs; only the frame is drawn.
            /// </summary>
            None,
            /// <summary>
            /// All eight resize thumbs.
            /// </summary>
            All,
            /// <summary>
            /// Only the left and right thumbs.
            /// </summary>
            WidthOnly
        }

        /// <summary>
        /// Each thumb field stays null when the resize direction leaves that side out; Arrange
        /// skips null thumbs.
        /// </summary>
        private readonly Thumb _topLeft;
        private readonly Thumb _topRight;
        private readonly Thumb _bottomLeft;
        private readonly Thumb _bottomRight;
        private readonly Thumb _top;
        private readonly Thumb _bottom;
        private readonly Thumb _left;
        private readonly Thumb _right;
        /// <summary>
        /// Null unless the direction is All and the adorned element's Tag has a RotationAngle
        /// property.
        /// </summary>
        private readonly RotateThumb _rotateThumb;

        /// <summary>
        /// A selection frame that stands on its own, as in a drop preview.
        /// </summary>
        public SelectionAdorner(FrameworkElement adornedElement, bool isPrimarySelection, ResizeDirection allowResizeDirection)
            : this(adornedElement, isPrimarySelection, allowResizeDirection, null, null, null)
        {
        }

        public SelectionAdorner(FrameworkElement adornedElement, bool isPrimarySelection, ResizeDirection allowResizeDirection,
            IServiceProvider serviceProvider, PagesViewModel pagesViewModel, Page owningPage)
            : base(adornedElement)
        {
            IsPrimarySelection = isPrimarySelection;
            AllowResizeDirection = allowResizeDirection;
            OwningPage = owningPage;
            // Thumbs become visual children in creation order: corners, top and bottom, left and
            // right, then the rotate thumb.
            VisualChildren = new VisualCollection(this);
            // Keeps the one-unit frame line on whole device pixels so it stays sharp.
            SnapsToDevicePixels = true;

            if (allowResizeDirection == ResizeDirection.All)
            {
                // Each lambda reads its event when the thumb is dragged, not when it is built, so
                // handlers attached after construction still get the request.
                _topLeft = AddThumb(Cursors.SizeNWSE, (args) => TopLeftResizeRequested?.Invoke(args));
                _topRight = AddThumb(Cursors.SizeNESW, (args) => TopRightResizeRequested?.Invoke(args));
                _bottomLeft = AddThumb(Cursors.SizeNESW, (args) => BottomLeftResizeRequested?.Invoke(args));
                _bottomRight = AddThumb(Cursors.SizeNWSE, (args) => BottomRightResizeRequested?.Invoke(args));
                _top = AddThumb(Cursors.SizeNS, (args) => TopResizeRequested?.Invoke(args));
                _bottom = AddThumb(Cursors.SizeNS, (args) => BottomResizeRequested?.Invoke(args));
            }
            // WidthOnly also reaches this branch, so it ends with just the left and right thumbs.
            if (allowResizeDirection != ResizeDirection.None)
            {
                _left = AddThumb(Cursors.SizeWE, (args) => LeftResizeRequested?.Invoke(args));
                _right = AddThumb(Cursors.SizeWE, (args) => RightResizeRequested?.Invoke(args));
            }
            // Only controls that keep a rotation angle (labels, images) can be turned.
            if (allowResizeDirection == ResizeDirection.All && adornedElement.Tag != null &&
                adornedElement.Tag.GetType().GetProperty("RotationAngle") != null)
            {
                // The rotate thumb's angle changes come back through RotateThumbRotationChanged.
                _rotateThumb = new RotateThumb(adornedElement);
                _rotateThumb.RotationChanged += RotateThumbRotationChanged;
                _rotateThumb.RotationCompleted += RotateThumbRotationCompleted;
                VisualChildren.Add(_rotateThumb);
            }
        }

        /// <summary>
        /// Raised on each DragDelta of the matching thumb, carrying the element, the thumb and the
        /// drag's horizontal and vertical change; the listener does the resize.
        /// </summary>
        public event Action<SelectionAdornerEventArgs> TopLeftResizeRequested;
        public event Action<SelectionAdornerEventArgs> TopRightResizeRequested;
        public event Action<SelectionAdornerEventArgs> BottomLeftResizeRequested;
        public event Action<SelectionAdornerEventArgs> BottomRightResizeRequested;
        public event Action<SelectionAdornerEventArgs> TopResizeRequested;
        public event Action<SelectionAdornerEventArgs> BottomResizeRequested;
        public event Action<SelectionAdornerEventArgs> LeftResizeRequested;
        public event Action<SelectionAdornerEventArgs> RightResizeRequested;
        /// <summary>
        /// Raised when a drag of any resize thumb ends, whichever side it was.
        /// </summary>
        public event Action ResizeCompleted;

        /// <summary>
        /// The change of angle, to be taken off the current angle.
        /// </summary>
        public event Action<double> RotationAngleChangeRequested;
        public event Action RotationCompleted;

        public bool IsPrimarySelection { get; }

        public ResizeDirection AllowResizeDirection { get; }

        /// <summary>
        /// The page the selected control is on.
        /// </summary>
        public Page OwningPage { get; }

        /// <summary>
        /// The thumbs and any other visuals the adorner shows.
        /// </summary>
        protected VisualCollection VisualChildren { get; }

        protected override int VisualChildrenCount => VisualChildren.Count;

        protected override Visual GetVisualChild(int index)
        {
            return VisualChildren[index];
        }

        /// <summary>
        /// The frame itself lets the mouse through to the control; only the thumbs take it.
        /// </summary>
        public void EnableIsHitTestVisibleForThumbs()
        {
            // Applies to every UIElement child, so any such visual in VisualChildren, not only a
            // resize thumb, becomes hit-testable.
            foreach (var thumb in VisualChildren.OfType<UIElement>())
            {
                thumb.IsHitTestVisible = true;
            }
        }

        public virtual void Dispose()
        {
            // Handlers are removed from each Thumb child so drags no longer reach the adorner; the
            // rotate thumb's own events are unhooked separately.
            foreach (var thumb in VisualChildren.OfType<Thumb>())
            {
                thumb.DragDelta -= ThumbDragDelta;
                thumb.DragCompleted -= ThumbDragCompleted;
            }
            if (_rotateThumb != null)
            {
                _rotateThumb.RotationChanged -= RotateThumbRotationChanged;
                _rotateThumb.RotationCompleted -= RotateThumbRotationCompleted;
            }
            VisualChildren.Clear();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double width = AdornedElement.RenderSize.Width;
            double height = AdornedElement.RenderSize.Height;
            // Each thumb is centred on its point. With a 100 by 40 element and a thumb size of 8,
            // half is 4, so the top-left thumb is at (-4, -4) and the right thumb at (96, 16).
            double half = ResizeThumb.ThumbHeightAndWidth / 2;
            Arrange(_topLeft, -half, -half);
            Arrange(_topRight, width - half, -half);
            Arrange(_bottomLeft, -half, height - half);
            Arrange(_bottomRight, width - half, height - half);
            Arrange(_top, width / 2 - half, -half);
            Arrange(_bottom, width / 2 - half, height - half);
            Arrange(_left, -half, height / 2 - half);
            Arrange(_right, width - half, height / 2 - half);
            // The rotate handle stands above the middle of the top side.
            _rotateThumb?.Arrange(new Rect(width / 2 - RotateThumb.ThumbWidth / 2, -RotateThumb.ThumbHeight - ResizeThumb.ThumbHeightAndWidth,
                RotateThumb.ThumbWidth, RotateThumb.ThumbHeight));
            // The adorner keeps the size it is given; the negative offsets show the thumbs may lie
            // outside it.
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The primary selection's frame uses the highlight colour; the others use the grey
            // text colour.
            var brush = IsPrimarySelection ? SystemColors.HighlightBrush : SystemColors.GrayTextBrush;
            var pen = new Pen(brush, 1);
            drawingContext.DrawRectangle(null, pen, new Rect(AdornedElement.RenderSize));
            base.OnRender(drawingContext);
        }

        private static void Arrange(Thumb thumb, double left, double top)
        {
            thumb?.Arrange(new Rect(left, top, ResizeThumb.ThumbHeightAndWidth, ResizeThumb.ThumbHeightAndWidth));
        }

        private Thumb AddThumb(Cursor cursor, Action<SelectionAdornerEventArgs> resizeRequested)
        {
            // The primary selection gets PrimarySelectionResizeThumb; both kinds share the square
            // size that Arrange also uses.
            Thumb thumb = IsPrimarySelection ? (Thumb)new PrimarySelectionResizeThumb(cursor) : new ResizeThumb(cursor);
            thumb.Width = ResizeThumb.ThumbHeightAndWidth;
            thumb.Height = ResizeThumb.ThumbHeightAndWidth;
            thumb.Tag = resizeRequested;
            thumb.DragDelta += ThumbDragDelta;
            thumb.DragCompleted += ThumbDragCompleted;
            VisualChildren.Add(thumb);
            return thumb;
        }

        private void ThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // The handler is attached only in AddThumb, so every thumb reaching here has the
            // action to call in its Tag.
            var thumb = (Thumb)sender;
            ((Action<SelectionAdornerEventArgs>)thumb.Tag)(new SelectionAdornerEventArgs((FrameworkElement)AdornedElement, thumb, e.HorizontalChange, e.VerticalChange));
        }

        private void ThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            ResizeCompleted?.Invoke();
        }

        private void RotateThumbRotationChanged(double angleChange)
        {
            RotationAngleChangeRequested?.Invoke(angleChange);
        }

        private void RotateThumbRotationCompleted()
        {
            RotationCompleted?.Invoke();
        }
    }
}
