/*
 * Password-only login view that focuses its password box when given a visual parent and whenever
 * the FocusPasswordBox flag changes to true. It selects the whole password each time the box takes
 * keyboard focus, so new typing replaces it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKit.Security;

namespace Obtanix.ToolKitWpf.Security
{
    /// <summary>
    /// Interaction logic for PasswordSecurityLoginView.xaml
    /// </summary>
    public partial class PasswordSecurityLoginView : UserControl
    {
        public PasswordSecurityLoginView()
        {
            InitializeComponent();
        }

        public static DependencyProperty FocusPasswordBoxProperty =
            DependencyProperty.Register("FocusPasswordBox", typeof(bool), typeof(PasswordSecurityLoginView),
            new PropertyMetadata(FocusPasswordBoxChanged));

        public bool FocusPasswordBox
        {
            get { return (bool)GetValue(FocusPasswordBoxProperty); }
            set { SetValue(FocusPasswordBoxProperty, value); }
        }

        /// <summary>
        /// Called by WPF only on a real change of FocusPasswordBox, so setting it to true twice in
        /// a row refocuses just once, and false has no effect.
        /// </summary>
        private static void FocusPasswordBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordSecurityLoginView loginView = (PasswordSecurityLoginView)d;
            if (loginView.FocusPasswordBox == true)
            {
                loginView.PasswordTextBox.Focus();
                loginView.PasswordTextBox.SelectAll();
            }
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
             
            // Focus is requested on removal from a parent as well, because this override runs on
            // both attach and detach.
            PasswordTextBox.Focus();
        }

        private void PasswordTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            PasswordTextBox.SelectAll();
        }
    }
}
