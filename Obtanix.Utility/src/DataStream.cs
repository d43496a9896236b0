using System;
using System.IO;
using System.Text;

namespace Obtanix.Utility
{
    /// <summary>
    /// Reads and writes device values (integers, floats, strings, raw bytes) in a chosen byte
    /// order on top of an encoded byte stream.
    /// </summary>
    public class DataStream
    {
        private readonly Stream _stream;

        public DataStream(Stream encodedStream, bool isLittleEndian)
        {
            _stream = encodedStream ?? throw new ArgumentNullException(nameof(encodedStream));
            IsLittleEndian = isLittleEndian;
        }

        /// <summary>True when the least significant byte comes first (Intel order), false for Motorola order.</summary>
        public bool IsLittleEndian { get; }

        /// <summary>The byte stream that holds the encoded values.</summary>
        public Stream EncodedStream => _stream;

        public long Position
        {
            get => _stream.Position;
            set => _stream.Position = value;
        }

        public long Length => _stream.Length;

        /// <summary>Number of bytes from the current position to the end.</summary>
        public long BytesRemaining => _stream.Length - _stream.Position;

        #region Reading

        public byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(bytes, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException("Attempted to read " + count + " bytes with only " + read + " available.");
                read += n;
            }
            return bytes;
        }

        private byte[] ReadOrdered(int count)
        {
            var bytes = ReadBytes(count);
            if (IsLittleEndian != BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public byte ReadUInt8() => ReadBytes(1)[0];

        public byte ReadByte() => ReadUInt8();

        public sbyte ReadInt8() => unchecked((sbyte)ReadUInt8());

        public ushort ReadUInt16() => BitConverter.ToUInt16(ReadOrdered(2), 0);

        public short ReadInt16() => BitConverter.ToInt16(ReadOrdered(2), 0);

        public uint ReadUInt32() => BitConverter.ToUInt32(ReadOrdered(4), 0);

        public int ReadInt32() => BitConverter.ToInt32(ReadOrdered(4), 0);

        public ulong ReadUInt64() => BitConverter.ToUInt64(ReadOrdered(8), 0);

        public long ReadInt64() => BitConverter.ToInt64(ReadOrdered(8), 0);

        public float ReadSingle() => BitConverter.ToSingle(ReadOrdered(4), 0);

        public double ReadDouble() => BitConverter.ToDouble(ReadOrdered(8), 0);

        /// <summary>Reads an unsigned integer of 1 to 8 bytes in the stream's byte order.</summary>
        public ulong ReadUnsigned(int byteCount)
        {
            var bytes = ReadBytes(byteCount);
            ulong value = 0;
            for (int i = 0; i < byteCount; i++)
            {
                int index = IsLittleEndian ? byteCount - 1 - i : i;
                value = (value << 8) | bytes[index];
            }
            return value;
        }

        /// <summary>Reads a two's complement integer of 1 to 8 bytes in the stream's byte order.</summary>
        public long ReadSigned(int byteCount)
        {
            ulong value = ReadUnsigned(byteCount);
            int bits = byteCount * 8;
            if (bits < 64 && (value & (1UL << (bits - 1))) != 0)
                value |= ulong.MaxValue << bits;
            return unchecked((long)value);
        }

        /// <summary>Reads a null-terminated ASCII string, stopping at the terminator or the end of the stream.</summary>
        public string ReadString()
        {
            return ReadString(Encoding.ASCII);
        }

        /// <summary>Reads a string that ends at a zero byte or at the end of the stream.</summary>
        public string ReadString(Encoding encoding)
        {
            var bytes = new MemoryStream();
            int b;
            while ((b = _stream.ReadByte()) > 0)
                bytes.WriteByte((byte)b);
            return encoding.GetString(bytes.ToArray());
        }

        /// <summary>Reads a string held in a field of <paramref name="byteCount"/> bytes; the text ends at the first zero byte.</summary>
        public string ReadString(int byteCount, Encoding encoding)
        {
            var bytes = ReadBytes(byteCount);
            int length = Array.IndexOf(bytes, (byte)0);
            if (length < 0) length = bytes.Length;
            return encoding.GetString(bytes, 0, length);
        }

        #endregion

        #region Writing

        public void Write(byte[] bytes)
        {
            _stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(byte[] bytes, int offset, int count)
        {
            _stream.Write(bytes, offset, count);
        }

        private void WriteOrdered(byte[] bytes)
        {
            if (IsLittleEndian != BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            _stream.Write(bytes, 0, bytes.Length);
        }

        public void WriteUInt8(byte value) => _stream.WriteByte(value);

        public void WriteByte(byte value) => _stream.WriteByte(value);

        public void WriteInt8(sbyte value) => _stream.WriteByte(unchecked((byte)value));

        public void WriteUInt16(ushort value) => WriteOrdered(BitConverter.GetBytes(value));

        public void WriteInt16(short value) => WriteOrdered(BitConverter.GetBytes(value));

        public void WriteUInt32(uint value) => WriteOrdered(BitConverter.GetBytes(value));

        public void WriteInt32(int value) => WriteOrdered(BitConverter.GetBytes(value));

        public void WriteUInt64(ulong value) => WriteOrdered(BitConverter.GetBytes(value));

        public void WriteInt64(long value) => WriteOrdered(BitConverter.GetBytes(value));

        public void WriteSingle(float value) => WriteOrdered(BitConverter.GetBytes(value));

        public void WriteDouble(double value) => WriteOrdered(BitConverter.GetBytes(value));

        /// <summary>Writes the low <paramref name="byteCount"/> bytes of an integer in the stream's byte order.</summary>
        public void WriteUnsigned(ulong value, int byteCount)
        {
            var bytes = new byte[byteCount];
            for (int i = 0; i < byteCount; i++)
            {
                int index = IsLittleEndian ? i : byteCount - 1 - i;
                bytes[index] = (byte)(value >> (8 * i));
            }
            _stream.Write(bytes, 0, byteCount);
        }

        public void WriteSigned(long value, int byteCount) => WriteUnsigned(unchecked((ulong)value), byteCount);

        /// <summary>Writes the text followed by a zero byte.</summary>
        public void WriteString(string value)
        {
            WriteString(value, Encoding.ASCII);
        }

        /// <summary>Writes the text followed by a zero byte.</summary>
        public void WriteString(string value, Encoding encoding)
        {
            Write(encoding.GetBytes(value ?? string.Empty));
            _stream.WriteByte(0);
        }

        /// <summary>Writes the text into a field of exactly <paramref name="byteCount"/> bytes, padded with zeros.</summary>
        /// <exception cref="ArgumentException">The encoded text does not fit in the field.</exception>
        public void WriteString(string value, int byteCount, Encoding encoding)
        {
            var bytes = encoding.GetBytes(value ?? string.Empty);
            if (bytes.Length > byteCount)
                throw new ArgumentException("The text needs " + bytes.Length + " bytes, the field holds " + byteCount + ".");
            Write(bytes);
            for (int i = bytes.Length; i < byteCount; i++)
                _stream.WriteByte(0);
        }

        #endregion

        /// <summary>
        /// Moves the bytes from the current position to the end into <paramref name="destination"/>
        /// (at its current position); this stream is left at its end.
        /// </summary>
        public void MoveBytesTo(DataStream destination)
        {
            var buffer = new byte[4096];
            int n;
            while ((n = _stream.Read(buffer, 0, buffer.Length)) > 0)
                destination._stream.Write(buffer, 0, n);
        }

        /// <summary>Moves up to <paramref name="count"/> bytes from the current position into <paramref name="destination"/>.</summary>
        public int MoveBytesTo(DataStream destination, int count)
        {
            var buffer = new byte[Math.Min(count, 4096)];
            int moved = 0;
            while (moved < count)
            {
                int n = _stream.Read(buffer, 0, Math.Min(buffer.Length, count - moved));
                if (n <= 0) break;
                destination._stream.Write(buffer, 0, n);
                moved += n;
            }
            return moved;
        }

        /// <summary>Moves up to <paramref name="count"/> bytes from the current position into a byte stream.</summary>
        public int MoveBytesTo(Stream destination, int count) => MoveBytesTo(new DataStream(destination, IsLittleEndian), count);
    }
}
