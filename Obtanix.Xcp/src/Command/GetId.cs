using System.Text;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// GET_ID (0xFA): asks for an identification. The slave either returns it in the reply or
    /// sets the memory transfer address to it, to be read with UPLOAD.
    /// </summary>
    internal sealed class GetId : Command
    {
        public enum GetIdRequestIdType : byte
        {
            AsciiText = 0,
            Asammc2Filename = 1,
            Asammc2FilenameWithPathAndExtension = 2,
            Asammc2Url = 3,
            Asammc2Upload = 4,
        }

        private readonly GetIdRequestIdType _requestIdType;

        public GetId(GetIdRequestIdType requestIdType, XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
            _requestIdType = requestIdType;
        }

        protected override byte Pid => 0xFA;

        protected override void WriteRequestArguments(DataStream request)
        {
            request.WriteUInt8((byte)_requestIdType);
        }

        protected override bool ReadReply(DataStream reply)
        {
            byte mode = reply.ReadUInt8();
            reply.ReadUInt16();
            Length = reply.ReadUInt32();
            // Mode bit 0 set: the identification follows in this reply.
            Identification = (mode & 0x01) != 0
                ? Encoding.ASCII.GetString(ReadRemainingBytes(reply, (int)Length))
                : null;
            return true;
        }

        public uint Length { get; private set; }

        /// <summary>The identification when the reply holds it, otherwise null.</summary>
        public string Identification { get; private set; }
    }
}
