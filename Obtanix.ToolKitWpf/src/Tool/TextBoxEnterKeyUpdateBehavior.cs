using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Attach behavior for enabling the enter key update on a standard text box.
    /// </summary>
    public class TextBoxEnterKeyUpdateBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// The handler is only attached when a text box is present, so OnDetaching checks the same
        /// condition to keep attach and detach paired.
        /// </summary>
        protected override void OnAttached()
        {
            // Don't setup if the AssociatedObject is null
            if (AssociatedObject != null)
            {
                // Call OnAttached
                base.OnAttached();

                // Register the events
                this.AssociatedObject.KeyDown += new KeyEventHandler(AssociatedObject_KeyDown);
            }
        }
        protected override void OnDetaching()
        {
            // Don't remove events if the AssociatedObject is null
            if (AssociatedObject != null)
            {
                // Remove the events
                this.AssociatedObject.KeyDown -= new KeyEventHandler(AssociatedObject_KeyDown);

                // Call OnDetaching
                base.OnDetaching();
            }
        }

        /// <summary>
        /// Enter moves keyboard focus to the next control instead of inserting text, which lets a
        /// focus-lost binding push the typed value.
        /// </summary>
        private void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox keyTextBox = sender as TextBox;
            if (keyTextBox != null && e.Key == Key.Return)
            {
                // This repeats the key test of the enclosing condition, so it is always true here.
                if (e.Key == Key.Return)
                {
                    keyTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }
    }
}
