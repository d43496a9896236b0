using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Obtanix.Can;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKitWpf.Commands;
using Obtanix.ToolKit.Communications;

namespace Obtanix.ToolKitWpf.Connection
{    /// <summary>
    /// Interaction logic for XcpPropertiesView.xaml: the device of the XCP protocol (its data
    /// context, XcpProtocolProperties), given by the CAN identifiers it takes commands on and
    /// answers on; the network connects with it once both are entered.
    /// </summary>
    public partial class XcpPropertiesView : UserControl
    {
        /// <summary>
        /// Loads the XAML, which embeds the shared device grid beside the command and response id
        /// boxes.
        /// </summary>
        public XcpPropertiesView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => ShowDeviceId();
            _commandIdTextBox.ValidationCommand = new RelayCommand(text => SetDeviceId(), text => TryParseId((string)text, out _));
            _responseIdTextBox.ValidationCommand = new RelayCommand(text => SetDeviceId(), text => TryParseId((string)text, out _));
        }

        private XcpProtocolProperties Properties => DataContext as XcpProtocolProperties;

        private void ShowDeviceId()
        {
            var deviceId = Properties?.DeviceId;
            _commandIdTextBox.Text = deviceId?.CommandId?.ToString() ?? string.Empty;
            _responseIdTextBox.Text = deviceId?.ResponseId?.ToString() ?? string.Empty;
            _multiDeviceNetworkDataGrid.DeviceViewModels = deviceId == null ? null : new[] { deviceId };
        }

        private void SetDeviceId()
        {
            if (Properties != null && TryParseId(_commandIdTextBox.Text, out var commandId) && TryParseId(_responseIdTextBox.Text, out var responseId))
            {
                Properties.DeviceId = new XcpProtocolProperties.DeviceIdentifier(commandId, responseId);
                _multiDeviceNetworkDataGrid.DeviceViewModels = new[] { Properties.DeviceId };
            }
        }

        /// <summary>
        /// An identifier in hexadecimal, as CanIdentifier writes it: three digits for a standard
        /// one (up to 7FF), more for an extended one (up to 1FFFFFFF).
        /// </summary>
        private static bool TryParseId(string text, out CanIdentifier id)
        {
            id = null;
            text = text?.Trim() ?? string.Empty;
            if (!uint.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value) || value > 0x1FFFFFFF)
            {
                return false;
            }
            id = new CanIdentifier(text.Length > 3 || value > 0x7FF, value);
            return true;
        }
    }
}
