#region Using directives

using System;
using System.IO;
using System.Threading;
using Obtanix.Utility;

#endregion

namespace Obtanix.Servlink.Tcp
{
    /// <summary>
    /// Reads packets (see Packet) from a stream on a thread of its own and hands each payload, as a
    /// big-endian DataStream, to its listener on that thread. A packet of an unknown type is a
    /// transport error; a stream that fails or ends while the reader is in use is reported as one
    /// transport error and ends the reading. Once disposed, the reader hands on nothing more; it
    /// does not close the stream, which belongs to its owner.
    /// </summary>
    public sealed class Reader : IDisposable
    {
        public interface IListener
        {
            void AcceptConnect(DataStream serviceData);
            void AcceptMessage(DataStream serviceData);
            void AcceptTransportError();
        }

        private const int HeaderSize = Packet.MinimumRequestPacketSize;

        private readonly Stream _input;
        private readonly IListener _listener;
        private volatile bool _isDisposed;

        public Reader(Stream input, IListener listener)
        {
            _input = input;
            _listener = listener;
            var thread = new Thread(Run) { IsBackground = true, Name = "Servlink reader" };
            thread.Start();
        }

        /// <summary>May be called from a listener callback, which then is the last one.</summary>
        public void Dispose()
        {
            _isDisposed = true;
        }

        private void Run()
        {
            try
            {
                var header = new byte[HeaderSize];
                while (!_isDisposed)
                {
                    if (!ReadFully(header))
                    {
                        break;
                    }
                    var payload = new byte[(header[1] << 8) | header[2]];
                    if (!ReadFully(payload) || _isDisposed)
                    {
                        break;
                    }
                    var serviceData = new MemoryDataStream(payload, false);
                    switch ((Packet.TypeId)header[0])
                    {
                        case Packet.TypeId.Connect:
                            _listener.AcceptConnect(serviceData);
                            break;
                        case Packet.TypeId.Request:
                            _listener.AcceptMessage(serviceData);
                            break;
                        default:
                            _listener.AcceptTransportError();
                            break;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                if (!_isDisposed)
                {
                    System.Diagnostics.Trace.WriteLine("Servlink reader: " + e.Message, "Servlink");
                    _listener.AcceptTransportError();
                }
            }
        }

        /// <summary>False when the stream ended before the buffer was filled.</summary>
        private bool ReadFully(byte[] buffer)
        {
            int count = 0;
            while (count < buffer.Length)
            {
                int read = _input.Read(buffer, count, buffer.Length - count);
                if (read <= 0)
                {
                    if (!_isDisposed)
                    {
                        _listener.AcceptTransportError();
                    }
                    return false;
                }
                count += read;
            }
            return true;
        }
    }
}
