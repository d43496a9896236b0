using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Obtanix.VxService.Tcp
{
    /// <summary>
    /// Reads lines of text (ended by LF; a CR before it is dropped) from a stream on a thread of
    /// its own and hands each to its listener on that thread. A stream that ends or fails stops
    /// the reading; the connection notices a lost device by its commands timing out. Once
    /// disposed, the reader hands on nothing more; it does not close the stream, which belongs to
    /// its owner.
    /// </summary>
    public sealed class Reader : IDisposable
    {
        private readonly Stream _input;
        private readonly IReaderListener _listener;
        private readonly byte[] _buffer = new byte[4096];
        private int _start;
        private int _end;
        private volatile bool _isDisposed;

        public Reader(Stream input, IReaderListener listener)
        {
            _input = input;
            _listener = listener;
            new Thread(Run) { IsBackground = true, Name = "VxService reader" }.Start();
        }

        /// <summary>True while more received text waits behind the line being handed on.</summary>
        public bool IsDataAvailable
        {
            get
            {
                var networkStream = _input as NetworkStream;
                return _start < _end || (networkStream != null && networkStream.DataAvailable);
            }
        }

        public void Dispose()
        {
            _isDisposed = true;
        }

        private void Run()
        {
            var line = new MemoryStream();
            try
            {
                while (!_isDisposed)
                {
                    _start = 0;
                    _end = _input.Read(_buffer, 0, _buffer.Length);
                    if (_end <= 0)
                    {
                        return;
                    }
                    while (_start < _end && !_isDisposed)
                    {
                        int lineEnd = Array.IndexOf(_buffer, (byte)'\n', _start, _end - _start);
                        int stop = lineEnd < 0 ? _end : lineEnd;
                        line.Write(_buffer, _start, stop - _start);
                        _start = lineEnd < 0 ? _end : lineEnd + 1;
                        if (lineEnd >= 0)
                        {
                            var text = Encoding.ASCII.GetString(line.GetBuffer(), 0, (int)line.Length).TrimEnd('\r');
                            line.SetLength(0);
                            _listener.AcceptString(text);
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                if (!_isDisposed)
                {
                    System.Diagnostics.Trace.WriteLine("VxService reader: " + e.Message, "VxService");
                }
            }
        }
    }
}
