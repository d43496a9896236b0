/*
 * Holds a classic CAN bit rate and the device's XCP command and response identifiers, and writes
 * them into a network's CAN properties with CAN FD turned off. The cast throws if the network's
 * properties are not CAN network properties.
 */
using Obtanix.Can;
using Obtanix.DataAccess;

namespace Obtanix.Automation
{
    /// <summary>
    /// Sets a classic CAN network up for XCP with the device's command and response identifiers.
    /// </summary>
    internal class XcpCanConfig : INetworkConfiguration
    {
        private readonly BaudRateMode _baudRate;
        private readonly XcpProtocolProperties.DeviceIdentifier _deviceId;

        public XcpCanConfig(BaudRateMode baudRate, CanIdentifier commandId, CanIdentifier responseId)
        {
            _baudRate = baudRate;
            _deviceId = new XcpProtocolProperties.DeviceIdentifier(commandId, responseId);
        }

        public void ConfigureNetwork(INetwork network)
        {
            Can.CanNetwork.NetworkProperties properties = (Can.CanNetwork.NetworkProperties)network.Properties;
            properties.CurrentBaudRate = _baudRate;
            // Cleared so a network set up for CAN FD before runs classic CAN with this rate.
            properties.IsCanFd = false;
            properties.CurrentProtocol = new XcpProtocolProperties(_deviceId);
        }
    }
}
