// Stand-in for BKSystem.IO.BitStream (outside code, not served by any registry): only the members that
// Obtanix.Encryption/src/Encoding.cs calls. Bits are held most significant bit first within each byte;
// Length and Position count bits.
using System;
using System.IO;

namespace BKSystem.IO
{
    public class BitStream
    {
        private const int BitsPerByte = 8;

        private byte[] _buffer;
        private long _length;
        private long _position;

        /// <summary>
        /// Holds all the bytes of the stream, from its current position to its end; the position is
        /// left at the end, so written bits follow the data.
        /// </summary>
        public BitStream(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            _buffer = copy.ToArray();
            _length = _buffer.Length * (long)BitsPerByte;
            _position = _length;
        }

        /// <summary>
        /// An empty stream with room for the given number of bits.
        /// </summary>
        public BitStream(long capacity)
        {
            _buffer = new byte[(capacity + BitsPerByte - 1) / BitsPerByte];
        }

        /// <summary>
        /// The number of bits in the stream.
        /// </summary>
        public long Length
        {
            get { return _length; }
        }

        /// <summary>
        /// The current bit position.
        /// </summary>
        public long Position
        {
            get { return _position; }
            set
            {
                if (value < 0 || value > _length)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                _position = value;
            }
        }

        public void Write(bool bit)
        {
            WriteBit(bit);
        }

        /// <summary>
        /// Writes count bits of value, from bit (bitIndex + count - 1) down to bitIndex.
        /// </summary>
        public void Write(byte value, int bitIndex, int count)
        {
            CheckRange(bitIndex, count);
            for (int i = bitIndex + count - 1; i >= bitIndex; i--)
            {
                WriteBit(((value >> i) & 1) != 0);
            }
        }

        /// <summary>
        /// Reads count bits into bits (bitIndex + count - 1) down to bitIndex of value, the first bit
        /// read being the most significant; the other bits of value are 0.
        /// </summary>
        public void Read(out byte value, int bitIndex, int count)
        {
            CheckRange(bitIndex, count);
            int result = 0;
            for (int i = bitIndex + count - 1; i >= bitIndex; i--)
            {
                if (_position >= _length)
                {
                    throw new EndOfStreamException();
                }
                if ((_buffer[_position / BitsPerByte] & (0x80 >> (int)(_position % BitsPerByte))) != 0)
                {
                    result |= 1 << i;
                }
                _position++;
            }
            value = (byte)result;
        }

        /// <summary>
        /// The bits of the stream as bytes; a last partial byte is filled with 0 bits.
        /// </summary>
        public byte[] ToByteArray()
        {
            var result = new byte[(_length + BitsPerByte - 1) / BitsPerByte];
            Array.Copy(_buffer, result, result.Length);
            return result;
        }

        private void WriteBit(bool bit)
        {
            long byteIndex = _position / BitsPerByte;
            if (byteIndex >= _buffer.Length)
            {
                Array.Resize(ref _buffer, Math.Max(_buffer.Length * 2, (int)byteIndex + 1));
            }

            int mask = 0x80 >> (int)(_position % BitsPerByte);
            if (bit)
            {
                _buffer[byteIndex] |= (byte)mask;
            }
            else
            {
                _buffer[byteIndex] &= (byte)~mask;
            }

            _position++;
            if (_position > _length)
            {
                _length = _position;
            }
        }

        private static void CheckRange(int bitIndex, int count)
        {
            if (bitIndex < 0 || count < 0 || bitIndex + count > BitsPerByte)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
        }
    }
}
