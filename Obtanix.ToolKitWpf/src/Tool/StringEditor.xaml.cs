/*
 * A text box editor for a string parameter bound to a StringEditorViewModel. It screens each
 * keystroke against the view model's CanCommitValue and commits the text on Enter, on focus loss
 * or before PageUp/PageDown navigation. It raises ValueAlignmentRequested when auto-sizing
 * applies. Rejections work by marking the routed event handled, which stops the keystroke, the
 * focus change or the navigation. When the view model is missing or its Status is not OK, input is
 * neither checked nor committed.
 */
namespace Obtanix.ToolKitWpf.Tool
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Obtanix.ToolKitWpf.Commands;

    /// <summary>
    /// Interaction logic for StringEditor.xaml
    /// </summary>
    public partial class StringEditor : UserControl
    {
        /// <summary>
        /// When a style is assigned, OnTextBoxStyleChanged adds the ValidationTrigger resource to
        /// it.
        /// </summary>
        public static readonly DependencyProperty TextBoxStyleProperty = DependencyProperty.Register(
            nameof(TextBoxStyle),
            typeof(Style),
            typeof(StringEditor),
            new PropertyMetadata(null, OnTextBoxStyleChanged));

        /// <summary>Fires when auto-size should be applied.</summary>
        public event Action? ValueAlignmentRequested;

        public StringEditor()
        {
            this.InitializeComponent();

            this.DataContextChanged += this.StringView_DataContextChanged;
        }

        public Style TextBoxStyle
        {
            get => (Style)this.GetValue(TextBoxStyleProperty);
            set => this.SetValue(TextBoxStyleProperty, value);
        }

        private static void OnTextBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The validation trigger is added to the style object that was passed in, so any other
            // control sharing that style also gets the trigger. A sealed style is replaced by an
            // unsealed style based on it, which then receives the trigger.
            if (d is StringEditor stringView && e.NewValue is Style textBoxStyle)
            {
                if (textBoxStyle.IsSealed)
                {
                    // SetCurrentValue re-enters this callback with the unsealed copy, and that
                    // second pass adds the trigger.
                    stringView.SetCurrentValue(TextBoxStyleProperty, new Style(textBoxStyle.TargetType, textBoxStyle));
                    return;
                }
                // If the resource is missing or is not a Trigger, the style is left as it is.
                if (stringView.TryFindResource("ValidationTrigger") is Trigger trigger)
                {
                    textBoxStyle.Triggers.Add(trigger);
                }
            }
        }

        private ToolKit.Tool.StringEditorViewModel? StringEditorViewModel => this.DataContext as ToolKit.Tool.StringEditorViewModel;

        private void ValidateAndCommitInput(RoutedEventArgs e)
        {
            // A binding validation error blocks the commit. Handling a PreviewLostKeyboardFocus
            // this way keeps focus in the box.
            if (Validation.GetHasError(this._inputTextBox))
            {
                e.Handled = true;
                return;
            }

            if (this.StringEditorViewModel is null || this.StringEditorViewModel.Status != DataAccess.ParameterStatus.OK)
            {
                return;
            }

            if (!this.StringEditorViewModel.CanCommitValue(this._inputTextBox.Text))
            {
                e.Handled = true;
                this.NotifyUserOfValueError(this.StringEditorViewModel.Error);
                // The refocus is queued on the dispatcher, so it runs after the current focus or
                // key event has finished.
                void DelayedFocus()
                {
                    _ = this._inputTextBox.Focus();
                }

                _ = this.Dispatcher.BeginInvoke(new Action(DelayedFocus));
                return;
            }

            this.StringEditorViewModel.CommitValue(this._inputTextBox.Text);
            // After a successful commit the text is selected, so the next keystroke replaces it.
            this._inputTextBox.SelectAll();
        }

        private void ValidatePartialInput(string keyInput, RoutedEventArgs e)
        {
            // Builds the text as it would read after the keystroke. For example, "abcd" with
            // SelectionStart 1, SelectionLength 2 and key "x" becomes "ad" and then "axd".
            string partialEditString = this._inputTextBox.Text.Remove(this._inputTextBox.SelectionStart, this._inputTextBox.SelectionLength);
            partialEditString = partialEditString.Insert(this._inputTextBox.SelectionStart, keyInput);

            if (this.StringEditorViewModel is null || this.StringEditorViewModel.Status != DataAccess.ParameterStatus.OK)
            {
                return;
            }

            if (!this.StringEditorViewModel.CanCommitValue(partialEditString))
            {
                // Handling the event drops the keystroke, so the box never shows text the view
                // model would refuse.
                e.Handled = true;
            }
        }

        private void NotifyUserOfValueError(string value)
        {
            _ = MessageBox.Show(value, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // Undo reverts the box to its text before the last edit.
            this._inputTextBox.Undo();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Alignment is requested only while AutoSizeValue is set.
            if (this.StringEditorViewModel!.AutoSizeValue)
            {
                this.ValueAlignmentRequested?.Invoke();
            }
        }

        private void _inputTextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            void UndoNextUpdate()
            {
                this._inputTextBox.Undo();
            }

            // The undo is queued on the dispatcher, so it runs after the current validation event
            // has been processed.
            _ = this.Dispatcher.BeginInvoke(new Action(UndoNextUpdate));
        }

        private void _inputTextBox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selecting everything on focus lets typing replace the whole value.
            this._inputTextBox.SelectAll();
        }

        private void _inputTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.ValidateAndCommitInput(e);
        }

        private void _inputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.ValidateAndCommitInput(e);
                // Enter is always marked handled, whether or not the commit went through.
                e.Handled = true;
            }
            else if (e.Key == Key.Space)
            {
                // Space is validated here on key down, not through _inputTextBox_TextInput.
                this.ValidatePartialInput(" ", e);
            }
            else if (e.Key == Key.Prior || e.Key == Key.Next)
            {
                // keyboard PageDown or PageUp
                System.Windows.Input.RoutedCommand command = e.Key == Key.Prior ? PageNavCommandsAdapter.PreviousPage : PageNavCommandsAdapter.NextPage;

                // When navigation is not allowed, the key is left unhandled and nothing is
                // committed.
                if (!command.CanExecute(null, this))
                {
                    return;
                }

                this.ValidateAndCommitInput(e);

                // Validate won't fire if this command is not allowed to execute because of the given input, so we set 
                // handled ourself
                if (!e.Handled)
                {
                    e.Handled = true;
                    command.Execute(null, this);
                }
            }
        }

        private void StringView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyPropertyChanged npcOld)
            {
                npcOld.PropertyChanged -= this.VmPropertyChanged;
            }

            if (e.NewValue is INotifyPropertyChanged npcNew)
            {
                // Removing the handler before adding it ensures it is attached only once, even if
                // the same view model is assigned again.
                npcNew.PropertyChanged -= this.VmPropertyChanged;
                npcNew.PropertyChanged += this.VmPropertyChanged;
            }
        }

        private void VmPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Changing AutoSizeValue on the view model triggers a fresh alignment pass.
            if (e.PropertyName == nameof(ToolKit.Tool.StringViewModel.AutoSizeValue))
            {
                this.ValueAlignmentRequested?.Invoke();
            }
        }

        private void _inputTextBox_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Every piece of typed text goes through the same check as the partial edit above.
            this.ValidatePartialInput(e.Text, e);
        }
    }
}
