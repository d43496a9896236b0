/*
 * A combo box that, while closed, swallows the mouse wheel, plain Up and Down, Home and End so the
 * selection does not change by accident. Page Up and Page Down run the page navigation commands
 * instead.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Tool
{
    public class EnumerationComboBox : ComboBox
    {
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (!this.IsDropDownOpen)
            {
                // The event is marked handled and the base method still runs. While the list is
                // open the wheel scrolls as usual.
                e.Handled = true;
            }
            base.OnPreviewMouseWheel(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (this.IsDropDownOpen)
            {
                // While the list is open, keys go straight to the normal OnKeyDown handling from
                // this preview stage.
                base.OnKeyDown(e);
                return;
            }

            // Alt+Up and Alt+Down are not caught here, so they fall through to base.OnKeyDown.
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt &&
                (e.Key == Key.Down || e.Key == Key.Up))
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Prior)
            {
                // Key.Prior is Page Up and Key.Next is Page Down. Each runs its navigation command
                // with this control as the target.
                Commands.PageNavCommandsAdapter.PreviousPage.Execute(null, this);
                e.Handled = true;
            }
            else if (e.Key == Key.Next)
            {
                Commands.PageNavCommandsAdapter.NextPage.Execute(null, this);
                e.Handled = true;
            }
            else if (e.Key == Key.Home)
            {
                e.Handled = true; // to show the key is disabled when view is closed
            }
            else if (e.Key == Key.End)
            {
                e.Handled = true; // to show the key is disabled when view is closed
            }
            else
            {
                base.OnKeyDown(e);
            }
        }
    }
}
