/*
 * Login view for entering an authorization code, restricted to digits. The code box gets keyboard
 * focus on being given a visual parent, again on Loaded (wired in the constructor), and when
 * FocusPasswordBox changes to true; here that property targets the code box. Each time the box
 * takes keyboard focus its text is selected, and text input is filtered keystroke by keystroke.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Obtanix.ToolKit.Security;

namespace Obtanix.ToolKitWpf.Security
{
    /// <summary>
    /// Interaction logic for SeedKeySecurityLoginView.xaml
    /// </summary>
    public partial class SeedKeySecurityLoginView : UserControl
    {
        public SeedKeySecurityLoginView()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SeedKeySecurityLoginView_Loaded);
        }

        public static DependencyProperty FocusPasswordBoxProperty =
            DependencyProperty.Register("FocusPasswordBox", typeof(bool), typeof(SeedKeySecurityLoginView),
            new PropertyMetadata(FocusPasswordBoxChanged));

        public bool FocusPasswordBox
        {
            get { return (bool)GetValue(FocusPasswordBoxProperty); }
            set { SetValue(FocusPasswordBoxProperty, value); }
        }

        private static void FocusPasswordBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SeedKeySecurityLoginView loginView = (SeedKeySecurityLoginView)d;
            if (loginView.FocusPasswordBox == true)
            {
                loginView.AuthorizationCodeTextBox.Focus();
                loginView.AuthorizationCodeTextBox.SelectAll();
            }
        }

        private void AuthorizationCodeTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AuthorizationCodeTextBox.SelectAll();
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            AuthorizationCodeTextBox.Focus();
        }

        private void AuthorizationCodeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The anchored pattern accepts exactly one digit character per input event. For
            // example, "7" passes, while "a" or a two-character "12" sets Handled and is dropped.
            // In .NET, \d also matches non-ASCII Unicode digits.
            Regex regex = new Regex(@"^\d$"); //regex that matches allowed text
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void SeedKeySecurityLoginView_Loaded(object sender, RoutedEventArgs e)
        {
            AuthorizationCodeTextBox.Focus();
        }
    }
}
