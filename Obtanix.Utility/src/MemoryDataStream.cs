using System.IO;

namespace Obtanix.Utility
{
    /// <summary>
    /// A <see cref="DataStream"/> held in memory.
    /// </summary>
    public class MemoryDataStream : DataStream
    {
        private readonly MemoryStream _memory;

        /// <param name="isLittleEndian">Byte order of the values.</param>
        public MemoryDataStream(bool isLittleEndian)
            : this(new MemoryStream(), isLittleEndian)
        {
        }

        /// <param name="isLittleEndian">Byte order of the values.</param>
        /// <param name="isWritable">Kept for the callers that state their intent; the stream grows as it is written either way.</param>
        public MemoryDataStream(bool isLittleEndian, bool isWritable)
            : this(new MemoryStream(), isLittleEndian)
        {
        }

        /// <summary>A stream over received bytes, positioned at the first byte.</summary>
        public MemoryDataStream(byte[] data, bool isLittleEndian)
            : this(CopyOf(data), isLittleEndian)
        {
        }

        private MemoryDataStream(MemoryStream memory, bool isLittleEndian)
            : base(memory, isLittleEndian)
        {
            _memory = memory;
        }

        private static MemoryStream CopyOf(byte[] data)
        {
            var memory = new MemoryStream();
            if (data != null)
                memory.Write(data, 0, data.Length);
            memory.Position = 0;
            return memory;
        }

        /// <summary>All the bytes written so far, whatever the position.</summary>
        public byte[] EncodedData => _memory.ToArray();
    }
}
