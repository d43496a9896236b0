using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// UPLOAD (0xF5): reads up to 255 bytes from the memory transfer address, which then moves
    /// past them. In slave block mode the bytes arrive in several replies.
    /// </summary>
    internal class Upload : Command
    {
        private MemoryDataStream _data;

        public Upload(uint numberOfElements, XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
            NumberOfElements = numberOfElements;
        }

        public uint NumberOfElements { get; }

        /// <summary>The bytes read so far, positioned at the first.</summary>
        public DataStream Data
        {
            get
            {
                _data.Position = 0;
                return _data;
            }
        }

        protected override byte Pid => 0xF5;

        protected override void WriteRequestArguments(DataStream request)
        {
            _data = null;
            request.WriteUInt8((byte)NumberOfElements);
        }

        protected override bool ReadReply(DataStream reply)
        {
            if (_data == null)
            {
                _data = new MemoryDataStream(reply.IsLittleEndian, true);
            }
            // A padded frame (CAN) may hold more bytes than are still expected.
            reply.MoveBytesTo(_data, (int)(NumberOfElements - _data.Length));
            return _data.Length >= NumberOfElements;
        }
    }
}
