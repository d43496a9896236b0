/*
 * Tests that settings move between a settings file and a live CANopen node on a loopback bus. The
 * constructor builds the node and a SID describing two of its objects. It then finds the network
 * registered for the loopback channel and connects it. It pumps a PumpContext until the device
 * behind the new session has a parameter document. Both tests then run a settings procedure
 * against that document and pump the same context until the success or failure callback fires.
 * Dispose undoes the setup and restores the test runner's synchronization context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using LoopbackCan;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Tests;
using Xunit;
using static Obtanix.Settings.Tests.SettingsFileTests;

namespace Obtanix.Settings.Tests
{
    /// <summary>
    /// Settings saved from and loaded into a device: a CANopen node on a loopback bus, reached
    /// through the CAN network the program builds (whose documents hand out DeviceSettings).
    /// </summary>
    public sealed class DeviceSettingsTests : IDisposable
    {
        /// <summary>
        /// Object indexes on the node. Their decimal forms, 2097153 and 2097408, are the
        /// CANopenMultiplexor values in the SID below, which ties Motor.Speed and Motor.Label to
        /// these objects.
        /// </summary>
        private const uint Speed = 0x200001, Label = 0x200100;

        private readonly TestFiles _files = new TestFiles();
        private readonly PumpContext _context = new PumpContext();
        private readonly LoopbackBus _bus = new LoopbackBus();
        private readonly CanOpenNode.CanOpenNode _node;
        private readonly LoopbackCanChannelBuilder _builder;
        private readonly INetwork _network;
        private readonly IParameterDocument _document;
        /// <summary>
        /// Captured at field initialisation, before the constructor replaces the thread's context,
        /// so Dispose can put the runner's own context back.
        /// </summary>
        private readonly SynchronizationContext _testContext = SynchronizationContext.Current;

        public DeviceSettingsTests()
        {
            // The provider singleton and the thread's current context both point at the same
            // PumpContext. The connection and the procedures only make progress while a test pumps
            // it.
            SynchronizationContextProvider.Singleton.Context = _context;
            SynchronizationContext.SetSynchronizationContext(_context);
            _node = new CanOpenNode.CanOpenNode(_bus, 5, 368, 1234, "5418-1000");
            // The device values (1500, "pump") differ from the SID's initial values (100, "none"),
            // so a test can tell a value read from the node from a default.
            _node.SetObject(Speed, BitConverter.GetBytes((short)1500), true);
            // Padded with NULs to 8 bytes, the byte count of an ASCII string with MaximumSize 7
            // (SidDocumentTests shows MaximumSize 7 giving ByteCount 8).
            _node.SetObject(Label, Encoding.ASCII.GetBytes("pump".PadRight(8, '\0')), true);
            var sid = _files.Sid("Pump Version-1", TestFiles.Namespace("Motor",
                "<DataItem Name=\"Speed\" Access=\"ReadWrite\"><Integer Size=\"16\" IsSigned=\"true\" /><CommunicationProperties CANopenMultiplexor=\"2097153\" /><InitialValue>100</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>",
                "<DataItem Name=\"Label\" Access=\"ReadWrite\"><String MaximumSize=\"7\" Encoding=\"ASCII\" /><CommunicationProperties CANopenMultiplexor=\"2097408\" /><InitialValue>none</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>"));

            _builder = LoopbackCanChannelBuilder.Register(_bus, "settings");
            _network = CanNetwork.CreateNetworks(new MemoryPropertiesStore(), new ICanApplicationProtocolFactory[] { new CanOpen.ApplicationProtocolFactory() }, false)
                .Single(n => n.ToString() == "Loopback - settings");
            ((CanNetwork.NetworkProperties)_network.Properties).CurrentProtocol = new CanOpenProtocolProperties(TimeSpan.FromSeconds(5));
            ISession session = null;
            // Subscribed before Connect, so the session is captured, and its SID request answered
            // with the hand-made document, as soon as the session appears.
            _network.SessionCreated += created =>
            {
                session = created;
                created.SidRequested += s => s.SidDocument = sid;
            };
            _network.Connect(true, failure => throw new Exception(failure));
            _node.Start();
            // The node is started only after Connect. The constructor fails unless both the
            // session and its device's parameter document appear while the context is pumped.
            Assert.True(_context.PumpUntil(() => session != null && _network.GetDevice(session)?.ParameterDocument != null), "The node did not connect.");
            _document = _network.GetDevice(session).ParameterDocument;
        }

        public void Dispose()
        {
            // Teardown runs in reverse of setup: network, node, channel registration, temporary
            // files, then the original synchronization context.
            _network.Dispose();
            _node.Dispose();
            _builder.Unregister();
            _files.Dispose();
            SynchronizationContext.SetSynchronizationContext(_testContext);
        }

        [Fact]
        public void TheDevicesSettingsAreSavedToAFile()
        {
            var path = _files.PathOf("device.wset");
            string failure = null;
            var saved = false;
            var procedure = new SaveSettingsProcedure(_document, new SettingsFile(path), saveDate: true, saveNotes: true, successCallback: () => saved = true, failureCallback: f => failure = f);
            // The save pauses at ReadyForNotes until ContinueSaveWithNotes supplies the text.
            // Without this handler neither callback would fire and the pump would give up.
            procedure.ReadyForNotes += () => procedure.ContinueSaveWithNotes("read from the pump");

            procedure.Start();

            Assert.True(_context.PumpUntil(() => saved || failure != null));
            Assert.Null(failure);
            var settings = Open(path);
            Assert.Equal("Pump Version-1", settings.SidSpecification);
            Assert.Equal("read from the pump", settings.Notes);
            // 1500 rather than the SID's initial 100 shows that the value was read from the node.
            Assert.Equal("1500", settings.Parameter(Name("Motor.Speed")).TextValue.AsString());
            Assert.Equal("pump", settings.Parameter(Name("Motor.Label")).TextValue.AsString());
        }

        [Fact]
        public void AFilesSettingsAreLoadedIntoTheDevice()
        {
            var settings = new SettingsFile(_document.SidDocument) { FilePath = _files.PathOf("load.wset") };
            // Only Speed is changed. Label keeps the SID's initial "none", so loading also
            // overwrites the node's "pump".
            settings.Parameter(Name("Motor.Speed")).WriteValue(new TextValue("-900"), null, null);
            Save(settings);
            string failure = null;
            var loaded = false;
            var written = new List<int>();
            var procedure = new LoadSettingsProcedure(new SettingsFile(settings.FilePath), _document, () => loaded = true, f => failure = f, null, null, true, true, null, false);
            procedure.SettingWritten += written.Add;

            procedure.Start();

            Assert.True(_context.PumpUntil(() => loaded || failure != null));
            Assert.Null(failure);
            // Two SettingWritten notifications are expected, carrying 1 then 2, one for each of
            // the two settings the file holds.
            Assert.Equal(new[] { 1, 2 }, written);
            Assert.Equal(-900, BitConverter.ToInt16(_node.GetObject(Speed), 0));
            Assert.Equal("none", Encoding.ASCII.GetString(_node.GetObject(Label)).TrimEnd('\0'));
        }
    }
}
