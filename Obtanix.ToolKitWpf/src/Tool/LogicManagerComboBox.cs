using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// A choice of a logic manager's edit panel (an input, an operator): like the enumeration
    /// box, the wheel and the arrow keys change nothing while the list is closed, so scrolling
    /// over the panel cannot change the logic by accident.
    /// </summary>
    public class LogicManagerComboBox : ComboBox
    {
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (!IsDropDownOpen)
            {
                e.Handled = true;
            }
            base.OnPreviewMouseWheel(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!IsDropDownOpen && (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt && (e.Key == Key.Down || e.Key == Key.Up))
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
