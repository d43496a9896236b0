using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>SHORT_UPLOAD (0xF4): reads a few bytes from an address given in the request.</summary>
    internal sealed class ShortUpload : Upload
    {
        private readonly uint _address;

        public ShortUpload(uint numberOfElements, uint address, XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(numberOfElements, applicationProtocolConfiguration)
        {
            _address = address;
        }

        /// <summary>The reply is one packet: the PID and the bytes.</summary>
        public static bool SupportsDataSize(int byteCount, int replyByteCountLimit)
        {
            return byteCount <= replyByteCountLimit - 1;
        }

        protected override byte Pid => 0xF4;

        protected override void WriteRequestArguments(DataStream request)
        {
            base.WriteRequestArguments(request);
            request.WriteUInt8(0);
            WriteAddress(request, _address);
        }
    }
}
