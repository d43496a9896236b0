/*
 * Runs an external command channel into the quick tool. It keeps ServiceToolApiService listeners
 * whose CommandReceived events are answered by reading or changing the pages view model, then
 * replying. A ConnectToTcpIp request is held while a new quick tool is created.
 * SetupConnectionHandling uses that request's address, credentials, fingerprint and SID folder to
 * set the tool controller's providers, and QuickToolOpened or QuickToolOpeningFailed later replies
 * with the outcome and clears those providers. While a tool is open, the descriptors of the
 * device's SID are merged into one dictionary, and the parameter names in add commands are checked
 * against it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink;
using Obtanix.Servlink.Tcp;
using Obtanix.ServiceToolApi;
using Obtanix.ServiceToolApi.Commands;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.Tcp;
using SciChart.Charting.Common.Extensions;

namespace Obtanix.ToolKitWpf.ToolKitApi
{
    // Inside the namespace, so that they win over the namespace Obtanix.ToolKitWpf.Connection.
    using Connection = Obtanix.Servlink.Tcp.Connection;
    using ISession = Obtanix.DataAccess.ISession;

    // The user facing class used by external programs to use ToolKit.
    internal class ToolKitApi : IDisposable
    {
        /// <summary>
        /// Live listeners. One is added at construction and one after each client connects, and
        /// ServiceDisposed removes entries. The dispose loops iterate a ToArray copy so that
        /// removals made during the loop do not disturb the enumeration.
        /// </summary>
        private readonly List<ServiceToolApiService> _serviceToolApiServices = new List<ServiceToolApiService>();
        private readonly PagesViewModel _pagesViewModel;
        private readonly IServiceProvider _serviceProvider;
        private readonly FileManagementService _fileManagementService;
        private readonly ISettingsManagerService _settingsManagerService;
        private readonly IUserInteraction _userInteraction;
        private readonly SynchronizationContext _synchronizationContext;
        private ToolController _toolController;
        private QuickToolService _quickToolService;
        private INetwork _network;
        /// <summary>
        /// Merged lookup of every descriptor of the current device's SID, keyed by plain parameter
        /// name. It is rebuilt by DeviceCreated and cleared on close and on disconnect, so add
        /// commands fail validation while it is empty.
        /// </summary>
        private IDictionary<ParameterName, IParameterDescriptor> _allParameterDescriptors = new Dictionary<ParameterName, IParameterDescriptor>();
        private QuickToolPageViewModel _pageViewModel;
        /// <summary>
        /// Pending connect request: set by CommandReceived, and cleared once QuickToolOpened or
        /// QuickToolOpeningFailed has replied to it. SetupConnectionHandling reads it without a
        /// null check, so it must be set before that call.
        /// </summary>
        private ConnectToTcpIp _connectToTcpIpCommand;
        /// <summary>
        /// Set only by Dispose, so that ServiceDisposed stops creating replacement listeners during
        /// shutdown.
        /// </summary>
        private bool _disposing;

        public ToolKitApi(PagesViewModel pagesViewModel, IServiceProvider serviceProvider, IUserInteraction userInteraction, SynchronizationContext synchronizationContext)
        {
            _pagesViewModel = pagesViewModel;
            _serviceProvider = serviceProvider;
            _fileManagementService = (FileManagementService)serviceProvider.GetService(typeof(FileManagementService));
            _settingsManagerService = (ISettingsManagerService)serviceProvider.GetService(typeof(ISettingsManagerService));
            _userInteraction = userInteraction;
            _synchronizationContext = synchronizationContext;
            // Starts the first listener at once, so external programs can connect as soon as the
            // API object exists.
            AddNewService();
        }

        public void Dispose()
        {
            // Must be set before the services are disposed: each disposal can reach
            // ServiceDisposed, which would otherwise start a new listener when the list becomes
            // empty.
            _disposing = true;
            // ReSharper disable once AssignNullToNotNullAttribute (Won't be null)
            foreach (var service in _serviceToolApiServices.ToArray()) service.Dispose();
        }

        /// <summary>
        /// Resolved from the service provider on first use and cached for later calls.
        /// </summary>
        private QuickToolService QuickToolService
        {
            get
            {
                // ReSharper disable once InvertIf (Increase readability)
                if (_quickToolService == null)
                {
                    // ReSharper disable once PossibleNullReferenceException (Won't be null)
                    _quickToolService = (QuickToolService)_serviceProvider.GetService(typeof(QuickToolService));
                }
                return _quickToolService;
            }
        }

        /// <summary>
        /// True while a ConnectToTcpIp request is pending, that is, while a quick tool is being
        /// opened on behalf of an API client.
        /// </summary>
        public bool IsQuickToolRequestOriginatedFrom => _connectToTcpIpCommand != null;

        /// <summary>
        /// Hooks the opened tool's network, then takes descriptors from any devices it already has.
        /// It answers a pending connect request with success and removes the connection providers
        /// that SetupConnectionHandling installed.
        /// </summary>
        public void QuickToolOpened(INetwork network, QuickToolPageViewModel pageViewModel)
        {
            _network = network;
            if (network != null)
            {
                _network.DeviceCreated += DeviceCreated;
                _network.Disconnected += NetworkDisconnected;
                // The device the quick tool was made from was created before it opened.
                foreach (var device in _network.Devices) DeviceCreated(device);
            }
            _pageViewModel = pageViewModel;
            if (_connectToTcpIpCommand != null)
            {
                // The reply goes to every listener, because the service that sent the request is
                // not stored with it.
                _connectToTcpIpCommand.Result = ResultCode.Success;
                // ReSharper disable once PossibleNullReferenceException (Won't be null)
                foreach (var service in _serviceToolApiServices) service.Reply(_connectToTcpIpCommand);
                _connectToTcpIpCommand = null;
            }
            // Clearing the providers keeps later connections made in the UI from being answered
            // with the API client's credentials, fingerprint or SID folder.
            if (_toolController != null)
            {
                _toolController.FingerprintConfirmationProvider = null;
                _toolController.SecurityCredentialsProvider = null;
                _toolController.AccountSecurityCredentialsProvider = null;
                _toolController.SidProvider = null;
            }
        }

        /// <summary>
        /// Failure counterpart of QuickToolOpened: answers a pending connect request with Failure
        /// and removes the providers. _network is cleared only when a tool controller had been set
        /// up.
        /// </summary>
        public void QuickToolOpeningFailed()
        {
            if (_connectToTcpIpCommand != null)
            {
                _connectToTcpIpCommand.Result = ResultCode.Failure;
                // ReSharper disable once PossibleNullReferenceException (Won't be null)
                foreach (var service in _serviceToolApiServices) service.Reply(_connectToTcpIpCommand);
                _connectToTcpIpCommand = null;
            }
            if (_toolController != null)
            {
                _toolController.FingerprintConfirmationProvider = null;
                _toolController.SecurityCredentialsProvider = null;
                _toolController.AccountSecurityCredentialsProvider = null;
                _toolController.SidProvider = null;
                _network = null;
            }
        }

        /// <summary>
        /// Unhooks the network, drops the descriptors and disposes every listener. Because
        /// _disposing is false, the last disposal makes ServiceDisposed start one fresh listener.
        /// </summary>
        public void QuickToolClosed()
        {
            // ReSharper disable once InvertIf (Increase readability)
            if (_network != null)
            {
                _network.DeviceCreated -= DeviceCreated;
                _network.Disconnected -= NetworkDisconnected;
                _network = null;
            }
            _pageViewModel = null;
            _allParameterDescriptors.Clear();
            // ReSharper disable once AssignNullToNotNullAttribute (Won't be null)
            foreach (var service in _serviceToolApiServices.ToArray()) service.Dispose();
        }

        /// <summary>
        /// Prepares the new tool's connection from the pending request. The request's address
        /// becomes the last used and last connected device. Credential providers are set only when
        /// both user name and password are given, the fingerprint provider only if a fingerprint is
        /// also given, and a SID store only if the path is an existing directory.
        /// </summary>
        public void SetupConnectionHandling(INetwork network, ToolController toolController)
        {
            _toolController = toolController;
            // A single-entry list. The port is always the protocol's default, since the request
            // carries only an address.
            var deviceIds = new[] { new NetworkProperties.DeviceIdentifier(_connectToTcpIpCommand.IpAddress, ApplicationProtocolFactory.DefaultPortNumber) };
            ((NetworkProperties)network.Properties).LastUsedDeviceIdsForSelectedProtocol = deviceIds;
            ((NetworkProperties)network.Properties).LastConnectedDeviceIdsForSelectedProtocol = deviceIds;
            // ReSharper disable once InvertIf (Increase readability)
            if (!string.IsNullOrEmpty(_connectToTcpIpCommand.UserName) && !string.IsNullOrEmpty(_connectToTcpIpCommand.Password))
            {
                // Assigned here as well as in QuickToolOpened, because the credential providers
                // call _network.OwnsSession while connecting, before the tool has opened.
                _network = network;
                // ReSharper disable once InvertIf (Increase readability)
                if (!string.IsNullOrEmpty(_connectToTcpIpCommand.Fingerprint))
                {
                    _toolController.FingerprintConfirmationProvider = ProvideFingerprint;
                }
                _toolController.SecurityCredentialsProvider = ProvideSecurityCredentials;
                _toolController.AccountSecurityCredentialsProvider = ProvideAccountBasedSecurityCredentials;
            }
            // ReSharper disable once InvertIf (Increase readability)
            if (!string.IsNullOrEmpty(_connectToTcpIpCommand.SidFilePath) && Directory.Exists(_connectToTcpIpCommand.SidFilePath))
            {
                _toolController.SidProvider = new SidFileStore(null, new[] { _connectToTcpIpCommand.SidFilePath });
            }
        }

        /// <summary>
        /// Returns the request's fingerprint for its address, marked as trusted, so the user is not
        /// asked to confirm it. If building that fingerprint throws, the fingerprint offered by the
        /// connection is returned unchanged and normal confirmation applies.
        /// </summary>
        private FingerPrint ProvideFingerprint(FingerPrint fingerprint)
        {
            try
            {
                return new FingerPrint(_connectToTcpIpCommand.Fingerprint, _connectToTcpIpCommand.IpAddress) { CanTrust = true };
            }
            catch { } // Just fall back to normal
            return fingerprint;
        }

        /// <summary>
        /// Returns true once a login has been started for a session of this network. It returns
        /// false for foreign sessions, for other authentication types, and when no security level
        /// matches the user name.
        /// </summary>
        private bool ProvideSecurityCredentials(Device device)
        {
            // This service is just stepping into the overall connection to do one security level credentials which is usually
            // handled by the UI when the connection opens.
            // ReSharper disable once PossibleNullReferenceException
            if (_network.OwnsSession(device.Session))
            {
                if (device.Session.Security.AuthenticationType == SecurityDescriptor.AuthenticationTypes.AccountBased)
                {
                    var operation = new AccountBasedSecurityLoginOperation(device.Session, new AccountBasedSecurityCredentials(_connectToTcpIpCommand.UserName, _connectToTcpIpCommand.Password));
                    // The completion and error callbacks are empty, so the login's outcome is not
                    // reported back here or to the client.
                    device.Security.LogIn(operation, () => { }, _ => { });
                    return true;
                }
                if (device.Session.Security.AuthenticationType == SecurityDescriptor.AuthenticationTypes.PasswordBased)
                {
                    var operation = ((IPasswordLevelSecurityLoginOperationFactory)device.Session.Security).CreateLoginOperation();
                    // The request's UserName is compared with each level's Value. If several
                    // levels match, the last one checked is used.
                    foreach (var securityLevel in device.Session.SidDocument.SecurityDescriptor.SecurityLevels)
                    {
                        if (securityLevel.Value.Equals(_connectToTcpIpCommand.UserName))
                        {
                            operation.Level = securityLevel;
                        }
                    }
                    // ReSharper disable once InvertIf (Increase readability)
                    if (operation.Level == null) return false;
                    // The password is set only after a level has been found, because a missing
                    // level returns false above.
                    operation.Password = _connectToTcpIpCommand.Password;
                    device.Security.LogIn(operation, () => { }, _ => { });
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Supplies the request's user name and password for account-based logins, but only for
        /// sessions owned by this network. Other sessions get null.
        /// </summary>
        private AccountBasedSecurityCredentials ProvideAccountBasedSecurityCredentials(ISession session)
        {
            // ReSharper disable once PossibleNullReferenceException
            if (_network.OwnsSession(session))
            {
                return new AccountBasedSecurityCredentials(_connectToTcpIpCommand.UserName, _connectToTcpIpCommand.Password);
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the descriptor lookup from a device's SID. When a network has several devices,
        /// each call clears the lookup first, so the last device processed wins.
        /// </summary>
        private void DeviceCreated(Device device)
        {
            // A device comes with its session, before the session has its SID: its descriptors are
            // taken once its parameter document is available.
            if (device.SidDocument == null)
            {
                // Re-enters this method once the document arrives. The handler is never removed,
                // so each later raise of ParameterDocumentAvailable rebuilds the lookup again.
                device.ParameterDocumentAvailable += document => DeviceCreated(device);
                return;
            }
            // The four descriptor tables are merged into one dictionary. A name present in more
            // than one table would make Add throw.
            _allParameterDescriptors.Clear();
            // ReSharper disable once PossibleNullReferenceException (Won't be null)
            foreach (DictionaryEntry kvp in device.Session.SidDocument.ParameterDescriptors)
                _allParameterDescriptors.Add((ParameterName)kvp.Key, (IParameterDescriptor)kvp.Value);
            // ReSharper disable once PossibleNullReferenceException (Won't be null)
            foreach (DictionaryEntry kvp in device.Session.SidDocument.LookupTableDescriptors)
                _allParameterDescriptors.Add((ParameterName)kvp.Key, (IParameterDescriptor)kvp.Value);
            // ReSharper disable once PossibleNullReferenceException (Won't be null)
            foreach (DictionaryEntry kvp in device.Session.SidDocument.LogicManagerDescriptors)
                _allParameterDescriptors.Add((ParameterName)kvp.Key, (IParameterDescriptor)kvp.Value);
            // ReSharper disable once PossibleNullReferenceException (Won't be null)
            foreach (DictionaryEntry kvp in device.Session.SidDocument.EventStatusDescriptors)
                _allParameterDescriptors.Add((ParameterName)kvp.Key, (IParameterDescriptor)kvp.Value);
        }

        /// <summary>
        /// On disconnect the descriptors go stale, and every client is dropped. ServiceDisposed
        /// then starts one fresh listener because the list is empty.
        /// </summary>
        private void NetworkDisconnected(INetwork network)
        {
            _allParameterDescriptors.Clear();
            // ReSharper disable once AssignNullToNotNullAttribute (Won't be null)
            foreach (var service in _serviceToolApiServices.ToArray()) service.Dispose();
        }

        /// <summary>
        /// Dispatches on the command's runtime type. Every branch except ConnectToTcpIp sets Result
        /// and falls through to the reply. Any exception is turned into a Failure result carrying
        /// the exception message.
        /// </summary>
        private void CommandReceived(ServiceToolApiService service, CommandBase command)
        {
            try
            {
                if (command is IsConnectedToTcpIp isConnectedToTcpIpCommand)
                {
                    // ReSharper disable PossibleNullReferenceException (Won't be null)
                    isConnectedToTcpIpCommand.IsConnected = _network != null && _network.Devices.Count() > 0 && _network.Devices[0].Session != null
                        && _network.Devices[0].Session is Session session && session.IsConnected
                        && session.Connection is Connection connection && connection.IpAddress.Equals(isConnectedToTcpIpCommand.IpAddress);
                    // ReSharper restore PossibleNullReferenceException
                    isConnectedToTcpIpCommand.Result = ResultCode.Success;
                }
                else if (command is ConnectToTcpIp connectToTcpIpCommand)
                {
                    // No reply is sent here: the request is answered later by QuickToolOpened or
                    // QuickToolOpeningFailed. A new request arriving while one is pending replaces
                    // it.
                    _connectToTcpIpCommand = connectToTcpIpCommand;
                    _fileManagementService.NewQuickTool();
                    return;
                }
                else if (command is GetContainerNames containerNamesCommand)
                {
                    _userInteraction.Telemetry.UsedToolKitApi(1, nameof(GetContainerNames));
                    containerNamesCommand.Names = GetPageNames(containerNamesCommand);
                }
                else if (command is GetTrendChartNames trendChartNamesCommand)
                {
                    _userInteraction.Telemetry.UsedToolKitApi(1, nameof(GetTrendChartNames));
                    trendChartNamesCommand.ChartNames = GetTrendChartNames(trendChartNamesCommand);
                }
                else if (command is AddToContainer addToContainerCommand)
                {
                    _userInteraction.Telemetry.UsedToolKitApi(1, nameof(AddToContainer));
                    AddToContainer(addToContainerCommand);
                }
                else if (command is AddToNewContainer addToNewContainerCommand)
                {
                    _userInteraction.Telemetry.UsedToolKitApi(1, nameof(AddToNewContainer));
                    AddToNewContainer(addToNewContainerCommand);
                }
                else if (command is AddToTrendChart addToTrendChartCommand)
                {
                    _userInteraction.Telemetry.UsedToolKitApi(1, nameof(AddToTrendChart));
                    AddToTrendChart(addToTrendChartCommand);
                }
                else if (command is AddToNewTrendChart addToNewTrendChartCommand)
                {
                    _userInteraction.Telemetry.UsedToolKitApi(1, nameof(AddToNewTrendChart));
                    AddToNewTrendChart(addToNewTrendChartCommand);
                }
                else if (command is ShowServiceTool showServiceToolCommand)
                {
                    _userInteraction.ActivateOwner();
                    showServiceToolCommand.Result = ResultCode.Success;
                }
                else if (command is Initialize initializeCommand)
                {
                    // Only version 1 is accepted. Any other requested version still gets Success,
                    // with IsApiVersionSupported set to false.
                    initializeCommand.IsApiVersionSupported = initializeCommand.RequestedApiVersion == 1; // Update if more versions are supported in the future
                    command.Result = ResultCode.Success;
                }
                else if (command is ReadSettings readSettingsCommand)
                {
                    _userInteraction.Telemetry.UsedToolKitApi(1, "SaveSettings");
                    ReadSettings(readSettingsCommand);
                }
                else if (command is LoadSettings loadSettingsCommand)
                {
                    _userInteraction.Telemetry.UsedToolKitApi(1, nameof(LoadSettings));
                    LoadSettings(loadSettingsCommand);
                }
                else
                {
                    // Unrecognised command types are answered with NotSupported rather than an
                    // exception.
                    command.Result = ResultCode.NotSupported;
                    command.ErrorMessage = $"Command {command.CommandIdentifier} is not supported.";
                }
            }
            catch (Exception ex)
            {
                command.Result = ResultCode.Failure;
                command.ErrorMessage = $"Error executing command: {command.CommandIdentifier}. {ex.Message}";
            }
            // Placed after the try/catch so that failed commands are also answered.
            service.Reply(command);
        }

        /// <summary>
        /// Lists the child pages of Parent that AddToContainer could use. Only a non-empty Parent
        /// that cannot be found is an error, and it yields Failure with an empty array.
        /// </summary>
        private string[] GetPageNames(GetContainerNames command)
        {
            var parentContainer = _pagesViewModel.GetPage(command.Parent);
            if (!string.IsNullOrEmpty(command.Parent) && parentContainer == null)
            {
                command.Result = ResultCode.Failure;
                command.ErrorMessage = "The parent page named " + command.Parent + " could not be found in the tool.";
                return new string[0];
            }
            command.Result = ResultCode.Success;
            // A page qualifies if it is empty or its first child is a data grid. For example, an
            // empty page and a grid page are listed, while a trend page is not.
            return ((IEnumerable<IPageContainer>)_pagesViewModel.GetChildPageContainers(parentContainer)).
                Where(container => container is Page && (container.Children.Count == 0 || container.Children[0] is DataGridDescriptor)).
                Select(container => container.Name.ToString()).ToArray();
        }

        private string[] GetTrendChartNames(GetTrendChartNames command)
        {
            var parentContainer = _pagesViewModel.GetPage(command.Parent);
            if (!string.IsNullOrEmpty(command.Parent) && parentContainer == null)
            {
                command.Result = ResultCode.Failure;
                command.ErrorMessage = "The parent page named " + command.Parent + " could not be found in the tool.";
                return new string[0];
            }
            command.Result = ResultCode.Success;
            // Unlike the container list, a page needs at least one child here, and the first child
            // must be a trend chart, so empty pages are excluded.
            return ((IEnumerable<IPageContainer>)_pagesViewModel.GetChildPageContainers(parentContainer)).
                Where(container => container is Page && (container.Children.Count > 0 && container.Children[0] is TrendChartDescriptor)).
                Select(container => container.Name.ToString()).ToArray();
        }

        /// <summary>
        /// Without a ContainerName, it searches for a page that can take all the descriptors,
        /// starting at the current page, and adds a blank page if none fits. With a name, the page
        /// must exist. AddDescriptorToPage then checks compatibility again.
        /// </summary>
        private void AddToContainer(AddToContainer command)
        {
            var allowableDescriptors = ValidateParameterDescriptors(command.ParameterNames, command);
            if (allowableDescriptors == null) return;
            IPageContainer matchingPage = null;
            if (string.IsNullOrEmpty(command.ContainerName))
            {
                // Uses the same test as AddDescriptorToPage, so a page found here passes that
                // later check.
                matchingPage = FindFirstPage(p => CanAddToContainer(p, allowableDescriptors)) ?? QuickToolService.AddBlankPage();
            }
            else
            {
                matchingPage = _pagesViewModel.GetPage(command.ContainerName);
            }
            if (matchingPage == null)
            {
                command.Result = ResultCode.Failure;
                command.ErrorMessage = "The page named " + command.ContainerName + " could not be found in the tool.";
                return;
            }
            AddDescriptorToPage(matchingPage, allowableDescriptors, command);
        }

        private void AddToNewContainer(AddToNewContainer command)
        {
            var allowableDescriptors = ValidateParameterDescriptors(command.ParameterNames, command);
            if (allowableDescriptors == null) return;
            // Always makes a new blank page, which CanAddToContainer accepts because it has no
            // children.
            var page = QuickToolService.AddBlankPage();
            AddDescriptorToPage(page, allowableDescriptors, command);
        }

        private void AddToTrendChart(AddToTrendChart command)
        {
            var allowableDescriptors = ValidateParameterDescriptors(command.ParameterNames, command);
            if (allowableDescriptors == null) return;
            IPageContainer matchingPage = null;
            if (string.IsNullOrEmpty(command.TrendChartName))
            {
                // Same search as for containers, but falls back to a new trend chart page when no
                // existing chart can take the descriptors.
                matchingPage = FindFirstPage(p => CanAddToTrendChart(p, allowableDescriptors)) ?? QuickToolService.AddTrendChartPage();
            }
            else
            {
                matchingPage = _pagesViewModel.GetPage(command.TrendChartName);
            }
            if (matchingPage == null)
            {
                command.Result = ResultCode.Failure;
                command.ErrorMessage = "The trend chart page named " + command.TrendChartName + " could not be found in the tool.";
                return;
            }
            AddDescriptorToTrend(matchingPage, allowableDescriptors, command);
        }

        private void AddToNewTrendChart(AddToNewTrendChart command)
        {
            var allowableDescriptors = ValidateParameterDescriptors(command.ParameterNames, command);
            if (allowableDescriptors == null) return;
            // A new trend chart page is expected to have a trend chart as its first child.
            // Otherwise CanAddToTrendChart rejects it.
            var page = QuickToolService.AddTrendChartPage();
            AddDescriptorToTrend(page, allowableDescriptors, command);
        }

        /// <summary>
        /// Reads the first device's settings into a new SettingsFile through a save procedure, then
        /// opens that file in the generic settings editor. The Success result is set after Start
        /// returns, whether or not the procedure's success callback has run.
        /// </summary>
        private void ReadSettings(ReadSettings command)
        {
            // Needs an open network with at least one device. Without one, the exception becomes a
            // Failure result in CommandReceived.
            var settingsFile = new SettingsFile(_network.Devices[0].ParameterDocument.SidDocument);
            var saveProcedure = new SaveSettingsProcedure(
                _network.Devices[0].ParameterDocument,
                settingsFile,
                false,
                false,
                () =>
                {
                    command.Result = ResultCode.Success;
                },
                failure =>
                {
                    // A failure reported by the procedure is rethrown. If this happens during
                    // Start, CommandReceived turns it into a Failure result.
                    throw new Exception(failure);
                });
            // ReSharper disable once AssignNullToNotNullAttribute
            saveProcedure.ReadyForGroups += parameterDocument =>
            {
                // The group and notes steps are answered at once, with an empty group array and
                // null notes, so the procedure carries on from inside its own events.
                saveProcedure.ContinueSaveWithGroups(new GroupDescriptor[0]);
            };
            // ReSharper disable once AssignNullToNotNullAttribute
            saveProcedure.ReadyForNotes += () =>
            {
                saveProcedure.ContinueSaveWithNotes(null);
            };
            saveProcedure.Start();
            // ReSharper disable once AssignNullToNotNullAttribute
            _settingsManagerService.OpenGenericEditor(settingsFile, SettingsEditorTitleFactory.CreatedFromFile(settingsFile));
            command.Result = ResultCode.Success;
        }

        /// <summary>
        /// Hands off to the settings action provider with fixed captions, a XAML key and a help
        /// page path. Success is reported as soon as RunSettingsLoadAction returns.
        /// </summary>
        private void LoadSettings(LoadSettings command)
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            ((ISettingsActionProvider)_serviceProvider.GetService(typeof(ISettingsActionProvider))).RunSettingsLoadAction(
               "Loading Settings",
               "Load Settings File to Device",
               "LoadToDeviceXAML",
               "Html/Settings/LoadSettings.htm");
            command.Result = ResultCode.Success;
        }

        /// <summary>
        /// Looks up each requested name and keys each hit by the first device's name plus the
        /// descriptor's name. It returns null, after setting Failure, unless every name is found.
        /// For example, ["A","B"] with only A known gives 1 ≠ 2 and fails, and an empty array fails
        /// because the count is 0.
        /// </summary>
        private IDictionary<ToolParameterName, IParameterDescriptor> ValidateParameterDescriptors(string[] parameterNames, CommandBase command)
        {
            var allowableDescriptors = new Dictionary<ToolParameterName, IParameterDescriptor>();
            foreach (var parameterName in parameterNames)
            {
                // A missing name leaves result null, so that name is skipped and the count check
                // below catches it.
                _allParameterDescriptors.TryGetValue(new ParameterName(parameterName), out var result);
                // ReSharper disable PossibleNullReferenceException (Won't be null)
                if (result != null)
                    // ReSharper disable once AssignNullToNotNullAttribute
                    allowableDescriptors.Add(new ToolParameterName(_network.Devices[0].DeviceName, result.Name), result);
                // ReSharper restore PossibleNullReferenceException
            }
            if (allowableDescriptors.Count() == 0 || allowableDescriptors.Count() != parameterNames.Count())
            {
                command.Result = ResultCode.Failure;
                command.ErrorMessage = "Some parameters could not be found in the connected device SID.";
                return null;
            }
            return allowableDescriptors;
        }

        /// <summary>
        /// Searches the top-level pages in a circle, starting at the current page. For example,
        /// with 5 pages and the current page at index 3, it checks 3 and 4, then 0, 1 and 2. If the
        /// current page is not top-level, IndexOf gives -1 and the search starts at 0. With no
        /// match it returns null.
        /// </summary>
        private IPageContainer FindFirstPage(Predicate<IPageContainer> predicate)
        {
            var pages = _pagesViewModel.GetChildPageContainers(null).ToArray();
            var indexOfCurrent = pages.IndexOf(_pagesViewModel.CurrentPage);
            if (indexOfCurrent < 0) indexOfCurrent = 0;
            for (var index = indexOfCurrent; index < pages.Count(); ++index)
            {
                if (predicate(pages[index])) return pages[index];
            }
            for (var index = 0; index < indexOfCurrent; ++index)
            {
                if (predicate(pages[index])) return pages[index];
            }
            return null;
        }

        private void AddDescriptorToPage(IPageContainer page, IDictionary<ToolParameterName, IParameterDescriptor> descriptors, CommandBase command)
        {
            if (!CanAddToContainer(page, descriptors))
            {
                command.Result = ResultCode.Failure;
                // The message names only the first parameter, even when several were requested.
                command.ErrorMessage = string.Format("The parameter {0} cannot be added to the {1} page. It may not be compatible with the component on the page or has already been added.", descriptors.First().Key.ParameterName, page.Name);
                return;
            }
            // AddDescriptors is not passed the page, so the page is made current first. A
            // container that is not a Page makes this cast throw, which ends as a Failure result.
            _pagesViewModel.CurrentPage = (Page)page;
            _pageViewModel.AddDescriptors(descriptors);
            command.Result = ResultCode.Success;
        }

        /// <summary>
        /// An empty page accepts anything. Otherwise the first child must be a data grid that
        /// agrees to parent the whole set.
        /// </summary>
        private bool CanAddToContainer(IPageContainer page, IDictionary<ToolParameterName, IParameterDescriptor> descriptors)
        {
            if (page.Children.Count == 0) return true;
            return page.Children[0] is DataGridDescriptor dataGridDescriptor && dataGridDescriptor.CanParent(descriptors);
        }

        private void AddDescriptorToTrend(IPageContainer trendPage, IDictionary<ToolParameterName, IParameterDescriptor> descriptors, CommandBase command)
        {
            if (!CanAddToTrendChart(trendPage, descriptors))
            {
                command.Result = ResultCode.Failure;
                command.ErrorMessage = string.Format("The parameter {0} cannot be added to the {1} page. It may not contain a trend chart or has already been added.", descriptors.First().Key.ParameterName, trendPage.Name);
                return;
            }
            _pagesViewModel.CurrentPage = (Page)trendPage;
            // AddPlotsAsync is not awaited. Success means that adding the plots has started.
            _pageViewModel.AddPlotsAsync(descriptors, trendPage.Children[0] as TrendChartDescriptor);
            command.Result = ResultCode.Success;
        }


        /// <summary>
        /// Needs an existing trend chart as the first child. A page with no children is rejected
        /// rather than turned into a chart.
        /// </summary>
        private bool CanAddToTrendChart(IPageContainer page, IDictionary<ToolParameterName, IParameterDescriptor> descriptors)
        {
            if (page.Children.Count > 0)
            {
                return page.Children[0] is TrendChartDescriptor trendChartDescriptor && trendChartDescriptor.CanParent(descriptors);
            }
            return false;
        }

        /// <summary>
        /// Detaches a closed listener. When none remain and the object is not being disposed, a new
        /// one is started so clients can still connect.
        /// </summary>
        private void ServiceDisposed(ServiceToolApiService apiService)
        {
            apiService.Connected -= ServiceConnected;
            apiService.Disposed -= ServiceDisposed;
            apiService.CommandReceived -= CommandReceived;
            _serviceToolApiServices.Remove(apiService);
            if (_serviceToolApiServices.Count == 0 && !_disposing) AddNewService();
        }

        private void ServiceConnected(ServiceToolApiService apiService)
        {
            // A connected listener now serves its client, so another one is started for the next
            // client.
            AddNewService();
        }

        private void AddNewService()
        {
            // Handlers are attached before Start, so events raised as soon as the listener starts
            // are not missed. The service is listed only after it has started.
            var service = new ServiceToolApiService("ToolKit", _synchronizationContext);
            service.Connected += ServiceConnected;
            service.Disposed += ServiceDisposed;
            service.CommandReceived += CommandReceived;
            service.Start();
            _serviceToolApiServices.Add(service);
        }
    }
}
