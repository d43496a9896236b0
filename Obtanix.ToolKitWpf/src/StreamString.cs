/*
 * Frames strings on a stream as a two-byte big-endian byte count followed by that many bytes of
 * UTF-16 little-endian text, so both ends of a pipe can read whole messages.
 */
using System;
using System.IO;
using System.Text;

namespace Obtanix.ToolKitWpf
{
    // Defines a data protocol for reading and writing strings on our stream
    public class StreamString
    {
        #region Fields

        private Stream ioStream;
        private UnicodeEncoding streamEncoding;

        #endregion

        #region Constructors and Destructor

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            this.streamEncoding = new UnicodeEncoding();
        }

        #endregion

        #region Methods

        public string ReadString()
        {
            var len = 0;

            // Example: prefix bytes 0x00 and 0x06 give a length of 6, the three characters of a
            // short message such as "Die".
            len = ioStream.ReadByte() * 256;
            len += ioStream.ReadByte();
            var inBuffer = new byte[len];
            var read = 0;
            while (read < len)
            {
                var n = ioStream.Read(inBuffer, read, len - read);
                // A zero-byte read means the stream ended, so the loop stops and the unread tail
                // of the buffer stays zero-filled.
                if (n == 0)
                {
                    break;
                }
                read += n;
            }

            return this.streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString)
        {
            var outBuffer = this.streamEncoding.GetBytes(outString);
            var len = outBuffer.Length;
            if (len > UInt16.MaxValue)
            {
                len = UInt16.MaxValue;
            }
            // Example: 300 bytes are sent as prefix bytes 1 and 44, since 1 * 256 + 44 = 300.
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();

            return outBuffer.Length + 2;
        }

        #endregion
    }
}
