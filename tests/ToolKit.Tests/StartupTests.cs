using System;
using System.ComponentModel.Design;
using System.IO;
using System.Threading;
using Moq;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Mru;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKitWpf;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using Obtanix.ToolKitWpf.ViewModels;
using Xunit;
using ToolKitApplication = Obtanix.ToolKitWpf.ToolKitApplication;

namespace ToolKit.Tests
{
    [CollectionDefinition(UserFolder.Collection)]
    public sealed class UserFolderCollection : ICollectionFixture<UserFolder>
    {
    }

    /// <summary>
    /// The user's folder of the run: the application keeps its properties under the user's
    /// application data, which Mono takes from XDG_CONFIG_HOME; set before the application's
    /// folders are first read.
    /// </summary>
    public sealed class UserFolder : IDisposable
    {
        /// <summary>
        /// The application reads the folder once: the tests that use it share one.
        /// </summary>
        public const string Collection = "User folder";

        public UserFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "toolkit-wpf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path);
        }

        public string Path { get; }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }

    /// <summary>
    /// The start-up of the application that needs no WPF: the view properties App loads first,
    /// and the options a tool opened through the file management service brings (the window,
    /// ToolKitApplication and the main view model need PresentationFramework, which Mono lacks).
    /// </summary>
    [Collection(UserFolder.Collection)]
    public class StartupTests
    {
        private readonly UserFolder _user;

        public StartupTests(UserFolder user)
        {
            _user = user;
        }

        private static CanNetwork.NetworkProperties CanProperties(BaudRateMode baudRate)
        {
            return new CanNetwork.NetworkProperties(baudRate, ArbitrationBaudRateMode.AutoDetection, DataBaudRateMode.Baud_2MBit,
                new IProtocolProperties[] { new CanOpenProtocolProperties(TimeSpan.FromMilliseconds(750)) });
        }

        [Fact]
        public void ViewPropertiesAreSavedInTheUserFolderAndComeBackTypedAtTheNextLoad()
        {
            var properties = WpfApplicationProperties.Singleton;
            properties.Load();

            // The options of the last export (ToolKit's own type) are kept as the export dialog
            // gives them.
            var export = properties.TrendExportOptions;
            properties.TrendExportOptions = export;
            properties.LastImageRepoThumbnailSize = ListViewThumbnailSize.Large;
            properties.SaveNetworkProperties("CAN 1", CanProperties(BaudRateMode.Baud_250KBit));
            properties.LastUsedCanNetworkName = "CAN 1";
            // As an older version kept it: the text of the value.
            ApplicationProperties.Singleton.SetProperty(WpfApplicationProperties.IsRibbonMinimizedName, "True");
            properties.Save();
            Assert.True(File.Exists(Path.Combine(_user.Path, "Obtanix", "ToolKit", "Application.properties")));

            properties.Load();
            var loaded = properties.TrendExportOptions;
            Assert.NotSame(export, loaded);
            Assert.IsType(export.GetType(), loaded);
            Assert.Equal(TrendExportParameters.ChartScope, loaded.ExportParameters);
            Assert.Equal(ListViewThumbnailSize.Large, properties.LastImageRepoThumbnailSize);
            Assert.True(properties.IsRibbonMinimized);
            Assert.Equal(true, ApplicationProperties.Singleton.GetProperty(WpfApplicationProperties.IsRibbonMinimizedName));

            // A CAN network with nothing stored starts from a copy of the last used CAN network.
            var other = (CanNetwork.NetworkProperties)properties.GetNetworkProperties("CAN 2", CanProperties(BaudRateMode.Baud_1MBit));
            Assert.Equal(BaudRateMode.Baud_250KBit, other.CurrentBaudRate);
            Assert.NotSame(properties.GetNetworkProperties("CAN 1", null), other);
        }

        [Fact]
        public void AnOpenedToolBringsItsUserOptionsOrElseTheNetworkSettingsOfTheApplication()
        {
            var properties = WpfApplicationProperties.Singleton;
            properties.Load();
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
            foreach (var path in new[] { withOptions, withoutOptions })
            {
                using (var tool = new ToolDocument(new NullSidDocument(new ApplicationIdentifier("Pump_1.0", ".sid"))))
                using (var file = File.Create(path))
                {
                    tool.SaveTo(path, file);
                }
            }
            var store = UserOptionsStore.Singleton;
            store.LoadDefaultOptions();
            store.Options.LastUsedCanNetworkName = "CAN 1";
            store.SaveNetworkProperties("CAN 1", CanProperties(BaudRateMode.Baud_250KBit));
            store.SaveOptionsToFile(withOptions);
            properties.LastUsedNetworkName = "TCP/IP";
            properties.SaveNetworkProperties("CAN 3", CanProperties(BaudRateMode.Baud_125KBit));

            files.OpenFile(withOptions);
            Assert.NotNull(files.ToolDocument);
            Assert.Equal(OptionsInitalizationStatus.InitializedFromOptionFile, store.OptionsInitializationStatus);
            Assert.Equal("CAN 1", store.Options.LastUsedCanNetworkName);
            Assert.Equal(folder, properties.ToolDocumentFileDirectory);

            files.OpenFile(withoutOptions);
            Assert.Equal(withoutOptions, files.ToolDocument.FileName);
            Assert.Equal(OptionsInitalizationStatus.InitializedFromWpf, store.OptionsInitializationStatus);
            Assert.Equal("TCP/IP", store.Options.LastUsedNetworkName);
            var network = (CanNetwork.NetworkProperties)store.GetNetworkProperties("CAN 3", null);
            Assert.Equal(BaudRateMode.Baud_125KBit, network.CurrentBaudRate);
            Assert.Equal(new[] { withoutOptions, withOptions }, properties.ToolMRUList);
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

            files.OpenFile(path);
            store.Options.LastUsedCanNetworkName = "CAN 7";
            files.CloseTool(false);
            files.OpenFile(path);
            Assert.Equal(OptionsInitalizationStatus.InitializedFromOptionFile, store.OptionsInitializationStatus);
            Assert.Equal("CAN 7", store.Options.LastUsedCanNetworkName);

            // A folder where the options file goes: the tool closes and the user is told.
            string optionsPath = Path.ChangeExtension(path, ".wusop");
            File.Delete(optionsPath);
            Directory.CreateDirectory(optionsPath);
            store.Options.LastUsedCanNetworkName = "CAN 8";
            Assert.True(files.CloseTool(false));
            Assert.Null(files.ToolDocument);
            userInteraction.Verify(ui => ui.DisplayError(ToolKitApplication.ProductName, It.Is<string>(text => text.StartsWith("Error saving the options of the tool 'Boiler.wtool'"))));

            // The recently used tools are left as the other tests of the user folder expect them.
            var recentTools = WpfApplicationProperties.Singleton.ToolMRUList;
            recentTools.Remove(path);
            WpfApplicationProperties.Singleton.ToolMRUList = recentTools;
        }
    }
}
