/*
 * Builds the application root as a service container whose parent is the library's application
 * root, then fills it in a fixed order: telemetry, user interaction, a SID document provider,
 * tracing, license, options, file and settings management, the main view model and the external
 * API. Later steps read earlier results. The license must exist before the options store and the
 * advanced-license check. The main view model must exist before the wizard actions, the API and
 * the shared-serial callbacks. The registered ISidDocumentProvider is swapped as tools open and
 * close and as the SID folders change, and Close tears down the API, telemetry, tracing,
 * properties and serial client.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Servlink.Serial;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Diagnostics;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKitWpf.Licensing;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.Utility;
using Obtanix.ToolKitWpf.ViewModels;
using System.Windows;
using System.Reflection;
using Obtanix.ToolKit.Mru;

namespace Obtanix.ToolKitWpf
{
    public class ToolKitApplication : IServiceContainer, ISidFileLocationService
    {
        #region Constants
        public const string ProductName = "ToolKit";
        #endregion
    
        #region Fields
        private readonly ITelemetry _telemetry;
        /// <summary>
        /// Services are added to (and removed from) the ToolKit library's application root, which
        /// this container falls back to, so the library's windows find them there too.
        /// </summary>
        private ServiceContainer _serviceContainer = new ServiceContainer(Obtanix.ToolKit.ToolKitApplication.Singleton);
        private ILicenseProvider _license;
        private ToolKitApi.ToolKitApi _toolKitApi;
        #endregion

        #region Constructor
        /// <summary>
        /// Runs once before the type is first used. ApplicationDirectory is the process's current
        /// working directory, which is not necessarily the executable's folder. The
        /// SettingsConversion and LocalizationAddIn folders under the common data path are created
        /// if missing, and reading CommonDataPath also creates that folder itself.
        /// </summary>
        static ToolKitApplication()
        {
            ApplicationDirectory = Directory.GetCurrentDirectory();
            UserDataPath = GetUserDataPath();
            SettingsConversionDirectory = Path.Combine(CommonDataPath, "SettingsConversion");
            LocalizationAddInDirectory = Path.Combine(CommonDataPath, "LocalizationAddIn");
            if(!Directory.Exists(SettingsConversionDirectory))
                Directory.CreateDirectory(Path.Combine(CommonDataPath, "SettingsConversion"));
            if(!Directory.Exists(LocalizationAddInDirectory))
                Directory.CreateDirectory(Path.Combine(CommonDataPath, "LocalizationAddIn"));
        }

        public ToolKitApplication(ViewModels.IMainViewModelBuilder vMBuilder, string[] startupArgs, IUserInteraction userInteraction, ITelemetry telemetry)
        {
            // Stored first because CreateLicense, the image provider and the file service all use
            // it.
            _telemetry = telemetry;

            AddService(typeof(ITelemetry), _telemetry);
            // The main window's user interaction, for what reports to the user without one of its
            // own (e.g. a failed write of a buffered editing panel); an active designed settings
            // editor puts its own in the provider.
            AddService(typeof(IUserInteraction), userInteraction);
            AddService(typeof(UserInteractionProvider), new UserInteractionProvider(userInteraction));
            // Each read of DefaultSidProvider builds a new SidFileStore over the current cache
            // directory. The helper removes any earlier provider before adding this one.
            AddSidDocumentProviderService(DefaultSidProvider);
            AddService(typeof(ISidFileLocationService), this);
            // A change of the SID file folders in the properties switches to a provider over the
            // new folders.
            ApplicationProperties.Singleton.SidFileDirectoriesChanged += SidFileLocationsChanged;

            DiagnosticLogger diagnosticsLog = new DiagnosticLogger($@"{DiagnosticsPath}\{DiagnosticLogger.DiagnosticFileName}");
            // If adding the listener throws IOException, the user is told and startup goes on. The
            // logger is still registered as a service below.
            try
            {
                Trace.Listeners.Add(diagnosticsLog);
            }
            catch (IOException)
            {
                System.Windows.MessageBox.Show(
                    "The diagnostics log is already in use or there was an error creating the log. " +
                    "This instance of ToolKit will not write to the log.",
                    ProductName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
            AddService(typeof(IDiagnosticLogger), diagnosticsLog);
            // Each trace line is written through at once, so the log stays current even if the
            // process ends without Close.
            Trace.AutoFlush = true;
            Trace.WriteLine(String.Format(" * * * * * {0} {1} Started",
                Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyProductAttribute>()?.Product,
                ProductVersion.ToString()));
            Trace.WriteLine($" * * * * * {Environment.OSVersion.VersionString}; Screen Resolution : {HostComputer.GetScreenResolution()}; DPI: {HostComputer.GetDPI()}\n");

            LibraryImageProvider = new LibraryImageProvider(Path.Combine(CommonDataPath, "ImageLibraries"), _telemetry);
            AddService(typeof(LibraryImageProvider), LibraryImageProvider);
            AddService(typeof(WpfApplicationProperties), WpfApplicationProperties.Singleton);
            // Tools are shown in the language the user chose before (in the options, or as a tool
            // with resource files opened).
            Obtanix.Localize.LocalizationProvider.CurrentCulture = WpfApplicationProperties.Singleton.CurrentCulture;
            AddService(typeof(INetworkPropertiesStore), NetworkPropertiesStore.Singleton);
            AddService(typeof(SynchronizationContext), SynchronizationContextProvider.Singleton.Context);
            AddService(typeof(IColumnsConfigurationProvider), new ColumnsConfigurationProvider());

            // Puts in a fresh default provider, replacing the one added earlier.
            AddSidDocumentProviderService(DefaultSidProvider);

            // Must run before the ILicenseProvider registration, the options store and the
            // advanced-license check, since all of them read _license.
            CreateLicense();
            AddService(typeof(ILicenseProvider), _license);

            OptionsStoreInitializer optionsStoreInitializer = new OptionsStoreInitializer(SynchronizationContextProvider.Singleton.Context, _license);
            // The first startup argument, if any, goes to the options store, but the main view
            // model below gets it only when it is the sole argument. With two arguments, the
            // options store still receives the first one while the view model receives null.
            if(startupArgs.Length > 0)
                optionsStoreInitializer.Initialize(startupArgs[0]);

            MruMenuViewModel<FileMruItem> mruMenu = new MruMenuViewModel<FileMruItem>(WpfApplicationProperties.Singleton.DataLogMRUList, WpfApplicationProperties.Singleton.DataLogMruCount, this);
            // The first callback installs the provider the service hands over. The second ignores
            // the tool document it receives and restores a new default provider.
            FileManagementService = new FileManagementService(ProductName, sidDocProvider =>
                {
                    AddSidDocumentProviderService(sidDocProvider);
                },
            toolDocument =>
                {
                    AddSidDocumentProviderService(DefaultSidProvider);
                },
                userInteraction,
                this, 
                _telemetry,
                optionsStoreInitializer,
                mruMenu);

            // Opening or creating a tool sets the network tool status to true; closing a tool or a
            // failed open sets it to false.
            FileManagementService.ToolDocumentClosing += NotifyToolClosed;
            FileManagementService.ToolOpeningFailed += ToolOpeningFailed;
            FileManagementService.ToolDocumentOpened += ToolDocumentOpened;
            FileManagementService.NewToolDocumentOpened += ToolDocumentOpened;
            AddService(typeof(FileManagementService), FileManagementService);
            // Settings files and their editors (the settings commands, the comparison, the ToolKit
            // API) go through it; its editors run on this, the UI, thread.
            var settingsManagerService = new SettingsManagerService(userInteraction, this,
                new DispatcherSynchronizeInvoke(System.Windows.Threading.Dispatcher.CurrentDispatcher));
            AddService(typeof(ISettingsManagerService), settingsManagerService);
            // The page lists of the offline editors ask for it by its class.
            AddService(typeof(SettingsManagerService), settingsManagerService);
            // The windows and panels of the settings editors, and the editors of new partial files.
            AddService(typeof(ISettingsViewFactory), new Settings.SettingsViewFactory());
            AddService(typeof(SettingsEditorFactory), new SettingsEditorFactory(settingsManagerService));

            // The Gap API service is registered only under an advanced license; otherwise
            // GetService returns null for it.
            if(_license.IsAdvancedLicenseAuthorized)
                AddService(typeof(IGapApiService), new GapApiService());

            // Built after every service above, because the builder receives this container. The
            // wizard actions and the API below read members of the result.
            MainViewModel = vMBuilder.GetMainViewModel(this, ProductName, FileManagementService, startupArgs.Length == 1 ? startupArgs[0] : null);
            // The device wizards (settings load, application load) run over the main window.
            AddService(typeof(ISettingsActionProvider), new Wizard.WizardActions(this, MainViewModel.StatusBarViewModel, _telemetry));
            // Outside programs use ToolKit through the ToolKit API, on the named pipe "ToolKit".
            _toolKitApi = new ToolKitApi.ToolKitApi(MainViewModel.PagesViewModel, this, userInteraction, SynchronizationContextProvider.Singleton.Context);
            AddService(typeof(ToolKitApi.ToolKitApi), _toolKitApi);

            // Started last, because both callbacks call into MainViewModel. Success registers the
            // client and failure removes any registration; each then tells the main view model
            // that activation is done.
            SharedSerialHostActivation.ActivateHostAsync(SynchronizationContextProvider.Singleton.Context, SharedSerialHostActivated, SharedSerialHostActivationFailed);
        }

        private void ToolDocumentOpened()
        {
            NetworkPropertiesStore.Singleton.UpdateToolStatus(true);
        }

        private void ToolOpeningFailed()
        {
            NetworkPropertiesStore.Singleton.UpdateToolStatus(false);
        }
        #endregion

        #region Properties
        private void NotifyToolClosed(ToolDocument obj)
        {
            NetworkPropertiesStore.Singleton.UpdateToolStatus(false);
        }

        /// <summary>
        /// Constant, so expiry is never reported.
        /// </summary>
        public bool IsExpired => false;

        /// <summary>
        /// The API is disposed first, then telemetry and the trace listeners are shut down, then
        /// properties are saved. Last, the shared serial client is closed if activation registered
        /// one.
        /// </summary>
        public void Close()
        {
            _toolKitApi.Dispose();
            _telemetry.Dispose();
            Trace.Flush();
            Trace.Close();
            WpfApplicationProperties.Singleton.Save();
            SharedSerialClient sharedSerial = (SharedSerialClient)this.GetService(typeof(SharedSerialClient));
            sharedSerial?.Close();
        }

        /// <summary>
        /// Per-user folder under the roaming application data folder, created when the path is
        /// first computed.
        /// </summary>
        private static string GetUserDataPath()
        {
            string userDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Obtanix", ProductName);
            if(!Directory.Exists(userDataPath))
                Directory.CreateDirectory(userDataPath);
            return userDataPath;
        }

        /// <summary>
        /// A new SidFileStore on each read, over the cache directory as it is at that moment, so a
        /// changed directory takes effect at the next swap.
        /// </summary>
        private ISidDocumentProvider DefaultSidProvider =>
            new SidFileStore(ApplicationProperties.Singleton.SidFileCacheDirectory);

        public static Version ProductVersion => Assembly.GetEntryAssembly().GetName().Version;

        #endregion

        #region Auto properties
        public MainViewModel MainViewModel { get; }
        public FileManagementService FileManagementService { get; }
        public static string ApplicationDirectory { get; private set; }
        public static string SettingsConversionDirectory { get; private set; }
        public static string LocalizationAddInDirectory { get; private set; }
        public static string UserDataPath { get; private set; }
        /// <summary>
        /// Machine-wide folder, checked and created if needed on every read.
        /// </summary>
        public static string CommonDataPath
        {
            get
            {
                string commonDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obtanix", ProductName);
                if(!Directory.Exists(commonDataPath))
                    Directory.CreateDirectory(commonDataPath);
                return commonDataPath;
            }
        }
        public static LibraryImageProvider LibraryImageProvider { get; private set; }
        private static string DiagnosticsPath => CommonDataPath;
        #endregion

        #region Methods
        /// <summary>
        /// Needs _telemetry to be set already. The license name is traced and passed to telemetry.
        /// </summary>
        public void CreateLicense()
        {
            _license = new WgcLicense();
            Trace.WriteLine("License Info: " + _license.LicenseName);
            _telemetry.SetLicenseName(_license.LicenseName);
        }

        /// <summary>
        /// Sid file locations were changed. Switch to the default SID file provider unless the tool has provided its own.
        /// </summary>
        public void SidFileLocationsChanged()
        {
            // When the current provider is a SealedToolDocument, that tool's provider is kept and
            // the folder change is not applied.
            if(GetService(typeof(ISidDocumentProvider)) is SealedToolDocument)
                return; // Currently we do not override SID provider if tool has provided a valid one.
            AddSidDocumentProviderService(DefaultSidProvider);
        }

        private void SharedSerialHostActivated(SharedSerialClient sharedSerialClient)
        {
            // The two-argument ServiceContainer overload does not promote, so the client lives in
            // this container only, not in the library root. Close looks it up here.
            _serviceContainer.AddService(typeof(SharedSerialClient), sharedSerialClient);
            MainViewModel.SharedSerialHostActivationComplete();
        }

        private void SharedSerialHostActivationFailed()
        {
            Trace.WriteLine("Shared Serial Host failed to activate.  Serial ports are not available.");
            // Removed without promotion, mirroring how it was added.
            _serviceContainer.RemoveService(typeof(SharedSerialClient));
            MainViewModel.SharedSerialHostActivationComplete();
        }

        /// <summary>
        /// Removal comes first because ServiceContainer throws ArgumentException for a type that is
        /// already registered. Both calls promote, so the swap happens in the library root.
        /// </summary>
        private void AddSidDocumentProviderService(ISidDocumentProvider sidDocumentProvider)
        {
            RemoveService(typeof(ISidDocumentProvider));
            AddService(typeof(ISidDocumentProvider), sidDocumentProvider);
        }
        #endregion
        
        #region IServiceContainer
        /// <summary>
        /// Every member forwards to _serviceContainer, and the overloads without a promote flag
        /// pass true. A promoted service is stored in the parent library root rather than locally,
        /// and GetService still finds it through the parent.
        /// </summary>
        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            _serviceContainer.AddService(serviceType, callback, promote);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            _serviceContainer.AddService(serviceType, callback, true);
        }

        public void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            _serviceContainer.AddService(serviceType, serviceInstance, promote);
        }

        public void AddService(Type serviceType, object serviceInstance)
        {
            _serviceContainer.AddService(serviceType, serviceInstance, true);
        }

        public void RemoveService(Type serviceType, bool promote)
        {
            _serviceContainer.RemoveService(serviceType, promote);
        }

        public void RemoveService(Type serviceType)
        {
            _serviceContainer.RemoveService(serviceType, true);
        }

        /// <summary>
        /// Looks in this container first, then in the library root, which holds the promoted
        /// services.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return _serviceContainer.GetService(serviceType);
        }

        #endregion
    }
}
