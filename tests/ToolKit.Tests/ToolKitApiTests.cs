using System;
using System.ComponentModel.Design;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Moq;
using Obtanix.DataAccess;
using Obtanix.ServiceToolApi.Commands;
using Obtanix.Sid.Descriptors;
using Obtanix.Tcp;
using Obtanix.Tests;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Mru;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf;
using Obtanix.ToolKitWpf.ViewModels;
using Xunit;
using ToolKitApplication = Obtanix.ToolKitWpf.ToolKitApplication;

namespace ToolKit.Tests
{
    /// <summary>
    /// An outside program drives ToolKit over the ToolKit API's pipe, against the stand-in Servlink
    /// device. The API and the services it works through are joined as ToolKitApplication joins them,
    /// on one thread as the UI thread runs them (ToolKitApi is internal: it is made by reflection).
    /// MainViewModel, which Mono cannot load, is followed with its own calls: it connects the TCP/IP
    /// network of its NetworkCollection as the API set it up, makes the quick tool of the device's SID
    /// and tells the API the quick tool has opened (without its page view model, which needs WPF).
    /// </summary>
    [Collection(UserFolderCollection.Name)]
    public sealed class ToolKitApiTests : IDisposable
    {
        /// <summary>
        /// The test later asks for Pump.Speed and Pump.SpeedSetpoint by these names, and
        /// Pump.Torque is deliberately absent for the AddToNewContainer failure case.
        /// </summary>
        private const string PumpSid = @"<ServiceInterfaceDefinition Specification=""Pump Version-1"" Identifier=""Pump-1"" ApplicationDescription=""Pump"">
  <Namespace Name=""Pump"">
    <DataItem Name=""Speed""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties Handle=""257"" /><InitialValue>900</InitialValue></DataItem>
    <DataItem Name=""SpeedSetpoint"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties Handle=""258"" />
      <InitialValue>1500</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
  </Namespace>
</ServiceInterfaceDefinition>";

        /// <summary>
        /// The constructor installs this as the provider's context, and the test reaches objects
        /// created inside it only through Run and Post.
        /// </summary>
        private readonly Loop _ui = new Loop();
        private readonly ServlinkDevice.ServlinkDevice _device;
        /// <summary>
        /// Ask pre-increments this counter, so the first command sent carries Id 1, the next 2, and
        /// so on.
        /// </summary>
        private int _id;

        public ToolKitApiTests(UserFolder user)
        {
            // This is set before the device starts and before any service is built, so everything
            // created later sees _ui as the context.
            SynchronizationContextProvider.Singleton.Context = _ui;
            // The device constructor takes a path, so the SID text goes to a file in the test
            // user's folder.
            var sid = Path.Combine(user.Path, "Pump.sid.xml");
            File.WriteAllText(sid, PumpSid);
            _device = new ServlinkDevice.ServlinkDevice(sid, IPAddress.Parse("127.0.0.68"), ServlinkDevice.ServlinkDevice.DefaultPort);
            _device.Start();
        }

        public void Dispose()
        {
            // The device is disposed after the test, and the collection attribute keeps tests that
            // share the user folder from running in parallel.
            _device.Dispose();
        }

        private static T Wait<T>(Task<T> task)
        {
            // The 20-second limit makes a missing reply fail with "Timed out" instead of hanging
            // the run.
            Assert.True(task.Wait(TimeSpan.FromSeconds(20)), "Timed out");
            return task.Result;
        }

        /// <summary>
        /// Ask reads exactly one reply line per command, so replies must come back in request
        /// order, and the cast expects the reply to parse into the sent command's type.
        /// </summary>
        private T Ask<T>(StreamWriter writer, StreamReader reader, T command) where T : CommandBase
        {
            command.Id = ++_id;
            command.Send(writer);
            var reply = CommandBase.Read(Wait(reader.ReadLineAsync()));
            Assert.Equal(command.Id, reply.Id);
            return (T)reply;
        }

        [Fact]
        public void AnOutsideProgramOpensAQuickToolOfADeviceAndReadsAndLoadsItsSettings()
        {
            // Properties are loaded first because the MRU list handed to FileManagementService
            // comes from DataLogMRUList.
            WpfApplicationProperties.Singleton.Load();
            var services = new ServiceContainer();
            var license = new WgcLicense();
            services.AddService(typeof(ILicenseProvider), license);
            services.AddService(typeof(INetworkPropertiesStore), NetworkPropertiesStore.Singleton);
            var editorViews = new Mock<ISettingsViewFactory>();
            // Any settings editor that asks for a view gets a mock window, so no real window is
            // created.
            editorViews.Setup(factory => factory.GetView(It.IsAny<object>(), It.IsAny<object>())).Returns(new Mock<IWindowView>().Object);
            services.AddService(typeof(ISettingsViewFactory), editorViews.Object);
            // The settings load wizard is a WPF window.
            var settingsLoad = new Mock<ISettingsActionProvider>();
            // The mock records its calls so the LoadSettings request can be verified near the end.
            services.AddService(typeof(ISettingsActionProvider), settingsLoad.Object);
            var userInteraction = new Mock<IUserInteraction>();
            // Telemetry reached through user interaction is a NullTelemetry rather than Moq's
            // default value.
            userInteraction.Setup(ui => ui.Telemetry).Returns(new NullTelemetry());
            var settingsManager = new SettingsManagerService(userInteraction.Object, services, null);
            services.AddService(typeof(ISettingsManagerService), settingsManager);

            FileManagementService files = null;
            object api = null;
            // The API's type can't be named at compile time, so its public methods are invoked by
            // name through reflection; call captures api and only works once the Run below has set
            // it.
            Action<string, object[]> call = (name, arguments) => api.GetType().GetMethod(name).Invoke(api, arguments);
            // The file service, pages, quick tool service and API are all created on the loop, and
            // Run hands back the lambda's result.
            _ui.Run(() =>
            {
                files = new FileManagementService(ToolKitApplication.ProductName, provider => { }, tool => { }, userInteraction.Object, services,
                    new NullTelemetry(), new OptionsStoreInitializer(_ui, license), new MruMenuViewModel<FileMruItem>(WpfApplicationProperties.Singleton.DataLogMRUList, 4, services));
                services.AddService(typeof(FileManagementService), files);
                var pages = new PagesViewModel(services, userInteraction.Object);
                new QuickToolService(pages, services, files, () => { });
                // The arguments follow the constructor's order: pages, services, user interaction,
                // then the loop as context.
                api = Activator.CreateInstance(typeof(FileManagementService).Assembly.GetType("Obtanix.ToolKitWpf.ToolKitApi.ToolKitApi"), pages, services,
                    userInteraction.Object, _ui);
                // The API is registered under its runtime type, the only type the test can name
                // for it.
                services.AddService(api.GetType(), api);
                return api;
            });
            var network = NetworkCollection.CreateNetworks(null, services)[TcpNetwork.NetworkName];
            // Each new session gets its SID from the device whenever one is requested, and fetch
            // failures are ignored.
            network.SessionCreated += session => session.SidRequested += requested => requested.GetSidFromDevice(null, failure => { });
            // Post queues opening the quick tool and reporting it to the API on the loop, instead
            // of running that work in the event's caller.
            network.DeviceCreated += device => device.ParameterDocumentAvailable += document => _ui.Post(state =>
            {
                files.NewQuickTool(document.SidDocument);
                call("QuickToolOpened", new object[] { network, null });
            }, null);
            // Connection handling is set up with this network and a controller before Connect
            // runs, and a failed connect is ignored.
            files.QuickToolDeviceConnectionRequested += () =>
            {
                call("SetupConnectionHandling", new object[] { network, new ToolController() });
                network.Connect(true, failed => { });
            };
            // As MainViewModel disconnects the devices of a tool that closes: without Disconnected when
            // the API replaces its quick tool.
            files.ToolDocumentClosing += tool =>
            {
                // When the flag is true, only the sessions are disposed; otherwise the whole
                // network is disconnected.
                if ((bool)api.GetType().GetProperty("IsQuickToolRequestOriginatedFrom").GetValue(api))
                    foreach (var session in network.Sessions) session.Dispose();
                else network.Disconnect();
            };

            // The API listens on a local pipe named ToolKit, and Connect waits up to 5 seconds for
            // it.
            using (var pipe = new NamedPipeClientStream(".", "ToolKit", PipeDirection.InOut))
            {
                pipe.Connect(5000);
                // The encoder is built without a byte order mark, so no BOM comes before the first
                // command line.
                var writer = new StreamWriter(pipe, new UTF8Encoding(false));
                var reader = new StreamReader(pipe);

                Assert.True(Ask(writer, reader, new Initialize { RequestedApiVersion = 1 }).IsApiVersionSupported);
                // By the time this reply arrives, the quick tool is expected to be open, as the
                // next two assertions check.
                Assert.Equal(ResultCode.Success, Ask(writer, reader, new ConnectToTcpIp { IpAddress = "127.0.0.68" }).Result);
                Assert.True(files.ToolDocument.IsQuickTool);
                Assert.Equal("Pump", files.ToolDocument.ToolName.ToString());
                Assert.True(Ask(writer, reader, new IsConnectedToTcpIp { IpAddress = "127.0.0.68" }).IsConnected);
                // A freshly made quick tool has no containers, and after both failed adds below it
                // still has none.
                Assert.Empty(Ask(writer, reader, new GetContainerNames()).Names);

                // Both parameters are found in the device's SID; the page is not in the tool.
                var noPage = Ask(writer, reader, new AddToContainer { ParameterNames = new[] { "Pump.Speed", "Pump.SpeedSetpoint" }, ContainerName = "Motor" });
                Assert.Equal("The page named Motor could not be found in the tool.", noPage.ErrorMessage);
                var unknown = Ask(writer, reader, new AddToNewContainer { ParameterNames = new[] { "Pump.Speed", "Pump.Torque" } });
                Assert.Equal(ResultCode.Failure, unknown.Result);
                Assert.Equal("Some parameters could not be found in the connected device SID.", unknown.ErrorMessage);
                Assert.Empty(Ask(writer, reader, new GetContainerNames()).Names);

                // The device value changes from its initial 1500 before reading, so seeing 2400
                // shows the read came from the device.
                _device.SetValue("Pump.SpeedSetpoint", "2400");
                Assert.Equal(ResultCode.Success, Ask(writer, reader, new ReadSettings()).Result);
                // Assert.Single requires exactly one settings editor, and its file is then polled.
                var settings = _ui.Run(() => Assert.Single(settingsManager.SettingsEditors)).SettingsFile;
                // The value may arrive after the reply, so it is polled on the loop for up to 10
                // seconds; ?. turns a not yet filled value into null instead of throwing.
                Assert.True(SpinWait.SpinUntil(() => _ui.Run(() => settings.Parameter(new ParameterName("Pump.SpeedSetpoint")).TextValue?.AsString()) == "2400", 10000));
                Assert.Equal(ResultCode.Success, Ask(writer, reader, new LoadSettings()).Result);
                // Verify without a count passes if the mocked provider got these titles, view key
                // and help page at least once.
                settingsLoad.Verify(provider => provider.RunSettingsLoadAction("Loading Settings", "Load Settings File to Device", "LoadToDeviceXAML", "Html/Settings/LoadSettings.htm"));

                // Connecting again replaces the quick tool and answers the client, which goes on.
                var first = files.ToolDocument;
                Assert.Equal(ResultCode.Success, Ask(writer, reader, new ConnectToTcpIp { IpAddress = "127.0.0.68" }).Result);
                Assert.True(files.ToolDocument.IsQuickTool && !ReferenceEquals(first, files.ToolDocument));
                Assert.True(Ask(writer, reader, new IsConnectedToTcpIp { IpAddress = "127.0.0.68" }).IsConnected);
                // The unknown command is written by hand as one line: the name, a space, then JSON
                // holding only an Id.
                writer.WriteLine("NoSuchCommand {\"Id\":99}");
                writer.Flush();
                var unsupported = CommandBase.Read(Wait(reader.ReadLineAsync()));
                // Even an unsupported command's reply keeps the Id sent with it.
                Assert.Equal(99, unsupported.Id);
                Assert.Equal(ResultCode.NotSupported, unsupported.Result);
                Assert.Equal("Command NoSuchCommand is not supported.", unsupported.ErrorMessage);
            }
        }
    }
}
