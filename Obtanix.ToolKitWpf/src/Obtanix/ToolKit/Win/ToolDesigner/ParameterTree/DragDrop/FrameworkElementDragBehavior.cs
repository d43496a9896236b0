/*
 * Turns a left-button press on a WPF element, followed by a move past the system drag threshold,
 * into a Windows Forms drag-and-drop copy of the object supplied by the element's data context.
 * OnAttached wires four mouse handlers. A press captures the mouse, records the start point and
 * sets the flag, while a release or a started drag clears both. Leaving the element with the flag
 * set and the button held also starts the drag.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree.DragDrop
{
  internal class FrameworkElementDragBehavior : Behavior<FrameworkElement>
  {
    private bool _dragStarted;
    private Point _dragStartLocation;

    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.MouseLeftButtonDown += MouseLeftButtonDown;
      AssociatedObject.MouseLeftButtonUp += MouseLeftButtonUp;
      AssociatedObject.MouseMove += MouseMove;
      AssociatedObject.MouseLeave += AssociatedObject_MouseLeave;
    }

    void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
    {
      if (_dragStarted && e.LeftButton == MouseButtonState.Pressed)
      {
        ExecuteDrag();
      }
    }

    private void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      AssociatedObject.CaptureMouse();
      _dragStarted = true;
      // Passing null measures from the window root, so MouseMove compares points in the same
      // frame.
      _dragStartLocation = e.GetPosition(null);
    }

    private void MouseMove(object sender, MouseEventArgs e)
    {
      if (!_dragStarted || e.LeftButton != MouseButtonState.Pressed)
      {
        return;
      }

      var diff = _dragStartLocation - e.GetPosition(null);
      // It returns only while both axes are under their thresholds: with both thresholds at 4,
      // moving dx=1, dy=5 starts a drag.
      if (Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance &&
          Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance)
      {
        return;
      }

      ExecuteDrag();
    }

    private void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      _dragStarted = false;
      AssociatedObject.ReleaseMouseCapture();
    }

    private void ExecuteDrag()
    {
      // The flag and capture are reset first, so no further moves or leave events start a second
      // drag.
      _dragStarted = false;
      AssociatedObject.ReleaseMouseCapture();

      var dragObjectProvider = AssociatedObject.DataContext as IDraggableObjectProvider;
      if (dragObjectProvider == null)
      {
        return;
      }

      // A new WinForms control exists only to call DoDragDrop, which offers the payload as a copy.
      var control = new System.Windows.Forms.Control();
      control.DoDragDrop(dragObjectProvider.GetDraggableObject(), System.Windows.Forms.DragDropEffects.Copy);
    }
  }
}
