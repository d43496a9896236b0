/*
 * Turns each packet from a transport channel into one listener call, chosen by its first byte. It
 * subscribes in the constructor and unsubscribes in Dispose, after which packets are ignored.
 * Responses get the stream positioned after the PID. For error, event and service request packets
 * the second byte is also read as a code before the stream is handed on. Empty packets, PIDs below
 * 0xFC and one-byte non-response packets are reported as diagnostic events instead.
 */
using System;
using Obtanix.Utility;

namespace Obtanix.Xcp
{
    /// <summary>
    /// Reads the packets a transport channel receives and hands each to the listener by its PID:
    /// positive response (0xFF), error (0xFE), event (0xFD) or service request (0xFC). Without a
    /// listener a packet is dropped.
    /// </summary>
    internal sealed class Reader : IDisposable
    {
        private const byte ResponsePid = 0xFF;
        private const byte ErrorPid = 0xFE;
        private const byte EventPid = 0xFD;
        private const byte ServiceRequestPid = 0xFC;

        private readonly ITransportChannel _transportChannel;

        /// <param name="isLittleEndian">Byte order of the values in the slave's packets.</param>
        public Reader(IReaderListener listener, ITransportChannel transportChannel, bool isLittleEndian)
        {
            Listener = listener;
            _transportChannel = transportChannel;
            IsLittleEndian = isLittleEndian;
            _transportChannel.MessageReceived += MessageReceived;
        }

        public IReaderListener Listener { get; set; }

        public bool IsLittleEndian { get; }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            Listener = null;
            _transportChannel.MessageReceived -= MessageReceived;
        }

        private void MessageReceived(ITransportChannel transportChannel, byte[] messageData)
        {
            // Read once so that the listener checked for null is the same one that gets called,
            // even if Listener is cleared meanwhile.
            IReaderListener listener = Listener;
            if (IsDisposed || listener == null)
            {
                return;
            }
            if (messageData.Length == 0)
            {
                listener.DiagnosticEventOccurred("Empty XCP packet received.");
                return;
            }

            // Values after the PID are read in the byte order given at construction.
            var packet = new MemoryDataStream(messageData, IsLittleEndian);
            byte pid = packet.ReadUInt8();
            if (pid == ResponsePid)
            {
                listener.AcceptResponsePacket(transportChannel, packet);
                return;
            }
            // The response PID is handled above, so only 0xFC to 0xFE pass this check. Each of
            // them needs a code byte: a one-byte 0xFE packet, for example, is reported rather than
            // read past its end.
            if (pid < ServiceRequestPid || messageData.Length < 2)
            {
                listener.DiagnosticEventOccurred(string.Format("Unexpected XCP packet with PID 0x{0:X2} received.", pid));
                return;
            }

            byte code = packet.ReadUInt8();
            switch (pid)
            {
                case ErrorPid:
                    listener.AcceptErrorPacket((ErrorCode)code, packet);
                    break;
                case EventPid:
                    listener.AcceptEventPacket((EventCode)code, packet);
                    break;
                // Only 0xFC can reach this case, as the checks above leave no other PID.
                default:
                    listener.AcceptServiceRequestPacket(code, packet);
                    break;
            }
        }
    }
}
