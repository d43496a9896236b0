/*
 * Code-behind for a drop-down editor that pairs a text box with a popup opened by a toggle button.
 * When the popup opens, and when Escape is pressed inside it, focus is pushed into the popup's
 * content so keyboard input reaches the editor and not the popup itself. A failed source update
 * returns focus to the text box with its text selected for retyping. CommitOnEnterKey is exposed
 * as a dependency property but is not read here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for DropDownSidSpecSelectionEditor.xaml
    /// </summary>
    public partial class DropDownSidSpecSelectionEditor : UserControl
    {
        public DropDownSidSpecSelectionEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so the default is false.
        /// </summary>
        public static readonly DependencyProperty CommitOnEnterKeyProperty =
            DependencyProperty.Register("CommitOnEnterKey", typeof(bool), typeof(DropDownSidSpecSelectionEditor));

        public bool CommitOnEnterKey
        {
            get { return (bool)GetValue(CommitOnEnterKeyProperty); }
            set { SetValue(CommitOnEnterKeyProperty, value); }
        }


        /// <summary>
        /// Moving focus Next from the popup child lands on its first focusable element.
        /// </summary>
        void _popup_Opened(object sender, EventArgs e)
        {
            // Move focus from Popup to its child content
            _popup.Child.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        void _popup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Move focus from Popup to its child content
                _popup.Child.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                // Close the Popup
                _openButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Matches the binding update-source exception filter signature, and the returned message
        /// is reported as the binding's validation error.
        /// </summary>
        object _textBox_UpdateSourceError(object bindingExpression, Exception exception)
        {
            Keyboard.Focus(_textBox);
            _textBox.SelectAll();
            return exception.Message;
        }
    }
}
