/*
 * Tests start-up behaviour that runs without a window. It covers saving and loading the
 * application properties under a temporary user folder, opening and closing tools through the file
 * management service together with their options files, keeping CAN and TCP network settings with
 * a tool or with the application, reaching the shared serial host's ports, and making new tools
 * from a chosen SID. UserFolder points XDG_CONFIG_HOME at a fresh temporary folder once for the
 * whole collection, so every test in it reads and writes the same Application.properties. The
 * singletons WpfApplicationProperties, UserOptionsStore and NetworkPropertiesStore carry state
 * from one test to the next, so each test loads the application properties first, and tests that
 * add tools to the recent list take them out again.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LoopbackCan;
using Moq;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Tcp;
using Obtanix.Tests;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Mru;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKitWpf;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using Obtanix.ToolKitWpf.ViewModels;
using Xunit;
using SharedSerialClient = Obtanix.Servlink.Serial.SharedSerialClient;
using SharedSerialHostActivation = Obtanix.Servlink.Serial.SharedSerialHostActivation;
using ToolKitApplication = Obtanix.ToolKitWpf.ToolKitApplication;

namespace ToolKit.Tests
{
    /// <summary>
    /// The user's folder of the run: the application keeps its properties under the user's
    /// application data, which Mono takes from XDG_CONFIG_HOME; set before the application's
    /// folders are first read.
    /// </summary>
    public sealed class UserFolder : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each run its own folder. The environment variable stays set for
        /// the rest of the process.
        /// </summary>
        public UserFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "toolkit-wpf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path);
        }

        public string Path { get; }

        /// <summary>
        /// Deletes recursively, so every file the tests left under the folder goes with it.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }

    /// <summary>
    /// The tests that read the application's folders share one user's folder: they are fixed the
    /// first time the application's type is used.
    /// </summary>
    [CollectionDefinition(Name)]
    public sealed class UserFolderCollection : ICollectionFixture<UserFolder>
    {
        /// <summary>
        /// This name links the definition to the Collection attributes. xUnit makes one UserFolder
        /// for all classes that use it and runs those classes one after another.
        /// </summary>
        public const string Name = "The user's folder";
    }

    /// <summary>
    /// The start-up of the application that needs no WPF: the view properties App loads first,
    /// the options a tool opened through the file management service brings, and the tools it makes
    /// new from the SID chosen in the SID dialog (the window,
    /// ToolKitApplication and the main view model need PresentationFramework, which Mono lacks).
    /// </summary>
    [Collection(UserFolderCollection.Name)]
    public class StartupTests
    {
        /// <summary>
        /// The collection's shared folder, which xUnit injects; Application.properties and the
        /// tools' folders are written under it.
        /// </summary>
        private readonly UserFolder _user;

        public StartupTests(UserFolder user)
        {
            _user = user;
        }

        /// <summary>
        /// Builds CAN properties with CANopen as the only protocol, its 750 ms argument passed as
        /// given. The arbitration and data rates are fixed, so the tests compare only the baud
        /// rate.
        /// </summary>
        private static CanNetwork.NetworkProperties CanProperties(BaudRateMode baudRate)
        {
            return new CanNetwork.NetworkProperties(baudRate, ArbitrationBaudRateMode.AutoDetection, DataBaudRateMode.Baud_2MBit,
                new IProtocolProperties[] { new CanOpenProtocolProperties(TimeSpan.FromMilliseconds(750)) });
        }

        [Fact]
        public void ViewPropertiesAreSavedInTheUserFolderAndComeBackTypedAtTheNextLoad()
        {
            // Because the singleton is shared, Load first brings in whatever an earlier test
            // saved.
            var properties = WpfApplicationProperties.Singleton;
            properties.Load();

            // The options of the last export (ToolKit's own type) are kept as the export dialog
            // gives them.
            var export = properties.TrendExportOptions;
            properties.TrendExportOptions = export;
            properties.LastImageRepoThumbnailSize = ListViewThumbnailSize.Large;
            // Network properties are kept per network name. CAN 1 is also marked as last used,
            // which the CAN 2 lookup below relies on.
            properties.SaveNetworkProperties("CAN 1", CanProperties(BaudRateMode.Baud_250KBit));
            properties.LastUsedCanNetworkName = "CAN 1";
            // As an older version kept it: the text of the value.
            ApplicationProperties.Singleton.SetProperty(WpfApplicationProperties.IsRibbonMinimizedName, "True");
            // Writes Application.properties under the folder that UserFolder set, where the next
            // line looks for it.
            properties.Save();
            Assert.True(File.Exists(Path.Combine(_user.Path, "Obtanix", "ToolKit", "Application.properties")));

            properties.Load();
            var loaded = properties.TrendExportOptions;
            // A new object of the same concrete type shows that the type was stored with the value
            // and used to rebuild it.
            Assert.NotSame(export, loaded);
            Assert.IsType(export.GetType(), loaded);
            Assert.Equal(TrendExportParameters.ChartScope, loaded.ExportParameters);
            Assert.Equal(ListViewThumbnailSize.Large, properties.LastImageRepoThumbnailSize);
            Assert.True(properties.IsRibbonMinimized);
            // The raw property now holds the boolean true rather than the text it was stored as.
            Assert.Equal(true, ApplicationProperties.Singleton.GetProperty(WpfApplicationProperties.IsRibbonMinimizedName));

            // A CAN network with nothing stored starts from a copy of the last used CAN network.
            var other = (CanNetwork.NetworkProperties)properties.GetNetworkProperties("CAN 2", CanProperties(BaudRateMode.Baud_1MBit));
            // The default passed for CAN 2, at 1 MBit, is not used. CAN 1 was the last used CAN
            // network, so CAN 2 comes back at 250 KBit.
            Assert.Equal(BaudRateMode.Baud_250KBit, other.CurrentBaudRate);
            // The CAN 1 object itself is not handed out for CAN 2.
            Assert.NotSame(properties.GetNetworkProperties("CAN 1", null), other);
        }

        [Fact]
        public void AnOpenedToolBringsItsUserOptionsOrElseTheNetworkSettingsOfTheApplication()
        {
            var properties = WpfApplicationProperties.Singleton;
            properties.Load();
            // The same license object is registered as the ILicenseProvider and is also given to
            // the initializer.
            var services = new ServiceContainer();
            var license = new WgcLicense();
            services.AddService(typeof(ILicenseProvider), license);
            var userInteraction = new Mock<IUserInteraction>();
            // Joined as ToolKitApplication joins them.
            var initializer = new OptionsStoreInitializer(SynchronizationContext.Current, license);
            var dataLogs = new MruMenuViewModel<FileMruItem>(properties.DataLogMRUList, properties.DataLogMruCount, services);
            var files = new FileManagementService(ToolKitApplication.ProductName, provider => { }, tool => { }, userInteraction.Object,
                services, new NullTelemetry(), initializer, dataLogs);

            var folder = Directory.CreateDirectory(Path.Combine(_user.Path, "Tools")).FullName;
            string withOptions = Path.Combine(folder, "Pump.wtool");
            string withoutOptions = Path.Combine(folder, "Fan.wtool");
            // Two tools on the same Pump SID; only Pump.wtool gets an options file beside it.
            foreach (var path in new[] { withOptions, withoutOptions })
            {
                using (var tool = new ToolDocument(new NullSidDocument(new ApplicationIdentifier("Pump_1.0", ".sid"))))
                using (var file = File.Create(path))
                {
                    // Each tool is written through SaveTo into a stream opened on its path.
                    tool.SaveTo(path, file);
                }
            }
            var store = UserOptionsStore.Singleton;
            // Default options with CAN 1 as last used at 250 KBit, written as the options file of
            // Pump.wtool only.
            store.LoadDefaultOptions();
            store.Options.LastUsedCanNetworkName = "CAN 1";
            store.SaveNetworkProperties("CAN 1", CanProperties(BaudRateMode.Baud_250KBit));
            store.SaveOptionsToFile(withOptions);
            // The application is set differently, with TCP/IP as last used and CAN 3 at 125 KBit,
            // so options taken from the application can be told apart from the tool's.
            properties.LastUsedNetworkName = "TCP/IP";
            properties.SaveNetworkProperties("CAN 3", CanProperties(BaudRateMode.Baud_125KBit));

            // Pump.wtool has an options file, so the store is initialized from it and the tool's
            // folder becomes the folder for tool files.
            files.OpenFile(withOptions);
            Assert.NotNull(files.ToolDocument);
            Assert.Equal(OptionsInitalizationStatus.InitializedFromOptionFile, store.OptionsInitializationStatus);
            Assert.Equal("CAN 1", store.Options.LastUsedCanNetworkName);
            Assert.Equal(folder, properties.ToolDocumentFileDirectory);
            // Added to the Pump tool's options, so the check below can show it does not pass to
            // Fan.
            store.Options.TrendChartConfigurations.Add(new TrendChartConfiguration("Pump", false, null));

            // Fan.wtool has no options file, so the store starts from the application: TCP/IP as
            // last used, and CAN 3 at 125 KBit as asserted below.
            files.OpenFile(withoutOptions);
            Assert.Equal(withoutOptions, files.ToolDocument.FileName);
            Assert.Equal(OptionsInitalizationStatus.InitializedFromWpf, store.OptionsInitializationStatus);
            Assert.Equal("TCP/IP", store.Options.LastUsedNetworkName);
            // The other tool's trend chart set-ups do not come with it.
            Assert.Empty(store.Options.TrendChartConfigurations);
            var network = (CanNetwork.NetworkProperties)store.GetNetworkProperties("CAN 3", null);
            Assert.Equal(BaudRateMode.Baud_125KBit, network.CurrentBaudRate);
            // The most recently opened tool comes first: Fan, then Pump.
            Assert.Equal(new[] { withoutOptions, withOptions }, properties.ToolMRUList);
            // Opening a tool with no options file raises no message to the user.
            userInteraction.Verify(ui => ui.InformUser(It.IsAny<string>(), It.IsAny<string>()), Times.Never());
        }

        [Fact]
        public void OptionsChangedWithAToolOpenAreSavedAsItClosesAndAFailedSaveIsReported()
        {
            WpfApplicationProperties.Singleton.Load();
            var services = new ServiceContainer();
            var license = new WgcLicense();
            services.AddService(typeof(ILicenseProvider), license);
            var userInteraction = new Mock<IUserInteraction>();
            var dataLogs = new MruMenuViewModel<FileMruItem>(WpfApplicationProperties.Singleton.DataLogMRUList, WpfApplicationProperties.Singleton.DataLogMruCount, services);
            var files = new FileManagementService(ToolKitApplication.ProductName, provider => { }, tool => { }, userInteraction.Object,
                services, new NullTelemetry(), new OptionsStoreInitializer(SynchronizationContext.Current, license), dataLogs);
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(_user.Path, "Closing")).FullName, "Boiler.wtool");
            using (var tool = new ToolDocument(new NullSidDocument(new ApplicationIdentifier("Boiler_1.0", ".sid"))))
            using (var file = File.Create(path))
            {
                tool.SaveTo(path, file);
            }
            var store = UserOptionsStore.Singleton;

            // An option changed while the tool is open must be written to the tool's options file
            // on close, since reopening reads CAN 7 back from it.
            files.OpenFile(path);
            store.Options.LastUsedCanNetworkName = "CAN 7";
            files.CloseTool(false);
            files.OpenFile(path);
            // InitializedFromOptionFile shows the close created the options file beside the tool.
            Assert.Equal(OptionsInitalizationStatus.InitializedFromOptionFile, store.OptionsInitializationStatus);
            Assert.Equal("CAN 7", store.Options.LastUsedCanNetworkName);

            // A folder where the options file goes: the tool closes and the user is told.
            string optionsPath = Path.ChangeExtension(path, ".wusop");
            // The options file sits beside the tool with the .wusop extension. A folder of that
            // name makes the next save fail.
            File.Delete(optionsPath);
            Directory.CreateDirectory(optionsPath);
            store.Options.LastUsedCanNetworkName = "CAN 8";
            // CloseTool still returns true and drops the tool even though the save failed.
            Assert.True(files.CloseTool(false));
            Assert.Null(files.ToolDocument);
            // The product name is the first argument, and the message names the tool's file.
            userInteraction.Verify(ui => ui.DisplayError(ToolKitApplication.ProductName, It.Is<string>(text => text.StartsWith("Error saving the options of the tool 'Boiler.wtool'"))));

            // The recently used tools are left as the other tests of the user folder expect them.
            var recentTools = WpfApplicationProperties.Singleton.ToolMRUList;
            // The path is taken out and the list is assigned back through the property.
            recentTools.Remove(path);
            WpfApplicationProperties.Singleton.ToolMRUList = recentTools;
        }

        /// <summary>
        /// A tool file of its own, opened and closed by the file management service, which tells the
        /// network properties store as ToolKitApplication joins them; the tool is dropped from the recently
        /// used tools at the end, as the other tests of the user folder expect them.
        /// </summary>
        private void WithTool(string name, Action<FileManagementService, string> use)
        {
            WpfApplicationProperties.Singleton.Load();
            var services = new ServiceContainer();
            var license = new WgcLicense();
            services.AddService(typeof(ILicenseProvider), license);
            var files = new FileManagementService(ToolKitApplication.ProductName, provider => { }, tool => { }, new Mock<IUserInteraction>().Object, services,
                new NullTelemetry(), new OptionsStoreInitializer(SynchronizationContext.Current, license), new MruMenuViewModel<FileMruItem>(WpfApplicationProperties.Singleton.DataLogMRUList, 4, services));
            // Opening marks the network properties store as having a tool, and closing clears that
            // mark, as the network tests below need.
            files.ToolDocumentOpened += () => NetworkPropertiesStore.Singleton.UpdateToolStatus(true);
            files.ToolDocumentClosing += tool => NetworkPropertiesStore.Singleton.UpdateToolStatus(false);
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(_user.Path, name)).FullName, name + ".wtool");
            using (var tool = new ToolDocument(new NullSidDocument(new ApplicationIdentifier(name + "_1.0", ".sid"))))
            using (var file = File.Create(path))
            {
                tool.SaveTo(path, file);
            }
            try
            {
                // The action gets the service and the tool path. The finally block closes whatever
                // tool is open and removes the path even when an assert fails.
                use(files, path);
            }
            finally
            {
                files.CloseTool(false);
                var recentTools = WpfApplicationProperties.Singleton.ToolMRUList;
                recentTools.Remove(path);
                WpfApplicationProperties.Singleton.ToolMRUList = recentTools;
            }
        }

        [Fact]
        public void AStoredCanNetworkChangedWithAToolOpenIsAsChangedWhenTheToolOpensAgain()
        {
            // The adapter named heater gives a CAN network listed as Loopback - heater, the name
            // the tool's options file stores.
            var adapter = LoopbackCanChannelBuilder.Register(new LoopbackBus(), "heater");
            var network = CanNetwork.CreateNetworks(NetworkPropertiesStore.Singleton, new ICanApplicationProtocolFactory[] { new Obtanix.CanOpen.ApplicationProtocolFactory() }, false)
                .Single(n => n.ToString() == "Loopback - heater");
            try
            {
                WithTool("Heater", (files, path) =>
                {
                    var store = UserOptionsStore.Singleton;
                    store.LoadDefaultOptions();
                    // The tool's options file records this network at 250 KBit.
                    store.SaveNetworkProperties("Loopback - heater", CanProperties(BaudRateMode.Baud_250KBit));
                    store.SaveOptionsToFile(path);

                    // With the tool open, the rate is switched to 500 KBit. Closing saves that
                    // change into the tool's options, so reopening shows 500 rather than the 250
                    // first written.
                    files.OpenFile(path);
                    ((CanNetwork.NetworkProperties)network.Properties).CurrentBaudRate = BaudRateMode.Baud_500KBit;
                    files.CloseTool(false);
                    files.OpenFile(path);

                    Assert.Equal(BaudRateMode.Baud_500KBit, ((CanNetwork.NetworkProperties)network.Properties).CurrentBaudRate);
                });
            }
            finally
            {
                // Runs even when WithTool's action failed.
                network.Dispose();
                adapter.Unregister();
            }
        }

        [Fact]
        public void TheTcpNetworksProtocolAndDeviceAreKeptWithTheToolAndByTheApplication()
        {
            var services = new ServiceContainer();
            // NetworkCollection finds the network properties store through this container.
            services.AddService(typeof(INetworkPropertiesStore), NetworkPropertiesStore.Singleton);
            NetworkCollection networks = null;
            // Looks up the TCP network in whatever collection networks holds at the time of the
            // call, since the collection is rebuilt below.
            NetworkProperties Properties() => (NetworkProperties)networks[TcpNetwork.NetworkName].Properties;
            WithTool("Kiln", (files, path) =>
            {
                var device = new NetworkProperties.DeviceIdentifier("127.0.0.5", 13400);
                // Created before the tool opens, with no extra networks provider.
                networks = NetworkCollection.CreateNetworks(null, services);
                files.OpenFile(path);
                // As the TCP/IP network's view sets them: the protocol, then a device added.
                Properties().SelectedProtocol = Properties().Protocols.OfType<Obtanix.Xcp.Tcp.ApplicationProtocolFactory>().Single();
                Properties().LastUsedDeviceIdsForSelectedProtocol = new[] { device };
                Properties().LastConnectedDeviceIdsForSelectedProtocol = new[] { device };
                // Closing the tool leaves these settings with the application as well, which the
                // reload below checks.
                files.CloseTool(false);

                // The application is started again: its properties are read back from its file.
                WpfApplicationProperties.Singleton.Save();
                // Save, then Load, then disposing and recreating the networks act as a restart.
                // The TCP network must still have XCP and the device afterwards.
                WpfApplicationProperties.Singleton.Load();
                networks.ToList().ForEach(network => network.Dispose());
                networks = NetworkCollection.CreateNetworks(null, services);
                Assert.IsType<Obtanix.Xcp.Tcp.ApplicationProtocolFactory>(Properties().SelectedProtocol);
                Assert.Equal(new[] { device }, Properties().LastConnectedDeviceIdsForSelectedProtocol);

                // Changed with no tool open, the tool opened again has its own.
                Properties().SelectedProtocol = Properties().Protocols.OfType<Obtanix.Servlink.Tcp.ApplicationProtocolFactory>().Single();
                // Servlink over TCP was chosen with no tool open. Reopening the tool brings back
                // its own XCP choice and device over that change.
                files.OpenFile(path);
                Assert.IsType<Obtanix.Xcp.Tcp.ApplicationProtocolFactory>(Properties().SelectedProtocol);
                Assert.Equal(new[] { device }, Properties().LastUsedDeviceIdsForSelectedProtocol);
                // The recreated networks are disposed before WithTool closes the tool.
                networks.ToList().ForEach(network => network.Dispose());
            });
        }

        [Fact]
        public void TheOptionsOfAToolNoteTheirChangesThroughTheContextTheInitializerIsGiven()
        {
            WpfApplicationProperties.Singleton.Load();
            // CallBase keeps the real SynchronizationContext behaviour, which runs Send's callback
            // at once, while Moq counts the calls.
            var ui = new Mock<SynchronizationContext> { CallBase = true };
            // Initialized for a tool path with no file, so the options start from the application.
            new OptionsStoreInitializer(ui.Object, new WgcLicense()).Initialize(Path.Combine(_user.Path, "Unsaved.wtool"));
            var store = UserOptionsStore.Singleton;
            // HasChanges is cleared first, so the flag checked below comes only from the single
            // toggle.
            store.ResetOptionsHasChanges();

            // Flipping the value either way is a change, and it must be reported through exactly
            // one Send on the given context with null state.
            store.Options.UseDefaultPort = !store.Options.UseDefaultPort;

            ui.Verify(context => context.Send(It.IsAny<SendOrPostCallback>(), null), Times.Once());
            Assert.True(store.HasChanges);
        }

        [Fact]
        public void NewToolsAreMadeFromTheSidChosenInASidFolderThatIsNotTheWorkingDirectory()
        {
            var properties = WpfApplicationProperties.Singleton;
            properties.Load();
            // The SIDs sit in their own folder, which the next line checks is not the working
            // directory, so they can only be found through the provider given that folder.
            var folder = Directory.CreateDirectory(Path.Combine(_user.Path, "Sids")).FullName;
            Assert.NotEqual(folder, Directory.GetCurrentDirectory());
            foreach (var name in new[] { "Pump", "Fan" })
            {
                // Two minimal SID files, Pump_1.0.sid and Fan_1.0.sid. Each
                // ApplicationDescription, for example Fan control, is what the new tool is named
                // after.
                FormattedFile.Write(Path.Combine(folder, name + "_1.0.sid"), $"<ServiceInterfaceDefinition Specification=\"{name} Version-1\" Identifier=\"{name}\" ApplicationDescription=\"{name} control\" />");
            }
            var services = new ServiceContainer();
            var license = new WgcLicense();
            services.AddService(typeof(ILicenseProvider), license);
            // The SID provider ToolKitApplication registers, over the folder of SID files.
            services.AddService(typeof(ISidDocumentProvider), new SidFileStore(folder));
            var userInteraction = new Mock<IUserInteraction>();
            // The user chooses the fan's SID in the dialog, which takes it only when the SID could be read.
            userInteraction.Setup(ui => ui.ShowDialog(It.IsAny<SidSpecSelectorViewModel>())).Returns((object dialog) =>
            {
                // The mocked dialog checks that both SIDs are listed, selects the fan's, and
                // returns whether the selection gave a readable SID document.
                var selector = ((SidSpecSelectorViewModel)dialog).SidSpecSelectorPropertiesViewModel;
                Assert.Equal(2, selector.PropertiesList.Count);
                selector.CurrentSelection = selector.PropertiesList.Single(sid => sid.Specification == "Fan Version-1");
                return selector.SidDocument != null;
            });
            // Joined as ToolKitApplication and App join them.
            var files = new FileManagementService(ToolKitApplication.ProductName, provider => { }, tool => { }, userInteraction.Object, services,
                new NullTelemetry(), new OptionsStoreInitializer(SynchronizationContext.Current, license),
                new MruMenuViewModel<FileMruItem>(properties.DataLogMRUList, properties.DataLogMruCount, services));
            // Made for what its constructor does with the services and the file management
            // service; the instance itself is not kept.
            new QuickToolService(new PagesViewModel(services, userInteraction.Object), services, files, () => { });

            // A quick tool is made from the chosen SID and named after the fan's application
            // description.
            files.NewQuickTool();
            Assert.True(files.ToolDocument.IsQuickTool);
            Assert.Equal("Fan control", files.ToolDocument.ToolProperties.ToolName.ToString());

            // New Tool needs a developer licence, which this machine has not: it begins behind that check.
            files.NewTool();
            // Because NewTool stops at that check, the quick tool stays current.
            Assert.True(files.ToolDocument.IsQuickTool);
            // The private CreateNewTool is invoked by reflection with false, an empty string and
            // null, which makes a full tool from the same chosen SID.
            typeof(FileManagementService).GetMethod("CreateNewTool", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(files, new object[] { false, "", null });
            Assert.False(files.ToolDocument.IsQuickTool);
            Assert.Equal("Fan control", files.ToolDocument.ToolProperties.ToolName.ToString());
            // Neither way of making a tool raised a message to the user.
            userInteraction.Verify(ui => ui.InformUser(It.IsAny<string>(), It.IsAny<string>()), Times.Never());
        }

        [Fact]
        public void ThePortsOfTheSharedSerialHostAreAmongTheNetworksOfTheConnectionPanel()
        {
            // The stand-in host's port table, beside the tests, where the activation starts it from.
            string table = Path.Combine(Path.GetDirectoryName(new Uri(typeof(StartupTests).Assembly.CodeBase).LocalPath), "SharedSerialHost.ports");
            // Written next to the test assembly, found through its CodeBase URI, as one line for
            // COM7.
            File.WriteAllText(table, "COM7 127.0.0.1 666 115200\n");
            SharedSerialClient client = null;
            try
            {
                // Activated as ToolKitApplication activates it; the panel's networks made as MainViewModel makes them.
                var activated = new TaskCompletionSource<SharedSerialClient>();
                // Activation answers through one of two callbacks, with the client or with null.
                // Reading Result blocks until one of them runs.
                SharedSerialHostActivation.ActivateHostAsync(new SynchronizationContext(), c => activated.SetResult(c), () => activated.SetResult(null));
                client = activated.Task.Result;
                Assert.NotNull(client);
                WpfApplicationProperties.Singleton.Load();
                var services = new ServiceContainer();
                services.AddService(typeof(INetworkPropertiesStore), NetworkPropertiesStore.Singleton);
                services.AddService(typeof(SharedSerialClient), client);
                // SerialNetworksProvider is looked up by name in the WPF assembly and created with
                // the client as its constructor argument.
                var provider = (INetworksProvider)Activator.CreateInstance(
                    typeof(ConnectionPanelViewModel).Assembly.GetType("Obtanix.ToolKitWpf.Utility.SerialNetworksProvider", true), client);
                var networks = NetworkCollection.CreateNetworks(provider, services);

                // The panel lists the provider's COM7 network, and selecting it makes Connect
                // available.
                using (var panel = new ConnectionPanelViewModel(provider, networks, null, NetworkPropertiesStore.Singleton, services, null))
                {
                    Assert.Contains("COM7", panel.NetworkSelectionViewModel.Networks.Select(network => network.ToString()));
                    panel.NetworkSelectionViewModel.SelectedNetwork = networks["COM7"];
                    Assert.True(panel.CanConnect());
                }
            }
            finally
            {
                // Runs even when activation failed, so the port table never stays beside the
                // assembly.
                client?.Close();
                File.Delete(table);
            }
        }
    }
}
