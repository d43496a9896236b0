/*
 * Holds the two CAN FD bit rates, for the arbitration and the data phase, and the device's XCP
 * command and response identifiers, and writes them into a network's CAN properties with CAN FD
 * turned on. The cast throws if the network's properties are not CAN network properties.
 */
using Obtanix.Can;
using Obtanix.DataAccess;

namespace Obtanix.Automation
{
    /// <summary>
    /// Sets a CAN FD network up for XCP with the device's command and response identifiers.
    /// </summary>
    internal class XcpCanFdConfig : INetworkConfiguration
    {
        private readonly ArbitrationBaudRateMode _arbitrationBaudRate;
        private readonly DataBaudRateMode _dataBaudRate;
        private readonly XcpProtocolProperties.DeviceIdentifier _deviceId;

        public XcpCanFdConfig(ArbitrationBaudRateMode arbitrationBaudRate, DataBaudRateMode dataBaudRate, CanIdentifier commandId, CanIdentifier responseId)
        {
            _arbitrationBaudRate = arbitrationBaudRate;
            _dataBaudRate = dataBaudRate;
            _deviceId = new XcpProtocolProperties.DeviceIdentifier(commandId, responseId);
        }

        public void ConfigureNetwork(INetwork network)
        {
            Can.CanNetwork.NetworkProperties properties = (Can.CanNetwork.NetworkProperties)network.Properties;
            // Only the two FD rates are set; CurrentBaudRate is left as it was. DataBaudRateMode
            // has no AutoDetection member, so the data rate is always a fixed one.
            properties.ArbitrationBaudRate = _arbitrationBaudRate;
            properties.DataBaudRate = _dataBaudRate;
            properties.IsCanFd = true;
            properties.CurrentProtocol = new XcpProtocolProperties(_deviceId);
        }
    }
}
