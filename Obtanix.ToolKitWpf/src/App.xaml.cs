using System;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Mru;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKitWpf.Licensing;
using Obtanix.ToolKitWpf.Telemetry;
using Obtanix.ToolKitWpf.ToolDesigner;
using Obtanix.DataAccess;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.ToolKitWpf.Views;
using System.Windows.Controls.Ribbon;
using Obtanix.ToolKitWpf.Commands;
using System.Threading;
using Obtanix.Settings;
using System.IO;
using System.Security;
using System.Security.Permissions;
using ActiproSoftware.Products;
using Obtanix.ToolKitWpf.Tool;
using SciChart.Charting.Visuals;
using SciChart.Charting;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Obtanix.ToolKitWpf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private ToolKitApplication _tkApp;
        private WpfPresentationFactoryBase _presentationFactory;
        private IUserInteraction _userInteraction;
        private ITelemetry _telemetry;
        private ApplicationCommandsAdapter _applicationCommandsAdapter;
        private QuickToolService _quickToolService;
        private SingleInstanceApp _singleInstanceApp;

        /// <summary>
        /// Initializes the application by creating the main view and binding the views to view models
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs startupEventArgs)
        {
            // Check to see if the application is attached to a debugger to avoid disturbing data flow for the usage logs
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Usage data is not sent while a debugger is attached.
                _telemetry = new NullTelemetry();
            }
            else
            {
                _telemetry = new ApplicationInsightsTelemetry();
            }

            // Both hooks route to HandleUnhandledException, which always ends the process.
            DispatcherUnhandledException += OnWpfUnhandledException;

            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            // Captured on the UI thread so GAP clients created later can marshal callbacks back to
            // it.
            SynchronizationContextProvider.Singleton.Context = SynchronizationContext.Current;

            // Fixed identity shared by all launches; changing it would stop later launches from
            // finding the running instance.
            var guid = Guid.Parse("33F9CB56-B3DC-41E7-8A2F-9B84477F7179");
            var singleInstanceApp = new SingleInstanceApp(guid, startupEventArgs);

            // Startup main application on first instance
            singleInstanceApp.ApplicationStarts += (earg) =>
            {
                _singleInstanceApp = singleInstanceApp;
                _singleInstanceApp.AnotherInstanceAttemptsToStart += SingleInstanceApp_AnotherInstanceAttemptsToStart;
                StartApp(earg);
            };

            singleInstanceApp.Run();
        }

        /// <summary>
        /// Starts the main application (only should be called by first app instance, see ApplicationStarting handler in Application_Startup above).
        /// </summary>
        private void StartApp(StartupEventArgs e)
        {
            try
            {
                // Demanding unrestricted permissions fails early with SecurityException, which is
                // reported and exits with code 1.
                var perm = new PermissionSet(PermissionState.Unrestricted);
                perm.Demand();

                // Licences are registered before any view is created so the licensed controls are
                // ready when they are first built.
                RegisterThirdPartyLicenses();

                // Load view properties first because views may need to query them. These are not specific to a tool, settings file or project.
                WpfApplicationProperties.Singleton.Load();

                // Create the view before doing anything else. Some of the services require the existence of the view.
                var mainView = new MainView();
                MainWindow = mainView;
                mainView.Closed += MainView_Closed;
                _userInteraction = new WpfUserInteraction(base.MainWindow, "ToolKit", _telemetry);

                //Create the builder which builds and initializes the view models and services.
                var builder = new MainViewModelBuilder(mainView, CreateDesignEnvironment, _telemetry, _userInteraction);

                //Create the shell
                _tkApp = new ToolKitApplication(builder, e.Args, _userInteraction, _telemetry);
                var mainViewModel = _tkApp.MainViewModel;

                // Hook up the toolbox to the ribbon.
                _quickToolService = new QuickToolService
                    (
                        mainViewModel.PagesViewModel,
                        _tkApp,
                        _tkApp.FileManagementService,
                        () => (mainViewModel.GetPageViewModel() as QuickToolPageViewModel).FlipGridLayout()
                    );

                mainView.Initialize(GetPresentationFactory, _userInteraction);
                mainView.DataContext = mainViewModel;

                //Only add the application commands when the application looks to be ready/has finished initializing
                _applicationCommandsAdapter = new ApplicationCommandsAdapter(mainView,
                                                                             mainViewModel,
                                                                             _quickToolService,
                                                                             _tkApp.FileManagementService,
                                                                             (ISettingsManagerService)_tkApp.GetService(typeof(ISettingsManagerService)),
                                                                             _userInteraction,
                                                                             _tkApp,
                                                                             _telemetry);


                MainWindow.Show();
                // The window is shown first and then closed when the licence has expired, which
                // triggers MainView_Closed cleanup.
                if (_tkApp.IsExpired)
                {
                    MainWindow.Close();
                }

                if (!string.IsNullOrEmpty((_tkApp.GetService(typeof(ILicenseProvider)) as ILicenseProvider)?.AuthorizationResultMessage))
                {
                    _userInteraction.InformUser("License Verification Error", (_tkApp.GetService(typeof(ILicenseProvider)) as ILicenseProvider).AuthorizationResultMessage);
                }
            }
            catch (SecurityException)
            {
                // Shown directly because the user interaction service may not exist yet at this
                // point.
                MessageBox.Show("This application requires full-trust security permissions to execute.",
                                "ToolKit", MessageBoxButton.OK, MessageBoxImage.Stop);
                Environment.Exit(1);
            }
            catch (Exception ex)
            {
                HandleUnhandledException(ex);
            }
        }

        /// <summary>
        /// Initializes any third party component licenses.
        /// </summary>
        private void RegisterThirdPartyLicenses()
        {
            ActiproLicenseManager.RegisterLicense("Example Licensee", "ACTIPRO-LICENSE-KEY");
            SciChartSurface.SetRuntimeLicenseKey("SCICHART-RUNTIME-LICENSE-KEY");
            // Acceleration stays off unless a chart enables it explicitly.
            VisualXcceleratorEngine.IsEnabledByDefault = false; // settings this to false means that xceleration will be off unless explicitly enabled for a chart
            Patagames.Pdf.Net.PdfCommon.Initialize("PDF-SDK-LICENSE-KEY");
            Newtonsoft.Json.Schema.License.RegisterLicense("JSON-SCHEMA-LICENSE-KEY");
        }

        /// <summary>
        /// Creates the WPF presentation factory. Called when we open a file.
        /// </summary>
        private WpfPresentationFactoryBase GetPresentationFactory(MainView.ToolType toolType)
        {
            Func<PageViewModel> pageViewModelProvider = _tkApp.MainViewModel.GetPageViewModel;

            if (toolType == MainView.ToolType.Quick)
            {
                // A factory is reused while the tool type stays the same and replaced only when
                // switching between quick and custom tools.
                if (_presentationFactory == null || _presentationFactory as CustomToolWpfPresentationFactory != null)
                {
                    _presentationFactory = new QuickToolWpfPresentationFactory(pageViewModelProvider, _tkApp.FileManagementService, _tkApp);
                }
            }
            else
            {
                if (_presentationFactory == null || _presentationFactory as QuickToolWpfPresentationFactory != null)
                {
                    _presentationFactory = new CustomToolWpfPresentationFactory(pageViewModelProvider, _tkApp.FileManagementService);
                }
            }

            return _presentationFactory;
        }

        /// <summary>
        /// Only called from first instance of app after another instance is attempted to start
        /// Reliably opens file in first instance, if the file is a valid tool document
        /// </summary>
        private void SingleInstanceApp_AnotherInstanceAttemptsToStart(AnotherAppInstanceEventArgs anotherAppArgs)
        {
            string ext = Path.GetExtension(anotherAppArgs.FileName);
            if (ext.Equals(".wdlop", StringComparison.InvariantCultureIgnoreCase)
                || ext.Equals(".wlog", StringComparison.InvariantCultureIgnoreCase)
                || ext.Equals(".log", StringComparison.InvariantCultureIgnoreCase)
                || ext.Equals(".wset", StringComparison.InvariantCultureIgnoreCase)
                || ext.Equals(".tc", StringComparison.InvariantCultureIgnoreCase))
            {
                // Telling the new launch to terminate hands the file over to this instance.
                anotherAppArgs.Terminate = true;

                var context = (SynchronizationContext)_tkApp.GetService(typeof(SynchronizationContext));
                // Posted to the UI context because this event is raised outside the normal UI flow
                // and opening a file touches the views.
                context.Post((state) => _tkApp.FileManagementService.OpenFile(anotherAppArgs.FileName), null);
            }
        }

        /// <summary>
        /// Create the design environment for the design interaction layer.
        /// </summary>
        private DesignEnvironment CreateDesignEnvironment(DesignToolsViewProvider designToolsViewProvider)
        {
            var mainViewModel = _tkApp.MainViewModel;
            Func<PageViewModel> pageViewModelProvider = mainViewModel.GetPageViewModel;
            var mainView = (MainView)MainWindow;
            // Uses whatever presentation factory was last created, so a file must have been opened
            // first for this to be set.
            return new DesignEnvironment(mainView, () => _tkApp.FileManagementService.ToolDocument.CurrentOnlineView,
                mainView.PageView, pageViewModelProvider(), mainViewModel.PagesViewModel, _tkApp, _presentationFactory, _userInteraction,
                _tkApp.FileManagementService.ToolDocument, mainViewModel.ToolKitSelectionService, designToolsViewProvider);
        }

        /// <summary>
        /// Logs to telemetry and trace, tells the user, tries to close the app, then always exits
        /// with code 1; failures during this handling are swallowed so the exit still runs.
        /// </summary>
        private void HandleUnhandledException(object o)
        {
            try
            {
                if (o is Exception ex)
                {
                    _telemetry.UnhandledException(ex);

                    System.Diagnostics.Trace.WriteLine(String.Format("Unhandled Exception on thread: {0} {1} {2}", System.Threading.Thread.CurrentThread.Name, ex.GetType(), ex.Message));
                    System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                    if (ex.InnerException != null)
                    {
                        System.Diagnostics.Trace.WriteLine("Inner Exception:");
                        System.Diagnostics.Trace.WriteLine(ex.InnerException.StackTrace);
                    }
                }
                else
                {
                    // Non-exception objects are wrapped so telemetry always receives an Exception.
                    _telemetry.UnhandledException(new Exception(String.Format("Unhandled object Exception: {0} {1}", o.GetType(), o.ToString())));

                    System.Diagnostics.Trace.WriteLine(String.Format("Unhandled Exception on thread: {0} {1} {2}", System.Threading.Thread.CurrentThread.Name, o.GetType(), o.ToString()));
                }

                MessageBox.Show("An unrecoverable error occurred. ToolKit is shutting down.",
                                "ToolKit", MessageBoxButton.OK, MessageBoxImage.Stop);

                _tkApp?.Close();
            }
            catch
            {
            }
            finally
            {
                Environment.Exit(1);
            }
        }

        #region Unhandled Exception
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Due to a bug in the designer the thread will throw on shutdown when running in debugger.
            if (e.ExceptionObject.GetType() == typeof(ThreadAbortException))
            {
                return;
            }

            HandleUnhandledException(e.ExceptionObject);
        }

        private void OnWpfUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            HandleUnhandledException(e.Exception);
        }
        #endregion

        /// <summary>
        /// Ensures the elements that need to be disposed are released when the main view closes
        /// </summary>
        private void MainView_Closed(object sender, EventArgs e)
        {
            _telemetry.Dispose();

            if (_singleInstanceApp != null)
            {
                _singleInstanceApp.AnotherInstanceAttemptsToStart -= SingleInstanceApp_AnotherInstanceAttemptsToStart;
                _singleInstanceApp.Dispose();
            }
        }
    }
}
