/*
 * Holds the file's 16-byte header, which is two 64-bit offsets at positions 0 and 8: the block
 * index location and the parameter info location. One constructor reads both values from an
 * existing file. The other writes both as zero for a new file. Each setter writes the new value to
 * disk and flushes at once, so the file always matches the cached value.
 */
using System.IO;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    internal class Header
    {
        private const long BlockIndexLocationLocation = 0;
        private const long ParameterInfoLocationLocation = 8;

        public const long Size = 8 + 8;

        private readonly BinaryWriter _writer;
        private long _blockIndexLocation;
        private long _parameterInfoLocation;

        public Header(BinaryWriter writer, BinaryReader reader)
        {
            _writer = writer;
            reader.BaseStream.Position = 0;
            _blockIndexLocation = reader.ReadInt64();
            _parameterInfoLocation = reader.ReadInt64();
        }

        public Header(BinaryWriter writer)
        {
            _writer = writer;
            _writer.BaseStream.Position = 0;
            _writer.Write((long)0);
            _writer.Write((long)0);
            _writer.Flush();
        }

        public long BlockIndexLocation
        {
            set
            {
                _blockIndexLocation = value;
                // Setting a value moves the writer's stream position to the header, so callers
                // must reposition the stream before writing anything else.
                _writer.BaseStream.Position = BlockIndexLocationLocation;
                _writer.Write(_blockIndexLocation);
                _writer.Flush();
            }
            get
            {
                return _blockIndexLocation;
            }
        }

        public long ParameterInfoLocation
        {
            set
            {
                _parameterInfoLocation = value;
                _writer.BaseStream.Position = ParameterInfoLocationLocation;
                _writer.Write(_parameterInfoLocation);
                _writer.Flush();
            }
            get
            {
                return _parameterInfoLocation;
            }
        }
    }
}
