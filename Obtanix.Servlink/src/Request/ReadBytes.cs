using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>
    /// Reads up to DesiredCount bytes of a byte-block value from BeginIndex on. The reply also
    /// tells the block's data type and size; a request for 0 bytes returns only those.
    /// </summary>
    public class ReadBytes : Request
    {
        public enum DataTypes : byte
        {
            Binary = 0,
            GZippedXml = 1
        }

        public ReadBytes(uint handle, uint beginIndex, uint desiredCount, FinishedDelegate finished)
            : base(Directives.ReadBytes, finished)
        {
            Handle = handle;
            BeginIndex = beginIndex;
            DesiredCount = desiredCount;
            Bytes = new byte[0];
        }

        public uint Handle { get; }

        public uint BeginIndex { get; }

        public uint DesiredCount { get; }

        public DataTypes DataType { get; private set; }

        public uint BytesAvailable { get; private set; }

        public byte[] Bytes { get; private set; }

        protected override void WriteArguments(DataStream dataStream)
        {
            dataStream.WriteUInt32(Handle);
            dataStream.WriteUInt32(BeginIndex);
            dataStream.WriteUInt32(DesiredCount);
        }

        protected override void ReadReplyArguments(DataStream dataStream)
        {
            DataType = (DataTypes)dataStream.ReadUInt8();
            BytesAvailable = dataStream.ReadUInt32();
            Bytes = dataStream.ReadBytes(dataStream.ReadUInt16());
        }
    }
}
