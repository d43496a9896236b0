/*
 * Sends SYNCH with no arguments. The ERR_CMD_SYNCH error is accepted by CanHandleError as this
 * command's answer, and IsSynchronizing sets SYNCH apart from ordinary commands.
 */
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>SYNCH (0xFC): resynchronizes after a time out; the slave answers with ERR_CMD_SYNCH.</summary>
    internal sealed class Synch : Command
    {
        public Synch(XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
        }

        protected override byte Pid => 0xFC;

        public override bool CanHandleError(ErrorCode errorCode, DataStream errorInformation)
        {
            // Any other error code returns false.
            return errorCode == ErrorCode.ErrCmdSynch;
        }

        public override bool IsSynchronizing => true;
    }
}
