using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Ribbon used by the main window; it keeps the tab selection from taking keyboard focus away
    /// from the page keys.
    /// </summary>
    public class NoMouseWheelRibbon : System.Windows.Controls.Ribbon.Ribbon
    {
        /// <summary>
        /// Leaving the event unhandled lets the wheel reach controls under the ribbon instead of
        /// being consumed here.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Focus the ribbon when the selected tab is changed in order
            // to keep the center view focused otherwise keyboard events for
            // Jump_MoveUp and Jump_MoveDown are handled in the ribbon
            this.Focus();
            base.OnSelectionChanged(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // If a button in the ribbon is pressed, focus the ribbon
            // to keep the center view focused otherwise keyboard events for
            // Jump_MoveUp and Jump_MoveDown are handled in the ribbon
            if (e.Source is CustomRibbonSplitButton || e.Source is RibbonButton)
            {
                this.Focus();
            }

            base.OnPreviewMouseDown(e);
        }
    }
}
