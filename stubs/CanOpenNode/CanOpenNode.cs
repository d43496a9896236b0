// Stand-in for a CANopen device (CiA 301 slave) on the loopback CAN bus: it sends a boot-up message
// and then a heartbeat on 0x700 + node with state 05 (operational), and serves its object dictionary
// through an SDO server (requests on 0x600 + node, replies on 0x580 + node): expedited and segmented
// upload and download, and aborts for objects it lacks, read-only objects and wrong lengths.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using LoopbackCan;
using Obtanix.Can;

namespace CanOpenNode
{
    public sealed class CanOpenNode : IDisposable
    {
        public const uint AbortToggleBitNotAlternated = 0x05030000;
        public const uint AbortCommandSpecifierNotValid = 0x05040001;
        public const uint AbortReadOnly = 0x06010002;
        public const uint AbortObjectDoesNotExist = 0x06020000;
        public const uint AbortLengthMismatch = 0x06070010;
        public const uint AbortSubIndexDoesNotExist = 0x06090011;
        public const byte Operational = 0x05;

        /// <summary>One object of the dictionary, by multiplexor (index &lt;&lt; 8 | sub-index).</summary>
        sealed class Entry
        {
            public byte[] Value;
            public bool IsWritable;
            public bool IsVariableLength;
        }

        readonly LoopbackBus _bus;
        readonly Dictionary<uint, Entry> _objects = new Dictionary<uint, Entry>();
        readonly object _lock = new object();
        LoopbackBusPort _port;
        Timer _heartbeat;

        // The transfer in progress: the object, its bytes, how far they went, the expected toggle.
        uint _transferMultiplexor;
        byte[] _uploadData;
        List<byte> _downloadData;
        int _offset;
        int _toggle;

        public CanOpenNode(LoopbackBus bus, byte nodeId, uint vendorId, uint serialNumber, string softwareVersion)
        {
            _bus = bus;
            NodeId = nodeId;
            // The constructor adds no error register at 0x1001, which CiA 301 makes mandatory.
            // Unless SetObject adds one, reading it is answered with the abort for an object that
            // does not exist.
            SetUInt32(0x100000, 0x00000000, false);                   // device type
            SetObject(0x100A00, Encoding.ASCII.GetBytes(softwareVersion), false, true);
            SetObject(0x101800, new byte[] { 4 }, false);
            SetUInt32(0x101801, vendorId, false);
            SetUInt32(0x101802, 0, false);                            // product code
            SetUInt32(0x101803, 0, false);                            // revision
            SetUInt32(0x101804, serialNumber, false);
        }

        public byte NodeId { get; }

        /// <summary>
        /// The heartbeat period is kept only in this property. No heartbeat producer time object
        /// 0x1017 is created as a CiA 301 heartbeat producer has, so a client cannot read or change
        /// the period over SDO.
        /// </summary>
        public int HeartbeatIntervalMilliseconds { get; set; } = 100;

        /// <summary>Frames the SDO server received (requests and client aborts).</summary>
        public int SdoRequestCount { get; private set; }

        /// <summary>Adds or replaces an object. A variable-length object (a string) takes writes of any length.</summary>
        public void SetObject(uint multiplexor, byte[] value, bool isWritable, bool isVariableLength = false)
        {
            lock (_lock)
            {
                _objects[multiplexor] = new Entry { Value = value, IsWritable = isWritable, IsVariableLength = isVariableLength };
            }
        }

        public void SetUInt32(uint multiplexor, uint value, bool isWritable)
        {
            SetObject(multiplexor, BitConverter.GetBytes(value), isWritable);
        }

        /// <summary>The object's bytes, or null when the node lacks it.</summary>
        public byte[] GetObject(uint multiplexor)
        {
            lock (_lock)
            {
                Entry entry;
                return _objects.TryGetValue(multiplexor, out entry) ? (byte[])entry.Value.Clone() : null;
            }
        }

        /// <summary>Joins the bus: a boot-up message, then heartbeats.</summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_port != null)
                    return;
                _port = _bus.Attach(Received);
                _port.Send(new CanIdentifier(false, 0x700u + NodeId), new byte[] { 0x00 });
                // Heartbeats report operational (05) right after the boot-up message. A CiA 301
                // node would instead enter pre-operational and report 7F until an NMT start
                // command arrives.
                _heartbeat = new Timer(state => SendHeartbeat(), null, HeartbeatIntervalMilliseconds, HeartbeatIntervalMilliseconds);
            }
        }

        /// <summary>Leaves the bus, as a node that is switched off.</summary>
        public void Stop()
        {
            LoopbackBusPort port;
            lock (_lock)
            {
                port = _port;
                _port = null;
                _heartbeat?.Dispose();
                _heartbeat = null;
                _uploadData = null;
                _downloadData = null;
            }
            port?.Dispose();
        }

        public void Dispose()
        {
            Stop();
        }

        void SendHeartbeat()
        {
            lock (_lock)
            {
                _port?.Send(new CanIdentifier(false, 0x700u + NodeId), new byte[] { Operational });
            }
        }

        void Received(CanIdentifier identifier, byte[] data)
        {
            // Only SDO requests to this node are served. NMT commands on identifier 0 are ignored,
            // so unlike a CiA 301 slave the node cannot be started, stopped or reset from the bus;
            // only Stop takes it off.
            if (identifier.IsExtended || identifier.Value != 0x600u + NodeId || data.Length < 1)
                return;
            var request = new byte[8];
            Array.Copy(data, request, Math.Min(8, data.Length));
            lock (_lock)
            {
                if (_port == null)
                    return;
                SdoRequestCount++;
                var reply = Serve(request);
                if (reply != null)
                    _port.Send(new CanIdentifier(false, 0x580u + NodeId), reply);
            }
        }

        byte[] Serve(byte[] request)
        {
            uint multiplexor = (uint)((request[2] << 16) | (request[1] << 8) | request[3]);
            switch (request[0] >> 5)
            {
                case 2: return InitiateUpload(multiplexor);
                case 3: return UploadSegment(request);
                case 1: return InitiateDownload(multiplexor, request);
                case 0: return DownloadSegment(request);
                case 4: // The client aborted its transfer.
                    _uploadData = null;
                    _downloadData = null;
                    return null;
                default:
                    return Abort(multiplexor, AbortCommandSpecifierNotValid);
            }
        }

        byte[] InitiateUpload(uint multiplexor)
        {
            _downloadData = null;
            Entry entry;
            uint abortCode;
            if (!Find(multiplexor, out entry, out abortCode))
                return Abort(multiplexor, abortCode);
            var reply = Reply(multiplexor, 0x40);
            if (entry.Value.Length <= 4)
            {
                // Expedited, size indicated: n = bytes of the 4 that hold no data.
                reply[0] = (byte)(0x43 | ((4 - entry.Value.Length) << 2));
                Array.Copy(entry.Value, 0, reply, 4, entry.Value.Length);
                return reply;
            }
            reply[0] = 0x41;
            BitConverter.GetBytes((uint)entry.Value.Length).CopyTo(reply, 4);
            _transferMultiplexor = multiplexor;
            _uploadData = (byte[])entry.Value.Clone();
            _offset = 0;
            _toggle = 0;
            return reply;
        }

        byte[] UploadSegment(byte[] request)
        {
            if (_uploadData == null)
                return Abort(0, AbortCommandSpecifierNotValid);
            if (((request[0] >> 4) & 1) != _toggle)
                return EndWithAbort(AbortToggleBitNotAlternated);
            int length = Math.Min(7, _uploadData.Length - _offset);
            bool isLast = _offset + length == _uploadData.Length;
            var reply = new byte[8];
            reply[0] = (byte)((_toggle << 4) | ((7 - length) << 1) | (isLast ? 1 : 0));
            Array.Copy(_uploadData, _offset, reply, 1, length);
            _offset += length;
            _toggle ^= 1;
            if (isLast)
                _uploadData = null;
            return reply;
        }

        byte[] InitiateDownload(uint multiplexor, byte[] request)
        {
            _uploadData = null;
            Entry entry;
            uint abortCode;
            if (!Find(multiplexor, out entry, out abortCode))
                return Abort(multiplexor, abortCode);
            if (!entry.IsWritable)
                return Abort(multiplexor, AbortReadOnly);
            bool isExpedited = (request[0] & 0x02) != 0;
            bool isSizeIndicated = (request[0] & 0x01) != 0;
            if (isExpedited)
            {
                int length = 4 - (isSizeIndicated ? (request[0] >> 2) & 0x03 : 0);
                var value = new byte[length];
                Array.Copy(request, 4, value, 0, length);
                if (!Store(entry, value))
                    return Abort(multiplexor, AbortLengthMismatch);
                return Reply(multiplexor, 0x60);
            }
            int size = isSizeIndicated ? (int)BitConverter.ToUInt32(request, 4) : -1;
            if (size >= 0 && !entry.IsVariableLength && size != entry.Value.Length)
                return Abort(multiplexor, AbortLengthMismatch);
            _transferMultiplexor = multiplexor;
            _downloadData = new List<byte>();
            _toggle = 0;
            return Reply(multiplexor, 0x60);
        }

        byte[] DownloadSegment(byte[] request)
        {
            if (_downloadData == null)
                return Abort(0, AbortCommandSpecifierNotValid);
            int toggle = (request[0] >> 4) & 1;
            if (toggle != _toggle)
                return EndWithAbort(AbortToggleBitNotAlternated);
            int length = 7 - ((request[0] >> 1) & 0x07);
            for (int i = 0; i < length; i++)
                _downloadData.Add(request[1 + i]);
            _toggle ^= 1;
            var reply = new byte[8];
            reply[0] = (byte)(0x20 | (toggle << 4));
            if ((request[0] & 0x01) != 0)
            {
                var value = _downloadData.ToArray();
                _downloadData = null;
                if (!Store(_objects[_transferMultiplexor], value))
                    return Abort(_transferMultiplexor, AbortLengthMismatch);
            }
            return reply;
        }

        bool Find(uint multiplexor, out Entry entry, out uint abortCode)
        {
            abortCode = 0;
            if (_objects.TryGetValue(multiplexor, out entry))
                return true;
            // The object exists when any of its sub-indexes does.
            abortCode = AbortObjectDoesNotExist;
            foreach (var key in _objects.Keys)
            {
                if (key >> 8 == multiplexor >> 8)
                    abortCode = AbortSubIndexDoesNotExist;
            }
            return false;
        }

        static bool Store(Entry entry, byte[] value)
        {
            if (!entry.IsVariableLength && value.Length != entry.Value.Length)
                return false;
            entry.Value = value;
            return true;
        }

        byte[] EndWithAbort(uint abortCode)
        {
            _uploadData = null;
            _downloadData = null;
            return Abort(_transferMultiplexor, abortCode);
        }

        static byte[] Reply(uint multiplexor, byte command)
        {
            return new byte[] { command, (byte)(multiplexor >> 8), (byte)(multiplexor >> 16), (byte)multiplexor, 0, 0, 0, 0 };
        }

        static byte[] Abort(uint multiplexor, uint abortCode)
        {
            var reply = Reply(multiplexor, 0x80);
            BitConverter.GetBytes(abortCode).CopyTo(reply, 4);
            return reply;
        }
    }
}
