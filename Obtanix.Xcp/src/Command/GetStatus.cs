/*
 * Sends GET_STATUS with no arguments and reads the first two reply bytes as flag sets. Bytes after
 * them are left unread.
 */
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>GET_STATUS (0xFD): the session state and which resources are protected.</summary>
    internal sealed class GetStatus : Command
    {
        public GetStatus(XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
        }

        protected override byte Pid => 0xFD;

        protected override bool ReadReply(DataStream reply)
        {
            // The session status byte comes first and the protection byte second; the cast keeps
            // bits that have no named flag.
            CurrentSessionStatus = (CurrentSessionStatus)reply.ReadUInt8();
            CurrentResourceProtection = (CurrentResourceProtection)reply.ReadUInt8();
            return true;
        }

        public CurrentSessionStatus CurrentSessionStatus { get; private set; }

        public CurrentResourceProtection CurrentResourceProtection { get; private set; }
    }
}
