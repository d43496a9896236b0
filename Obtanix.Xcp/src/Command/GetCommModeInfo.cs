/*
 * Sends GET_COMM_MODE_INFO with the PID alone and reads the fixed reply layout into three
 * properties, which ConnectOperation asks for only when the CONNECT reply sets the optional flag.
 */
using System;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>GET_COMM_MODE_INFO (0xFB): the optional modes, the block size and the separation time.</summary>
    internal sealed class GetCommModeInfo : Command
    {
        public GetCommModeInfo(XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
        }

        protected override byte Pid => 0xFB;

        protected override bool ReadReply(DataStream reply)
        {
            // This reserved byte is read only to advance to COMM_MODE_OPTIONAL.
            reply.ReadUInt8();
            CommModeOptional = (CommModeOptional)reply.ReadUInt8();
            reply.ReadUInt8();
            // One tick is 100 ns, so MIN_ST 5 becomes 5000 ticks, 0.5 ms.
            MaximumBlockSize = reply.ReadUInt8();
            // MIN_ST is given in units of 100 microseconds.
            MinimumSeperationTime = TimeSpan.FromTicks(reply.ReadUInt8() * 1000L);
            return true;
        }

        public CommModeOptional CommModeOptional { get; private set; }

        public int MaximumBlockSize { get; private set; }

        public TimeSpan MinimumSeperationTime { get; private set; }
    }
}
