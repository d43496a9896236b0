/*
 * Sends PROGRAM_START and reads the settings that apply while programming. The properties keep
 * their defaults until a reply is read. After a reply, MaximumBlockSize is zero whenever
 * BlockTransferSupported is false.
 */
using System;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>PROGRAM_START (0xD2): enters programming; the reply gives the transfer settings that apply while programming.</summary>
    internal sealed class ProgramStart : Command
    {
        public ProgramStart(XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
        }

        protected override byte Pid => 0xD2;

        /// <summary>The slave may first prepare its memory.</summary>
        public override TimeSpan MaxResponseTime => TimeSpan.FromSeconds(10);

        protected override bool ReadReply(DataStream reply)
        {
            // Reserved byte, skipped.
            reply.ReadUInt8();
            var commModePgm = (CommModePgm)reply.ReadUInt8();
            // MAX_CTO_PGM, then MAX_BS_PGM, then MIN_ST_PGM, each one byte. For example,
            // MIN_ST_PGM 10 becomes 10,000 ticks, which is 1 ms.
            MaximumCommandTransferObjectSize = reply.ReadUInt8();
            MaximumBlockSize = reply.ReadUInt8();
            // MIN_ST_PGM is given in units of 100 microseconds.
            MinimumSeperationTime = TimeSpan.FromTicks(reply.ReadUInt8() * 1000L);
            BlockTransferSupported = commModePgm.HasFlag(CommModePgm.MasterBlockMode);
            if (!BlockTransferSupported)
            {
                // Whatever MAX_BS_PGM held is discarded here, so a block size is never reported
                // without master block mode.
                MaximumBlockSize = 0;
            }
            return true;
        }

        public bool BlockTransferSupported { get; private set; }

        public int MaximumBlockSize { get; private set; }

        public TimeSpan MinimumSeperationTime { get; private set; }

        public int MaximumCommandTransferObjectSize { get; private set; }
    }
}
