/*
 * Code-behind for a popup list that turns a left-button drag into a DragStarted event. The drag
 * starts when the selected item is a ComponentBuildingParameterTreeNode. The mouse-down handler
 * records the press point, and the move handler measures the drag distance against it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.Design.ParameterTree;

namespace Obtanix.ToolKit.Design
{public partial class ComponentPopup

{
    private Point _lastMouseDown;

    public ComponentPopup()
    {
        InitializeComponent();
    }

    private void listBox_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            this._lastMouseDown = e.GetPosition(_listBox);
        }
    }

    private void listBox_MouseMove(object sender, MouseEventArgs e)
    {
        try
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var mouseCurrentPos = e.GetPosition(_listBox);

                // The drag threshold is more than 10 units on either axis. Pressing at (5,5) and
                // moving to (16,5) gives 11 and starts a drag. The press point only changes on
                // mouse-down, so each further move past it raises the event again.
                if (Math.Abs(mouseCurrentPos.X - _lastMouseDown.X) > 10
                    || Math.Abs(mouseCurrentPos.Y - _lastMouseDown.Y) > 10)
                {
                    var selected = _listBox.SelectedItem as ComponentBuildingParameterTreeNode;
                    if (selected != null)
                    {
                        if (DragStarted != null)
                        {
                            DragStarted(selected);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public event Action<ComponentBuildingParameterTreeNode> DragStarted;

}
}
