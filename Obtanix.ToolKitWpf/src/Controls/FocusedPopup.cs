/*
 * Popup that moves keyboard focus into its content when it opens, and closes itself on Left or
 * Escape or during a drag whose only key state is the left mouse button, pushing focus onward
 * first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// A popup that applies focus to itself.
    /// </summary>
    public class FocusedPopup : Popup
    {
        protected override void OnOpened(System.EventArgs e)
        {
            base.OnOpened(e);
            this.Child.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Escape)
            {
                this.Child.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                this.IsOpen = false;
            }

            base.OnKeyUp(e);
        }

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
        {
            // Equality means the left button is the sole state, so a drag with Ctrl, Shift or
            // another button held keeps the popup open.
            if (e.KeyStates == DragDropKeyStates.LeftMouseButton)
            {
                this.Child.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                this.IsOpen = false;
            }

            base.OnQueryContinueDrag(e);
        }
    }
}
