/*
 * Turns mouse gestures on one element into a WPF drag-and-drop operation driven by an IDragSource.
 * A left press on a draggable element captures the mouse, disables hit testing and records the
 * start point. A move beyond the system drag distance, or leaving the element with the button
 * still down, runs the drag, and a release resets everything. The _dragStarted flag links these
 * handlers, and Dispose removes the four subscriptions made in the constructor.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.ToolDesigner.DragDrop
{
    public class DragSourceAdapter : IDisposable
    {
        private readonly FrameworkElement _dragSourceElement;
        private readonly IDragSource _dragSource;
        private bool _dragStarted;

        /// <summary>
        /// Set by the press handler in this element's coordinates; subclasses may replace it.
        /// </summary>
        protected Point DragStartLocation { get; set; }

        public DragSourceAdapter(FrameworkElement dragSourceElement, IDragSource dragSource)
        {
            _dragSourceElement = dragSourceElement;
            _dragSource = dragSource;

            _dragSourceElement.MouseLeave += DragSourceElementMouseLeave;
            _dragSourceElement.PreviewMouseLeftButtonDown += DragSourceElementMouseLeftButtonDown;
            _dragSourceElement.PreviewMouseLeftButtonUp += DragSourceElementMouseLeftButtonUp;
            _dragSourceElement.PreviewMouseMove += DragSourceElementMouseMove;
        }

        public void Dispose()
        {
            _dragSourceElement.MouseLeave -= DragSourceElementMouseLeave;
            _dragSourceElement.PreviewMouseLeftButtonDown -= DragSourceElementMouseLeftButtonDown;
            _dragSourceElement.PreviewMouseLeftButtonUp -= DragSourceElementMouseLeftButtonUp;
            _dragSourceElement.PreviewMouseMove -= DragSourceElementMouseMove;
        }

        internal void DragSourceElementMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the element while pressed starts the drag at once, without the distance
            // check.
            if (!_dragStarted || e.LeftButton != MouseButtonState.Pressed)
                return;

            ExecuteDrag(e);
        }

        internal virtual void DragSourceElementMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_dragSource.IsDraggable(e.Source as FrameworkElement))
                return;

            _dragSourceElement.IsHitTestVisible = false;
            _dragSourceElement.CaptureMouse();
            _dragStarted = true;
            DragStartLocation = e.GetPosition(_dragSourceElement);
        }

        internal void DragSourceElementMouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragStarted || e.LeftButton != MouseButtonState.Pressed)
                return;

            Point mouseLocation = e.GetPosition(_dragSourceElement);
            Vector diff = DragStartLocation - mouseLocation;

            // The drag waits until the pointer has moved at least the system minimum on either
            // axis; a move below both minimums returns without effect.
            if (Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            ExecuteDrag(e);
        }

        internal void DragSourceElementMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Runs on every release, whether or not a drag began, so capture and hit testing are
            // restored either way.
            _dragStarted = false;
            _dragSourceElement.ReleaseMouseCapture();
            _dragSourceElement.IsHitTestVisible = true;
        }

        private void ExecuteDrag(MouseEventArgs e)
        {
            // Cleared first so a later move or leave during the same press cannot start a second
            // drag.
            _dragStarted = false;
            IDataObject dragObject = _dragSource.GetDraggableObject(DragStartLocation, _dragSourceElement);
            // With no data object, capture and the disabled hit testing stay in place until the
            // button is released.
            if (dragObject == null)
                return;

            _dragSourceElement.ReleaseMouseCapture();
            _dragSourceElement.IsHitTestVisible = true;
            e.Handled = true;

            // DoDragDrop blocks until the drop ends. Any None result, including the one returned
            // after a caught exception, is reported through DragFailed.
            if (DoDragDrop(_dragSourceElement, dragObject, _dragSource) == DragDropEffects.None)
            {
                _dragSource.DragFailed(dragObject);
            }
        }

        protected virtual DragDropEffects DoDragDrop(FrameworkElement draggedElement, IDataObject dragObject, IDragSource dragSource)
        {
            try
            {
                return global::System.Windows.DragDrop.DoDragDrop(draggedElement, dragObject, dragSource.SupportedEffects);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DrageSourceAdapter.DoDragDrop failed: " + ex.Message);
                return DragDropEffects.None;
            }
        }
    }
}
