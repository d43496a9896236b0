using System;

namespace Obtanix.Can
{
    /// <summary>
    /// An open channel on a CAN adapter. Frames pass the receive filter set with
    /// ReceiveFilterAllow (all frames while no filter is set) and are raised on the adapter's
    /// receive thread. Sending does not raise MessageReceived on the same channel.
    /// </summary>
    public interface ICanChannel : IDisposable
    {
        string Identifier { get; }

        /// <summary>8 on a classic CAN channel, up to 64 on a CAN FD channel.</summary>
        int MaxCanPacketDataByteCount { get; }

        bool IsFD { get; }

        event CanMessageReceived MessageReceived;

        /// <summary>Raised when the adapter can no longer send or receive (bus off, unplugged).</summary>
        event Action<string> UnrecoverableError;

        void Send(CanIdentifier identifier, byte[] data);

        /// <summary>
        /// Also admits frames whose identifier matches idPattern in the bits set in mask, with the
        /// given identifier size. For example (0x700, 0xF80, false) admits 0x700 to 0x77F.
        /// </summary>
        void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended);

        /// <summary>Drops received frames not yet raised.</summary>
        void Clear();
    }
}
