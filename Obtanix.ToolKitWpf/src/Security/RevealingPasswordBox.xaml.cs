using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System;

namespace Obtanix.ToolKitWpf.Security
{
    /// <summary>
    /// Interaction logic for RevealingPasswordBox.xaml
    /// </summary>
    public partial class RevealingPasswordBox : UserControl
    {
        /// <summary>
        /// The password dependency property. 
        /// </summary>
        public static DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(RevealingPasswordBox), new PropertyMetadata(""));

        /// <summary>
        /// The password that the password box reveals. 
        /// </summary>
        public string Password
        {
            get
            {
                return (string)GetValue(PasswordProperty);
            }
            set
            {
                SetValue(PasswordProperty, value);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RevealingPasswordBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects everything in the text box. 
        /// </summary>
        public void SelectAll()
        {
            _passwordBox.SelectAll();
        }

        /// <summary>
        /// Sets focus on the textbox. 
        /// </summary>
        public new void Focus()
        {
            _passwordBox.Focus();
        }

        /// <summary>
        /// Reveals the password by replacing the password box with a textbox. 
        /// </summary>
        private void RevealPassword()
        {
            _passwordBox.Visibility = Visibility.Hidden;
            _passwordRevealTextBox.CaretIndex = _passwordBox.Password.Length;
        }

        /// <summary>
        /// Hides the password by replacing it with a password box. 
        /// </summary>
        private void HidePassword()
        {
            _passwordBox.Visibility = Visibility.Visible;
            this.Dispatcher.BeginInvoke((Action)(() => 
                { SetSelection(_passwordBox, _passwordRevealTextBox.SelectionStart, _passwordRevealTextBox.SelectionLength); }));
            _passwordBox.Focus();
        }

        /// <summary>
        /// Indicates if a mouse button is pressed.
        /// </summary>
        private bool IsMouseDown(MouseEventArgs e)
        {
            return e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed;
        }

        /// <summary>
        /// Sets the selection in a password box. 
        /// </summary>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }

        /// <summary>
        /// Event handler for password icon mouse enter. 
        /// </summary>
        private void PwRevealImage_MouseEnter(object sender, MouseEventArgs e)
        {
            if (IsMouseDown(e))
            {
                RevealPassword();
                _passwordRevealTextBox.Focus();
            }
        }

        /// <summary>
        /// Event handler for password icon mouse leave. 
        /// </summary>
        private void PwRevealImage_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsMouseDown(e))
            {
                HidePassword();
            }
        }

        /// <summary>
        /// Event handler for password icon mouse button down. 
        /// </summary>
        private void PwRevealImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RevealPassword();
            this.Dispatcher.BeginInvoke((Action)(() => { _passwordRevealTextBox.Focus(); }));
        }

        /// <summary>
        /// Event handler for password icon mouse button up. 
        /// </summary>
        private void PwRevealImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            HidePassword();
        }

        /// <summary>
        /// Event handler to disable cut and copy on the password reveal text box. 
        /// </summary>
        private void HandleCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Copy)
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }


    }
}
