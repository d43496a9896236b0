/*
 * Lets the user edit the CANopen protocol timeout as a whole number of milliseconds in a
 * validating text box. The data context supplies the protocol properties object, and the box only
 * commits a value that parses and that the properties accept as in range.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Obtanix.Can;
using Obtanix.ToolKitWpf.Commands;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Interaction logic for CanOpenPropertiesView.xaml: the timeout of the CANopen protocol (its
    /// data context, CanOpenProtocolProperties) in milliseconds; one out of range is refused.
    /// </summary>
    public partial class CanOpenPropertiesView : UserControl
    {
        public CanOpenPropertiesView()
        {
            InitializeComponent();
            // Refills the box whenever the data context changes. The timeout is cut to whole
            // milliseconds, so 1500.7 ms shows as 1500, and any context that is not
            // CanOpenProtocolProperties leaves the box empty.
            DataContextChanged += (sender, e) =>
                _timeoutTxtBox.Text = Properties == null ? string.Empty : ((int)Properties.Timeout.TotalMilliseconds).ToString(CultureInfo.InvariantCulture);
            // The commit action reads .Value without a check, so it depends on the can-execute
            // test having passed first: the context is present, the text parses, and the
            // properties accept the value as in range.
            _timeoutTxtBox.ValidationCommand = new RelayCommand(text => Properties.Timeout = ParseTimeout((string)text).Value,
                text => Properties != null && ParseTimeout((string)text) is TimeSpan timeout && Properties.IsTimeOutWithinRange(timeout));
        }

        private CanOpenProtocolProperties Properties => DataContext as CanOpenProtocolProperties;

        private static TimeSpan? ParseTimeout(string text)
        {
            // NumberStyles.None accepts digits only, with no sign, spaces or separators, so "-5"
            // or " 20" give null; numbers above int.MaxValue also fail to parse.
            return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int milliseconds) ? TimeSpan.FromMilliseconds(milliseconds) : (TimeSpan?)null;
        }
    }
}
