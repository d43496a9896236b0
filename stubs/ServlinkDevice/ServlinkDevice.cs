// Stand-in for a Servlink device (a device controller, which is not rebuilt). It serves one SID: the
// bytes of its .sid file after the file header (gzip'd XML) under the name "__SID", and the value table
// the SID describes (every data item with a Servlink handle, starting at its initial value), and answers
// the Servlink requests as Obtanix.Servlink/src/Request/Request.cs defines them, computing each reply
// from the request and the table. It refuses what a device refuses: unknown handles, writes to read-only
// items, values of the wrong type or out of the SID's constant range, levels too low, requests larger than
// its receive buffer. Functions (Function, LegacyFunction1/2) run for FunctionDuration after their invoke
// value is written and then return to ready; while one runs, its invoke value reads busy. The SID's
// SaveValues function (its NonVolatileProtocol) copies the settings of the group it is given (its input, or
// its invoke value when it has none) into the device's non-volatile memory (GetSavedValue). Programming:
// the device holds its application in an image (ApplicationAddress, ApplicationSize) that starts with the
// application's identifier as zero-terminated text; while it protects programming it gives a random seed
// and takes only the key its own rule computes from it (KeyFor); it checks the count and sum of the bytes
// it received, takes the new image's identifier as its application id and restarts (drops its links).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace ServlinkDevice
{
    public sealed class ServlinkDevice : IDisposable
    {
        public const int DefaultPort = 666;
        public const string SidValueName = "__SID";
        public const uint SidHandle = 0xFFFF0001;

        private enum Directive : byte
        {
            ReadValue = 0x01, WriteValue = 0x02, ReadMultipleValues = 0x03, ReadArray = 0x04, WriteArray = 0x05,
            GetValueHandle = 0x06, ReadBytes = 0x07, GetApplicationId = 0x08, LogIn = 0x09,
            Shutdown = 0x20, ProgrammingLogIn = 0x21, GetProgrammingSeed = 0x22, BeginProgramming = 0x23, ProgramData = 0x24,
            EndProgramming = 0x25
        }

        private enum Result : byte
        {
            Success = 0, NotSupported = 1, SecurityLockout = 2, InvalidHandle = 3, ReadOnly = 4, InvalidValue = 5, Failed = 6
        }

        private sealed class Item
        {
            public ParameterDescriptor Descriptor;
            public IDataTypeDescriptor Type;
            public TextValue[] Elements; // one element for a scalar
            public bool IsArray;
        }

        private sealed class Function
        {
            public IFunctionDescriptor Descriptor;
            public DateTime? CompletesAt;
            public uint Group;
        }

        private sealed class RefusedException : Exception
        {
            public RefusedException(Result result) { Result = result; }
            public Result Result { get; }
        }

        private readonly object _lock = new object();
        private readonly Dictionary<uint, Item> _items = new Dictionary<uint, Item>();
        private readonly Dictionary<string, uint> _handlesByName = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Function> _functions = new List<Function>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly Dictionary<string, int> _requestCounts = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _nonVolatileValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly byte[] _sidBytes;
        private readonly byte[] _image = new byte[ApplicationSize];
        private readonly Random _random = new Random();
        private byte[] _seed = new byte[0];
        private bool _isProgrammingUnlocked;
        private bool _isProgramming;
        private uint _receivedCount;
        private uint _receivedSum;
        /// <summary>Set on the thread of the connection whose EndProgramming was accepted: it restarts after the reply.</summary>
        [ThreadStatic] private static bool _isRestartPending;
        private readonly TcpListener _listener;
        private volatile bool _isDisposed;

        /// <param name="sidPath">A .sid file (a .xml file is taken as the SID's plain XML).</param>
        public ServlinkDevice(string sidPath, IPAddress address, int port)
        {
            string temporary = null;
            if (sidPath.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
            {
                temporary = Path.Combine(Path.GetTempPath(), "ServlinkDevice-" + Guid.NewGuid().ToString("N") + ".sid");
                WriteSidFile(File.ReadAllText(sidPath), temporary);
                sidPath = temporary;
            }
            try
            {
                var fileBytes = File.ReadAllBytes(sidPath);
                new FormattedStream(new MemoryStream(fileBytes)); // checks the file header
                _sidBytes = new byte[fileBytes.Length - FormattedStream.HeaderLength];
                Array.Copy(fileBytes, FormattedStream.HeaderLength, _sidBytes, 0, _sidBytes.Length);
                Sid = new SidDocument(sidPath);
            }
            finally
            {
                if (temporary != null) File.Delete(temporary);
            }
            BuildValueTable();
            ApplicationId = Sid.Identifier.Identifier;
            for (int i = 0; i < _image.Length; i++) _image[i] = 0xFF;
            // The image holds only the identifier text followed by 0xFF filler, not an
            // application's code as a device's image does. Programming checks nothing beyond the
            // byte count, the byte sum and a printable identifier at the start.
            var id = Encoding.ASCII.GetBytes(ApplicationId + "\0");
            Array.Copy(id, _image, id.Length);
            _listener = new TcpListener(address, port);
        }

        /// <summary>Writes a .sid file (file header, then gzip'd XML) from the SID's XML.</summary>
        public static void WriteSidFile(string xml, string path)
        {
            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                var header = new FormattedStream(file, FormattedStream.FormatTypes.Sid, 1);
                using (var gzip = new System.IO.Compression.GZipStream(file, System.IO.Compression.CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(xml);
                    gzip.Write(bytes, 0, bytes.Length);
                }
            }
        }

        public ISidDocument Sid { get; }

        /// <summary>The port it listens on (the one bound, when 0 was asked for).</summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Largest request payload it takes, and largest reply payload it sends.</summary>
        public int ReceiveBufferSize { get; set; } = 256;

        public int SendBufferSize { get; set; } = 256;

        /// <summary>When false, ReadMultipleValues is answered NotSupported.</summary>
        public bool SupportsMultiRead { get; set; } = true;

        /// <summary>While true, requests get no reply (as from a device that has hung).</summary>
        public bool Silent { get; set; }

        public TimeSpan FunctionDuration { get; set; } = TimeSpan.FromMilliseconds(300);

        /// <summary>Account name to (password, security level granted).</summary>
        public Dictionary<string, Tuple<string, int>> Accounts { get; } = new Dictionary<string, Tuple<string, int>>();

        public const string AccountsFileSetting = "DEVICE_ACCOUNTS";

        /// <summary>
        /// The device's account table, which its VxService (stubs/VxServiceServer) reads and writes too:
        /// one "name TAB password TAB level" a line. When named, Accounts is read from it at each login.
        /// </summary>
        public string AccountsFile { get; set; } = Environment.GetEnvironmentVariable(AccountsFileSetting);

        /// <summary>The level a Shutdown needs.</summary>
        public int ShutdownLevel { get; set; }

        public const uint ApplicationAddress = 0x00020000;

        public const int ApplicationSize = 0x10000;

        /// <summary>The identifier of the application it runs (GetApplicationId): its SID's, until another application is programmed.</summary>
        public string ApplicationId { get; private set; }

        /// <summary>Programming needs the key of the seed it gave (ProgrammingLogIn).</summary>
        public bool ProtectsProgramming { get; set; } = true;

        /// <summary>The bytes of its application image.</summary>
        public byte[] ReadApplication(uint address, int count)
        {
            lock (_lock)
            {
                return _image.Skip((int)(address - ApplicationAddress)).Take(count).ToArray();
            }
        }

        /// <summary>This device's rule for the programming key: each seed byte rotated left by 3 bits, XOR A5, as hexadecimal digits.</summary>
        public static string KeyFor(byte[] seed)
        {
            return string.Concat(seed.Select(b => ((byte)(((b << 3) | (b >> 5)) ^ 0xA5)).ToString("X2")));
        }

        public bool IsShutDown { get; private set; }

        /// <summary>Each function run so far, with the values of its input items when it was invoked.</summary>
        public List<string> FunctionLog { get; } = new List<string>();

        public int ConnectionCount { get; private set; }

        /// <summary>How many requests with this directive (ReadValue, WriteArray, ...) it has answered.</summary>
        public int RequestCount(string directive)
        {
            lock (_requestCounts)
            {
                int count;
                return _requestCounts.TryGetValue(directive, out count) ? count : 0;
            }
        }

        public void Start()
        {
            _listener.Start();
            var thread = new Thread(AcceptClients) { IsBackground = true, Name = "Servlink device" };
            thread.Start();
        }

        /// <summary>The current value of a data item by name (display or escaped), as text.</summary>
        public string GetValue(string name)
        {
            lock (_lock)
            {
                var item = _items[_handlesByName[name]];
                CompleteFunctions();
                return item.IsArray ? string.Join(" ", item.Elements.Select(e => e.AsString())) : item.Elements[0].AsString();
            }
        }

        public void SetValue(string name, string value)
        {
            lock (_lock)
            {
                var item = _items[_handlesByName[name]];
                if (item.IsArray)
                    item.Elements = TextValue.FromSpaceDelimited(value).Elements;
                else
                    Store(item, new TextValue(value)); // as a write from elsewhere: it may start a function
            }
        }

        /// <summary>The value of a setting in non-volatile memory (as text), null if never saved.</summary>
        public string GetSavedValue(string name)
        {
            lock (_lock)
            {
                CompleteFunctions();
                string value;
                return _nonVolatileValues.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>Closes the connections it has, as a device that restarts does.</summary>
        public void DropConnections()
        {
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    client.Close();
                }
                _clients.Clear();
            }
        }

        public void Dispose()
        {
            _isDisposed = true;
            _listener.Stop();
            DropConnections();
        }

        #region Value table

        private void BuildValueTable()
        {
            var descriptors = Sid.ParameterDescriptors.Values.Cast<ParameterDescriptor>()
                .Concat(Sid.ArrayDescriptors.Values.Cast<ParameterDescriptor>())
                .ToList();
            foreach (IFunctionDescriptor function in Sid.FunctionDescriptors.Values)
            {
                _functions.Add(new Function { Descriptor = function });
                descriptors.Add(function.InvokeParameterDescriptor);
                if (function is LegacyFunction1Descriptor legacy1)
                {
                    descriptors.Add(legacy1.ResultParameterDescriptor);
                }
                descriptors.AddRange(Inputs(function));
            }
            foreach (var descriptor in descriptors)
            {
                var handle = descriptor?.CommunicationProperties?.ServlinkHandle;
                if (handle == null || handle.Value == 0 || _items.ContainsKey(handle.Value) || descriptor.IsBitField)
                {
                    continue;
                }
                var arrayType = descriptor.DataTypeDescriptor as IArrayDescriptor;
                var item = new Item
                {
                    Descriptor = descriptor,
                    IsArray = arrayType != null,
                    Type = arrayType != null ? arrayType.DataTypeDescriptor : descriptor.DataTypeDescriptor,
                };
                item.Elements = InitialElements(descriptor, item, arrayType);
                _items[handle.Value] = item;
                _handlesByName[descriptor.Name.DisplayName] = handle.Value;
                _handlesByName[descriptor.Name.EscapedName] = handle.Value;
            }
            _handlesByName[SidValueName] = SidHandle;
        }

        private static TextValue[] InitialElements(ParameterDescriptor descriptor, Item item, IArrayDescriptor arrayType)
        {
            var initial = descriptor.InitialValue;
            if (arrayType == null)
            {
                return new[] { initial ?? DefaultValue(item.Type) };
            }
            var elements = new TextValue[arrayType.Size];
            for (int i = 0; i < elements.Length; i++)
            {
                elements[i] = initial != null && i < initial.ElementCount ? initial[i] : DefaultValue(item.Type);
            }
            return elements;
        }

        private static TextValue DefaultValue(IDataTypeDescriptor type)
        {
            if (type is StringDescriptor) return new TextValue(string.Empty);
            if (type is BooleanDescriptor) return new TextValue(bool.FalseString);
            return new TextValue("0");
        }

        #endregion

        #region Connections

        private void AcceptClients()
        {
            while (!_isDisposed)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                {
                    _clients.Add(client);
                }
                ConnectionCount++;
                new Thread(() => Serve(client)) { IsBackground = true, Name = "Servlink device client" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            var level = new int[1];
            try
            {
                var stream = client.GetStream();
                while (!_isDisposed)
                {
                    var header = ReadFully(stream, 3);
                    if (header == null) break;
                    var payload = ReadFully(stream, (header[1] << 8) | header[2]);
                    if (payload == null) break;
                    if (header[0] == 0)
                    {
                        // Connect: answer with this device's buffer sizes plus the 3 header bytes.
                        Send(stream, 0, new[] { (byte)((ReceiveBufferSize + 3) >> 8), (byte)(ReceiveBufferSize + 3),
                                                (byte)((SendBufferSize + 3) >> 8), (byte)(SendBufferSize + 3) });
                        continue;
                    }
                    if (Silent) continue;
                    var reply = Answer(payload, level);
                    Send(stream, 1, reply);
                    if (_isRestartPending)
                    {
                        // Programmed: it restarts into the new application, dropping every link.
                        _isRestartPending = false;
                        DropConnections();
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
            }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(client);
                }
                client.Close();
            }
        }

        private static byte[] ReadFully(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return null;
                read += n;
            }
            return buffer;
        }

        private static void Send(Stream stream, byte type, byte[] payload)
        {
            var frame = new byte[3 + payload.Length];
            frame[0] = type;
            frame[1] = (byte)(payload.Length >> 8);
            frame[2] = (byte)payload.Length;
            Array.Copy(payload, 0, frame, 3, payload.Length);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        #endregion

        #region Requests

        private byte[] Answer(byte[] payload, int[] level)
        {
            var request = new MemoryDataStream(payload, false);
            var directive = (Directive)request.ReadUInt8();
            lock (_requestCounts)
            {
                _requestCounts[directive.ToString()] = RequestCount(directive.ToString()) + 1;
            }
            var reply = new MemoryDataStream(false, true);
            reply.WriteUInt8((byte)directive);
            reply.WriteUInt8((byte)Result.Success);
            Result result;
            try
            {
                if (payload.Length > ReceiveBufferSize)
                {
                    throw new RefusedException(Result.Failed);
                }
                lock (_lock)
                {
                    CompleteFunctions();
                    result = Handle(directive, request, reply, level);
                }
            }
            catch (RefusedException refused)
            {
                result = refused.Result;
            }
            catch (Exception e) when (e is FormatException || e is EndOfStreamException || e is ArgumentException || e is InvalidCastException)
            {
                result = Result.InvalidValue;
            }
            var bytes = reply.EncodedData;
            if (result == Result.Success && bytes.Length > SendBufferSize)
            {
                result = Result.Failed;
            }
            return result == Result.Success ? bytes : new[] { (byte)directive, (byte)result };
        }

        private Result Handle(Directive directive, DataStream request, DataStream reply, int[] level)
        {
            switch (directive)
            {
                case Directive.ReadValue:
                {
                    var item = Readable(request.ReadUInt32(), level[0]);
                    item.Type.WriteValueToStream(item.Elements[0], reply);
                    return Result.Success;
                }
                case Directive.WriteValue:
                {
                    var item = Writable(request.ReadUInt32(), level[0]);
                    CheckTypeId(item, request.ReadUInt8());
                    var value = item.Type.ReadValueFromStream(request);
                    CheckRange(item, value);
                    Store(item, value);
                    return Result.Success;
                }
                case Directive.ReadMultipleValues:
                {
                    if (!SupportsMultiRead) return Result.NotSupported;
                    int count = request.ReadUInt16();
                    reply.WriteUInt16((ushort)count);
                    for (int i = 0; i < count; i++)
                    {
                        var handle = request.ReadUInt32();
                        try
                        {
                            var item = Readable(handle, level[0]);
                            if (item.IsArray) throw new RefusedException(Result.InvalidHandle);
                            reply.WriteUInt8((byte)Result.Success);
                            item.Type.WriteValueToStream(item.Elements[0], reply);
                        }
                        catch (RefusedException refused)
                        {
                            reply.WriteUInt8((byte)refused.Result);
                        }
                    }
                    return Result.Success;
                }
                case Directive.ReadArray:
                {
                    var item = Readable(request.ReadUInt32(), level[0]);
                    uint begin = request.ReadUInt32();
                    int count = request.ReadUInt16();
                    if (!item.IsArray || begin >= item.Elements.Length) throw new RefusedException(Result.InvalidValue);
                    int fits = (SendBufferSize - 4) / item.Type.ByteCount;
                    count = Math.Min(Math.Min(count, item.Elements.Length - (int)begin), fits);
                    reply.WriteUInt16((ushort)count);
                    for (int i = 0; i < count; i++)
                    {
                        item.Type.WriteValueToStream(item.Elements[begin + i], reply);
                    }
                    return Result.Success;
                }
                case Directive.WriteArray:
                {
                    var item = Writable(request.ReadUInt32(), level[0]);
                    uint begin = request.ReadUInt32();
                    CheckTypeId(item, request.ReadUInt8());
                    int count = request.ReadUInt16();
                    if (!item.IsArray || begin + count > item.Elements.Length) throw new RefusedException(Result.InvalidValue);
                    var values = new TextValue[count];
                    for (int i = 0; i < count; i++)
                    {
                        values[i] = item.Type.ReadValueFromStream(request);
                    }
                    Array.Copy(values, 0, item.Elements, begin, count);
                    reply.WriteUInt16((ushort)count);
                    return Result.Success;
                }
                case Directive.GetValueHandle:
                {
                    uint handle;
                    if (!_handlesByName.TryGetValue(request.ReadString(), out handle)) return Result.InvalidHandle;
                    reply.WriteUInt32(handle);
                    return Result.Success;
                }
                case Directive.ReadBytes:
                {
                    if (request.ReadUInt32() != SidHandle) return Result.InvalidHandle;
                    uint begin = request.ReadUInt32();
                    uint count = request.ReadUInt32();
                    if (begin > _sidBytes.Length) return Result.InvalidValue;
                    int n = (int)Math.Min(Math.Min(count, (uint)_sidBytes.Length - begin), (uint)(SendBufferSize - 9));
                    reply.WriteUInt8(1); // gzip'd XML
                    reply.WriteUInt32((uint)_sidBytes.Length);
                    reply.WriteUInt16((ushort)n);
                    reply.Write(_sidBytes, (int)begin, n);
                    return Result.Success;
                }
                case Directive.GetApplicationId:
                    reply.WriteString(ApplicationId);
                    return Result.Success;
                case Directive.LogIn:
                {
                    if (AccountsFile != null)
                    {
                        Accounts.Clear();
                        foreach (var fields in File.ReadAllLines(AccountsFile).Select(line => line.Split('\t')).Where(fields => fields.Length > 2))
                            Accounts[fields[0]] = Tuple.Create(fields[1], int.Parse(fields[2]));
                    }
                    Tuple<string, int> account;
                    var name = request.ReadString();
                    var password = request.ReadString();
                    if (!Accounts.TryGetValue(name, out account) || account.Item1 != password) return Result.InvalidValue;
                    level[0] = account.Item2;
                    reply.WriteUInt8((byte)account.Item2);
                    return Result.Success;
                }
                case Directive.Shutdown:
                    if (level[0] < ShutdownLevel) return Result.SecurityLockout;
                    IsShutDown = true;
                    return Result.Success;
                case Directive.ProgrammingLogIn:
                    if (_seed.Length == 0 || request.ReadString() != KeyFor(_seed)) return Result.Failed;
                    _isProgrammingUnlocked = true;
                    return Result.Success;
                case Directive.GetProgrammingSeed:
                    _seed = new byte[ProtectsProgramming ? 4 : 0];
                    _random.NextBytes(_seed);
                    _isProgrammingUnlocked = false;
                    reply.WriteUInt16((ushort)_seed.Length);
                    reply.Write(_seed);
                    return Result.Success;
                case Directive.BeginProgramming:
                    if (ProtectsProgramming && !_isProgrammingUnlocked) return Result.SecurityLockout;
                    for (int i = 0; i < _image.Length; i++) _image[i] = 0xFF;
                    _isProgramming = true;
                    _receivedCount = 0;
                    _receivedSum = 0;
                    return Result.Success;
                case Directive.ProgramData:
                {
                    if (!_isProgramming) return Result.Failed;
                    uint address = request.ReadUInt32();
                    var data = request.ReadBytes(request.ReadUInt16());
                    if (address < ApplicationAddress || address - ApplicationAddress + (ulong)data.Length > ApplicationSize) return Result.InvalidValue;
                    Array.Copy(data, 0, _image, address - ApplicationAddress, data.Length);
                    _receivedCount += (uint)data.Length;
                    _receivedSum = unchecked(_receivedSum + (uint)data.Sum(b => b));
                    return Result.Success;
                }
                case Directive.EndProgramming:
                {
                    if (!_isProgramming) return Result.Failed;
                    if (request.ReadUInt32() != _receivedCount || request.ReadUInt32() != _receivedSum) return Result.InvalidValue;
                    int end = Array.IndexOf(_image, (byte)0);
                    var id = end > 0 ? Encoding.ASCII.GetString(_image, 0, end) : string.Empty;
                    if (id.Length == 0 || id.Any(c => c < ' ' || c > '~')) return Result.InvalidValue; // the image holds no application
                    _isProgramming = false;
                    _isProgrammingUnlocked = false;
                    _seed = new byte[0];
                    ApplicationId = id;
                    _isRestartPending = true;
                    return Result.Success;
                }
                default:
                    return Result.NotSupported;
            }
        }

        private Item Find(uint handle)
        {
            Item item;
            if (!_items.TryGetValue(handle, out item)) throw new RefusedException(Result.InvalidHandle);
            return item;
        }

        private Item Readable(uint handle, int level)
        {
            var item = Find(handle);
            if (item.Descriptor.ReadSecurityLevel > level) throw new RefusedException(Result.SecurityLockout);
            return item;
        }

        private Item Writable(uint handle, int level)
        {
            var item = Find(handle);
            if (item.Descriptor.Access == AccessType.ReadOnly) throw new RefusedException(Result.ReadOnly);
            if (item.Descriptor.WriteSecurityLevel > level) throw new RefusedException(Result.SecurityLockout);
            return item;
        }

        private static void CheckTypeId(Item item, byte typeId)
        {
            var expected = new MemoryDataStream(false, true);
            item.Type.WriteServlinkTypeIdToStream(expected);
            if (expected.EncodedData[0] != typeId) throw new RefusedException(Result.InvalidValue);
        }

        private static void CheckRange(Item item, TextValue value)
        {
            var minimum = item.Descriptor.Minimum;
            var maximum = item.Descriptor.Maximum;
            if ((minimum != null && minimum.IsConstant && item.Type.Compare(value, minimum.ConstantValue) < 0) ||
                (maximum != null && maximum.IsConstant && item.Type.Compare(value, maximum.ConstantValue) > 0))
            {
                throw new RefusedException(Result.InvalidValue);
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Stores a written value; an invoke value written while none of the functions on that invoke
        /// item runs starts the function it invokes.
        /// </summary>
        private void Store(Item item, TextValue value)
        {
            item.Elements[0] = value;
            var functions = _functions.Where(f => ReferenceEquals(ItemOf(f.Descriptor.InvokeParameterDescriptor), item)).ToList();
            var function = functions.FirstOrDefault(f => IsInvokedBy(f.Descriptor, value.AsInt()));
            if (function == null || functions.Any(f => f.CompletesAt != null))
            {
                return;
            }
            // A function here performs no operation of its own, unlike a device, whose function
            // does its work. It only waits FunctionDuration, which CompleteFunctions checks on the
            // next request or value query, and then its invoke value returns to ready. The one
            // exception is the SID's save function, which copies the group's settings into the
            // non-volatile table.
            function.CompletesAt = DateTime.Now + FunctionDuration;
            var inputs = Inputs(function.Descriptor).Select(d => ItemOf(d).Elements[0]).ToList();
            function.Group = (uint)(inputs.FirstOrDefault() ?? value).AsInt();
            FunctionLog.Add(function.Descriptor.Name.DisplayName + "(" + value.AsString() + ")" +
                            string.Concat(Inputs(function.Descriptor).Select((d, i) => " " + d.Name.DisplayName + "=" + inputs[i].AsString())));
        }

        private static bool IsInvokedBy(IFunctionDescriptor descriptor, int value)
        {
            if (descriptor is LegacyFunction1Descriptor) return value == LegacyFunction1Descriptor.InvokeValue;
            if (descriptor is FunctionDescriptor plain) return value == plain.InvokeValue;
            return value != LegacyFunction2Descriptor.ReadyValue && value != LegacyFunction2Descriptor.ErrorValue;
        }

        private static IEnumerable<ParameterDescriptor> Inputs(IFunctionDescriptor descriptor)
        {
            return (descriptor as LegacyFunction1Descriptor)?.ParameterDescriptors.Values.Cast<ParameterDescriptor>()
                ?? (descriptor as FunctionDescriptor)?.ParameterDescriptors ?? Enumerable.Empty<ParameterDescriptor>();
        }

        private void CompleteFunctions()
        {
            foreach (var function in _functions.Where(f => f.CompletesAt != null && f.CompletesAt <= DateTime.Now))
            {
                function.CompletesAt = null;
                if (ReferenceEquals(function.Descriptor, Sid.NonVolatileGroupSaveFunction))
                {
                    foreach (var item in _items.Values.Where(i => i.Descriptor.IsSetting && i.Descriptor.NonVolatileGroupId == function.Group))
                    {
                        _nonVolatileValues[item.Descriptor.Name.DisplayName] = string.Join(" ", item.Elements.Select(e => e.AsString()));
                    }
                }
                if (function.Descriptor is LegacyFunction1Descriptor legacy1)
                {
                    ItemOf(legacy1.InvokeParameterDescriptor).Elements[0] = new TextValue(LegacyFunction1Descriptor.InvokeReadyValue.ToString());
                    ItemOf(legacy1.ResultParameterDescriptor).Elements[0] = new TextValue(LegacyFunction1Descriptor.ReadyValue.ToString());
                }
                else
                {
                    ItemOf(function.Descriptor.InvokeParameterDescriptor).Elements[0] = new TextValue(LegacyFunction2Descriptor.ReadyValue.ToString());
                }
            }
        }

        private Item ItemOf(ParameterDescriptor descriptor)
        {
            Item item;
            var handle = descriptor?.CommunicationProperties?.ServlinkHandle;
            return handle.HasValue && _items.TryGetValue(handle.Value, out item) ? item : null;
        }

        #endregion
    }
}
