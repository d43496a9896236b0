/*
 * A text box that blocks typed, spaced or pasted input unless the input matches InputPattern, and
 * validates the finished text when keyboard focus leaves. Validation goes through
 * ValidationCommand when one is set, and otherwise through ValidationConverter. A rejected entry
 * is put back to OldText from the base class, and the user is told through a message box captioned
 * with the entry assembly's product name. OnPreviewLostKeyboardFocus sets a flag that OnLostFocus
 * requires before it validates, and ForceLostFocus drives the same pair to validate on demand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
    public class FilteredTextBox : KeyStrokeTextBoxHandler
    {
        public static readonly DependencyProperty ValidationCommandProperty = DependencyProperty.Register("ValidationCommand", typeof(ICommand), typeof(FilteredTextBox));
        public static readonly DependencyProperty ValidationErrorProperty = DependencyProperty.Register("ValidationError", typeof(string), typeof(FilteredTextBox));
        /// <summary>
        /// The pattern is matched unanchored against the candidate text, so the default "." accepts
        /// any text holding at least one character other than a newline; anchors are needed to
        /// restrict every character.
        /// </summary>
        public static readonly DependencyProperty InputPatternProperty = DependencyProperty.Register("InputPattern", typeof(string), typeof(FilteredTextBox), new PropertyMetadata("."));
        /// <summary>
        /// A StringConverter by default, and used only when no ValidationCommand is set.
        /// </summary>
        public static readonly DependencyProperty ValidationConverterProperty = DependencyProperty.Register("ValidationConverter", typeof(TypeConverter), typeof(FilteredTextBox), new PropertyMetadata(new StringConverter()));

        /// <summary>
        /// Set when keyboard focus is about to leave and cleared after validation, so OnLostFocus
        /// ignores logical focus changes that did not come with a keyboard focus change.
        /// </summary>
        private bool _focusLostFromKeyboardEvent = false;

        public FilteredTextBox() : base()
        {
            DataObject.AddPastingHandler(this, OnPaste);
        }

        public ICommand ValidationCommand
        {
            get { return (ICommand)GetValue(ValidationCommandProperty); }
            set { SetValue(ValidationCommandProperty, value); }
        }

        public string ValidationError
        {
            get { return (string)GetValue(ValidationErrorProperty); }
            set { SetValue(ValidationErrorProperty, value); }
        }

        public string InputPattern
        {
            get { return (string)GetValue(InputPatternProperty); }
            set { SetValue(InputPatternProperty, value); }
        }

        /// <summary>
        /// Passes a synthetic focus change through the preview handler first, so the flag is
        /// already set when OnLostKeyboardFocus runs.
        /// </summary>
        public void ForceLostFocus()
        {
            KeyboardFocusChangedEventArgs e = new KeyboardFocusChangedEventArgs(Keyboard.PrimaryDevice, 0, this, this);
            OnPreviewLostKeyboardFocus(e);
            OnLostKeyboardFocus(e);
        }

        public TypeConverter ValidationConverter
        {
            get { return (TypeConverter)GetValue(ValidationConverterProperty); }
            set { SetValue(ValidationConverterProperty, value); }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // For a space, the candidate is the current text with a space appended at the end,
                // wherever the caret is; a failed match swallows the key.
                e.Handled = !Regex.IsMatch(this.Text + " ", this.InputPattern);
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            e.Handled = true;

            // Resolve the text after the event has been processed 
            string t = this.Text.Remove(this.SelectionStart, this.SelectionLength);
            t = t.Insert(this.SelectionStart, e.Text);
            // Example with pattern ^\d*$: for text "12" with the "2" selected, typing "a" gives
            // the candidate "1a", which fails, so the input reaches base.OnTextInput already
            // marked handled.
            e.Handled = !Regex.IsMatch(t, this.InputPattern);
            base.OnTextInput(e);
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            _focusLostFromKeyboardEvent = true;
            base.OnPreviewLostKeyboardFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (!_focusLostFromKeyboardEvent)
            {
                return;
            }

            ValidateInput();
            _focusLostFromKeyboardEvent = false;
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Called when the value in the text has changed and this textbox loses focus.
        /// </summary>
        internal override void ValidateInput()
        {
            // Text equal to the last accepted value triggers nothing, so moving through the box
            // without editing shows no message.
            if (this.Text == this.OldText)
            {
                return;
            }

            if (this.ValidationCommand != null)
            {
                // The command receives the raw text; CanExecute decides whether it is accepted and
                // Execute applies it.
                if (this.ValidationCommand.CanExecute(this.Text))
                {
                    this.ValidationCommand.Execute(this.Text);
                }
                else
                {
                    // The rejected text is kept for the generic message before the box is
                    // restored.
                    string value = this.Text;
                    this.Text = this.OldText;
                    // A non-blank ValidationError replaces the generic message.
                    if (!string.IsNullOrWhiteSpace(this.ValidationError))
                    {
                        MessageBox.Show(this.ValidationError, Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyProductAttribute>()?.Product,
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    NotifyUserOfValueError(value);
                }
            }
            else
            {
                ValidateInputType();
            }
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Only text data is checked, with conversion allowed, and other formats pass through;
            // the pasted text is matched on its own, not the text it would produce once inserted.
            if (e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
            {
                string text = e.SourceDataObject.GetData(DataFormats.Text) as string;
                if (!Regex.IsMatch(text, this.InputPattern))
                {
                    e.CancelCommand();
                    e.Handled = true;
                }
            }
        }

        private void ValidateInputType()
        {
            try
            {
                // The converted result is discarded: only whether ConvertFrom throws matters, and
                // that exception's message is what the user sees.
                this.ValidationConverter.ConvertFrom(this.Text);
            }
            catch (Exception closeException)
            {
                this.SelectAll();
                MessageBox.Show(closeException.Message, Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyProductAttribute>()?.Product,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                this.Text = this.OldText;
            }
        }

        private void NotifyUserOfValueError(string value)
        {
            MessageBox.Show($"The value {value} is either invalid, incomplete, or out of range.", Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyProductAttribute>()?.Product,
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
