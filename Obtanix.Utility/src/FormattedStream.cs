using System;
using System.IO;
using System.Text;

namespace Obtanix.Utility
{
    /// <summary>
    /// A stream whose payload is preceded by a small header naming the kind of file and the
    /// version of its format. The header is 10 bytes: the magic "OXFS", the format type as a
    /// little-endian UInt16 and the format version as a little-endian Int32.
    /// Reading: the header is read and checked when the stream is opened, then reads, seeks,
    /// Position and Length address the payload only (position 0 is the first byte after the header).
    /// Writing: the header is written to the file at once; the payload goes to the given inner
    /// stream (for example a GZipStream over the same file).
    /// </summary>
    public class FormattedStream : Stream
    {
        public enum FormatTypes : ushort
        {
            Settings = 1,
            Sid = 2,
            SealedTool = 3,
            Compress = 4,
            BindingCacheFileFormat = 5,
            ObtanixParameterFileFormat = 6,
        }

        /// <summary>
        /// Format types named after the document they hold.
        /// </summary>
        public static class FileFormat
        {
            /// <summary>A SID specification project: gzip'd XML written with <see cref="FormatTypes.Compress"/>.</summary>
            public const FormatTypes SidSpec = FormatTypes.Compress;
        }

        public const int HeaderLength = 10;
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("OXFS");

        private readonly Stream _headerStream;
        private readonly Stream _payloadStream;
        private readonly long _payloadStart;
        private bool _closed;

        /// <summary>Opens a formatted stream for reading and reads its header.</summary>
        /// <exception cref="FormatException">The stream does not start with a formatted-stream header.</exception>
        public FormattedStream(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            _headerStream = stream;
            _payloadStream = stream;

            var header = new byte[HeaderLength];
            int read = 0;
            while (read < HeaderLength)
            {
                int n = stream.Read(header, read, HeaderLength - read);
                if (n <= 0) break;
                read += n;
            }
            if (read < HeaderLength)
                throw new FormatException("The stream is too short to hold a file header.");
            for (int i = 0; i < Magic.Length; i++)
            {
                if (header[i] != Magic[i])
                    throw new FormatException("The stream does not start with a file header.");
            }
            FormatType = (FormatTypes)(header[4] | (header[5] << 8));
            Version = header[6] | (header[7] << 8) | (header[8] << 16) | (header[9] << 24);
            _payloadStart = stream.CanSeek ? stream.Position : 0;
            CanWriteFlag = false;
        }

        /// <summary>Writes a header to the stream; the payload is then written to the same stream.</summary>
        public FormattedStream(Stream stream, FormatTypes formatType, int version)
            : this(stream, stream, formatType, version)
        {
        }

        /// <summary>
        /// Writes a header to <paramref name="fileStream"/>; the payload is written to
        /// <paramref name="payloadStream"/>, which normally writes on to the same file (a GZipStream).
        /// Closing this stream closes the payload stream and then the file stream.
        /// </summary>
        public FormattedStream(Stream fileStream, Stream payloadStream, FormatTypes formatType, int version)
        {
            if (fileStream == null) throw new ArgumentNullException(nameof(fileStream));
            _headerStream = fileStream;
            _payloadStream = payloadStream ?? fileStream;
            FormatType = formatType;
            Version = version;

            var header = new byte[HeaderLength];
            Array.Copy(Magic, header, Magic.Length);
            header[4] = (byte)((ushort)formatType & 0xFF);
            header[5] = (byte)((ushort)formatType >> 8);
            header[6] = (byte)version;
            header[7] = (byte)(version >> 8);
            header[8] = (byte)(version >> 16);
            header[9] = (byte)(version >> 24);
            fileStream.Write(header, 0, header.Length);
            fileStream.Flush();
            _payloadStart = fileStream.CanSeek ? fileStream.Position : 0;
            CanWriteFlag = true;
        }

        public FormatTypes FormatType { get; }

        public int Version { get; }

        private bool CanWriteFlag { get; }

        public override bool CanRead => !_closed && !CanWriteFlag && _payloadStream.CanRead;
        public override bool CanSeek => !_closed && _payloadStream.CanSeek && ReferenceEquals(_payloadStream, _headerStream);
        public override bool CanWrite => !_closed && CanWriteFlag && _payloadStream.CanWrite;

        public override long Length
        {
            get
            {
                if (CanSeek) return _payloadStream.Length - _payloadStart;
                return _payloadStream.Length;
            }
        }

        public override long Position
        {
            get
            {
                if (CanSeek) return _payloadStream.Position - _payloadStart;
                return _payloadStream.Position;
            }
            set
            {
                if (!CanSeek) throw new NotSupportedException("The stream does not support seeking.");
                _payloadStream.Position = value + _payloadStart;
            }
        }

        public override void Flush()
        {
            _payloadStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _payloadStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (!CanSeek) throw new NotSupportedException("The stream does not support seeking.");
            switch (origin)
            {
                case SeekOrigin.Begin:
                    return _payloadStream.Seek(offset + _payloadStart, SeekOrigin.Begin) - _payloadStart;
                default:
                    return _payloadStream.Seek(offset, origin) - _payloadStart;
            }
        }

        public override void SetLength(long value)
        {
            if (CanSeek)
                _payloadStream.SetLength(value + _payloadStart);
            else
                _payloadStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!CanWriteFlag) throw new NotSupportedException("The stream was opened for reading.");
            _payloadStream.Write(buffer, offset, count);
        }

        public override void Close()
        {
            if (!_closed)
            {
                _closed = true;
                _payloadStream.Close();
                if (!ReferenceEquals(_payloadStream, _headerStream))
                    _headerStream.Close();
            }
            base.Close();
        }
    }
}
