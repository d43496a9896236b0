using Obtanix.Can;
using System;
using static Obtanix.Can.XcpProtocolProperties;
using Obtanix.DataAccess;

namespace Obtanix.Xcp.Can
{
    /// <summary>
    /// A class for creating a CAN transport channel.
    /// </summary>
    internal class TransportChannelBuilder : ITransportChannelBuilder
    {
        private readonly ICanChannel _channel;
        private readonly DeviceIdentifier _deviceId;

        public TransportChannelBuilder(ICanChannel channel, DeviceIdentifier deviceId)
        {
            _channel = channel;
            _deviceId = deviceId;
        }

        /// <summary>
        /// A method want to create transport channel.
        /// </summary>
        /// <param name="finished">
        /// A method need to call after create trasport channel.
        /// </param>
        public void CreateChannel(Action<ITransportChannel> finished)
        {
            // Takes the synchronization context from the shared provider, so messages are raised
            // there.
            finished(new TransportChannel(_channel, _deviceId, SynchronizationContextProvider.Singleton.Context));
        }

        /// <summary>
        /// Function to allow termination of the creation request if it has not completed
        /// </summary>
        public void Abort()
        {
        }

        /// <summary>
        /// Property to query identifier of Transport Channel builder
        /// </summary>
        public string Identifer
        {
            // Matches the Identifer of the channels this builder creates.
            get { return _deviceId.CommandId.ToString();  }
        }
    }
}
