using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LoopbackCan;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tcp;
using Obtanix.Tests;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Wizard;
using Xunit;
using static Obtanix.Tests.SRecordWriter;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// The device-connection layer as a headless client (022 Automation) runs it: the networks of
    /// NetworkCollection, a DeviceBuilder that connects one to a stand-in device (XCP slave,
    /// Servlink device, CANopen node on a loopback CAN bus) and hands back its parameter document,
    /// and a FirmwareUpdateProcedure that programs the XCP slave. All session work runs on one
    /// thread, as on the application's UI thread.
    /// </summary>
    [Collection("SynchronizationContext")]
    public partial class CommunicationsTests : IDisposable
    {
        /// <summary>
        /// How long every wait and poll allows before a test fails.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);
        /// <summary>
        /// The test assembly's folder, where Demo.sid.xml and libxcpseedkey.so are looked for.
        /// </summary>
        private static readonly string OutputFolder = Path.GetDirectoryName(new Uri(typeof(CommunicationsTests).Assembly.CodeBase).LocalPath);

        /// <summary>
        /// The one thread standing in for the UI thread; network, builder and procedure calls all
        /// go through its Run.
        /// </summary>
        private readonly Loop _loop = new Loop();
        private readonly Services _services = new Services();
        /// <summary>
        /// A new folder for each test instance, holding the SID and application files that test
        /// writes; Dispose deletes it.
        /// </summary>
        private readonly string _sidFolder = Path.Combine(Path.GetTempPath(), "toolkit-comm-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Disposed in reverse order of adding, so procedures added late go before the builders and
        /// slaves they use.
        /// </summary>
        private readonly List<IDisposable> _cleanUp = new List<IDisposable>();
        /// <summary>
        /// Created on first use by Networks and disposed with the test.
        /// </summary>
        private NetworkCollection _networks;

        public CommunicationsTests()
        {
            Directory.CreateDirectory(_sidFolder);
            // Sets the loop as the context SynchronizationContextProvider hands out, until Dispose
            // clears it. The collection attribute keeps tests that share this singleton from
            // running in parallel.
            SynchronizationContextProvider.Singleton.Context = _loop;
        }

        public void Dispose()
        {
            // Each disposal runs on the loop, newest first.
            foreach (var item in Enumerable.Reverse(_cleanUp))
            {
                _loop.Run(() => item.Dispose());
            }
            if (_networks != null)
            {
                _loop.Run(() =>
                {
                    foreach (var network in _networks)
                        network.Dispose();
                });
            }
            // The loop goes after the disposals that run on it; only then is the context cleared
            // and the folder deleted with its contents.
            _loop.Dispose();
            SynchronizationContextProvider.Singleton.Context = null;
            Directory.Delete(_sidFolder, true);
        }

        [Fact]
        public void BuildsAnXcpDeviceWithTheSidOfItsApplicationFromASidFolder()
        {
            var slave = StartXcpSlave();
            // Speed sits at XcpSpeed in the slave's memory, so the build must read -1234 through
            // the SID.
            slave.Write(XcpSpeed, BitConverter.GetBytes((short)-1234));
            FormattedFile.Write(Path.Combine(_sidFolder, "MyApp_1.0.sid"), XcpSidXml);
            var network = TcpNetwork(typeof(Obtanix.Xcp.Tcp.ApplicationProtocolFactory), slave.Port);

            // Answered as 022's DeviceBuilder answers: the SID from the folder given, the first session.
            var store = new SidFileStore(null, new[] { _sidFolder });
            var result = Build(network, true, builder =>
            {
                builder.RequestForSidDocument += session => builder.ContinueWithSidDocument(store.GetSidDocument(session.ApplicationId));
                // The first session is bound under a tool device name, together with the SID
                // document the answer above supplied.
                builder.RequestToSelectDevice += n =>
                    builder.ContinueWithDevice(new DeviceBinding(n.Sessions[0], new ToolDeviceToSidSpecificationsMap(new DeviceName("toolDeviceName"), n.Sessions[0].SidDocument)));
            });

            Assert.Null(result.Failure);
            // The session's application id and the document's specification both come from the SID
            // written above.
            Assert.Equal("MyApp_1.0", result.Session.ApplicationId.Identifier);
            Assert.Equal("MyApp Version-1", result.Document.SidDocument.Specification);
            Assert.Equal("-1234", Read(result.Document, "Cal.Speed"));
        }

        [Fact]
        public void BuildsAServlinkDeviceWithTheSidReadFromTheDevice()
        {
            // Port 0 lets the device pick a free port, read back from device.Port. No builder
            // events are answered here, so the SID has to come from the device.
            var device = new ServlinkDevice.ServlinkDevice(Path.Combine(OutputFolder, "Demo.sid.xml"), IPAddress.Loopback, 0);
            _cleanUp.Add(device);
            device.Start();
            var network = TcpNetwork(typeof(Obtanix.Servlink.Tcp.ApplicationProtocolFactory), device.Port);
            // Made before the build, so its text must follow the network's connection and show the
            // session's network id.
            var status = _loop.Run(() => new CommunicationsStatusTextViewModel { Network = network });

            var result = Build(network, true);

            Assert.Null(result.Failure);
            Assert.Equal("ServlinkDemo-1", result.Document.SidDocument.Identifier.Identifier);
            Assert.Equal("1500", Read(result.Document, "Engine.Speed"));
            Assert.Equal("Connected - " + result.Session.DeviceNetworkId, _loop.Run(() => status.Text));
        }

        [Fact]
        public void BuildsACanOpenDeviceWithTheSidFoundByItsIdentifierInTheSidService()
        {
            var bus = new LoopbackBus();
            var node = new CanOpenNode.CanOpenNode(bus, 5, 368, 1234, "5418-1234");
            _cleanUp.Add(node);
            // 0x200001 is the multiplexor 2097153 of Motor.Speed in CanOpenSidXml.
            node.SetObject(0x200001, BitConverter.GetBytes((short)1500), true);
            var adapter = LoopbackCanChannelBuilder.Register(bus, "toolkit");
            _cleanUp.Add(new Unregistration(adapter));
            // Kept under another name than the application's: found by the identifier it holds.
            FormattedFile.Write(Path.Combine(_sidFolder, "pump.sid"), CanOpenSidXml);
            _services.SidProvider = new SidFileStore(_sidFolder);

            var network = _loop.Run(() =>
            {
                var n = Networks()["Loopback - toolkit"];
                ((CanNetwork.NetworkProperties)n.Properties).CurrentProtocol = new CanOpenProtocolProperties(TimeSpan.FromSeconds(5));
                return n;
            });
            node.Start();
            var result = Build(network, true);

            Assert.Null(result.Failure);
            Assert.Equal("5418-1234", result.Session.ApplicationId.Identifier);
            Assert.Equal("1500", Read(result.Document, "Motor.Speed"));
        }

        [Fact]
        public void FailsWhenNoSidIsFoundForTheDevicesApplication()
        {
            var slave = StartXcpSlave();
            var network = TcpNetwork(typeof(Obtanix.Xcp.Tcp.ApplicationProtocolFactory), slave.Port);
            // The provider reads an empty folder, so the slave's MyApp_1.0 has no SID.
            _services.SidProvider = new SidFileStore(_sidFolder);

            var result = Build(network, true);

            Assert.Equal("No SID was found for MyApp_1.0.", result.Failure);
        }

        [Fact]
        public void FailsWhenTheNetworkCannotReachADevice()
        {
            // A TCP/IP network whose protocol names no device to connect to.
            var network = _loop.Run(() => Networks()["TCP/IP"]);

            var result = Build(network, true);

            Assert.Equal("Unable to connect to TCP/IP.", result.Failure);
        }

        [Fact]
        public void ProgramsTheXcpDeviceAfterTheProgrammingLogin()
        {
            var slave = StartXcpSlave();
            // Programming is protected, so the load cannot write until RequestForProgrammingLogin
            // is answered with a successful login.
            slave.ProtectedResources = XcpSlave.XcpSlave.Pgm;
            // The image starts with the new identifier and its terminator, then 600 bytes of i × 7
            // kept to the low eight bits: 610 bytes in all.
            var image = Encoding.ASCII.GetBytes("MyApp_2.0\0").Concat(Enumerable.Range(0, 600).Select(i => (byte)(i * 7))).ToArray();
            string applicationPath = Path.Combine(_sidFolder, "MyApp_2.0.scp");
            File.WriteAllLines(applicationPath, SRecords("MyApp", slave.BaseAddress, image));
            var network = TcpNetwork(typeof(Obtanix.Xcp.Tcp.ApplicationProtocolFactory), slave.Port);
            // Connected for loading, as 022's ProgramDeviceXcp connects: without interface description.
            var device = Build(network, false);
            Assert.Null(device.Failure);

            var written = new ConcurrentQueue<long>();
            var outcome = new TaskCompletionSource<string>();
            FirmwareUpdateProcedure procedure = null;
            _loop.Run(() =>
            {
                // The events answered as 022's LoadApplicationAsync answers them.
                procedure = new FirmwareUpdateProcedure(_sidFolder, () => outcome.TrySetResult("finished"),
                    failure => outcome.TrySetResult("failed: " + failure), () => outcome.TrySetResult("cancelled"), () => false);
                // Each outcome other than finished is recorded under its own text, so a failed
                // assertion shows which path the procedure took.
                procedure.FirmwareFileInvalid += () => outcome.TrySetResult("invalid");
                procedure.RequestForSettingsPreserve += procedure.ContinueLoadWithoutSettingsPreserve;
                procedure.RequestForNetworkAndSession += () => procedure.ContinueLoadWithNetworkAndSession(device.Network, device.Session);
                procedure.UpdateCompatibilityMismatch += () => outcome.TrySetResult("mismatch");
                procedure.RequestForProgrammingLogin += factory =>
                {
                    ((Obtanix.Xcp.ProgrammingSecurityLoginOperationFactory)factory).SecurityDllPath = Path.Combine(OutputFolder, "libxcpseedkey.so");
                    // The seed-key library is loaded from the test assembly's folder. A successful
                    // login continues the load; a failed one ends the outcome.
                    factory.SecurityLoginOperation.Login(procedure.ContinueLoadAfterSecurityLogin, failure => outcome.TrySetResult("login failed: " + failure));
                };
                procedure.RequestForSidDocument += session => procedure.ContinueWithSidDocument(new NullSidDocument(session.ApplicationId));
                procedure.FirmwareWrite += written.Enqueue;
                procedure.Start(applicationPath);
            });
            _cleanUp.Add(procedure);

            Assert.Equal("finished", Wait(outcome.Task));
            Assert.Equal(image, slave.Read(slave.BaseAddress, image.Length));
            Assert.Equal("MyApp_2.0", slave.Identification);
            // Progress comes in 256-byte steps: 256, 512, then the remaining 98 bytes to reach
            // 610.
            Assert.Equal(new long[] { 256, 512, image.Length }, written.ToArray());

            // The restarted slave dropped the link: the next load on the session fails instead of
            // waiting, and the session connects again.
            var reconnected = new TaskCompletionSource<bool>();
            // wasReconnecting is true only when the session connects again after losing its link,
            // the case the test waits for.
            _loop.Run(() => device.Session.Connected += (session, wasReconnecting) =>
            {
                if (wasReconnecting)
                    reconnected.TrySetResult(true);
            });
            Assert.Equal("failed: The connection to the device was lost.", Load(device, applicationPath));
            Assert.True(Wait(reconnected.Task));
        }

        [Fact]
        public void ProgramsTheServlinkDeviceAfterTheKeyOfItsSeedAsTheFirmwareWizardAsksForIt()
        {
            var device = new ServlinkDevice.ServlinkDevice(Path.Combine(OutputFolder, "Demo.sid.xml"), IPAddress.Loopback, 0);
            _cleanUp.Add(device);
            device.Start();
            // The image names ServlinkDemo-2 and is placed at the device's application address.
            var image = Encoding.ASCII.GetBytes("ServlinkDemo-2\0").Concat(Enumerable.Range(0, 600).Select(i => (byte)(i * 3))).ToArray();
            string applicationPath = Path.Combine(_sidFolder, "ServlinkDemo-2.scp");
            File.WriteAllLines(applicationPath, SRecords("ServlinkDemo", ServlinkDevice.ServlinkDevice.ApplicationAddress, image));
            // Chosen as the wizard's DeviceSelector chooses it: with its interface description.
            var selected = Build(TcpNetwork(typeof(Obtanix.Servlink.Tcp.ApplicationProtocolFactory), device.Port), true);
            Assert.Null(selected.Failure);

            var written = new ConcurrentQueue<long>();
            var keys = new List<string>();
            var outcome = new TaskCompletionSource<string>();
            FirmwareUpdateProcedure procedure = null;
            _loop.Run(() =>
            {
                // The events answered as 009's FirmwareUpdater answers them.
                procedure = new FirmwareUpdateProcedure(_sidFolder, () => outcome.TrySetResult("finished"),
                    failure => outcome.TrySetResult("failed: " + failure), () => outcome.TrySetResult("cancelled"), () => false);
                procedure.RequestForSettingsPreserve += procedure.ContinueLoadWithoutSettingsPreserve;
                procedure.RequestForNetworkAndSession += () => procedure.ContinueLoadWithNetworkAndSession(selected.Network, selected.Session);
                procedure.UpdateCompatibilityMismatch += () => outcome.TrySetResult("mismatch");
                procedure.RequestForProgrammingLogin += factory =>
                {
                    // The wizard's SecurityLogin: the seed-key panel; a refused key may be entered again.
                    var login = new Security.LoginTypeSwitchingViewModel(factory, null, null);
                    // The login view model picks the seed-key panel for this device's factory.
                    var panel = (Security.SeedKeySecurityLoginViewModel)login.SecurityLoginPanelViewModel;
                    // The seed is a hex string with two digits per byte, so A1B2 would become
                    // 0xA1, 0xB2.
                    var seed = Enumerable.Range(0, panel.Seed.Length / 2).Select(i => Convert.ToByte(panel.Seed.Substring(2 * i, 2), 16)).ToArray();
                    // A refused key is replaced by the one ServlinkDevice computes from the seed
                    // and tried again; success continues the load.
                    panel.LogInAttemptCompleted += succeeded =>
                    {
                        if (succeeded)
                        {
                            procedure.ContinueLoadAfterSecurityLogin();
                            return;
                        }
                        panel.Key = ServlinkDevice.ServlinkDevice.KeyFor(seed);
                        keys.Add(panel.Key);
                        panel.LogIn();
                    };
                    // The first attempt uses a key of zeros, refused as the two keys asserted
                    // below show.
                    panel.Key = "00000000";
                    keys.Add(panel.Key);
                    panel.LogIn();
                };
                procedure.FirmwareWrite += written.Enqueue;
                procedure.Start(applicationPath);
            });
            _cleanUp.Add(procedure);

            Assert.Equal("finished", Wait(outcome.Task));
            Assert.Equal(2, keys.Count);
            Assert.Equal("ServlinkDemo-2", device.ApplicationId);
            // The device now runs ServlinkDemo-2, and its image reads back unchanged at the
            // application address.
            Assert.Equal(image, device.ReadApplication(ServlinkDevice.ServlinkDevice.ApplicationAddress, image.Length));
            // The last progress report is the full image length.
            Assert.Equal(image.Length, written.Last());
        }

        [Fact]
        public void RefusesAFileThatIsNoApplicationAndOneForAnotherProduct()
        {
            var slave = StartXcpSlave();
            var network = TcpNetwork(typeof(Obtanix.Xcp.Tcp.ApplicationProtocolFactory), slave.Port);
            var device = Build(network, false);
            string corrupt = Path.Combine(_sidFolder, "corrupt.scp");
            var records = SRecords("MyApp", slave.BaseAddress, new byte[40]);
            // Replaces the last two characters of the second record, its checksum, with 00.
            records[1] = records[1].Substring(0, records[1].Length - 2) + "00";
            File.WriteAllLines(corrupt, records);
            string otherProduct = Path.Combine(_sidFolder, "other.scp");
            File.WriteAllLines(otherProduct, SRecords("OtherApp", slave.BaseAddress, new byte[40]));

            Assert.StartsWith("failed: '" + corrupt + "' is not a valid application file: The checksum of line 2 is wrong.", Load(device, corrupt));
            Assert.Equal("failed: The application is for OtherApp; the device runs MyApp_1.0.", Load(device, otherProduct));
            // Neither refused file programmed anything: the checked bytes still read 0xFF, and the
            // device keeps MyApp_1.0.
            Assert.All(slave.Read(slave.BaseAddress + 10, 40), b => Assert.Equal(0xFF, b));
            Assert.Equal("MyApp_1.0", slave.Identification);
        }

        /// <summary>Loads the file with no event answered but the device's; the outcome.</summary>
        private string Load(BuildResult device, string path)
        {
            // Only the network-and-session request is answered, so the file's own checks and the
            // device decide the outcome.
            var outcome = new TaskCompletionSource<string>();
            _loop.Run(() =>
            {
                var procedure = new FirmwareUpdateProcedure(_sidFolder, () => outcome.TrySetResult("finished"),
                    failure => outcome.TrySetResult("failed: " + failure), () => outcome.TrySetResult("cancelled"), () => false);
                procedure.RequestForNetworkAndSession += () => procedure.ContinueLoadWithNetworkAndSession(device.Network, device.Session);
                _cleanUp.Add(procedure);
                procedure.Start(path);
            });
            // Waits up to Patience for the finished, failed or cancelled text.
            return Wait(outcome.Task);
        }

        #region Bench

        /// <summary>
        /// 0x00011000 is 69632, the XcpAddress of Cal.Speed in XcpSidXml.
        /// </summary>
        private const uint XcpSpeed = 0x00011000;

        /// <summary>
        /// The identifier MyApp_1.0 is the application the XCP slave reports at start, with one
        /// signed 16-bit item.
        /// </summary>
        private const string XcpSidXml = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""MyApp Version-1"" Identifier=""MyApp_1.0"">
  <Namespace Name=""Cal"">
    <DataItem Name=""Speed"" Access=""ReadWrite"">
      <Integer Size=""16"" IsSigned=""true"" />
      <CommunicationProperties XcpAddress=""69632"" />
    </DataItem>
  </Namespace>
</ServiceInterfaceDefinition>";

        /// <summary>
        /// The identifier 5418-1234 matches the node's, and the multiplexor 2097153 is 0x200001.
        /// </summary>
        private const string CanOpenSidXml = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Pump Version-1"" Identifier=""5418-1234"">
  <Namespace Name=""Motor"">
    <DataItem Name=""Speed"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties CANopenMultiplexor=""2097153"" /></DataItem>
  </Namespace>
</ServiceInterfaceDefinition>";

        /// <summary>
        /// Failure is set when the builder fails; otherwise the success callback fills the other
        /// three.
        /// </summary>
        private sealed class BuildResult
        {
            public INetwork Network;
            public ISession Session;
            public IParameterDocument Document;
            public string Failure;
        }

        private NetworkCollection Networks()
        {
            // One collection per test, created with this test's Services; callers run this on the
            // loop.
            return _networks ?? (_networks = NetworkCollection.CreateNetworks(null, _services));
        }

        private XcpSlave.XcpSlave StartXcpSlave()
        {
            // Port 0 lets the slave pick a free port, read back as slave.Port.
            var slave = new XcpSlave.XcpSlave(0);
            _cleanUp.Add(slave);
            slave.Start();
            return slave;
        }

        /// <summary>The TCP/IP network of the collection, with the protocol selected and pointed at the stand-in.</summary>
        private INetwork TcpNetwork(Type protocol, int port)
        {
            // Returns the TCP/IP network of the cached collection each time, so a later call
            // repoints the same network.
            return _loop.Run(() =>
            {
                var network = Networks()["TCP/IP"];
                var properties = (NetworkProperties)network.Properties;
                // The protocol is matched by exact type among the network's protocols; Single
                // throws unless exactly one matches.
                properties.SelectedProtocol = properties.Protocols.Single(p => p.GetType() == protocol);
                properties.LastConnectedDeviceIdsForSelectedProtocol = new[] { new NetworkProperties.DeviceIdentifier("127.0.0.1", port) };
                return network;
            });
        }

        /// <summary>
        /// Creates the builder on the loop, lets the caller attach its event handlers, then starts
        /// it. It blocks until either callback runs and returns what that callback reported.
        /// </summary>
        private BuildResult Build(INetwork network, bool provideParameters, Action<DeviceBuilder> answer = null)
        {
            var result = new BuildResult();
            var done = new TaskCompletionSource<bool>();
            _loop.Run(() =>
            {
                var builder = new DeviceBuilder(network, provideParameters, (n, session, document) =>
                {
                    result.Network = n;
                    result.Session = session;
                    result.Document = document;
                    done.TrySetResult(true);
                }, failure =>
                {
                    result.Failure = failure;
                    done.TrySetResult(false);
                }, _services);
                // Kept for Dispose, so the builder lives as long as the test.
                _cleanUp.Add(builder);
                // Handlers must be attached before Build raises the events they answer.
                answer?.Invoke(builder);
                builder.Build();
            });
            Wait(done.Task);
            return result;
        }

        private string Read(IParameterDocument document, string name)
        {
            var updated = new TaskCompletionSource<bool>();
            IBasicParameter parameter = null;
            _loop.Run(() =>
            {
                parameter = document.Parameter(new ParameterName(name));
                // This subscription skips the value already held, so the completion comes from the
                // update requested next.
                parameter.SubscribeValueUpdatedNoImmediateCallback(p => updated.TrySetResult(true));
                parameter.UpdateValue();
            });
            Wait(updated.Task);
            // Null when the update left the parameter without a value.
            return _loop.Run(() => parameter.IsValued ? parameter.TextValue.AsString() : null);
        }

        private static T Wait<T>(Task<T> task)
        {
            // A missing answer fails the test with a message instead of blocking; a faulted task
            // throws from Result.
            Assert.True(task.Wait(Patience), "No answer within " + Patience + ".");
            return task.Result;
        }

        /// <summary>The application's services: the network properties store and, when set, the SID provider.</summary>
        private sealed class Services : MemoryPropertiesStore, IServiceProvider
        {
            /// <summary>
            /// Null until a test sets it, and GetService then returns null for the provider.
            /// </summary>
            public ISidDocumentProvider SidProvider { get; set; }

            /// <summary>
            /// Serves this store as the network properties store and SidProvider as the SID
            /// provider; any other service is null.
            /// </summary>
            public object GetService(Type serviceType)
            {
                if (serviceType == typeof(INetworkPropertiesStore))
                    return this;
                if (serviceType == typeof(ISidDocumentProvider))
                    return SidProvider;
                return null;
            }
        }

        /// <summary>
        /// Lets a loopback adapter registration be undone through _cleanUp like the other
        /// disposables.
        /// </summary>
        private sealed class Unregistration : IDisposable
        {
            private readonly LoopbackCanChannelBuilder _builder;

            public Unregistration(LoopbackCanChannelBuilder builder)
            {
                _builder = builder;
            }

            public void Dispose() => _builder.Unregister();
        }

        #endregion
    }
}
