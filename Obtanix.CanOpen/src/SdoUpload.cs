/*
 * Carries out a CANopen SDO read of one object of a node on behalf of Sdo. WriteRequest sends the
 * initiate request and then segment requests with an alternating toggle. ReadReply collects data
 * bytes into a MemoryStream until an expedited reply, or a segment with the last bit, ends the
 * transfer. Restart drops the collected data, so a retry starts with an empty buffer.
 */
using System;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.CanOpen
{
    /// <summary>
    /// Reads an object from the node: expedited (up to 4 bytes in the initiate reply) or
    /// segmented (7 bytes a segment, toggling). The callback gets the value as a little-endian
    /// stream, or null when the read failed.
    /// </summary>
    internal sealed class SdoUpload : SdoExchange
    {
        const byte InitiateUploadRequest = 0x40;
        const byte UploadSegmentRequest = 0x60;
        const int InitiateUploadResponse = 2;
        const int UploadSegmentResponse = 0;

        MemoryStream _data;
        bool _isSegmented;
        int _toggle;

        public SdoUpload(uint multiplexor, Action<IMessageExchange, DataStream> finished)
            : base(multiplexor, finished)
        {
            Restart();
        }

        public override void Restart()
        {
            _data = new MemoryStream();
            _isSegmented = false;
            _toggle = 0;
            RequestPending = true;
        }

        protected override void WriteRequest(byte[] frame)
        {
            if (_isSegmented)
                frame[0] = (byte)(UploadSegmentRequest | (_toggle << 4));
            else
                WriteHeader(frame, InitiateUploadRequest);
        }

        protected override void ReadReply(byte[] frame)
        {
            int command = frame[0] >> 5;
            if (!_isSegmented)
            {
                if (command != InitiateUploadResponse || !IsForThisObject(frame))
                    return;
                // Bit 1 marks an expedited reply and bit 0 a valid n; without bit 0, all four
                // bytes are kept. For 0x4B, n is 2, so bytes 4 and 5 hold the value.
                bool isExpedited = (frame[0] & 0x02) != 0;
                bool isSizeIndicated = (frame[0] & 0x01) != 0;
                if (isExpedited)
                {
                    // n counts the bytes of the 4 that hold no data.
                    int unused = isSizeIndicated ? (frame[0] >> 2) & 0x03 : 0;
                    _data.Write(frame, 4, 4 - unused);
                    Finish(true);
                    return;
                }
                _isSegmented = true;
                RequestPending = true;
                return;
            }
            if (command != UploadSegmentResponse || ((frame[0] >> 4) & 1) != _toggle)
                return;
            // Bits 1 to 3 count the unused bytes of the seven. For 0x0B, toggle is 0, n is 5 and
            // the last bit is set, so two bytes are kept and the read ends.
            _data.Write(frame, 1, 7 - ((frame[0] >> 1) & 0x07));
            _toggle ^= 1;
            if ((frame[0] & 0x01) != 0)
                Finish(true);
            else
                RequestPending = true;
        }

        protected override DataStream Result
        {
            // Each read of Result copies the buffer into a new stream.
            get { return new MemoryDataStream(_data.ToArray(), true); }
        }
    }
}
