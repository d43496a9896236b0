/*
 * Integration tests that drive an XCP session against the simulated slave inside Device:
 * connecting, reading and writing scalars and arrays, reading the event list, seed-and-key unlock,
 * reset, refused writes, losing and regaining the device, retries, and empty frames. Each test
 * first sets up slave memory or behaviour, then connects and waits with Await for a named state
 * such as "Connected". Call turns a callback into a returned value, and Run evaluates an
 * expression whose result the tests assert. The assembly attribute runs the tests in this assembly
 * one at a time.
 */
using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obtanix.Xcp.Tests
{
    public class XcpSessionTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own device, which Dispose releases.
        /// </summary>
        private readonly Device _device = new Device();

        public void Dispose()
        {
            _device.Dispose();
        }

        [Fact]
        public void ConnectsAndIdentifiesTheDevice()
        {
            _device.Connect();

            Assert.True(_device.Await("Connected"));
            Assert.Equal(new ApplicationIdentifier("MyApp_1.0", ".sid"), _device.Session.ApplicationId);
            Assert.Same(_device.Sid, _device.Session.SidDocument);
            Assert.True(_device.Session.IsConnected);
        }

        [Fact]
        public void ReadsAndWritesAValue()
        {
            // The value goes into slave memory before connecting, so the first read must return
            // it.
            _device.Slave.Write(Device.Speed, BitConverter.GetBytes((short)-1234));
            _device.Connect();
            Assert.True(_device.Await("Connected"));
            var speed = _device.Parameter("Cal.Speed");

            Assert.Equal("-1234", _device.Read(speed).AsString());

            // The write callback reports success, and the two bytes in slave memory then hold
            // 4321.
            Assert.True(_device.Call<bool>(done => speed.WriteValue(new TextValue("4321"), ok => done(ok), null)));
            Assert.Equal(BitConverter.GetBytes((short)4321), _device.Slave.Read(Device.Speed, 2));
            Assert.Equal("4321", _device.Read(speed).AsString());
        }
        [Fact]
        public void ReadsAndWritesAnArray()
        {
            // Twelve shorts, 10 through 120, fill 24 bytes of slave memory.
            _device.Slave.Write(Device.Curve, Enumerable.Range(1, 12).SelectMany(i => BitConverter.GetBytes((short)(i * 10))).ToArray());
            _device.Connect();
            Assert.True(_device.Await("Connected"));
            var curve = _device.ArrayParameter("Cal.Curve");

            Assert.Equal("10 20 30 40 50 60 70 80 90 100 110 120", _device.Read(curve).AsString());

            // Ten elements from index 2 take a DOWNLOAD and a DOWNLOAD_NEXT in one block.
            var values = Enumerable.Range(0, 10).Select(i => new TextValue((-i * 3).ToString())).ToArray();
            Assert.True(_device.Call<bool>(done => curve.WriteValues(2, values, ok => done(ok), null)));
            // Elements 0 and 1 keep 10 and 20. Value i of the written array lands at index 2 + i,
            // so i = 0 writes 0 at index 2 and i = 9 writes -27 at index 11.
            var expected = new short[] { 10, 20, 0, -3, -6, -9, -12, -15, -18, -21, -24, -27 };
            Assert.Equal(expected.SelectMany(BitConverter.GetBytes).ToArray(), _device.Slave.Read(Device.Curve, 24));
            Assert.Equal(string.Join(" ", expected), _device.Read(curve).AsString());
        }

        [Fact]
        public void ReadsTheEventList()
        {
            // The four words form two events of two words each, which gives the two entries read
            // back as "11 5" and "12 1".
            SetEvents(7, new ushort[] { 11, 5, 12, 1 });
            _device.Connect();
            Assert.True(_device.Await("Connected"));
            var descriptor = (EventStatusDescriptor)_device.Sid.EventStatusDescriptors[new ParameterName("Events.Alarms")];
            var alarms = _device.Factory.ParameterBuilder.EventStatusParameter(descriptor, _device.Session);

            var events = ReadEvents(alarms);
            Assert.Equal(new[] { "11 5", "12 1" }, events.Select(e => string.Join(" ", e.Value.Select(v => v.AsString()))));
            Assert.Equal("3", alarms.ExtractAttributeValue(events[0], descriptor.Attributes[1]).AsString());

            // A new state word makes the list be read again.
            SetEvents(8, new ushort[0]);
            Assert.Empty(ReadEvents(alarms));
        }

        /// <summary>
        /// The state is written as a four-byte int followed by a two-byte entry count of
        /// events.Length / 2. An odd length would leave its last word uncounted, since 3 / 2 is 1.
        /// </summary>
        private void SetEvents(int state, ushort[] events)
        {
            _device.Slave.Write(Device.EventState, BitConverter.GetBytes(state).Concat(BitConverter.GetBytes((short)(events.Length / 2))).ToArray());
            _device.Slave.Write(Device.EventList, events.SelectMany(BitConverter.GetBytes).ToArray());
        }

        /// <summary>
        /// The handler unsubscribes itself before completing, so later status changes cannot call
        /// done a second time. It is attached before UpdateValue, so a change raised during that
        /// call is still caught.
        /// </summary>
        private IStructure[] ReadEvents(IEventStatusParameter alarms)
        {
            return _device.Call<IStructure[]>(done =>
            {
                Action<IStructure[]> changed = null;
                changed = events =>
                {
                    alarms.StatusChanged -= changed;
                    done(events);
                };
                alarms.StatusChanged += changed;
                alarms.UpdateValue();
            });
        }

        [Fact]
        public void UnlocksWithAKeyComputedFromTheSeed()
        {
            _device.Slave.ProtectedResources = XcpSlave.XcpSlave.CalPag;
            // With CAL/PAG protected, the connect has to unlock it through the seed-key library
            // before the write below can succeed.
            _device.Connect(seedKeyLibrary: Device.SeedKeyLibraryPath);

            Assert.True(_device.Await("Connected"));
            Assert.True(_device.Call<bool>(done => _device.Parameter("Cal.Speed").WriteValue(new TextValue("7"), ok => done(ok), null)));
        }

        [Fact]
        public void AbortsWhenTheKeyIsRefused()
        {
            _device.Slave.ProtectedResources = XcpSlave.XcpSlave.CalPag;
            // With this salt set, the test expects the connect to end in "Aborted" and the session
            // to be disposed.
            _device.Slave.KeySalt = 0x33;
            _device.Connect(seedKeyLibrary: Device.SeedKeyLibraryPath);

            Assert.True(_device.Await("Aborted"));
            Assert.True(_device.Run(() => _device.Session.IsDisposed));
        }

        [Fact]
        public void ResetsTheDeviceAndReconnects()
        {
            _device.Connect();
            Assert.True(_device.Await("Connected"));

            // Reset reports Succeeded to its callback, and the device then passes through
            // "Reconnected".
            Assert.Equal(SessionRequestResult.Succeeded, _device.Call<SessionRequestResult>(done => _device.Session.Reset(done)));
            Assert.True(_device.Await("Reconnected"));
        }

        [Fact]
        public void RefusedWriteReportsFailureAndRereadsTheValue()
        {
            _device.Slave.Write(Device.Version, BitConverter.GetBytes((ushort)3));
            _device.Connect();
            Assert.True(_device.Await("Connected"));
            var version = _device.Parameter("Cal.Version");

            // The refused write reports false, slave memory still holds 3, and a fresh read
            // returns 3.
            Assert.False(_device.Call<bool>(done => version.WriteValue(new TextValue("4"), ok => done(ok), null)));
            Assert.Equal(BitConverter.GetBytes((ushort)3), _device.Slave.Read(Device.Version, 2));
            Assert.Equal("3", _device.Read(version).AsString());
        }

        [Fact]
        public void ReportsTheLostDeviceAndReconnectsWhenItAnswersAgain()
        {
            _device.Slave.Write(Device.Speed, BitConverter.GetBytes((short)5));
            _device.Connect();
            Assert.True(_device.Await("Connected"));
            var speed = _device.Parameter("Cal.Speed");

            // A silent slave makes the update go unanswered, so the session reports "Reconnecting"
            // and the parameter loses its value.
            _device.Slave.Silent = true;
            _device.Run(() => speed.UpdateValue());
            Assert.True(_device.Await("Reconnecting"));
            Assert.False(_device.Run(() => speed.IsValued));

            // Once the slave answers again, the session reconnects and the earlier value 5 reads
            // back.
            _device.Slave.Silent = false;
            Assert.True(_device.Await("Reconnected"));
            Assert.Equal("5", _device.Read(speed).AsString());
        }

        [Fact]
        public void ReportsTheLostDeviceWhenOnlyTheSynchOfARetriedCommandIsAnswered()
        {
            _device.Connect();
            Assert.True(_device.Await("Connected"));
            var speed = _device.Parameter("Cal.Speed");

            // The slave leaves this command unanswered, and the session must treat the device as
            // lost.
            _device.Slave.Unanswered = 0xF4; // SHORT_UPLOAD
            _device.Run(() => speed.UpdateValue());
            Assert.True(_device.Await("Reconnecting"));
        }

        [Fact]
        public void WritesTheWholeValueWhenAShortDownloadIsRetriedAfterATimeout()
        {
            _device.Connect();
            Assert.True(_device.Await("Connected"));
            var speed = _device.Parameter("Cal.Speed");

            // The first SHORT_DOWNLOAD goes unanswered; the device answers again before the retry.
            _device.Slave.Unanswered = 0xED;
            // Clearing Unanswered after 500 ms lets the retry through, and the whole two-byte
            // value must still arrive.
            System.Threading.Tasks.Task.Delay(500).ContinueWith(t => _device.Slave.Unanswered = null);
            Assert.True(_device.Call<bool>(done => speed.WriteValue(new TextValue("321"), ok => done(ok), null)));
            Assert.Equal(BitConverter.GetBytes((short)321), _device.Slave.Read(Device.Speed, 2));
        }

        [Fact]
        public void RetriesTheConnectWhenSendingTheRequestThrows()
        {
            // The first request and its retry fail as with an absent CAN adapter; the third is answered.
            var builder = new ConnectionBuilder(new FailingChannel { Failures = 2 }, null);
            Assert.NotNull(_device.Call<Connection>(done => builder.CreateConnection((connection, reply) => done(connection))));
        }

        private sealed class FailingChannel : ITransportChannel
        {
            public int Failures;
            public event TransportMessageReceived MessageReceived;
            public System.Threading.SynchronizationContext SynchronizationContext => SynchronizationContextProvider.Singleton.Context;
            public string Identifer => "failing";
            /// <summary>
            /// The post-decrement makes Failures = 2 throw on the first call (now 1) and the second
            /// (now 0), then pass on the third, since 0 &gt; 0 is false.
            /// </summary>
            public void Clear() { if (Failures-- > 0) throw new InvalidOperationException("Device not present"); }
            /// <summary>
            /// Send does not raise MessageReceived itself; it posts a fixed eight-byte reply
            /// through the synchronization context.
            /// </summary>
            public void Send(byte[] data) => SynchronizationContext.Post(state => MessageReceived(this, new byte[] { 0xFF, 0, 0, 8, 8, 0, 1, 1 }), null);
            public void Dispose() { }
        }

        [Fact]
        public void TakesEmptyFramesFromTheDevice()
        {
            _device.Slave.Write(Device.Speed, BitConverter.GetBytes((short)5));
            // Even with empty frames coming from the slave, the connect and the read of 5 must
            // succeed.
            _device.Slave.SendsEmptyFrames = true;
            _device.Connect();

            Assert.True(_device.Await("Connected"));
            Assert.Equal("5", _device.Read(_device.Parameter("Cal.Speed")).AsString());
        }
    }
}
