/*
 * Code-behind for a panel with hyperlinks and a site code text box: links are handed to
 * Process.Start, and the site code box selects all its text when it gains keyboard focus or mouse
 * capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
    public partial class LicenseAuthorizationPanelView
    {

        public LicenseAuthorizationPanelView()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the request handled stops it from routing further.
            e.Handled = true;
        }

        private void _siteCodeTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            FocusManager.SetIsFocusScope(this, true);
            _siteCodeTextBox.SelectAll();
        }

        private void _siteCodeTextBox_GotMouseCapture(object sender, MouseEventArgs e)
        {
            FocusManager.SetIsFocusScope(this, true);
            _siteCodeTextBox.SelectAll();
        }
    }
}
