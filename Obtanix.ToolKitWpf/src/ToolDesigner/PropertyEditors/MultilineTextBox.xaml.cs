/*
 * A single-line text box edits Text in place, and a popup text box gives room for longer,
 * multiline input. Three static routed commands open, close and cancel the popup, and their
 * CanExecute handlers let opening happen only while the popup is closed and closing or cancelling
 * only while it is open. Cancelling reloads the popup text box from its binding before closing,
 * which drops its unsaved edits. Pending inline edits are pushed to the source when that box loses
 * focus, and also on Enter if UpdateSourceOnEnter is set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for MultilineTextBox.xaml
    /// </summary>
    public partial class MultilineTextBox : UserControl
    {
        public MultilineTextBox()
        {
            InitializeComponent();

            // Alt+Down opens the popup, Alt+Up closes it and Escape cancels it.
            OpenPopupCommand.InputGestures.Add(new KeyGesture(Key.Down, ModifierKeys.Alt));
            ClosePopupCommand.InputGestures.Add(new KeyGesture(Key.Up, ModifierKeys.Alt));
            CancelPopupCommand.InputGestures.Add(new KeyGesture(Key.Escape));
        }

        /// <summary>
        /// The commands are static, so every instance of this control shares the same three command
        /// objects.
        /// </summary>
        public static RoutedCommand OpenPopupCommand = new RoutedCommand();
        public static RoutedCommand ClosePopupCommand = new RoutedCommand();
        public static RoutedCommand CancelPopupCommand = new RoutedCommand();

        /// <summary>
        /// Defaults to false, so Enter does not push text to the source unless this is turned on.
        /// </summary>
        public static readonly DependencyProperty UpdateSourceOnEnterProperty =
            DependencyProperty.Register("UpdateSourceOnEnter", typeof(bool), typeof(MultilineTextBox), new PropertyMetadata(false));

        public bool UpdateSourceOnEnter
        {
            get { return (bool)GetValue(UpdateSourceOnEnterProperty); }
            set { SetValue(UpdateSourceOnEnterProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default, so a binding on Text writes back without an explicit Mode, and
        /// the value starts as an empty string.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(MultilineTextBox), new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void OpenPopup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_popup.IsOpen;
        }

        private void OpenPopup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _popup.IsOpen = true;
            // Selecting zero characters at Text.Length puts the caret after the last character, so
            // typing appends to the current text.
            _popupTextBox.Select(_popupTextBox.Text.Length, 0);
            _popupTextBox.Focus();
        }

        private void ClosePopup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _popup.IsOpen;
        }

        private void ClosePopup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _popup.IsOpen = false;
            _textBox.Focus();
        }

        private void CancelPopup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _popup.IsOpen;
        }

        private void CancelPopup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // UpdateTarget copies the bound source value back into the popup text box, which
            // replaces any edits not yet pushed to the source.
            var binding = _popupTextBox.GetBindingExpression(TextBox.TextProperty);
            if (binding != null)
                binding.UpdateTarget();

            // Closing then runs the same path as the close command, which hides the popup and
            // refocuses the inline text box.
            ClosePopup_Executed(sender, e);
        }

        private void UpdateTextBoxSource()
        {
            //Make sure the property is updated when the control is no longer visible
            var binding = _textBox.GetBindingExpression(TextBox.TextProperty);
            // IsDirty skips the write when the text has not changed since the last transfer, so
            // leaving focus without edits does not touch the source.
            if (binding != null && binding.IsDirty)
                binding.UpdateSource();
        }

        /// <summary>
        /// The preview event fires before focus actually leaves, so any pending text is written
        /// while the text box still holds focus.
        /// </summary>
        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateTextBoxSource();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Update the property value when enter is pressed
            if (e.Key == Key.Return && UpdateSourceOnEnter)
                UpdateTextBoxSource();
        }
    }
}
