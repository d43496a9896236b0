using Obtanix.ToolKit.WpfUtility.DragDrop;

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Obtanix.ToolKit.WpfUtility.DragDrop
{
    /// <summary>
    /// Provides the ability to drag drop to enable 
    /// elements to be dragged from one wpf object to
    /// a non wpf object.
    /// </summary>
    /// <remarks>
    /// This will not work without the other parts of the
    /// puzzle in place,
    /// 1-FrameworkElementDragBehaviorHostModel
    /// 2-IDraggableObjectProvider
    /// </remarks>
    internal class FrameworkElementDragBehavior : Behavior<FrameworkElement>
    {
        #region Fields
        /// <summary>
        /// Used to maintain track of when a drag has been 
        /// initiated.
        /// </summary>
        private bool _dragStarted;
        /// <summary>
        /// Used to track the location of the mouse pointer
        /// when the drag process was started.
        /// </summary>
        private Point _dragStartLocation;
        #endregion

        #region Methods
        /// <summary>
        /// Hooks press, release, move and leave so a drag starts after enough movement or on
        /// leaving the element with the button held.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Add the necessary event handlers
            this.AssociatedObject.MouseLeftButtonDown += MouseLeftButtonDown;
            this.AssociatedObject.MouseLeftButtonUp += MouseLeftButtonUp;
            this.AssociatedObject.MouseMove += MouseMove;
            this.AssociatedObject.MouseLeave += AssociatedObject_MouseLeave;
        }

        /// <summary>
        /// Leaving the element with the button still held starts the drag at once, without waiting
        /// for the distance threshold.
        /// </summary>
        void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            if(e.LeftButton != MouseButtonState.Pressed || _dragStarted == false)
            {
                return;
            }

            // The user is already dragging, allow the drag
            // to continue.
            this.ExecuteDrag();

        }

        private void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps move and up events coming to this element even while the pointer is
            // outside it.
            this.AssociatedObject.CaptureMouse();
            _dragStarted = true;
            // Null measures against the root element; MouseMove uses the same reference so the two
            // points can be compared.
            _dragStartLocation = e.GetPosition(null);
        }

        private void MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || _dragStarted == false)
            {
                // No drag has been started
                return;
            }

            // Get the current position
            Point currentPosition = e.GetPosition(null);

            // Have we gone far enough to start a drag?
            Vector difference = _dragStartLocation - currentPosition;
            // The drag waits only while both axes are under the system minimum, so reaching it on
            // either axis alone starts the drag.
            if(Math.Abs(difference.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(difference.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            // Yes, so start the drag
            ExecuteDrag();
        }

        private void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dragStarted = false;
            this.AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// The flag and capture are cleared first so no further move or leave can start a second
        /// drag, and the WinForms drag loop gets the mouse.
        /// </summary>
        private void ExecuteDrag()
        {
            // Release the capture
            _dragStarted = false;
            this.AssociatedObject.ReleaseMouseCapture();

            // Only a DataContext implementing IDraggableObjectProvider supplies data; any other
            // context ends the gesture silently.
            IDraggableObjectProvider draggableObjectProvider = this.AssociatedObject.DataContext as IDraggableObjectProvider;
            if(draggableObjectProvider == null)
            {
                return;
            }

            // A throwaway WinForms control gives access to WinForms DoDragDrop, so targets outside
            // WPF receive a WinForms DataObject; only Copy is offered.
            var control = new System.Windows.Forms.Control();
            control.DoDragDrop(draggableObjectProvider.GetDraggableObject(), System.Windows.Forms.DragDropEffects.Copy);
        }
        #endregion
    }
}
