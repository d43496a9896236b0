/*
 * Reads a given number of bytes from the device as a series of upload commands and collects the
 * returned bytes into one stream. It sends nothing itself. A caller takes NextCommand, sends it,
 * and passes the finished command back to CommandFinished, repeating until Finished is true. At
 * that point Data is rewound to the start for reading.
 */
using System;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// Uploads data from the device.
    /// </summary>
    internal class UploadData
    {
        private DataStream _data;
        private uint _remainingReadLength;
        private readonly uint _totalReadLength;
        private Upload _upload;
        private State _currentState;
        private readonly XcpApplicationProtocolConfiguration _protocolConfiguration;

        public UploadData(uint totalReadLength, XcpApplicationProtocolConfiguration protocolConfiguration)
        {
            _totalReadLength = totalReadLength;
            _protocolConfiguration = protocolConfiguration;
            Reset();
        }

        public void Reset()
        {
            _remainingReadLength = _totalReadLength;
            NextUpload();
        }

        public bool Finished => _remainingReadLength == 0;

        public Command.Command NextCommand => _upload;

        public DataStream Data => _data;

        private void NextUpload()
        {
            if (Finished)
            {
                _data.Position = 0;
                _currentState = State.Finished;
                _upload = null;
            }
            else
            {
                _upload = new Upload(NextReadSize, _protocolConfiguration);
                _currentState = State.WaitForUpload;
            }
        }

        /// <summary>
        /// Each upload asks for at most 255 elements, so 600 bytes are requested as 255, 255 and
        /// 90.
        /// </summary>
        private uint NextReadSize => (uint)Math.Min(255, _remainingReadLength);

        public void CommandFinished(Command.Command command)
        {
            VerifyCurrentStateIs(State.WaitForUpload);
            if (_data == null)
                _data = new MemoryDataStream(_upload.Data.IsLittleEndian, true);
            _upload.Data.MoveBytesTo(_data.EncodedStream, (int)_upload.NumberOfElements);
            // Subtracting what the reply actually carried is what drives Finished and the size of
            // the next request.
            _remainingReadLength -= _upload.NumberOfElements;
            NextUpload();
        }

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
                throw new InvalidOperationException();
        }

        private enum State
        {
            Initial,
            WaitForUpload,
            Finished,
        }
    }
}
