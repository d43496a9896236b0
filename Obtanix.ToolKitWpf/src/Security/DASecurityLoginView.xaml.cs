/*
 * Login view that asks only for a password and pushes keyboard focus to its password box from
 * three places: on being given a visual parent, on the Loaded event wired in the constructor, and
 * when FocusPasswordBox becomes true. Each time the box gets keyboard focus, its text is selected
 * in full.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKit.Security;

namespace Obtanix.ToolKitWpf.Security
{
    /// <summary>
    /// Interaction logic for DASecurityLoginView.xaml
    /// </summary>
    public partial class DASecurityLoginView : UserControl
    {
        public DASecurityLoginView()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(DASecurityLoginView_Loaded);
        }

        public static DependencyProperty FocusPasswordBoxProperty =
            DependencyProperty.Register("FocusPasswordBox", typeof(bool), typeof(DASecurityLoginView),
            new PropertyMetadata(FocusPasswordBoxChanged));

        public bool FocusPasswordBox
        {
            get { return (bool)GetValue(FocusPasswordBoxProperty); }
            set { SetValue(FocusPasswordBoxProperty, value); }
        }

        /// <summary>
        /// Fires only on an actual change of value. True moves focus and selects the password,
        /// while false leaves focus where it is.
        /// </summary>
        private static void FocusPasswordBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DASecurityLoginView loginView = (DASecurityLoginView)d;
            if (loginView.FocusPasswordBox == true)
            {
                loginView.PasswordTextBox.Focus();
                loginView.PasswordTextBox.SelectAll();
            }
        }

        private void PasswordTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            PasswordTextBox.SelectAll();
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            PasswordTextBox.Focus();
        }

        /// <summary>
        /// Repeats the focus request once loaded, in case the earlier parent-change call came
        /// before the box could take focus.
        /// </summary>
        private void DASecurityLoginView_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordTextBox.Focus();
        }
    }
}
