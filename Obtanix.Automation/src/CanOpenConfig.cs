/*
 * Holds a baud rate and a protocol timeout and writes them into a CAN network's properties when
 * ConfigureNetwork is called; validation happens once, in the constructor.
 */
using System;
using Obtanix.Can;
using Obtanix.DataAccess;

namespace Obtanix.Automation
{
    internal class CanOpenConfig : INetworkConfiguration
    {
        private BaudRateMode _baudRate;
        private TimeSpan _timeout;

        public CanOpenConfig(BaudRateMode baudRate, float timeoutSeconds)
        {
            // Rejects integers cast to BaudRateMode that match no declared member, so only a named
            // rate is ever stored.
            if (!Enum.IsDefined(typeof(BaudRateMode), baudRate))
            {
                throw new Exception("Baud rate is invalid");
            }
            _baudRate = baudRate;
            _timeout = TimeSpan.FromSeconds(timeoutSeconds);
        }

        public void ConfigureNetwork(DataAccess.INetwork network)
        {
            Can.CanNetwork.NetworkProperties properties = (Can.CanNetwork.NetworkProperties)network.Properties;
            properties.CurrentBaudRate = _baudRate;
            properties.CurrentProtocol = new CanOpenProtocolProperties(_timeout);
        }
    }
}
