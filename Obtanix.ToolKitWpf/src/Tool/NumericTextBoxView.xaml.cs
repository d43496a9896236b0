using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Commands;

namespace Obtanix.ToolKitWpf.Tool
{
    ///-----------------------------------------------------------------------------------------
    /// <summary>Defines the <see cref="NumericTextBoxView" /></summary>
    ///-----------------------------------------------------------------------------------------
    public partial class NumericTextBoxView : TextBox
    {
        #region Defintions

        /// <summary>Identifies the <see cref="UserInteraction"/> dependency property</summary>
        public static readonly DependencyProperty UserInteractionProperty = DependencyProperty.Register(
            nameof(UserInteraction),
            typeof(IUserInteraction),
            typeof(NumericTextBoxView));

        #endregion

        #region Member variable(s)

        /// <summary>This is set when we get a preview lost focus raised on us through a children
        /// controls</summary>
        private bool _previewLostFocusRaised;

        #endregion

        ///-----------------------------------------------------------------------------------------
        /// <summary>Initializes a new instance of the <see cref="NumericTextBoxView"/> class.
        /// </summary>
        ///-----------------------------------------------------------------------------------------
        public NumericTextBoxView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Validate the input against the rules of the parameter.
        /// </summary>
        /// <returns>true if no errors or committed</returns>
        public bool ValidateInput(RoutedEventArgs e)
        {
            // Quit if there's an error
            if (Validation.GetHasError(this))
            {
                // Marking the event handled cancels the focus change or key action that triggered
                // validation.
                if (e != null)
                {
                    e.Handled = true;
                }

                return true;
            }

            // Verify we have our view model
            if (!(DataContext is ArrayGridViewModel viewModel) || viewModel.Status != ParameterStatus.Valid || !viewModel.IsEditingCell)
            {
                // No commit happens unless the parameter status is Valid.
                return true;
            }

            if (!viewModel.CanCommitValue(Text))
            {
                if (e != null)
                {
                    e.Handled = true;
                }

                if (UserInteraction != null)
                {
                    UserInteraction.InformUser("Error", viewModel.Error);
                }
                else
                {
                    MessageBox.Show(Window.GetWindow(this), viewModel.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Set focus back to the textbox after the user had dismissed the messsage box.
                this.Dispatcher.BeginInvoke(new Action(() => this.Focus()));
                return false;
            }
            else
            {
                viewModel.CommitValue(Text);
                this.SelectAll();
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the user interaction interface
        /// </summary>
        public IUserInteraction UserInteraction
        {
            get { return (IUserInteraction)GetValue(UserInteractionProperty); }
            set { SetValue(UserInteractionProperty, value); }
        }

        #region Event handling

        /// <summary>Handle the preview gotten keyboard focus event</summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">e keyboard focus changed event arguments</param>
        ///-----------------------------------------------------------------------------------------
        private void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Preselect all the text for easy entry
            this.SelectAll();
            _previewLostFocusRaised = false;
        }

        /// <summary>Handle the preview lost keyboard focus event</summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">e keyboard focus changed event arguments</param>
        ///-----------------------------------------------------------------------------------------
        private void OnPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _previewLostFocusRaised = true;
            // Validation during the preview lets ValidateInput cancel the focus change by marking
            // the event handled.
            ValidateInput(e);
        }

        /// <summary>Handle the preview key down events (we do the special one for spacebar to consume the event)</summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">e key event arguments</param>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // We need to 'swallow' the space bar character since it doesn't translate into text
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            // Because the edit boxes don't send key events to their parents we have to handle
            // the case where something wants the textbox to not handle a key sent to it.
            if (e.Key == Key.Prior || e.Key == Key.Next)
            {
                // Prior and Next are the Page Up and Page Down keys.
                RoutedCommand pageNavCommand = e.Key == Key.Prior
                    ? PageNavCommandsAdapter.PreviousPage
                    : PageNavCommandsAdapter.NextPage;

                // Get the routed command the parent wants to use for this key
                if (!pageNavCommand.CanExecute(null, this))
                {
                    return;
                }

                ValidateInput(e);

                // Perform the command if there were no errors while we validated
                if (!e.Handled)
                {
                    e.Handled = true;
                    pageNavCommand.Execute(null, this);
                }
            }
        }

        /// <summary>Handles the preview text input event</summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">e text input event arguments</param>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handled the keyboard gobal enter key through ValidateInput
            if (e.Text == "\r")
            {
                ValidateInput(e);
                return;
            }

            if (!(DataContext is ArrayGridViewModel numericTextBoxViewModel))
            {
                return;
            }

            // Builds the text as it would be after this input replaces the selection, for example
            // "12|3" with "4" typed gives "1243".
            string newValue = Text.Remove(SelectionStart, SelectionLength);
            newValue = newValue.Insert(SelectionStart, e.Text);

            if (!numericTextBoxViewModel.IsPartialValueValid(newValue, CultureInfo.CurrentCulture))
            {
                // Rejected partial values are swallowed so the character never reaches the text
                // box.
                e.Handled = true;
            }
        }

        /// <summary>Handle the lost focus events sent to a window</summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">the event arguments - note this isn't a keyboardfocus event this is normal event args</param>
        public void LostFocusToWinFormControl(object sender, System.EventArgs e)
        {
            if (_previewLostFocusRaised == false)
            {
                // A synthetic focus event is created so ValidateInput can still set Handled on it.
                var ea = new KeyboardFocusChangedEventArgs(null, 0, null, null);
                ea.RoutedEvent = UIElement.PreviewLostKeyboardFocusEvent;
                ValidateInput(ea);
            }
            else
            {
                _previewLostFocusRaised = false;
            }
        }
        #endregion
    }
}
