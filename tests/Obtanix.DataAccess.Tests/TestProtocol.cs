// An in-test protocol for the parameter document: a device whose memory is a byte array per
// XCP address, reached through a session whose requests complete on a pumped
// synchronization context, so that reads and writes are asynchronous as on a real link.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.DataAccess.Tests
{
    /// <summary>The device: memory by address, addresses that refuse writes, and a request count.</summary>
    sealed class TestDevice
    {
        /// <summary>
        /// An address that is absent reads as "not found" in the basic and array caches.
        /// Device.Load on such an address throws KeyNotFoundException.
        /// </summary>
        public readonly Dictionary<uint, byte[]> Memory = new Dictionary<uint, byte[]>();
        /// <summary>
        /// Checked by the basic and array caches only. The logic manager cache writes regardless.
        /// </summary>
        public readonly HashSet<uint> WriteProtected = new HashSet<uint>();
        /// <summary>
        /// Incremented only by TestBasicCache reads. Array and logic manager reads are not counted.
        /// </summary>
        public int Reads;
        /// <summary>
        /// Counted by successful basic and array writes, not by logic manager writes.
        /// </summary>
        public int Writes;
        /// <summary>
        /// The event parameter rereads Events only when this number differs from the value it last
        /// saw.
        /// </summary>
        public int EventState;
        public readonly List<TextValue[]> Events = new List<TextValue[]>();
        public readonly List<string> Commands = new List<string>();

        /// <summary>
        /// Encodes through the given type and replaces the whole entry. Store(SpeedAddress, Int32,
        /// "900") followed by Load gives "900" back.
        /// </summary>
        public void Store(uint address, IDataTypeDescriptor type, TextValue value)
        {
            var stream = new MemoryDataStream(true);
            type.WriteValueToStream(value, stream);
            Memory[address] = stream.EncodedData;
        }

        public TextValue Load(uint address, IDataTypeDescriptor type)
        {
            return type.ReadValueFromStream(new MemoryDataStream(Memory[address], true));
        }
    }

    /// <summary>A session to the test device; requests complete on the pump context while connected.</summary>
    sealed class TestSession : ISession
    {
        private SessionConnectedDelegate _connected;
        /// <summary>
        /// Replaced by a new Status on every change rather than mutated.
        /// </summary>
        private Status _status = new Status(Status.SessionStatus.Initial);

        public TestSession(TestDevice device, ISidDocument sidDocument)
        {
            Device = device;
            SidDocument = sidDocument;
        }

        public TestDevice Device { get; }

        /// <summary>
        /// Defaults to int.MaxValue, so AuthorizedAt is true for every level until a test lowers
        /// it.
        /// </summary>
        public int AuthorizedLevel { get; set; } = int.MaxValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public event SessionConnectedDelegate Connected
        {
            add
            {
                _connected += value;
                // A handler added after Connect is called at once with false, so late subscribers
                // still learn the session is connected.
                if (IsConnected)
                {
                    value(this, false);
                }
            }
            remove { _connected -= value; }
        }

        public event Action<ISession> Reconnecting;
        public event Action<ISession> SidRequested;
        public event Action<ISession> IdentifyingDevice;
        public event Action<ISession> Disposed;
        public event Action<ISession> Aborted;
        public event Action<ISession> DeviceIdentityChanged;
        public event SessionCredentialsRequiredDelegate CredentialsRequested;
        public event SessionFingerPrintConfirmationRequiredDelegete FingerPrintConfirmationRequested;

        public string Identifier => "test-1";
        public bool IsConnected => _status.IsConnectedStatus;
        public bool IsDisposed => _status.IsDisposedStatus;
        public bool IsLoggedInWithCredentials => false;
        public string DeviceId => "device-1";
        public string DeviceNetworkId => "device-1-test-1";
        public ApplicationIdentifier ApplicationId => SidDocument.Identifier;
        public ISidDocument SidDocument { get; set; }
        public ISecurity Security => null;
        public Status Status => _status;
        public string CommunicationStatistics => string.Empty;
        public bool SupportsSecurityLogIn => false;
        public bool SupportsSaveValues => true;
        public bool SupportsLockIO => false;
        public int SaveCount;

        public void Connect()
        {
            // Read before the status changes, so handlers can tell a reconnect (true) from a first
            // connect (false).
            bool wasReconnecting = _status.IsReconnectingStatus;
            SetStatus(Status.SessionStatus.Connected);
            _connected?.Invoke(this, wasReconnecting);
        }

        /// <summary>The link drops: pending requests are lost, and the session waits to reconnect.</summary>
        public void Drop()
        {
            // Requests already posted are not cancelled. When pumped, they find IsConnected false
            // and do nothing, so their completion callbacks never fire.
            SetStatus(Status.SessionStatus.Reconnecting);
            Reconnecting?.Invoke(this);
        }

        public void Dispose()
        {
            SetStatus(Status.SessionStatus.Disposed);
            Disposed?.Invoke(this);
        }

        /// <summary>Runs the request later, unless the link has dropped meanwhile.</summary>
        public void Request(Action request)
        {
            // The connection is checked when the request runs, not when it is posted. A Drop
            // between posting and Pump discards the request.
            SynchronizationContextProvider.Singleton.Context.Post(state =>
            {
                if (IsConnected)
                {
                    request();
                }
            }, null);
        }

        public void CreateSecurity() { }
        public bool AuthorizedAt(int level) => level <= AuthorizedLevel;
        /// <summary>
        /// Reset and GetRunStatus answer synchronously with NotSupported. LockIO throws instead.
        /// </summary>
        public void Reset(Action<SessionRequestResult> resetFinished) => resetFinished(SessionRequestResult.NotSupported);
        public void GetRunStatus(GetRunStatusResult getRunStatusFinished) => getRunStatusFinished(SessionRequestResult.NotSupported, true);
        public IDisposable LockIO(Action<SessionRequestResult> lockIOFinished, Action<string> lockIOFailed) => throw new NotSupportedException();

        public IDisposable SaveValues(Action<SessionRequestResult> saveFinished, Action<string> saveFailed)
        {
            // SaveCount grows only when the context is pumped. The returned handle is null, and
            // saveFailed is never called.
            Request(() =>
            {
                SaveCount++;
                saveFinished(SessionRequestResult.Succeeded);
            });
            return null;
        }

        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed) => false;

        /// <summary>
        /// Raising PropertyChanged for Status lets observers react to Connect, Drop and Dispose
        /// alike.
        /// </summary>
        private void SetStatus(Status.SessionStatus status)
        {
            _status = new Status(status);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
        }
    }

    /// <summary>Reads and writes one value at the descriptor's XCP address, as a protocol cache does.</summary>
    sealed class TestBasicCache : BasicParameterValueCache
    {
        private readonly uint _address;
        /// <summary>
        /// _read and _write hold one token object per request in flight. A posted callback acts
        /// only if its token is still current, so an abort, which nulls the token, or a newer
        /// request turns an older callback into a no-op.
        /// </summary>
        private object _read;
        private object _write;

        public TestBasicCache(ISession session, ParameterDescriptor descriptor)
            : base(session, descriptor)
        {
            _address = descriptor.CommunicationProperties.XcpAddress.Value;
        }

        private TestSession TestSession => (TestSession)Session;

        public override bool IsWriting => _write != null;

        public override IBasicParameterValueCache Clone() => new TestBasicCache(Session, Descriptor);

        public override void UpdateValue(int priority)
        {
            // Allows at most one read in flight and none while disconnected. The priority argument
            // is not used.
            if (_read != null || Session == null || !Session.IsConnected)
            {
                return;
            }
            var read = _read = new object();
            TestSession.Request(() =>
            {
                if (_read != read)
                {
                    return;
                }
                _read = null;
                var device = TestSession.Device;
                device.Reads++;
                byte[] bytes;
                bool found = device.Memory.TryGetValue(_address, out bytes);
                // A missing address finishes the read as unsuccessful with no stream.
                UpdateFinished(found, found ? new MemoryDataStream(bytes, true) : null);
            });
        }

        public override void AbortReadRequest()
        {
            _read = null;
        }

        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            // The value is encoded when the write is requested, so later changes to the caller's
            // value do not affect what reaches memory.
            var stream = new MemoryDataStream(true);
            Descriptor.DataTypeDescriptor.WriteValueToStream(value, stream);
            // A second BeginWrite before Pump replaces the token, so the first write never reaches
            // the device and never completes.
            var write = _write = new object();
            TestSession.Request(() =>
            {
                if (_write != write)
                {
                    return;
                }
                _write = null;
                var device = TestSession.Device;
                if (device.WriteProtected.Contains(_address))
                {
                    // A refused write leaves memory and the Writes counter unchanged.
                    WriteOperationFinished(false, (DataStream)null);
                    return;
                }
                device.Writes++;
                // The same encoded stream is stored and passed to WriteOperationFinished.
                device.Memory[_address] = stream.EncodedData;
                WriteOperationFinished(true, stream);
            });
        }

        protected override void AbortWrite()
        {
            _write = null;
        }
    }

    /// <summary>Reads and writes a whole array at the descriptor's XCP address.</summary>
    sealed class TestArrayCache : IArrayParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;
        private readonly IArrayDescriptor _type;
        /// <summary>
        /// A local copy of the elements. A null element means that element is unvalued, and
        /// IsValued needs all of them non-null.
        /// </summary>
        private readonly TextValue[] _values;
        private WriteFinishedDelegate _writeFinished;
        /// <summary>
        /// A single flag rather than a token. AbortReadRequest clears it, and the posted callback
        /// then returns.
        /// </summary>
        private bool _reading;

        public TestArrayCache(TestSession session, ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            _type = (IArrayDescriptor)descriptor.DataTypeDescriptor;
            _values = new TextValue[_type.Size];
            Session = session;
            // After a drop, the values become unvalued and any pending write is forgotten without
            // its callback.
            session.Reconnecting += s => { BeUnvalued(); _writeFinished = null; };
        }

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;

        public ISession Session { get; set; }
        public DateTime ValueUpdatedTime { get; set; }
        private TestSession TestSession => (TestSession)Session;
        private uint Address => _descriptor.CommunicationProperties.XcpAddress.Value;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated) => ValueUpdated += valueUpdated;
        public TextValue GetElementValue(uint index) => _values[index];
        /// <summary>
        /// Returns a copy, so callers cannot change the cached elements.
        /// </summary>
        public TextValue TextValue => new TextValue((TextValue[])_values.Clone());
        public bool IsValued => Array.TrueForAll(_values, v => v != null);
        public bool IsReadRestricted => !Session.AuthorizedAt(_descriptor.ReadSecurityLevel);
        public bool IsWriteRestricted => !Session.AuthorizedAt(_descriptor.WriteSecurityLevel);
        public bool IsWriting => _writeFinished != null;
        public bool IsMultiParameterArray => false;
        public bool CanWriteAtomically => true;
        public bool HasChanges => false;
        public void ClearChanges() { }
        public void UpdateValue() => UpdateValue(250);
        public void AbortReadRequest() => _reading = false;
        public void AbortWriteRequest() => _writeFinished = null;
        public void BeUnvalued() => Array.Clear(_values, 0, _values.Length);

        public void UpdateValue(int priority)
        {
            // Skips the read while one is pending or the session is disconnected.
            if (_reading || !Session.IsConnected)
            {
                return;
            }
            _reading = true;
            TestSession.Request(() =>
            {
                if (!_reading)
                {
                    return;
                }
                _reading = false;
                byte[] bytes;
                if (TestSession.Device.Memory.TryGetValue(Address, out bytes))
                {
                    // Decoded elements overwrite the cache from index 0. A missing address clears
                    // every element instead.
                    _type.ReadValueFromStream(new MemoryDataStream(bytes, true)).Elements.CopyTo(_values, 0);
                }
                else
                {
                    BeUnvalued();
                }
                ValueUpdatedTime = DateTime.Now;
                ValueUpdated?.Invoke(this);
            });
        }

        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            if (!Session.IsConnected)
            {
                writeFinished?.Invoke(false);
                return;
            }
            // A null callback becomes a no-op, so IsWriting stays true while the write is pending.
            _writeFinished = writeFinished ?? (ok => { });
            TestSession.Request(() =>
            {
                // Taken and cleared before use. An abort or Drop that nulled it makes this request
                // return without touching the device.
                var finished = _writeFinished;
                _writeFinished = null;
                if (finished == null)
                {
                    return;
                }
                var device = TestSession.Device;
                // Refuses out-of-range slices. With 4 elements, beginIndex 2 and three values, 2 +
                // 3 = 5 > 4, so the write fails.
                if (device.WriteProtected.Contains(Address) || beginIndex + newValues.Length > _values.Length)
                {
                    finished(false);
                    return;
                }
                // Read-modify-write: only the slice changes on the device. Load throws if the
                // address was never stored.
                var all = device.Load(Address, _type).Elements;
                Array.Copy(newValues, 0, all, beginIndex, newValues.Length);
                device.Store(Address, _type, new TextValue(all));
                device.Writes++;
                // The cache is updated only after the device store, and before listeners and the
                // callback run.
                Array.Copy(newValues, 0, _values, beginIndex, newValues.Length);
                ValueUpdated?.Invoke(this);
                Changed?.Invoke();
                finished(true);
            });
        }
    }

    /// <summary>Reads and writes a logic manager value in its device form at the descriptor's XCP address.</summary>
    sealed class TestLogicManagerCache : ILogicManagerParameterValueCache
    {
        private readonly LogicManagerDescriptor _descriptor;
        private LogicManagerValue _value;
        private bool _writing;

        public TestLogicManagerCache(TestSession session, LogicManagerDescriptor descriptor)
        {
            _descriptor = descriptor;
            Session = session;
        }

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;

        public ISession Session { get; set; }
        public DateTime ValueUpdatedTime { get; set; }
        public LogicManagerValue Value => _value;
        public bool IsReadRestricted => false;
        public bool IsWriteRestricted => false;
        public bool IsWriting => _writing;
        public bool HasChanges => false;
        private TestSession TestSession => (TestSession)Session;
        private uint Address => _descriptor.CommunicationProperties.XcpAddress.Value;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated) => ValueUpdated += valueUpdated;
        public void ClearChanges() { }
        public void UpdateValue() => UpdateValue(250);
        public void AbortReadRequest() { }
        public void AbortWriteRequest() => _writing = false;
        public void BeUnvalued() => _value = null;

        public void UpdateValue(int priority)
        {
            // No in-flight guard and no connection check here. Request still discards the read if
            // the session is disconnected when pumped, and a missing address leaves Value null.
            TestSession.Request(() =>
            {
                byte[] bytes;
                _value = TestSession.Device.Memory.TryGetValue(Address, out bytes)
                    ? new LogicManagerValue(new MemoryDataStream(bytes, true), _descriptor)
                    : null;
                ValueUpdated?.Invoke(this);
            });
        }

        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            // Invalid values throw synchronously, before anything is posted.
            if (!LogicManagerValue.IsValid(value, _descriptor))
            {
                throw new ArgumentException("Invalid logic manager value " + value);
            }
            var stream = new MemoryDataStream(true);
            value.WriteToStream(stream);
            _writing = true;
            TestSession.Request(() =>
            {
                // AbortWriteRequest only clears this flag, so an aborted write still stores when
                // pumped. WriteProtected is not consulted, and Writes is not counted.
                _writing = false;
                TestSession.Device.Memory[Address] = stream.EncodedData;
                // Rebuilt from the stored bytes, so Value shows what decoding the device form
                // yields.
                _value = new LogicManagerValue(new MemoryDataStream(stream.EncodedData, true), _descriptor);
                ValueUpdated?.Invoke(this);
                Changed?.Invoke();
                writeFinished?.Invoke(true);
            });
        }
    }

    /// <summary>The device's event list: a state word, and the events read only when it changed.</summary>
    sealed class TestEventStatusParameter : EventStatusParameter
    {
        /// <summary>
        /// The EventState value from the last full read.
        /// </summary>
        private int _state;
        private bool _updating;

        public TestEventStatusParameter(TestSession session, EventStatusDescriptor descriptor)
            : base(session, descriptor)
        {
        }

        private TestSession TestSession => (TestSession)Session;

        protected override bool IsUpdating => _updating;

        protected override void AbortReadRequest() => _updating = false;

        protected override void BeginReadEventsState()
        {
            _updating = true;
            TestSession.Request(() =>
            {
                _updating = false;
                var device = TestSession.Device;
                // The first read always loads. Later reads reload only if EventState moved. For
                // example, 0 then 0 reports no change, while 0 then 1 rebuilds Values.
                if (!IsInitialRead && device.EventState == _state)
                {
                    SignalUpdated(false);
                    return;
                }
                IsInitialRead = false;
                _state = device.EventState;
                // Values is rebuilt from scratch, one Structure per device event array.
                Values.Clear();
                foreach (var e in device.Events)
                {
                    Values.Add(new Structure(e));
                }
                SignalUpdated(true);
            });
        }

        protected override void Command(EventStatusDescriptor.CommandDescriptor command, int eventId)
        {
            TestSession.Request(() =>
            {
                // Recorded as name and id, for example "Acknowledge:7", before the list is reread.
                TestSession.Device.Commands.Add(command.Name + ":" + eventId);
                BeginCommand(command);
            });
        }

        protected override void BeginCommand(EventStatusDescriptor.CommandDescriptor command)
        {
            UpdateValue();
        }
    }

    /// <summary>
    /// Maps each descriptor kind to a test cache. The array, event and logic manager paths cast the
    /// session to TestSession at creation and throw for any other session. The basic cache casts
    /// only when it first posts a request.
    /// </summary>
    sealed class TestParameterBuilder : IParameterBuilder
    {
        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            => new BasicParameter(new TestBasicCache(session, descriptor), descriptor, paramDocument);

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            => new ArrayParameter(new TestArrayCache((TestSession)session, descriptor), descriptor, paramDocument);

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session)
            => new TestEventStatusParameter((TestSession)session, descriptor);

        public ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            => new LogicManagerParameter(new TestLogicManagerCache((TestSession)session, descriptor), descriptor, paramDocument.ParameterWriteScheduler);

        /// <summary>
        /// Structure parameters are not supported here and come back null.
        /// </summary>
        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument) => null;

        public bool IsCompatibleWithSession(ISession session) => session is TestSession;
    }
}
