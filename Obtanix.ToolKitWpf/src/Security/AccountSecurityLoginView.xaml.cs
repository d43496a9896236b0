/*
 * Login view with username and password boxes that steers keyboard focus. It focuses the username
 * box when placed in a visual parent, and moves focus to the password box when the bound
 * FocusPasswordBox flag turns true. Whichever box gets keyboard focus has its whole text selected,
 * so typing replaces it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKit.Security;

namespace Obtanix.ToolKitWpf.Security
{
    /// <summary>
    /// Interaction logic for AccountSecurityLoginView.xaml
    /// </summary>
    public partial class AccountSecurityLoginView : UserControl
    {
        public AccountSecurityLoginView()
        {
            InitializeComponent();
        }

        public static DependencyProperty FocusPasswordBoxProperty =
            DependencyProperty.Register("FocusPasswordBox", typeof(bool), typeof(AccountSecurityLoginView),
            new PropertyMetadata(FocusPasswordBoxChanged));

        public bool FocusPasswordBox
        {
            get { return (bool)GetValue(FocusPasswordBoxProperty); }
            set { SetValue(FocusPasswordBoxProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when the value actually changes, so a binding must set false and
        /// then true again to refocus. A change to false does nothing.
        /// </summary>
        private static void FocusPasswordBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AccountSecurityLoginView loginView = (AccountSecurityLoginView)d;
            if (loginView.FocusPasswordBox == true)
            {
                loginView.PasswordTextBox.Focus();
                loginView.PasswordTextBox.SelectAll();
            }
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            UsernameTextBox.Focus();
        }

        private void UsernameTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Marks the view as its own focus scope before selecting the username text.
            FocusManager.SetIsFocusScope(this, true);
            UsernameTextBox.SelectAll();
        }

        private void PasswordTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            PasswordTextBox.SelectAll();
        }
    }
}
