/*
 * A text box with spin buttons for editing a numeric parameter through NumericEditorViewModel.
 * Each typed character is screened by projecting the resulting text and asking the view model
 * whether it is a valid partial value. Enter, loss of focus and page-navigation keys validate the
 * whole text and commit it. A rejection shows a message box, undoes the last edit and returns
 * focus to the box. The spin buttons step the value through the view model. A TextBoxStyle change
 * handler appends a validation trigger, taken from resources, to the assigned style.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Commands;

namespace Obtanix.ToolKitWpf.Tool
{
    public partial class NumericEditor
    {
        /// <summary>
        /// Only the text box style has a change callback; the spin button style is applied as
        /// given.
        /// </summary>
        public static readonly DependencyProperty TextBoxStyleProperty = DependencyProperty.Register(nameof(TextBoxStyle), typeof(Style), typeof(NumericEditor), new PropertyMetadata(null, OnTextBoxStyleChanged));
        public static readonly DependencyProperty SpinButtonStyleProperty = DependencyProperty.Register(nameof(SpinButtonStyle), typeof(Style), typeof(NumericEditor), new PropertyMetadata());

        public NumericEditor()
        {
            InitializeComponent();
        }

        #region Public Properties
        public Style TextBoxStyle
        {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }

        /// <summary>
        /// The validation trigger is appended to whatever style is assigned, so error display
        /// survives a style change; if the resource is missing the style is used unchanged. A
        /// sealed style is replaced by an unsealed style based on it, which then receives the trigger.
        /// </summary>
        private static void OnTextBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numericEditor = d as NumericEditor;
            if (numericEditor != null)
            {
                var newStyle = e.NewValue as Style;
                if (newStyle != null)
                {
                    if (newStyle.IsSealed)
                    {
                        // SetCurrentValue changes the effective value without replacing a binding
                        // or a local value on the property. It also re-enters this callback with
                        // the unsealed copy, which then takes the non-sealed path.
                        numericEditor.SetCurrentValue(TextBoxStyleProperty, new Style(newStyle.TargetType, newStyle));
                        return;
                    }
                    // A resource that exists but is not a Trigger is treated the same as a missing
                    // one.
                    var trigger = numericEditor.TryFindResource("ValidationTrigger") as Trigger;
                    if (trigger != null)
                    {
                        newStyle.Triggers.Add(trigger);
                    }
                }
            }
        }

        public Style SpinButtonStyle
        {
            get { return (Style)GetValue(SpinButtonStyleProperty); }
            set { SetValue(SpinButtonStyleProperty, value); }
        }
        #endregion

        /// <summary>
        /// The as cast yields null for any other data context, and each caller checks for null
        /// before use.
        /// </summary>
        private NumericEditorViewModel NumericEditorViewModel
        {
            get { return DataContext as NumericEditorViewModel; }
        }

        /// <summary>
        /// Attempts to validate the input text box. If validation fails, the event is marked as
        /// handled and the user is informed of the error; otherwise the value is committed.
        /// </summary>
        /// <param name="e">The event that triggered the validation.</param>
        private void ValidateInputTextBox(RoutedEventArgs e)
        {
            if (Validation.GetHasError(_inputTextBox) == true)
            {
                // For the lost-focus preview, marking the event handled cancels the focus change,
                // so the user stays in the box until the binding error is cleared.
                e.Handled = true;
                return;
            }

            // A commit is attempted only when the status is Okay. In any other status, nothing is
            // committed and the event is left unhandled, so focus changes and navigation proceed.
            if (NumericEditorViewModel != null && NumericEditorViewModel.Status == DataAccess.ParameterStatus.Okay)
            {
                if (!NumericEditorViewModel.CanCommitValue(_inputTextBox.Text))
                {
                    e.Handled = true;

                    NotifyUserOfValueError(NumericEditorViewModel.Error);
                    // Focus is requested after the current input event finishes, because this code
                    // runs while that event is still being routed.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _inputTextBox.Focus();
                    }));
                }
                else
                {
                    NumericEditorViewModel.CommitValue(_inputTextBox.Text);
                    // Selecting all after a commit means the next keystroke replaces the whole
                    // value.
                    _inputTextBox.SelectAll();
                }
            }
        }

        private void NotifyUserOfValueError(string value)
        {
            MessageBox.Show(value, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // Undo reverts the text box's last edit, bringing back the text from before the
            // rejected change.
            _inputTextBox.Undo();
        }
        
        #region Event Handlers
        private void _inputTextBox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Every time focus arrives, the whole text is selected, so typing overwrites the
            // value.
            _inputTextBox.SelectAll();
        }

        private void _inputTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ValidateInputTextBox( e);
        }

        private void _inputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ValidateInputTextBox(e);
                // Enter is marked handled whether or not validation passed, so it never reaches
                // handlers after this one.
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Space)
            {
                // Swallowing Space in the key preview means no space character is ever inserted.
                e.Handled = true;
                return;
            }

            if ((e.Key == Key.PageUp) || (e.Key == Key.PageDown))
            {
                RoutedCommand cmd = e.Key == Key.PageUp ? PageNavCommandsAdapter.PreviousPage : PageNavCommandsAdapter.NextPage;
                // If the page command cannot run, the key is left alone and no validation happens.
                if (!cmd.CanExecute(null, this))
                {
                    return;
                }

                // Navigation runs only if validation did not mark the event handled. It therefore
                // also runs when the status is not Okay, because validation then does nothing.
                ValidateInputTextBox(e);
                if (!e.Handled)
                {
                    e.Handled = true;
                    cmd.Execute(null, this);
                }
            }
        }

        /// <summary>
        /// The spin buttons step the value by the descriptor's slow or fast percentage of the
        /// parameter's range; the button's tag names the step.
        /// </summary>
        private void _spinButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = NumericEditorViewModel;
            // Stepping requires the Connected status, while committing typed text requires Okay.
            if (viewModel == null || viewModel.Status != DataAccess.ParameterStatus.Connected)
            {
                return;
            }
            // A tag that matches none of the four names does nothing.
            switch ((string)((FrameworkElement)sender).Tag)
            {
                case "SlowIncrement":
                    viewModel.IncrementSlow();
                    break;
                case "SlowDecrement":
                    viewModel.DecrementSlow();
                    break;
                case "FastIncrement":
                    viewModel.IncrementFast();
                    break;
                case "FastDecrement":
                    viewModel.DecrementFast();
                    break;
            }
        }

        private void _inputTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (NumericEditorViewModel != null)
            {
                // Project what the resulting text would be if allowed
                string projectedText = _inputTextBox.Text.Remove(_inputTextBox.SelectionStart, _inputTextBox.SelectionLength);
                // For example, with text "12.5", selection start 1 and length 2, removing gives
                // "15", and inserting a typed "7" at index 1 gives "175".
                projectedText = projectedText.Insert(_inputTextBox.SelectionStart, e.Text);

                // The current culture is passed, so the accepted decimal and group separators
                // follow the user's settings. Rejecting the character just drops it, with no
                // message.
                if (!NumericEditorViewModel.IsPartialValueValid(projectedText, CultureInfo.CurrentCulture))
                {
                    e.Handled = true;
                }
            }
        }
        #endregion
    }
}
