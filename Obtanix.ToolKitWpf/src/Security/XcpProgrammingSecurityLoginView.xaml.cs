/*
 * Password login view that keeps the password box focused with its text selected, so typing
 * replaces the old entry. Focus is requested on load, on each change of visual parent, and
 * whenever FocusPasswordBox becomes true; the browse button hands the library choice to the view
 * model in DataContext and does nothing if the context is another type.
 */
#region using

using System.Windows;
using Obtanix.ToolKit.Security;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.Settings;

#endregion

namespace Obtanix.ToolKitWpf.Security
{
    public partial class XcpProgrammingSecurityLoginView : UserControl
    {
        public XcpProgrammingSecurityLoginView()
        {
            InitializeComponent();

            Loaded += XcpProgrammingSecurityLoginView_Loaded;
        }

        #region Public Interface

        /// <summary>
        /// Exposes to derived classes the ability to control the focus state of the PasswordTextBox. This is a dependency property
        /// so that bindings can be done to the control instance from which this user control is derived.
        /// </summary>
        public static DependencyProperty FocusPasswordBoxProperty = DependencyProperty.Register("FocusPasswordBox",
                                                                            typeof(bool),
                                                                            typeof(XcpProgrammingSecurityLoginView),
                                                                            new PropertyMetadata(FocusPasswordBoxChanged));

        public bool FocusPasswordBox
        {
            get
            {
                return (bool)GetValue(FocusPasswordBoxProperty);
            }
            set
            {
                SetValue(FocusPasswordBoxProperty, value);
            }
        }

        #endregion
        #region DependencyProperty ValueChanged Helper Methods

        /// <summary>
        /// Runs only when the value changes, so setting true while it is already true does nothing;
        /// reset it to false first to refocus. Setting false leaves focus where it is.
        /// </summary>
        private static void FocusPasswordBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var xcpProgrammingSecurityLogin = (XcpProgrammingSecurityLoginView)d;
            if (xcpProgrammingSecurityLogin.FocusPasswordBox == true)
            {
                xcpProgrammingSecurityLogin.PasswordTextBox.Focus();
                xcpProgrammingSecurityLogin.PasswordTextBox.SelectAll();
            }
        }

        #endregion
        #region Event Override Handlers

        /// <summary>
        /// Re-requests focus whenever the view is moved to, or removed from, a visual parent.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            PasswordTextBox.Focus();
        }

        #endregion
        #region Events Handlers

        /// <summary>
        /// Selecting on every focus gain, whether by click, tab or code, lets a fresh entry
        /// overwrite the previous password.
        /// </summary>
        private void PasswordTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            PasswordTextBox.SelectAll();
        }

        /// <summary>The user picks the seed-and-key library of the device.</summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as XcpProgrammingSecurityLoginViewModel)?.BrowseForSecurityDll();
        }

        /// <summary>
        /// Focus is requested once more after the view has loaded.
        /// </summary>
        private void XcpProgrammingSecurityLoginView_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordTextBox.Focus();
        }

        #endregion
    }
}
