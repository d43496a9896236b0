using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>UNLOCK (0xF7): one part of the key; the count is the key length still to send, this part's included.</summary>
    internal sealed class Unlock : Command
    {
        private readonly byte[] _subKey;
        private readonly int _remainingLength;

        public Unlock(byte[] subKey, int remainingLength, XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
            _subKey = subKey;
            _remainingLength = remainingLength;
        }

        protected override byte Pid => 0xF7;

        protected override void WriteRequestArguments(DataStream request)
        {
            request.WriteUInt8((byte)_remainingLength);
            request.Write(_subKey);
        }

        protected override bool ReadReply(DataStream reply)
        {
            CurrentResourceProtection = (CurrentResourceProtection)reply.ReadUInt8();
            return true;
        }

        /// <summary>The resources still protected after this part.</summary>
        public CurrentResourceProtection CurrentResourceProtection { get; private set; }
    }
}
