using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>SET_MTA (0xF6): sets the memory transfer address for the uploads and downloads that follow.</summary>
    internal sealed class SetMta : Command
    {
        private readonly uint _address;

        public SetMta(uint address, XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
            _address = address;
        }

        protected override byte Pid => 0xF6;

        protected override void WriteRequestArguments(DataStream request)
        {
            request.WriteUInt16(0);
            WriteAddress(request, _address);
        }
    }
}
