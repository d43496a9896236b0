using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Servlink.Request.Programming;

namespace Obtanix.Servlink.Programming
{
    /// <summary>
    /// Programs an application image into a Servlink device (see Request.cs): BeginProgramming,
    /// the image's segments in pieces that fit the device's receive buffer (ProgramData), then
    /// EndProgramming with the count and the sum of the bytes written, after which the device
    /// restarts into the new application. Each step is reported to the listener, and a step the
    /// device refuses ends the programming. A device that protects programming wants its
    /// programming login (ProgrammingSecurityLoginOperationFactory) before Program. Disposing
    /// stops it; nothing is reported after that.
    /// </summary>
    public sealed class DeviceProgrammer : IDisposable
    {
        private readonly ISession _session;
        private readonly IProgrammingListener _listener;
        private IList<KeyValuePair<uint, byte[]>> _segments;
        private Request.Request _request;
        private int _segmentIndex;
        private int _offset;
        private uint _checksum;
        private bool _isDisposed;

        public DeviceProgrammer(ISession session, IProgrammingListener listener)
        {
            _session = session;
            _listener = listener;
        }

        /// <summary>The bytes of the image the device has accepted so far.</summary>
        public long ByteCountWritten { get; private set; }

        /// <param name="segments">The image: runs of bytes by the address of their first byte.</param>
        public void Program(IEnumerable<KeyValuePair<uint, byte[]>> segments)
        {
            _segments = segments.ToList();
            Send(new BeginProgramming(BeginReplied), BeginReplied);
        }

        public void Dispose()
        {
            _isDisposed = true;
            var request = _request;
            _request = null;
            if (request != null)
            {
                _session.Connection?.AbortMessageExchange(request);
            }
        }

        private void BeginReplied(Request.Request request)
        {
            if (!IsCurrent(request))
            {
                return;
            }
            if (!request.DidSucceed)
            {
                _listener.OnBeginProgrammingFailed((int)request.ResultCode);
                return;
            }
            _listener.OnBeginProgramming();
            WriteNextPiece();
        }

        private void WriteNextPiece()
        {
            while (_segmentIndex < _segments.Count && _offset >= _segments[_segmentIndex].Value.Length)
            {
                _segmentIndex++;
                _offset = 0;
            }
            if (_segmentIndex == _segments.Count)
            {
                Send(new EndProgramming((uint)ByteCountWritten, _checksum, EndReplied), EndReplied);
                return;
            }

            var segment = _segments[_segmentIndex];
            var connection = _session.Connection;
            int pieceSize = (connection?.RequestByteCountLimit ?? 0) - ProgramData.HeaderByteCount;
            var data = segment.Value.Skip(_offset).Take(Math.Max(1, pieceSize)).ToArray();
            uint address = segment.Key + (uint)_offset;
            Request.Request.FinishedDelegate replied = request =>
            {
                if (!IsCurrent(request))
                {
                    return;
                }
                if (!request.DidSucceed)
                {
                    _listener.OnDataWriteFailed(address, (int)request.ResultCode);
                    return;
                }
                _offset += data.Length;
                ByteCountWritten += data.Length;
                _checksum = unchecked(_checksum + (uint)data.Sum(b => b));
                _listener.OnDataWritten(address);
                if (!_isDisposed)
                {
                    WriteNextPiece();
                }
            };
            Send(new ProgramData(address, data, replied), replied);
        }

        private void EndReplied(Request.Request request)
        {
            if (!IsCurrent(request))
            {
                return;
            }
            if (request.DidSucceed)
            {
                _listener.OnDeviceProgrammed();
            }
            else
            {
                _listener.OnDeviceProgrammingFailed();
            }
        }

        private bool IsCurrent(Request.Request request)
        {
            if (_isDisposed || request != _request)
            {
                return false;
            }
            _request = null;
            return true;
        }

        /// <summary>Without a connection the request is refused (its result stays Failed).</summary>
        private void Send(Request.Request request, Request.Request.FinishedDelegate replied)
        {
            if (_isDisposed)
            {
                return;
            }
            _request = request;
            var connection = _session.Connection;
            if (connection == null)
            {
                replied(request);
                return;
            }
            connection.Send(request);
        }
    }
}
