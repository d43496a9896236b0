// Stand-in for an XCP device (stubs/XcpSlave): an XCP slave on TCP, on loopback, that holds a small
// memory image and answers each command from the request and the image. Frames are
// LEN (u16) + CTR (u16) + packet, the header in Intel byte order (XCP on Ethernet); CanPort puts
// the same slave on a loopback CAN bus.
// The image has a flash region (holding the identification string, written only while
// programming) and a RAM region; outside the image access is denied. Writes need the
// calibration resource unlocked, programming the programming resource, when they are protected.
// Commands: CONNECT, DISCONNECT, GET_COMM_MODE_INFO, GET_STATUS, SYNCH, GET_ID, GET_SEED, UNLOCK,
// SET_MTA, UPLOAD, SHORT_UPLOAD, DOWNLOAD, DOWNLOAD_NEXT (master block mode), SHORT_DOWNLOAD,
// PROGRAM_START, PROGRAM_CLEAR, PROGRAM, PROGRAM_RESET. Uploads answer in slave block mode.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace XcpSlave
{
    public sealed class XcpSlave : IDisposable
    {
        public const int DefaultPort = 13400;

        public const byte CalPag = 0x01;
        public const byte Pgm = 0x10;

        private const byte ErrCmdSynch = 0x00, ErrCmdUnknown = 0x20, ErrCmdSyntax = 0x21, ErrOutOfRange = 0x22,
            ErrWriteProtected = 0x23, ErrAccessDenied = 0x24, ErrAccessLocked = 0x25, ErrSequence = 0x29;

        private readonly object _lock = new object();
        private readonly byte[] _image;
        private readonly Random _random = new Random();
        private TcpListener _listener;
        private TcpClient _client;
        private Thread _acceptThread;

        // Session state, reset by CONNECT and PROGRAM_RESET.
        private bool _connected;
        private byte _locked;
        private uint _mta;
        private byte[] _seed;
        private byte _seedResource;
        private List<byte> _key;
        private int _keyLength;
        private List<byte> _block;
        private int _blockRemaining;
        private uint _blockAddress;
        private bool _programming;
        private ushort _counter;

        /// <param name="port">The TCP port on 127.0.0.1; 0 picks a free one (see Port after Start).</param>
        public XcpSlave(int port = DefaultPort)
        {
            Port = port;
            _image = new byte[FlashSize + RamSize];
            for (int i = 0; i < FlashSize; i++)
                _image[i] = 0xFF;
            Identification = "MyApp_1.0";
        }

        #region Settings

        public int Port { get; private set; }

        public uint BaseAddress => 0x00010000;

        public const int FlashSize = 0x1000;

        public const int RamSize = 0x1000;

        public uint RamAddress => BaseAddress + FlashSize;

        /// <summary>Where GET_ID (ASAM-MC2 file name) points: the start of flash.</summary>
        public uint IdentificationAddress => BaseAddress;

        /// <summary>The application identifier, kept zero-terminated in flash.</summary>
        public string Identification
        {
            get
            {
                var bytes = Read(IdentificationAddress, FlashSize);
                int length = Array.IndexOf(bytes, (byte)0);
                return Encoding.ASCII.GetString(bytes, 0, length < 0 ? 0 : length);
            }
            set { Write(IdentificationAddress, Encoding.ASCII.GetBytes(value + "\0")); }
        }

        public bool IsLittleEndian { get; set; } = true;

        public byte MaximumCto { get; set; } = 16;

        public ushort MaximumDto { get; set; } = 16;

        public byte MaximumBlockSize { get; set; } = 8;

        /// <summary>MIN_ST in units of 100 microseconds.</summary>
        public byte MinimumSeparationTime { get; set; } = 0;

        /// <summary>Resources that must be unlocked after each CONNECT (CalPag, Pgm).</summary>
        public byte ProtectedResources { get; set; }

        /// <summary>The constant of the key algorithm this slave accepts; stubs/XcpSlave/seedkey.c uses 0x5A.</summary>
        public byte KeySalt { get; set; } = 0x5A;

        /// <summary>A password the key must include (a library built with WITH_PASSWORD); null for none.</summary>
        public string Password { get; set; }

        /// <summary>While set, requests are taken and not answered, as by a hung device.</summary>
        public bool Silent { get; set; }

        /// <summary>A command code whose requests are taken and not answered (SYNCH still is), as by a device hung on that command.</summary>
        public byte? Unanswered { get; set; }

        /// <summary>While set, each answer on TCP is preceded by an empty frame (LEN 0).</summary>
        public bool SendsEmptyFrames { get; set; }

        #endregion

        #region Image

        public byte[] Read(uint address, int count)
        {
            lock (_lock)
            {
                var result = new byte[count];
                Array.Copy(_image, address - BaseAddress, result, 0, count);
                return result;
            }
        }

        public void Write(uint address, byte[] data)
        {
            lock (_lock)
            {
                Array.Copy(data, 0, _image, address - BaseAddress, data.Length);
            }
        }

        private bool InImage(uint address, int count) => address >= BaseAddress && address + (uint)count <= BaseAddress + (uint)_image.Length;

        private bool InFlash(uint address, int count) => address < BaseAddress + FlashSize && address + (uint)count > BaseAddress;

        #endregion

        /// <summary>The key this slave accepts for a seed and resource.</summary>
        public byte[] ExpectedKey(byte[] seed, byte resource)
        {
            var key = new byte[seed.Length];
            int p = 0;
            for (int i = 0; i < seed.Length; i++)
            {
                byte extra = 0;
                if (!string.IsNullOrEmpty(Password))
                {
                    extra = (byte)Password[p];
                    p = (p + 1) % Password.Length;
                }
                key[i] = (byte)((seed[i] ^ KeySalt) + 7 * i + resource + extra);
            }
            return key;
        }

        #region Server

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _acceptThread = new Thread(AcceptClients) { IsBackground = true, Name = "XcpSlave" };
            _acceptThread.Start();
        }

        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
            DropClient();
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptClients()
        {
            var listener = _listener;
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    DropClient();
                    _client = client;
                    var thread = new Thread(() => Serve(client)) { IsBackground = true, Name = "XcpSlave client" };
                    thread.Start();
                }
            }
            catch (SocketException)
            {
                // stopped
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void DropClient()
        {
            var client = _client;
            _client = null;
            client?.Close();
        }

        private void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var header = new byte[4];
                while (true)
                {
                    if (!ReadExactly(stream, header))
                        return;
                    int length = header[0] | (header[1] << 8);
                    var packet = new byte[length];
                    if (!ReadExactly(stream, packet))
                        return;
                    bool reset;
                    var replies = Answer(packet, out reset);
                    foreach (var reply in replies)
                    {
                        if (SendsEmptyFrames)
                            Send(stream, new byte[0]);
                        Send(stream, reply);
                    }
                    if (reset)
                    {
                        client.Close();
                        return;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        private void Send(Stream stream, byte[] packet)
        {
            var frame = new byte[4 + packet.Length];
            frame[0] = (byte)packet.Length;
            frame[1] = (byte)(packet.Length >> 8);
            frame[2] = (byte)_counter;
            frame[3] = (byte)(_counter >> 8);
            _counter++;
            Array.Copy(packet, 0, frame, 4, packet.Length);
            stream.Write(frame, 0, frame.Length);
        }

        #endregion

        #region Commands

        /// <summary>The answers to one XCP packet, none while Silent; reset tells that PROGRAM_RESET ends the connection.</summary>
        internal List<byte[]> Answer(byte[] packet, out bool reset)
        {
            reset = false;
            if (Silent || packet.Length == 0 || packet[0] == Unanswered)
                return new List<byte[]>();
            lock (_lock)
            {
                return Handle(packet, out reset);
            }
        }

        private List<byte[]> Handle(byte[] request, out bool reset)
        {
            reset = false;
            byte pid = request[0];
            if (pid == 0xFF)
                return One(Connect());
            if (!_connected)
                return new List<byte[]>();          // a disconnected slave answers CONNECT only
            try
            {
                switch (pid)
                {
                    case 0xFE: _connected = false; return One(Ok());
                    case 0xFD: return One(Ok(0, _locked, 0, 0, 0));
                    case 0xFC: return One(Error(ErrCmdSynch));
                    case 0xFB: return One(Ok(0, 0x01, 0, MaximumBlockSize, MinimumSeparationTime, 0, 0x10));
                    case 0xFA: return One(GetId(request));
                    case 0xF8: return One(GetSeed(request));
                    case 0xF7: return One(Unlock(request));
                    // The address extension in byte 3 is ignored here, as in SHORT_UPLOAD and
                    // SHORT_DOWNLOAD, so only the four address bytes from offset 4 count, unlike
                    // XCP, where that byte selects the address space.
                    case 0xF6: _mta = Address(request, 4); return One(Ok());
                    case 0xF5: return Upload(request[1], ref _mta);
                    case 0xF4:
                    {
                        uint address = Address(request, 4);
                        if (request[1] > MaximumCto - 1)
                            return One(Error(ErrOutOfRange));
                        return Upload(request[1], ref address);
                    }
                    case 0xF0: return One(Download(request));
                    case 0xEF: return One(DownloadNext(request));
                    case 0xED:
                    {
                        var data = request.Skip(8).Take(request[1]).ToArray();
                        if (data.Length != request[1])
                            return One(Error(ErrCmdSyntax));
                        return One(WriteMemory(Address(request, 4), data));
                    }
                    case 0xD2: return One(ProgramStart());
                    case 0xD1: return One(ProgramClear(request));
                    case 0xD0: return One(Program(request));
                    case 0xCF:
                        reset = true;
                        ResetState();
                        return One(Ok());
                    default: return One(Error(ErrCmdUnknown));
                }
            }
            catch (IndexOutOfRangeException)
            {
                return One(Error(ErrCmdSyntax));
            }
        }

        private byte[] Connect()
        {
            ResetState();
            _connected = true;
            byte commModeBasic = (byte)(0x80 | 0x40 | (IsLittleEndian ? 0 : 0x01));
            return Ok(CalPag | Pgm, commModeBasic, MaximumCto, Word(MaximumDto)[0], Word(MaximumDto)[1], 1, 1);
        }

        private void ResetState()
        {
            _connected = false;
            _locked = ProtectedResources;
            _seed = null;
            _key = null;
            _block = null;
            _programming = false;
            _mta = 0;
        }

        private byte[] GetId(byte[] request)
        {
            var id = Encoding.ASCII.GetBytes(Identification);
            switch (request[1])
            {
                case 0:                     // text in the reply
                    return Ok(new byte[] { 1, 0, 0 }.Concat(DWord((uint)id.Length)).Concat(id).ToArray());
                case 1:                     // ASAM-MC2 file name, to upload
                    _mta = IdentificationAddress;
                    return Ok(new byte[] { 0, 0, 0 }.Concat(DWord((uint)id.Length)).ToArray());
                default:
                    return Ok(new byte[] { 0, 0, 0 }.Concat(DWord(0)).ToArray());
            }
        }

        private byte[] GetSeed(byte[] request)
        {
            byte mode = request[1];
            if (mode == 0)
            {
                byte resource = request[2];
                if (resource != CalPag && resource != Pgm)
                    return Error(ErrOutOfRange);
                _key = null;
                if ((_locked & resource) == 0)
                {
                    _seed = null;
                    return Ok(0);
                }
                _seedResource = resource;
                _seed = new byte[4 + _random.Next(5)];
                _random.NextBytes(_seed);
                _seedSent = 0;
            }
            else if (_seed == null || _seedSent >= _seed.Length)
            {
                return Error(ErrSequence);
            }
            int remaining = _seed.Length - _seedSent;
            var part = _seed.Skip(_seedSent).Take(Math.Min(remaining, MaximumCto - 2)).ToArray();
            _seedSent += part.Length;
            return Ok(new[] { (byte)remaining }.Concat(part).ToArray());
        }

        private int _seedSent;

        private byte[] Unlock(byte[] request)
        {
            if (_seed == null)
                return Error(ErrSequence);
            int remaining = request[1];
            if (_key == null)
            {
                _key = new List<byte>();
                _keyLength = remaining;
            }
            else if (remaining != _keyLength - _key.Count)
            {
                _key = null;
                return Error(ErrSequence);
            }
            _key.AddRange(request.Skip(2).Take(Math.Min(remaining, request.Length - 2)));
            if (_key.Count < _keyLength)
                return Ok(_locked);

            bool accepted = _key.SequenceEqual(ExpectedKey(_seed, _seedResource));
            _key = null;
            var resource = _seedResource;
            _seed = null;
            // On a wrong key this stub stays connected and only keeps the resource locked, unlike
            // XCP, where after ERR_ACCESS_LOCKED to UNLOCK the slave goes to the disconnected
            // state.
            if (!accepted)
                return Error(ErrAccessLocked);
            _locked = (byte)(_locked & ~resource);
            return Ok(_locked);
        }

        private List<byte[]> Upload(int count, ref uint address)
        {
            if (!InImage(address, count))
                return One(Error(ErrAccessDenied));
            var data = Read(address, count);
            address += (uint)count;
            // Slave block mode: as many replies as the bytes need.
            var replies = new List<byte[]>();
            int perReply = MaximumCto - 1;
            for (int offset = 0; offset < count || replies.Count == 0; offset += perReply)
                replies.Add(Ok(data.Skip(offset).Take(perReply).ToArray()));
            return replies;
        }

        private byte[] Download(byte[] request)
        {
            int count = request[1];
            var data = request.Skip(2).Take(count).ToArray();
            if (count > data.Length && count > MaximumBlockSize * (MaximumCto - 2))
            {
                _block = null;
                return Error(ErrOutOfRange);
            }
            _block = new List<byte>(data);
            _blockRemaining = count - data.Length;
            _blockAddress = _mta;
            return _blockRemaining > 0 ? null : EndBlock();
        }

        private byte[] DownloadNext(byte[] request)
        {
            int count = request[1];
            if (_block == null || count != _blockRemaining)
            {
                _block = null;
                return Error(ErrSequence);
            }
            var data = request.Skip(2).Take(count).ToArray();
            _block.AddRange(data);
            _blockRemaining -= data.Length;
            return _blockRemaining > 0 ? null : EndBlock();
        }

        /// <summary>A block is written whole, or not at all, when its last part arrives.</summary>
        private byte[] EndBlock()
        {
            var data = _block.ToArray();
            _block = null;
            var reply = WriteMemory(_blockAddress, data);
            if (reply[0] == 0xFF)
                _mta = _blockAddress + (uint)data.Length;
            return reply;
        }

        private byte[] WriteMemory(uint address, byte[] data)
        {
            bool flash = InFlash(address, data.Length);
            if (!InImage(address, data.Length))
                return Error(ErrAccessDenied);
            if ((_locked & (flash ? Pgm : CalPag)) != 0)
                return Error(ErrAccessLocked);
            if (flash && !_programming)
                return Error(ErrWriteProtected);
            Write(address, data);
            return Ok();
        }

        private byte[] ProgramStart()
        {
            if ((_locked & Pgm) != 0)
                return Error(ErrAccessLocked);
            _programming = true;
            return Ok(0, 0x01, MaximumCto, MaximumBlockSize, MinimumSeparationTime, 0);
        }

        private byte[] ProgramClear(byte[] request)
        {
            if (!_programming)
                return Error(ErrSequence);
            // The mode byte at request[1] is ignored, so the four bytes at offset 4 are always
            // read as a byte count cleared from the MTA (XCP's absolute access mode), unlike XCP's
            // functional mode, where they name what to clear.
            int range = (int)Address(request, 4);
            if (!InImage(_mta, range) || !InFlash(_mta, range))
                return Error(ErrAccessDenied);
            Write(_mta, Enumerable.Repeat((byte)0xFF, range).ToArray());
            return Ok();
        }

        private byte[] Program(byte[] request)
        {
            if (!_programming)
                return Error(ErrSequence);
            int count = request[1];
            var data = request.Skip(2).Take(count).ToArray();
            if (data.Length != count)
                return Error(ErrOutOfRange);
            var reply = WriteMemory(_mta, data);
            if (reply[0] == 0xFF)
                _mta += (uint)count;
            return reply;
        }

        private uint Address(byte[] request, int offset)
        {
            var bytes = request.Skip(offset).Take(4).ToArray();
            if (bytes.Length != 4)
                throw new IndexOutOfRangeException();
            if (IsLittleEndian)
                return (uint)(bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24));
            return (uint)((bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3]);
        }

        private byte[] Word(ushort value) => IsLittleEndian ? new[] { (byte)value, (byte)(value >> 8) } : new[] { (byte)(value >> 8), (byte)value };

        private byte[] DWord(uint value)
        {
            var bytes = new[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
            if (!IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        private static List<byte[]> One(byte[] reply) => reply == null ? new List<byte[]>() : new List<byte[]> { reply };

        private static byte[] Ok(params byte[] arguments) => new byte[] { 0xFF }.Concat(arguments).ToArray();

        private static byte[] Error(byte code) => new byte[] { 0xFE, code };

        #endregion
    }
}
