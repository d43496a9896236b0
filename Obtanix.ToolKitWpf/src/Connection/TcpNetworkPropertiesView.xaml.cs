/*
 * Shows a NetworkProperties data context and writes the user's edits back into it. A new data
 * context refills the protocol list and the device grid. Picking a protocol stores it and
 * redisplays that protocol's devices. The grid's selection is the list of devices to connect with.
 * The add button appends a typed-in address to both the used list and the connected list. The
 * _showing flag is raised whenever this code itself changes the combo box or the grid selection,
 * so the selection handlers don't copy those programmatic changes back into the properties.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obtanix.Tcp;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Interaction logic for TcpNetworkPropertiesView.xaml: the properties of a TCP/IP network
    /// (its data context, Obtanix.Tcp.NetworkProperties): the protocol, the devices used on it
    /// (those selected are the ones the network connects with) and the address of a new one.
    /// </summary>
    public partial class TcpNetworkPropertiesView
    {
        private bool _showing;

        public TcpNetworkPropertiesView()
        {
            InitializeComponent();
            // Any newly assigned NetworkProperties is shown at once. A data context of any other
            // type leaves the controls as they were.
            DataContextChanged += (sender, e) => ShowProperties();
            // Extended mode lets the user select several devices at once, because the selection is
            // the whole set of devices to connect with.
            multiDeviceNetworkDataGrid._devicesDataGrid.SelectionMode = DataGridSelectionMode.Extended;
            multiDeviceNetworkDataGrid._devicesDataGrid.SelectionChanged += DevicesSelectionChanged;
        }

        private NetworkProperties Properties => DataContext as NetworkProperties;

        private void ShowProperties()
        {
            var properties = Properties;
            if (properties == null)
            {
                return;
            }
            _showing = true;
            _protocolComboBox.ItemsSource = properties.Protocols;
            _protocolComboBox.SelectedItem = properties.SelectedProtocol;
            ShowDevices();
            // The scanning status, the scanned-device grid and its add button are visible only
            // when the properties allow scanning for devices.
            var scanning = properties.CanScanForDevices ? Visibility.Visible : Visibility.Collapsed;
            _scanningStatusDisplay.Visibility = scanning;
            _scannedDevicesDataGrid.Visibility = scanning;
            _addScannedDevice.Visibility = scanning;
            _showing = false;
        }

        /// <summary>The devices used on the network for the selected protocol; those it connects with are selected.</summary>
        private void ShowDevices()
        {
            // Every caller has already checked that Properties is not null.
            var properties = Properties;
            var grid = multiDeviceNetworkDataGrid._devicesDataGrid;
            multiDeviceNetworkDataGrid.DeviceViewModels = properties.LastUsedDeviceIdsForSelectedProtocol;
            // Forces a layout pass after the grid's items are replaced, before the selection is
            // rebuilt from those items.
            grid.UpdateLayout();
            // Clearing the selection raises SelectionChanged. Because every caller sets _showing
            // first, DevicesSelectionChanged ignores that event. Without the flag, it would
            // overwrite the connected list with an empty array before the loop below reads it.
            grid.SelectedItems.Clear();
            foreach (var deviceId in properties.LastConnectedDeviceIdsForSelectedProtocol ?? new NetworkProperties.DeviceIdentifier[0])
            {
                grid.SelectedItems.Add(deviceId);
            }
            // Resets the port box to the protocol's default port, formatted with the invariant
            // culture, or leaves it empty when there is no default. The box is editable only for a
            // protocol whose port is configurable.
            var defaultPort = properties.SelectedProtocol?.DefaultPort;
            _portTextBox.Text = defaultPort?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            _portTextBox.IsEnabled = properties.SelectedProtocol != null && properties.SelectedProtocol.IsPortConfigurable;
        }

        private void ProtocolComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the event when the selection is not a protocol factory, such as null.
            if (_showing || Properties == null || !(_protocolComboBox.SelectedItem is ITcpApplicationProtocolFactory protocol))
            {
                return;
            }
            Properties.SelectedProtocol = protocol;
            _showing = true;
            ShowDevices();
            _showing = false;
        }

        private void DevicesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_showing || Properties == null)
            {
                return;
            }
            // Stores the user's selection as the devices to connect with for the selected
            // protocol. OfType skips any selected item that is not a device identifier.
            Properties.LastConnectedDeviceIdsForSelectedProtocol = multiDeviceNetworkDataGrid._devicesDataGrid.SelectedItems.OfType<NetworkProperties.DeviceIdentifier>().ToArray();
        }

        /// <summary>Adds the device at the address (and port) entered to the devices, selected to connect with.</summary>
        private void AddDevice_Click(object sender, RoutedEventArgs e)
        {
            var properties = Properties;
            var protocol = properties?.SelectedProtocol;
            var host = _newDeviceTextBox.Text.Trim();
            if (protocol == null || host.Length == 0)
            {
                ShowStatus("Enter the address of the device.");
                return;
            }
            // A port that can't be parsed or is out of range is an error, unless the protocol has
            // a fixed default port, which is then used instead. For example, if the port is not
            // configurable and the default is 4000, an empty box gives port 4000.
            if (!int.TryParse(_portTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int port) || port <= 0 || port > 65535)
            {
                if (protocol.DefaultPort == null || protocol.IsPortConfigurable)
                {
                    ShowStatus("Enter a port from 1 to 65535.");
                    return;
                }
                port = protocol.DefaultPort.Value;
            }
            var deviceId = protocol.CreateDeviceIdentifier(host, port);
            // A missing list counts as empty. The device is appended only when Contains finds no
            // equal identifier, so adding the same address and port twice still leaves just one
            // entry.
            var used = properties.LastUsedDeviceIdsForSelectedProtocol ?? new NetworkProperties.DeviceIdentifier[0];
            if (!used.Contains(deviceId))
            {
                properties.LastUsedDeviceIdsForSelectedProtocol = used.Concat(new[] { deviceId }).ToArray();
            }
            var connected = properties.LastConnectedDeviceIdsForSelectedProtocol ?? new NetworkProperties.DeviceIdentifier[0];
            if (!connected.Contains(deviceId))
            {
                properties.LastConnectedDeviceIdsForSelectedProtocol = connected.Concat(new[] { deviceId }).ToArray();
            }
            _newDeviceTextBox.Clear();
            ShowStatus(string.Empty);
            // The new device is already in the connected list, so redisplaying with _showing set
            // selects it without copying the selection back.
            _showing = true;
            ShowDevices();
            _showing = false;
        }

        private void ShowStatus(string text)
        {
            // Every message here is shown as an error, and empty text hides the display.
            _statusDisplay.StatusDisplayType = StatusDisplay.StatusType.Error;
            _statusDisplay.StatusText = text;
            _statusDisplay.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
