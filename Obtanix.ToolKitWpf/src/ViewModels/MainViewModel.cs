using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Settings;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.ToolDesigner;
using Obtanix.ToolKitWpf.ViewModels.Ribbon;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// The main window's view model: the pages of the open tool and the view model of the page
    /// shown, the side tabs, run and design mode, and the application state the other view models
    /// read through the services. It follows the tools the file management service opens and
    /// closes, and opens the file the application was started with once the window is up.
    /// </summary>
    public partial class MainViewModel : INotifyPropertyChanged, IServiceProvider, IApplicationStateService, INetworkProvider, IComponentSelectionService,
        IConnectionViewModel, ILicenseAuthorizationViewModel, IDisposable
    {
        private readonly IServiceContainer _serviceContainer;
        private readonly string _productName;
        private readonly IUserInteraction _userInteraction;
        private readonly Func<DesignToolsViewProvider, DesignEnvironment> _designEnvironmentProvider;
        private readonly FileManagementService _fileManagementService;
        private readonly Action _closeAction;
        private readonly ITelemetry _telemetry;
        private string _startupFileName;
        private PageViewModel _pageViewModel;
        private DesignEnvironment _designEnvironment;
        private DesignToolsViewProvider _designToolsViewProvider;
        private DataLogProvider _dataLogProvider;
        private TrendServiceBase _trendService;
        private DataLogBase.LoggingState _dataLoggingState = DataLogBase.LoggingState.NotLogging;
        private INetwork _network;
        private Action<INetwork> _networkChanged;
        private bool _toolOpen;
        private bool _designing;
        private bool _configuringCommunications;
        private bool _sharedSerialHostActivated;
        private bool _firstActivationDone;
        private string _mainWindowTitle;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="serviceContainer">The application's services.</param>
        /// <param name="productName">Shown in the window title.</param>
        /// <param name="startupFileName">The file to open once the window is up; null for none.</param>
        /// <param name="userInteraction">The main window's user interaction.</param>
        /// <param name="designEnvironmentProvider">Creates the design environment over the page view.</param>
        /// <param name="fileManagementService">Holds the open tool.</param>
        /// <param name="closeAction">Closes the main window.</param>
        /// <param name="telemetry">Usage reporting.</param>
        public MainViewModel(IServiceContainer serviceContainer, string productName, string startupFileName, IUserInteraction userInteraction,
            Func<DesignToolsViewProvider, DesignEnvironment> designEnvironmentProvider, FileManagementService fileManagementService,
            Action closeAction, ITelemetry telemetry)
        {
            _serviceContainer = serviceContainer;
            _productName = productName;
            _startupFileName = startupFileName;
            _userInteraction = userInteraction;
            _designEnvironmentProvider = designEnvironmentProvider;
            _fileManagementService = fileManagementService;
            _closeAction = closeAction;
            _telemetry = telemetry;

            _serviceContainer.AddService(typeof(IApplicationStateService), this);
            _serviceContainer.AddService(typeof(INetworkProvider), this);

            // The pages follow the tools the file management service opens; they are told before
            // this view model, which is subscribed after them.
            PagesViewModel = new PagesViewModel(this, _userInteraction);
            _serviceContainer.AddService(typeof(PagesViewModel), PagesViewModel);
            SideTabViewModel = new SideTabViewModel(PagesViewModel, this, _userInteraction);
            StatusBarViewModel = new MainViewStatusBarViewModel(this);
            // The controls tell the status bar which writes their values are limited to.
            _serviceContainer.AddService(typeof(IWriteConstraintChangeService), StatusBarViewModel);
            // Subscribed before the ribbon's view models, so the trend service of the tool just
            // opened is registered when they look for it.
            _fileManagementService.ToolDocumentOpened += ToolDocumentOpened;
            _fileManagementService.NewToolDocumentOpened += NewToolDocumentOpened;
            _fileManagementService.ToolDocumentClosing += ToolDocumentClosing;
            _fileManagementService.ToolDocumentClosed += ToolDocumentClosed;
            _fileManagementService.QuickToolDeviceConnectionRequested += QuickToolDeviceConnectionRequested;

            // The ribbon and the bar below it: the tool files and their recently used lists, the
            // page history, connecting, design mode, trend chart configurations and help.
            ToolHelpProvider = new ToolHelpProvider(_fileManagementService);
            _serviceContainer.AddService(typeof(IToolHelpProvider), ToolHelpProvider);
            TrendingViewModel = new TrendingViewModel(_fileManagementService, () => (ITrendService)GetService(typeof(ITrendService)), _userInteraction);
            RibbonViewModel = new MainWindowRibbonViewModel(_serviceContainer, () => Designing, CanReplace, _userInteraction, this,
                SideTabViewModel.PageHistoryViewModel, PagesViewModel, _fileManagementService.ToolMruViewModel, _fileManagementService.SettingsMruViewModel,
                _fileManagementService.DataLogMruViewModel, TrendingViewModel, this, ToolHelpProvider, AssociateSettings);
            ToolBarViewModel = new MainWindowToolBarViewModel(_serviceContainer, _userInteraction, this, SideTabViewModel.PageHistoryViewModel, PagesViewModel);
            CreateSearchWindowService();

            SetMainWindowTitle(null);
        }

        #region Properties

        /// <summary>
        /// The pages of the open tool's current online view.
        /// </summary>
        public PagesViewModel PagesViewModel { get; }

        /// <summary>
        /// The side tabs: page history, parameters, pages and properties.
        /// </summary>
        public SideTabViewModel SideTabViewModel { get; }

        /// <summary>
        /// The status bar: communications, the page, data logging and the language.
        /// </summary>
        public MainViewStatusBarViewModel StatusBarViewModel { get; }

        /// <summary>
        /// The selections of the open tool's designers; null while no tool is open.
        /// </summary>
        public ToolKitSelectionService ToolKitSelectionService { get; private set; }

        public string MainWindowTitle
        {
            get { return _mainWindowTitle; }
            private set
            {
                _mainWindowTitle = value;
                SignalPropertyChanged(nameof(MainWindowTitle));
            }
        }

        /// <summary>
        /// True while a tool is open and its page view is shown.
        /// </summary>
        public bool ToolOpen
        {
            get { return _toolOpen; }
            private set
            {
                if (_toolOpen == value)
                {
                    return;
                }

                _toolOpen = value;
                SignalPropertyChanged(nameof(ToolOpen));
                SignalPropertyChanged(nameof(CanConfigureCommunications));
                if (!CanConfigureCommunications)
                {
                    ConfiguringCommunications = false;
                }

                // Many commands depend on an open tool.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool IsQuickToolOpen => _fileManagementService.ToolDocument != null && _fileManagementService.ToolDocument.IsQuickTool;

        /// <summary>
        /// Design mode: the design environment over the page view and the design tools window.
        /// Only a tool that is open can be designed.
        /// </summary>
        public bool Designing
        {
            get { return _designing; }
            set
            {
                if (_designing == value || (value && !ToolOpen))
                {
                    return;
                }

                _userInteraction.Wait();
                try
                {
                    // What was found in one mode is not what the other mode shows.
                    CloseSearchView();
                    if (value)
                    {
                        GoToDesignMode();
                    }
                    else
                    {
                        GoToRunMode();
                    }
                }
                finally
                {
                    _userInteraction.StopWaiting();
                    SignalPropertyChanged(nameof(Designing));
                    RibbonViewModel.DesigningChanged();
                    // The status bar names the view being designed.
                    StatusBarViewModel.IsDesigningChanged(_designing);
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// True while the communications panel is shown.
        /// </summary>
        public bool ConfiguringCommunications
        {
            get { return _configuringCommunications; }
            set
            {
                _configuringCommunications = value;
                ConfiguringCommunicationsChanged();
                SignalPropertyChanged(nameof(ConfiguringCommunications));
            }
        }

        /// <summary>
        /// Communications are configured for an open tool, once the shared serial host has
        /// answered (so the serial ports are known).
        /// </summary>
        public bool CanConfigureCommunications => _sharedSerialHostActivated && ToolOpen;

        /// <summary>
        /// Where the open tool's data logs put their samples, as a whole.
        /// </summary>
        public DataLogBase.LoggingState DataLoggingState
        {
            get { return _dataLoggingState; }
            private set
            {
                _dataLoggingState = value;
                SignalPropertyChanged(nameof(DataLoggingState));
            }
        }

        /// <summary>
        /// The network the open tool communicates over; null while not connected.
        /// </summary>
        public INetwork Network
        {
            get { return _network; }
        }

        /// <summary>
        /// A handler added is called at once with the current network (which may be null), so it
        /// starts in step; a handler already added is not added twice.
        /// </summary>
        public event Action<INetwork> NetworkChanged
        {
            add
            {
                if (_networkChanged != null && Array.IndexOf(_networkChanged.GetInvocationList(), value) >= 0)
                {
                    return;
                }

                _networkChanged += value;
                value(_network);
            }
            remove
            {
                _networkChanged -= value;
            }
        }

        #endregion

        #region Window

        /// <summary>
        /// The view model of the page shown: a quick tool page for a quick tool, else an online
        /// page; null while no tool is open.
        /// </summary>
        public PageViewModel GetPageViewModel()
        {
            return _pageViewModel;
        }

        /// <summary>
        /// Called each time the main window is activated. The first time, the file the application
        /// was started with is opened if the shared serial host has answered; otherwise that
        /// answer opens it. While designing, the designer follows the current view.
        /// </summary>
        public void MainWindowActivated()
        {
            if (!_firstActivationDone)
            {
                _firstActivationDone = true;
                if (_sharedSerialHostActivated)
                {
                    PostOpenStartupFile();
                }
            }

            if (_designEnvironment != null)
            {
                _designEnvironment.ChangeDesigningView(_userInteraction, _fileManagementService.ToolDocument.CurrentOnlineView);
            }
        }

        /// <summary>
        /// Called when the shared serial host has activated or failed to; serial networks can be
        /// configured from then on.
        /// </summary>
        public void SharedSerialHostActivationComplete()
        {
            _sharedSerialHostActivated = true;
            SignalPropertyChanged(nameof(CanConfigureCommunications));
            CommandManager.InvalidateRequerySuggested();
            if (_firstActivationDone)
            {
                PostOpenStartupFile();
            }
        }

        /// <summary>
        /// Whether the main window may close: the open tool is closed first, asking to save it;
        /// declining keeps the window open.
        /// </summary>
        public bool AllowClose()
        {
            return _fileManagementService.CloseTool(true);
        }

        /// <summary>
        /// Closes the main window (which first asks AllowClose).
        /// </summary>
        public void Close()
        {
            _closeAction();
        }

        private void PostOpenStartupFile()
        {
            if (string.IsNullOrEmpty(_startupFileName))
            {
                return;
            }

            // The file opens once, after the activation that asked for it has finished.
            string startupFileName = _startupFileName;
            _startupFileName = null;
            SynchronizationContextProvider.Singleton.Context.Post(state => _fileManagementService.OpenFile(startupFileName), null);
        }

        private void SetMainWindowTitle(string fileName)
        {
            MainWindowTitle = string.IsNullOrEmpty(fileName)
                ? "Obtanix " + _productName
                : Path.GetFileName(fileName) + " - Obtanix " + _productName;
        }

        #endregion

        #region Tools

        private void ToolDocumentOpened()
        {
            ShowTool();
        }

        private void NewToolDocumentOpened()
        {
            ShowTool();
            // A new custom tool starts in design mode, where its pages are made.
            if (!IsQuickToolOpen)
            {
                Designing = true;
            }
        }

        /// <summary>
        /// Builds the page view model and the selections of the tool just opened, then shows it.
        /// </summary>
        private void ShowTool()
        {
            var toolDocument = _fileManagementService.ToolDocument;
            // The tool's trend charts take their data logs from here, and the state of their
            // logging is the application's.
            _dataLogProvider = new DataLogProvider(toolDocument, loggingState => DataLoggingState = loggingState);
            _serviceContainer.AddService(typeof(DataLogProvider), _dataLogProvider);
            _pageViewModel = toolDocument.IsQuickTool
                ? new QuickToolPageViewModel(PagesViewModel, SideTabViewModel, this, _userInteraction)
                : new OnlinePageViewModel(PagesViewModel, this, _userInteraction);
            ToolKitSelectionService = new ToolKitSelectionService(toolDocument, (ISettingsManagerService)GetService(typeof(ISettingsManagerService)),
                PagesViewModel, _pageViewModel, this);
            // Parameters are trended on a page of a quick tool, and in a trend-on-the-fly window
            // over the page's devices otherwise; tear-off windows come from either.
            _trendService = toolDocument.IsQuickTool
                ? new QuickToolTrendService(PagesViewModel, _userInteraction, this)
                : (TrendServiceBase)new TrendChartWindowService(
                    new DataLogActivator(_pageViewModel.ParameterDocumentUserRegistry, _pageViewModel.PollingGroupProvider), this);
            _serviceContainer.AddService(typeof(ITrendService), _trendService);
            SetMainWindowTitle(toolDocument.FileName);
            SignalPropertyChanged(nameof(IsQuickToolOpen));
            // The side tabs are offered while a tool is open.
            SideTabViewModel.ShowTabs = true;
            ToolOpen = true;
            if (toolDocument.IsQuickTool)
            {
                // The device a quick tool of the ToolKit API was made for is connected already.
                foreach (var device in _network?.Devices.Where(device => device.ParameterDocument != null) ?? Enumerable.Empty<Device>())
                {
                    _pageViewModel.ParameterDocumentUserRegistry.ParametersAvailable(device.ParameterDocument);
                }

                ExternalApi?.QuickToolOpened(_network, (QuickToolPageViewModel)_pageViewModel);
            }
        }

        /// <summary>
        /// The ToolKit API, which outside programs use; null when the application has none.
        /// </summary>
        private ToolKitApi.ToolKitApi ExternalApi => (ToolKitApi.ToolKitApi)GetService(typeof(ToolKitApi.ToolKitApi));

        /// <summary>
        /// The tool is still open: design mode ends and the page view goes while the tool they
        /// show still exists.
        /// </summary>
        private void ToolDocumentClosing(ToolDocument toolDocument)
        {
            Designing = false;
            CloseSearchView();
            // The devices of the tool are disconnected with it. When the ToolKit API replaces the tool,
            // the network's Disconnected is not raised, on which the API would drop its clients, the
            // one waiting for the new quick tool included.
            if (ExternalApi?.IsQuickToolRequestOriginatedFrom == true && _network != null)
            {
                foreach (var session in _network.Sessions)
                {
                    session.Dispose();
                }

                NetworkDisconnected(_network);
            }
            else
            {
                Disconnect();
            }
            ToolOpen = false;
            // The trend windows close while the page's devices they log still stand.
            _serviceContainer.RemoveService(typeof(ITrendService));
            _trendService?.Dispose();
            _trendService = null;
            _pageViewModel?.Dispose();
            _pageViewModel = null;
            ToolKitSelectionService = null;
            _serviceContainer.RemoveService(typeof(DataLogProvider));
            _dataLogProvider?.Dispose();
            _dataLogProvider = null;
            DataLoggingState = DataLogBase.LoggingState.NotLogging;
        }

        private void ToolDocumentClosed(ToolDocument toolDocument)
        {
            SideTabViewModel.ActiveTab = SideTab.None;
            SideTabViewModel.ShowTabs = false;
            SideTabViewModel.ClearParameters();
            SetMainWindowTitle(null);
            SignalPropertyChanged(nameof(IsQuickToolOpen));
        }

        #endregion

        #region Design mode

        private void GoToDesignMode()
        {
            Trace.WriteLine("Entering design mode.");
            _designToolsViewProvider = new DesignToolsViewProvider(ToolKitSelectionService, _serviceContainer);
            _designEnvironment = _designEnvironmentProvider(_designToolsViewProvider);
            _designing = true;
            _designEnvironment.ShowDesignToolsWindow(_fileManagementService, _serviceContainer);
            _telemetry.UsedDesignMode();
        }

        private void GoToRunMode()
        {
            Trace.WriteLine("Leaving design mode.");
            _designing = false;
            _designEnvironment?.Dispose();
            _designEnvironment = null;
            _designToolsViewProvider?.Dispose();
            _designToolsViewProvider = null;
        }

        #endregion

        #region IComponentSelectionService

        /// <summary>
        /// Selections made in the tool tree reach the designer of the online view while designing.
        /// </summary>
        public void SelectComponent(Stack<IToolGraphNode> selectionStack, Action selectionFinished)
        {
            if (_designEnvironment == null)
            {
                selectionFinished?.Invoke();
                return;
            }

            _designEnvironment.SelectComponent(selectionStack, selectionFinished);
        }

        public void DeselectComponent(Stack<IToolGraphNode> selectionStack)
        {
            _designEnvironment?.DeselectComponent(selectionStack);
        }

        public void ClearSelection()
        {
            _designEnvironment?.ClearSelection();
        }

        #endregion

        public object GetService(Type serviceType)
        {
            return _serviceContainer.GetService(serviceType);
        }

        public void Dispose()
        {
            _fileManagementService.ToolDocumentOpened -= ToolDocumentOpened;
            _fileManagementService.NewToolDocumentOpened -= NewToolDocumentOpened;
            _fileManagementService.ToolDocumentClosing -= ToolDocumentClosing;
            _fileManagementService.ToolDocumentClosed -= ToolDocumentClosed;
            _fileManagementService.QuickToolDeviceConnectionRequested -= QuickToolDeviceConnectionRequested;
            GoToRunMode();
            ConfiguringCommunications = false;
            DisposeRibbon();
            DisposeSearch();
            _trendService?.Dispose();
            _pageViewModel?.Dispose();
            SideTabViewModel.Dispose();
            PagesViewModel.Dispose();
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
