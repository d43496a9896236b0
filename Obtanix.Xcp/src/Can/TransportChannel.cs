using System;
using System.Threading;
using Obtanix.Can;
using static Obtanix.Can.XcpProtocolProperties;
using Obtanix.DataAccess;

namespace Obtanix.Xcp.Can
{
    /// <summary>
    /// Forwards CAN frames whose identifier matches the device's response identifier, and sends
    /// outgoing packets on the command identifier after padding them to a length the bus accepts.
    /// </summary>
    internal sealed class TransportChannel : ITransportChannel
    {
        private readonly DeviceIdentifier _deviceIdentifer;
        private readonly ICanChannel _canChannel;
        private readonly SynchronizationContext _synchronizingObject;

        /// <summary>
        /// The event notified when a new transport message has been received.
        /// </summary>
        public event TransportMessageReceived MessageReceived;

        public TransportChannel(ICanChannel channel, DeviceIdentifier deviceIdentifier,
            SynchronizationContext synchronizationContext)
        {
            _canChannel = channel;
            // Subscribes here, so frames reach this channel from construction on; Dispose must run
            // to detach the handler from the shared CAN channel.
            _canChannel.MessageReceived += CanMessageReceived;
            _deviceIdentifer = deviceIdentifier;
            _synchronizingObject = synchronizationContext;
        }

        /// <summary>
        /// Release all the resources used by this <see cref="TransportChannel"/>.
        /// </summary>
        public void Dispose()
        {
            _canChannel.MessageReceived -= CanMessageReceived;
        }

        /// <summary>
        /// Send a data packet.
        /// </summary>
        /// <param name="data">Data need to send.</param>
        public void Send(byte[] data)
        {
            // Packets longer than the channel maximum are rejected, not split; the check runs
            // before any padding is worked out.
            if (data.Length > _canChannel.MaxCanPacketDataByteCount) 
            {
                throw new Exception(string.Format("Incorrect Can Packet data length. " +
                    "Maximum data length accepted by channel is {0}, while actual data " +
                    "length is {1}.", _canChannel.MaxCanPacketDataByteCount, data.Length)); 
            }
           
            //Get the proper transmission length which can be supported by CAN module.
            int paddingLen = _canChannel.MaxCanPacketDataByteCount;
            if(data.Length <= 8){
                paddingLen = data.Length;
            }
            else if(data.Length <=12){
                paddingLen = 12;
            }
            else if(data.Length <=16){
                paddingLen = 16;
            }
            else if(data.Length <=20){
                paddingLen = 20;
            }
            else if(data.Length <=24){
                paddingLen = 24;
            }
            else if(data.Length <=32){
                paddingLen = 32;
            }
            else if(data.Length <=48){
                // Lengths above 48 keep the channel maximum set above, so 50 bytes on a channel
                // allowing 64 are sent as 64.
                paddingLen = 48;
            }
            // The new array is zero-filled, so padding bytes are always zero, and the caller's
            // array is never changed.
            byte[] paddedData = new byte[paddingLen];
            System.Buffer.BlockCopy(data, 0, paddedData, 0, data.Length);
            
            _canChannel.Send(_deviceIdentifer.CommandId, paddedData);
        }

        /// <summary>
        /// Queries the identifier for this Transport Channel.
        /// </summary>
        /// <value>A string containing the identifier.</value>
        public string Identifer
        {
            get
            {
                return _deviceIdentifer.CommandId.ToString();
            }
        }

        /// <summary>
        /// Queries the Synchronization Context for this transport channel. 
        /// </summary>
        /// <value>
        /// The synchronization context.
        /// </value>
        public SynchronizationContext SynchronizationContext
        {
            get { return _synchronizingObject; }
        }

        /// <summary>
        /// Clears this transport channel.
        /// </summary>
        public void Clear()
        {
            _canChannel.Clear();
        }

        private void CanMessageReceived(ICanChannel channel, ReceivedFrameInfo canFrameInfo)
        {
            // Frames with any other identifier, including this device's own command identifier,
            // are dropped.
            if (_deviceIdentifer.ResponseId.Equals(canFrameInfo.Identifier)) 
            {
                // Raises the event on the given synchronization context rather than on the CAN
                // receive thread; Post queues the call, so the handler runs after this method
                // returns.
                _synchronizingObject.Post(state => IndicateMessageReceived(canFrameInfo.Data), null);
            }
        }

        private void IndicateMessageReceived(byte[] messageData)
        {
            // With no subscriber the received data is discarded.
            if (MessageReceived != null) 
            { MessageReceived(this, messageData); }
        }
    }
}
