/*
 * Writes an encoded value to a device address. Data that fits goes out in one short download that
 * carries the address; anything larger takes a longer sequence. In that sequence the bytes are
 * split into chunks and the address is set once. Each chunk then goes out as a download followed
 * by download-next packets paced by a PreciseTimer, and only the chunk's last packet waits for a
 * reply. The state field routes each reply, and GetNextData takes bytes from the current chunk by
 * counting down a shared remaining length.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// Writes a single value to a single address on the device.
    /// Use this operation anytime the value being written will
    /// fit in applicationProtocol.MaximumCommandTransferObjectSize.
    /// If instead the value could be an array, consider using WriteArray.
    /// </summary>
    internal class WriteValue : XcpOperation
    {
        private readonly uint _address;
        private uint _currentDownloadAddress;
        private MemoryDataStream _valueStream;
        private readonly IDataTypeDescriptor _dataTypeDescriptor;
        private readonly bool _isLittleEndian;
        private readonly int _maximumBlockSize;
        private readonly TimeSpan _minimumBlockSeperationTime;
        private SetMta _setMta;
        private Download _download;
        /// <summary>
        /// Bytes of the current chunk not yet placed in a packet. GetNextData reads at offset chunk
        /// length minus this value and counts it down.
        /// </summary>
        private int _currentWriteLength;
        /// <summary>
        /// Byte count announced in the next packet, including that packet's own bytes.
        /// </summary>
        private int _remainingDataLength;
        private int _currentWriteArrayIndex;
        private byte[] _currentWriteData;
        private State _currentState;
        private ShortDownload _shortDownload;
        private PreciseTimer _blockSeperationTimer;

        public WriteValue(uint address, bool isLittleEndian, int maximumBlockSize,
                            TimeSpan minimumBlockSeperationTime, TextValue value,
                            IDataTypeDescriptor dataTypeDescriptor, Action<XcpOperation> finished)
            : base(finished)
        {
            _address = address;
            _isLittleEndian = isLittleEndian;
            _maximumBlockSize = maximumBlockSize;
            _minimumBlockSeperationTime = minimumBlockSeperationTime;
            _currentDownloadAddress = _address;
            Value = value;
            _dataTypeDescriptor = dataTypeDescriptor;
        }

        public TextValue Value { get; private set; }

        public override void Abort()
        {
            _currentState = State.Aborted;
            // Stopping the pacing timer keeps it from sending another download-next after the
            // abort.
            _blockSeperationTimer?.Stop();
            base.Abort();
        }

        #region XcpOperation Members

        protected override bool CanExecute => _currentState == State.Initialized;

        protected override void BeginExecute()
        {
            // Cannot change the precision of the system timer. This timer is 
            // used to handle the necessary spacing between consecutive download
            // commands.
            _blockSeperationTimer = new PreciseTimer(_minimumBlockSeperationTime, SendNextDownloadNext, SynchronizingObject);
            // Data must be ready before the first command, because SendFirstCommand reads the
            // stream length and, on the short path, the first chunk.
            InitializeData();
            SendFirstCommand();
        }

        private void SendFirstCommand()
        {
            // If the encoded length fits a short download under the request limit, the address
            // travels in that same command and no set-address step is sent.
            if (!ShortDownload.SupportsDataSize((int)_valueStream.Length, RequestByteCountLimit))
            {
                _setMta = new SetMta(_address, ApplicationProtocolConfiguration);
                _currentState = State.WaitForSetMta;
                Send(_setMta);
            }
            else
            {
                _shortDownload = new ShortDownload(GetNextData(), _address, ApplicationProtocolConfiguration);
                _currentState = State.WaitForShortDownload;
                Send(_shortDownload);
            }
        }

        private List<byte[]> _writeArrays = new List<byte[]>();

        private void InitializeData()
        {
            _valueStream = GetValueStream(_isLittleEndian);
            _valueStream.Position = 0;
            CreateWriteArrays();
            _currentWriteArrayIndex = 0;
            _currentWriteData = _writeArrays[_currentWriteArrayIndex];
            _currentWriteLength = _currentWriteData.Length;
        }

        private void CreateWriteArrays()
        {
            int remainingLength = (int)_valueStream.Length;
            int writeDataSize = 0;
            // A chunk is capped at one block: the first download's bytes plus block size minus one
            // download-next packets, and never more than 255. With 6 data bytes per packet and a
            // block size of 4, a chunk holds 3 × 6 + 6 = 24 bytes, so 50 bytes split into 24, 24
            // and 2.
            int maximumWriteArraySize = Math.Min(((_maximumBlockSize - 1) * DownloadNext.GetAvailableDataBytes(RequestByteCountLimit)) + Download.GetAvailableDataBytes(RequestByteCountLimit), 255);


            while (remainingLength > 0)
            {
                writeDataSize = Math.Min(remainingLength, maximumWriteArraySize);
                var data = new byte[writeDataSize];
                for (int index = 0; index < writeDataSize; index++)
                {
                    data[index] = _valueStream.ReadUInt8();
                }
                _writeArrays.Add(data);
                remainingLength -= writeDataSize;
            }
        }

        protected override void CommandFinished(Command.Command command)
        {
            switch (_currentState)
            {
                case State.WaitForSetMta:
                    SendNextDownload();
                    break;
                case State.WaitForDownload:
                    // Only the last packet of a chunk waits for a reply, so each reply here
                    // completes one whole chunk.
                    _currentWriteArrayIndex++;
                    if (_currentWriteArrayIndex < _writeArrays.Count)
                    {
                        SendNextDownload();
                    }
                    else
                    {
                        _valueStream.Position = 0;
                        SignalFinished(succeeded: true);
                    }
                    break;
                case State.WaitForShortDownload:
                    _valueStream.Position = 0;
                    SignalFinished(succeeded: true);
                    break;
            }
        }

        protected virtual MemoryDataStream GetValueStream(bool isLittleEndian)
        {
            var stream = new MemoryDataStream(isLittleEndian, true);
            _dataTypeDescriptor.WriteValueToStream(Value, stream);
            stream.Position = 0;
            return stream;
        }

        private void SendNextDownload()
        {
            _currentWriteData = _writeArrays[_currentWriteArrayIndex];
            _currentWriteLength = _currentWriteData.Length;
            _remainingDataLength = _currentWriteData.Length;
            // Arguments are evaluated left to right, so GetNextData takes the first packet's bytes
            // while the announced count is still the whole chunk length.
            _download = new Download(GetNextData(), _remainingDataLength, _address, ApplicationProtocolConfiguration);
            _currentState = State.WaitForDownload;

            // Now holds the bytes left after this packet. Zero means the chunk fit in one
            // download, which then gets a response timeout and no pacing timer.
            _remainingDataLength = _currentWriteLength;

            // With 6-byte packets and a 20-byte chunk, the download carries 6 bytes and announces
            // 20. The timer then sends download-next packets announcing 14, 8 and 2. Only the last
            // one, which leaves 0, is sent with a timeout and does not restart the timer.
            Send(_download, requiresTimeout: _remainingDataLength <= 0);
            if (_remainingDataLength > 0)
                _blockSeperationTimer.Start();
        }

        private void SendNextDownloadNext(PreciseTimer timer)
        {
            // A pacing timer that fires after an abort or after completion must not send anything.
            if (_currentState == State.Aborted || _currentState == State.Finished)
                return;

            // The offset already consumed within the current chunk is added to the base address.
            _currentDownloadAddress = (uint)(_address + _currentWriteData.Length - _currentWriteLength);

            var downloadNext = new DownloadNext(GetNextData(), _remainingDataLength, _currentDownloadAddress,
                ApplicationProtocolConfiguration);
            _remainingDataLength = _currentWriteLength;
            Send(downloadNext, requiresTimeout: _remainingDataLength <= 0);
            if (_remainingDataLength > 0)
                _blockSeperationTimer.Start();
        }

        private byte[] GetNextData()
        {
            var result = new byte[(int)NextWriteSize];
            for (int index = 0; index < result.Length; index++)
            {
                // The offset is chunk length minus bytes left, so the chunk is read from front to
                // back.
                result[index] = _currentWriteData[_currentWriteData.Length - _currentWriteLength];
                _currentWriteLength--;
            }
            return result;
        }

        /// <summary>
        /// The last packet of a chunk is shorter: with a capacity of 6 and 2 bytes left, it takes
        /// 2.
        /// </summary>
        private uint NextWriteSize => (uint)Math.Min(Download.GetAvailableDataBytes(RequestByteCountLimit),
            _currentWriteLength);

        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        protected override void ContinueAfterTimeOut()
        {
            // A retry restarts the first command with chunk 0, whole again; the stream and the
            // chunk list are not rebuilt.
            _currentWriteArrayIndex = 0;
            _currentWriteLength = _writeArrays[0].Length;
            SendFirstCommand();
        }

        #endregion

        private enum State
        {
            Initialized,
            WaitForSetMta,
            WaitForShortDownload,
            WaitForDownload,
            Finished,
            Aborted,
        }
    }
}
