using System;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// CONNECT (0xFF): starts a session with the slave. The reply tells the available resources,
    /// the byte order and the transfer object sizes.
    /// </summary>
    internal sealed class Connect : Command
    {
        public Connect(XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
        }

        protected override byte Pid => 0xFF;

        protected override void WriteRequestArguments(DataStream request)
        {
            request.WriteUInt8(0);            // normal mode
        }

        protected override bool ReadReply(DataStream reply)
        {
            Reply = reply.ReadBytes((int)reply.BytesRemaining);
            Resource = (Resource)Reply[0];
            CommModeBasic = (CommModeBasic)Reply[1];
            MaximumCommandTransferObjectSize = Reply[2];
            // The WORD is in the slave's byte order, which this same reply names.
            MaximumDataTransferObjectSize = IsLittleEndian ? Reply[3] | (Reply[4] << 8) : (Reply[3] << 8) | Reply[4];
            return true;
        }

        /// <summary>The reply arguments as received.</summary>
        public byte[] Reply { get; private set; }

        public Resource Resource { get; private set; }

        public CommModeBasic CommModeBasic { get; private set; }

        public bool IsLittleEndian => !CommModeBasic.HasFlag(CommModeBasic.ByteOrder);

        public int MaximumCommandTransferObjectSize { get; private set; }

        public int MaximumDataTransferObjectSize { get; private set; }
    }
}
