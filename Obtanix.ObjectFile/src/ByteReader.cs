/*
 * Reads values one after another from a byte array, starting at Position, and each read moves
 * Position past what it took. The byte order of multi-byte fields is fixed at construction. A read
 * past the end throws InvalidDataException instead of returning part of a value.
 */
using System.IO;
using System.Text;

namespace Obtanix.ObjectFile
{
    /// <summary>
    /// Reads little- or big-endian fields, LEB128 numbers and C strings from a byte array.
    /// </summary>
    internal sealed class ByteReader
    {
        private readonly byte[] _data;
        private readonly bool _littleEndian;

        public ByteReader(byte[] data, bool littleEndian, long position = 0)
        {
            _data = data;
            _littleEndian = littleEndian;
            Position = position;
        }

        public long Position { get; set; }

        public int Length => _data.Length;

        public byte U8()
        {
            if (Position >= _data.Length)
            {
                throw new InvalidDataException("Read past the end of the data.");
            }
            return _data[Position++];
        }

        /// <summary>
        /// An unsigned field of 1 to 8 bytes.
        /// </summary>
        public ulong Unsigned(int size)
        {
            if (Position + size > _data.Length)
            {
                throw new InvalidDataException("Read past the end of the data.");
            }
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                // Example: bytes 0x12 0x34 give 0x3412 in little-endian order and 0x1234 in
                // big-endian order.
                value |= (ulong)_data[Position + i] << (8 * (_littleEndian ? i : size - 1 - i));
            }
            Position += size;
            return value;
        }

        public ushort U16() => (ushort)Unsigned(2);

        public uint U32() => (uint)Unsigned(4);

        public ulong ULeb128()
        {
            // Example: bytes 0xE5 0x8E 0x26 give 0x65 + (0x0E << 7) + (0x26 << 14) = 101 + 1792 +
            // 622592 = 624485.
            ulong value = 0;
            int shift = 0;
            byte b;
            do
            {
                b = U8();
                // Bits past 64 are dropped. C# masks a ulong shift count to 6 bits, so without
                // this check later bytes would wrap into the low bits.
                if (shift < 64)
                {
                    value |= (ulong)(b & 0x7f) << shift;
                }
                shift += 7;
            }
            while ((b & 0x80) != 0);
            return value;
        }

        public long SLeb128()
        {
            long value = 0;
            int shift = 0;
            byte b;
            do
            {
                b = U8();
                if (shift < 64)
                {
                    value |= (long)(b & 0x7f) << shift;
                }
                shift += 7;
            }
            while ((b & 0x80) != 0);
            // Bit 6 of the last byte is the sign. For the single byte 0x7F, shift is 7 and the
            // value becomes 0x7F | (-1L << 7) = -1.
            if (shift < 64 && (b & 0x40) != 0)
            {
                value |= -1L << shift;
            }
            return value;
        }

        public byte[] Bytes(long count)
        {
            if (count < 0 || Position + count > _data.Length)
            {
                throw new InvalidDataException("Read past the end of the data.");
            }
            byte[] bytes = new byte[count];
            System.Array.Copy(_data, Position, bytes, 0, count);
            Position += count;
            return bytes;
        }

        public string CString()
        {
            long start = Position;
            // The loop also consumes the terminator, which the decoded length leaves out. A
            // missing terminator throws at the end of the data.
            while (U8() != 0)
            {
            }
            return Encoding.UTF8.GetString(_data, (int)start, (int)(Position - start - 1));
        }

        /// <summary>
        /// The zero-terminated string at an offset of a string section.
        /// </summary>
        public static string StringAt(byte[] section, long offset)
        {
            // Returns null for a null section or an offset outside it.
            return section == null || offset < 0 || offset >= section.Length
                ? null
                : new ByteReader(section, true, offset).CString();
        }
    }
}
