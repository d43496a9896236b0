using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// GET_SEED (0xF8): the seed for unlocking a resource. Mode 0 asks for the first part, mode 1
    /// for the rest of a seed longer than one reply. A seed length of zero means the resource is
    /// not protected.
    /// </summary>
    internal sealed class GetSeed : Command
    {
        private readonly bool _isContinuation;
        private readonly Resource _resource;

        public GetSeed(bool isContinuation, Resource resource, XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
            _isContinuation = isContinuation;
            _resource = resource;
        }

        protected override byte Pid => 0xF8;

        protected override void WriteRequestArguments(DataStream request)
        {
            request.WriteUInt8((byte)(_isContinuation ? 1 : 0));
            request.WriteUInt8((byte)_resource);
        }

        protected override bool ReadReply(DataStream reply)
        {
            RemainingLength = reply.ReadUInt8();
            SeedPart = ReadRemainingBytes(reply, RemainingLength);
            return true;
        }

        /// <summary>Seed bytes not yet received, this reply's included.</summary>
        public int RemainingLength { get; private set; }

        public byte[] SeedPart { get; private set; }
    }
}
