/*
 * Carries out a CANopen SDO write to one object of a node, one frame at a time, on behalf of Sdo.
 * The constructor copies the whole stream into a byte array. WriteRequest builds the initiate
 * frame and then each segment from that array. ReadReply moves the offset and toggle forward only
 * when the node confirms the segment just sent. Restart returns to the initiate step, so a retried
 * transfer sends everything again.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.CanOpen
{
    /// <summary>
    /// Writes the whole content of a stream to an object of the node: expedited for up to 4
    /// bytes, else segmented (7 bytes a segment, toggling). The callback gets the value written,
    /// from its first byte.
    /// </summary>
    internal sealed class SdoDownload : SdoExchange
    {
        const byte InitiateDownloadRequest = 0x20;
        const int InitiateDownloadResponse = 3;
        const int DownloadSegmentResponse = 1;
        const byte Expedited = 0x02;
        const byte SizeIndicated = 0x01;

        readonly DataStream _value;
        readonly byte[] _bytes;
        bool _isSegmented;
        int _offset;
        int _segmentLength;
        int _toggle;

        public SdoDownload(uint multiplexor, Action<IMessageExchange, DataStream> finished, DataStream value)
            : base(multiplexor, finished)
        {
            _value = value;
            _value.Position = 0;
            // The position is rewound first so the whole stream is copied wherever the caller left
            // it.
            _bytes = _value.ReadBytes((int)_value.Length);
            _value.Position = 0;
            Restart();
        }

        public override void Restart()
        {
            _isSegmented = false;
            _offset = 0;
            _toggle = 0;
            RequestPending = true;
        }

        protected override void WriteRequest(byte[] frame)
        {
            if (!_isSegmented)
            {
                if (_bytes.Length == 0)
                {
                    // An empty value is sent expedited with no size, and the next initiate
                    // response finishes it.
                    WriteHeader(frame, InitiateDownloadRequest | Expedited);
                }
                else if (_bytes.Length <= 4)
                {
                    // For 2 bytes the command byte is 0x20 | 0x02 | 0x01 | (2 << 2) = 0x2B. Bits 2
                    // and 3 tell the node how many of the four data bytes are unused.
                    WriteHeader(frame, (byte)(InitiateDownloadRequest | Expedited | SizeIndicated | ((4 - _bytes.Length) << 2)));
                    Array.Copy(_bytes, 0, frame, 4, _bytes.Length);
                }
                else
                {
                    WriteHeader(frame, InitiateDownloadRequest | SizeIndicated);
                    // BitConverter writes the total length into bytes 4 to 7 in the machine's byte
                    // order.
                    BitConverter.GetBytes((uint)_bytes.Length).CopyTo(frame, 4);
                }
                return;
            }
            _segmentLength = Math.Min(7, _bytes.Length - _offset);
            bool isLast = _offset + _segmentLength == _bytes.Length;
            // For 10 bytes, the first segment holds 7 bytes with command byte 0x00. The second
            // holds 3 bytes with toggle 1, n = 4 and the last bit: 0x10 | 0x08 | 0x01 = 0x19.
            frame[0] = (byte)((_toggle << 4) | ((7 - _segmentLength) << 1) | (isLast ? 1 : 0));
            Array.Copy(_bytes, _offset, frame, 1, _segmentLength);
        }

        protected override void ReadReply(byte[] frame)
        {
            int command = frame[0] >> 5;
            if (!_isSegmented)
            {
                if (command != InitiateDownloadResponse || !IsForThisObject(frame))
                    return;
                if (_bytes.Length <= 4)
                {
                    Finish(true);
                    return;
                }
                _isSegmented = true;
                RequestPending = true;
                return;
            }
            // Segment replies carry no multiplexor. A reply whose toggle differs from the one sent
            // is ignored, and _segmentLength from WriteRequest says how far to advance.
            if (command != DownloadSegmentResponse || ((frame[0] >> 4) & 1) != _toggle)
                return;
            _offset += _segmentLength;
            _toggle ^= 1;
            if (_offset == _bytes.Length)
                Finish(true);
            else
                RequestPending = true;
        }

        protected override DataStream Result
        {
            get
            {
                _value.Position = 0;
                return _value;
            }
        }
    }
}
