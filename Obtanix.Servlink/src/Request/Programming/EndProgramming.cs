using Obtanix.Utility;

namespace Obtanix.Servlink.Request.Programming
{
    /// <summary>
    /// Ends programming with the count and the sum of the bytes written, for the device to check
    /// against what it received; the device then restarts into the application it holds.
    /// </summary>
    public class EndProgramming : Request
    {
        public EndProgramming(uint byteCount, uint checksum, FinishedDelegate finished)
            : base(Directives.EndProgramming, finished)
        {
            ByteCount = byteCount;
            Checksum = checksum;
        }

        public uint ByteCount { get; }

        public uint Checksum { get; }

        protected override void WriteArguments(DataStream dataStream)
        {
            dataStream.WriteUInt32(ByteCount);
            dataStream.WriteUInt32(Checksum);
        }
    }
}
