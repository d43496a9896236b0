using Obtanix.Utility;

namespace Obtanix.Servlink.Request.Programming
{
    /// <summary>Writes bytes of the application image from Address on.</summary>
    public class ProgramData : Request
    {
        /// <summary>Bytes of the request before its data: the directive, the address and the count.</summary>
        public const int HeaderByteCount = 7;

        public ProgramData(uint address, byte[] data, FinishedDelegate finished)
            : base(Directives.ProgramData, finished)
        {
            Address = address;
            Data = data;
        }

        public uint Address { get; }

        public byte[] Data { get; }

        protected override void WriteArguments(DataStream dataStream)
        {
            dataStream.WriteUInt32(Address);
            dataStream.WriteUInt16((ushort)Data.Length);
            dataStream.Write(Data);
        }
    }
}
