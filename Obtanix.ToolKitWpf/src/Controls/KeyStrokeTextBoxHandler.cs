/*
 * A TextBox that remembers its text when it gains focus, puts that text back on Escape, runs the
 * ValidateInput hook and selects all on Return, and selects all on the first mouse release after
 * focus.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// This class handles textbox input through onkeydown events.
    /// </summary>
 
    public class KeyStrokeTextBoxHandler : TextBox
    {
        public string OldText
        {
            get { return _oldText; }
            set { _oldText = value; }
        }

        /// <summary>
        /// Runs when key is pressed down.
        /// Switch statement handles those events respectively.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Return and Escape keep Handled true; the default branch clears it for every key but
            // Backspace. base.OnKeyDown runs in every case.
            e.Handled = true;
            switch (e.Key)
            {
                case Key.Return:
                    ValidateInput();
                    this.SelectAll();
                    break;
                case Key.Escape:
                    Text = _oldText;
                    break;
                default:
                    e.Handled = (e.Key == Key.Back);
                    break;
            }
            base.OnKeyDown(e);
        }
        protected override void OnGotFocus(System.Windows.RoutedEventArgs e)
        {
           // Snapshot that Escape restores; OldText exposes it.
           _oldText = Text;
            _isFocused=true;
           base.OnGotFocus(e);
        }
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the first mouse-up after focus selects all, so later clicks inside the focused
            // box keep the caret where they put it.
            if(_isFocused)
            {
                this.SelectAll();
                _isFocused = false;
            }
            base.OnMouseUp(e);
        }
        /// <summary>
        /// Empty here; subclasses in the same assembly override it to check the text when Return is
        /// pressed.
        /// </summary>
        virtual internal void ValidateInput()
        {

        }

        private string _oldText;

        private bool _isFocused = false;
    }

}
