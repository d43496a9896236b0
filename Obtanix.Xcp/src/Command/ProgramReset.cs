using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>PROGRAM_RESET (0xCF): ends programming and resets the slave, which then drops the session.</summary>
    internal sealed class ProgramReset : Command
    {
        public ProgramReset(XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
        }

        protected override byte Pid => 0xCF;
    }
}
