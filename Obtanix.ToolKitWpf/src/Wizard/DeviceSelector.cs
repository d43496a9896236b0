/*
 * Puts the device-connection part of a wizard on top of DeviceBuilder. The builder drives the
 * connection and raises requests for a network, a SID document, a device, a security login, a
 * fingerprint confirmation and credentials. Each handler here shows the matching panel and later
 * passes the user's answer to the builder's matching Continue method. The constructor attaches
 * every handler and then calls Build at once, so requests can arrive before it returns.
 * DeviceViewModels feeds the device list, whose view takes this object as its DataContext. Next
 * acts here only while that list is the current panel.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink;
using ISession = Obtanix.DataAccess.ISession;
using Obtanix.Sid;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Wizard;
using Obtanix.ToolKitWpf;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.Wizard
{
    public class DeviceSelector : IDisposable
    {
        private readonly IWizardUI _wizardUI;
        private ProgressViewModel _progressViewModel;
        private object _progressView;
        private DeviceSelectionView _deviceSelectionView;
        private SidNotFoundViewModel _sidNotFoundViewModel;
        /// <summary>
        /// Passed on to NetworkSelector.
        /// </summary>
        private readonly bool _loadingApplication;
        private readonly Obtanix.ToolKit.Wizard.DeviceBuilder _deviceBuilder;
        private readonly IServiceProvider _serviceProvider;
        private readonly ObservableCollection<DeviceViewModel> _deviceViewModels;
        /// <summary>
        /// Optional. When it is null or returns null, RequestForSecurityLogin falls back to an
        /// interactive login.
        /// </summary>
        private readonly Func<AccountBasedSecurityCredentials> _securityCredentialsProvider;
        /// <summary>
        /// Remembers the device that credentials were requested for. A request for a different
        /// device fails the selection.
        /// </summary>
        private PreconnectionSecurityLogin _preconnectionSecurityLogin;
        private readonly Action<string> _failed;
        private readonly NetworkSelector _networkSelector;
        
        public DeviceSelector(INetwork network,
                              bool loadingApplication,
                              IWizardUI wizardUI,
                              ProgressViewModel progressViewModel,
                              object progressView,
                              bool provideParameters,
                              IServiceProvider serviceProvider,
                              Func<AccountBasedSecurityCredentials> securityCredentialsProvider,
                              Obtanix.ToolKit.Wizard.DeviceBuilder.DeviceBuilderFinishedDelegate finished,
                              Action<string> failed)
        {
            _wizardUI = wizardUI;
            _progressViewModel = progressViewModel;
            _progressView = progressView;
            _loadingApplication = loadingApplication;
            _serviceProvider = serviceProvider;
            _securityCredentialsProvider = securityCredentialsProvider;
            _failed = failed;

            _wizardUI.NextButtonClicked += NextButtonClicked;
            // The selector calls NetworkSelected with the chosen network, or calls _failed.
            _networkSelector = new NetworkSelector(network, _loadingApplication, _wizardUI, provideParameters, serviceProvider, NetworkSelected, _failed);

            _deviceBuilder = new Obtanix.ToolKit.Wizard.DeviceBuilder(network, provideParameters, finished, failed, _serviceProvider);
            _deviceViewModels = new ObservableCollection<DeviceViewModel>();

            // The builder's network requests go straight to the network selector.
            _deviceBuilder.RequestForNetworkSelection += _networkSelector.SelectNetwork;
            _deviceBuilder.RequestForSidDocument += RequestForSidDocument;
            _deviceBuilder.RequestToSelectDevice += RequestToSelectDevice;
            _deviceBuilder.DeviceReconnecting += DeviceReconnecting;
            _deviceBuilder.RequestForSecurityLogin += RequestForSecurityLogin;
            _deviceBuilder.FingerPrintConfirmationRequested += RequestFingerPrintConfirmation;
            _deviceBuilder.CredentialsRequested += GetConnectionCredentials;

            // Build runs only after every handler is attached, so no request goes unanswered.
            _deviceBuilder.Build();
        }

        public void Dispose()
        {
            _wizardUI.NextButtonClicked -= NextButtonClicked;
            _networkSelector.Dispose();
            _deviceBuilder.Dispose();

            // The view models are disposed before the list is cleared.
            foreach (var deviceViewModel in DeviceViewModels)
            {
                deviceViewModel.Dispose();
            }

            DeviceViewModels.Clear();
            _deviceSelectionView = null;
        }

        public ObservableCollection<DeviceViewModel> DeviceViewModels
        {
            get { return _deviceViewModels; }
        }

        /// <summary>
        /// Clears the network id that NextButtonClicked stores on the builder.
        /// </summary>
        public void ClearPreviouslyUsedDeviceNetworkId()
        {
            _deviceBuilder.PreviouslyUsedDeviceNetworkId = null;
        }

        /// <summary>
        /// Next is enabled only while the selected session is connected, so a selected session is
        /// expected here. Its network id is stored on the builder before the binding is passed on.
        /// </summary>
        private void NextButtonClicked()
        {
            if (_wizardUI.CurrentPanel == _deviceSelectionView)
            {
                var session = GetSelectedDeviceSession();
                _deviceBuilder.PreviouslyUsedDeviceNetworkId = session.DeviceNetworkId;
                DeviceSelected(new DeviceBinding(session, null));
            }
        }

        private void NetworkSelected(INetwork network)
        {
            // Example header: "Connecting on " + network text + ".".
            _progressViewModel.HeaderMessage = "Connecting on " + network.ToString() + ".";

            _wizardUI.SwitchPanel(_progressView, "Connecting", "Connecting to device.");
            _progressViewModel.Message = "Connecting...";

            // The progress panel is shown before the builder continues, so connection progress
            // appears on it.
            _deviceBuilder.ContinueWithNetwork(network);
        }

        private void GetConnectionCredentials(ISession session, Action<AccountBasedSecurityCredentials> credentialSupplied)
        {
            // The first request creates a login prompt, and another request for the same device
            // replaces it. A request for a different device fails instead.
            if (_preconnectionSecurityLogin != null
                && _preconnectionSecurityLogin.DeviceId != session.Identifier)
            {
                _failed("Cannot connect to multiple secure devices. Try again and only select one device to connect to.");
            }
            else
            {
                _preconnectionSecurityLogin = new PreconnectionSecurityLogin(session.Identifier, _wizardUI, credentialSupplied);
                _preconnectionSecurityLogin.PromptForCredentials();   
            }
        }

        private void RequestForSidDocument(ISession session)
        {
            // The view model calls SidSelectionPanelSidSelected once a SID file is chosen, which
            // resumes the builder.
            _sidNotFoundViewModel = new SidNotFoundViewModel(session.ApplicationId,
                                                    _serviceProvider,                                                   
                                                    SidSelectionPanelSidSelected);
            _sidNotFoundViewModel.SetUserInteraction(_wizardUI.UserInteraction);

            _wizardUI.SwitchPanel(new SidSelectionView() { DataContext = _sidNotFoundViewModel },
                                                "SID File Selection", "Select the SID file to use.");

            
            // Next stays disabled on this panel; the view model's callback continues the build
            // instead.
            _wizardUI.NextButtonEnabled = false;
        }

        private void SidSelectionPanelSidSelected()
        {
            _deviceBuilder.ContinueWithSidDocument(_sidNotFoundViewModel.SidDocument);
        }

        /// <summary>
        /// If the list is already shown, new sessions are added and the current selection is kept.
        /// Otherwise the list is rebuilt and the panel is shown.
        /// </summary>
        private void RequestToSelectDevice(INetwork network)
        {
            if (_wizardUI.CurrentPanel == _deviceSelectionView)
            {
                UpdateDevices(network.Sessions);
            }
            else
            {
                InitializeDeviceSelectionView(network.Sessions,
                                              DeviceSelectionChanged,
                                              DeviceDoubleClicked);
                _wizardUI.SwitchPanel(_deviceSelectionView, "Select Device", "Select the device to work with and press Next.");
            }
        }

        private void UpdateDevices(ISession[] sessions)
        {
            foreach (var session in sessions)
            {
                // Sessions are matched by reference. Sessions are only added here, never removed.
                if (DeviceViewModels.FirstOrDefault(viewModel => viewModel.Session == session) == null)
                {
                    DeviceViewModels.Add(new DeviceViewModel(session, DeviceSelectionChanged, DeviceDoubleClicked));
                }
            }
        }

        private void DeviceSelectionChanged()
        {
            ISession selectedSession = GetSelectedDeviceSession();
            // Example: a selected but disconnected session leaves Next disabled.
            _wizardUI.NextButtonEnabled = selectedSession != null && selectedSession.IsConnected;
        }

        private void DeviceDoubleClicked()
        {
            // A double-click runs the same path as Next, through NextButtonClicked.
            _wizardUI.NextButtonPerformClick();
        }

        private void DeviceSelected(DeviceBinding binding)
        {
            _deviceBuilder.ContinueWithDevice(binding);
        }

        private ISession GetSelectedDeviceSession()
        {
            // Returns the first selected view model's session, or null if none is selected.
            var selectedViewModel = DeviceViewModels.FirstOrDefault(viewModel => viewModel.IsSelected);
            return selectedViewModel == null ? null : selectedViewModel.Session;
        }

        private void DeviceReconnecting(INetwork network)
        {
            // Shows the same panel as NetworkSelected but does not call the builder, which is
            // already reconnecting.
            _progressViewModel.HeaderMessage = "Connecting on " + network.ToString() + ".";

            _wizardUI.SwitchPanel(_progressView, "Connecting", "Connecting to device.");
            _progressViewModel.Message = "Connecting...";
        }

        private void RequestForSecurityLogin(Device device)
        {
            // Stored account credentials are tried only for account-based security. Other
            // security, a null provider or null credentials fall back to the interactive
            // SecurityLogin. Both paths continue through ContinueWithSecurity.
            var securityCredentialsAreKnown = _securityCredentialsProvider != null && device.Session.Security is AccountBasedSecurity;
            if (securityCredentialsAreKnown)
            {
                AccountBasedSecurityCredentials credentials = _securityCredentialsProvider();
                if (credentials != null)
                {
                    device.Security.LogIn(new AccountBasedSecurityLoginOperation(device.Session, credentials), _deviceBuilder.ContinueWithSecurity, _failed);
                    return;
                }
            }

            var securityLogin = new SecurityLogin(device, _wizardUI, _deviceBuilder.ContinueWithSecurity);
            securityLogin.BeginLogIn();
        }

        private void RequestFingerPrintConfirmation(FingerPrint fingerPrint, Action<FingerPrint> FingerPrintConfirmed)
        {
            // The confirmation wizard reports back through FingerPrintConfirmed.
            var fingerPrintConfirmationWizard = new FingerPrintConfirmationWizard(_wizardUI, fingerPrint, FingerPrintConfirmed);
            fingerPrintConfirmationWizard.PromptForFingerPrintConfirmation();
        }

        /// <summary>
        /// Old view models are disposed, one is built per session, and the first is preselected.
        /// </summary>
        private void InitializeDeviceSelectionView(ISession[] sessions, Action deviceSelected, Action deviceDoubleClicked)
        {
            foreach (var deviceViewModel in DeviceViewModels)
            {
                deviceViewModel.Dispose();
            }

            DeviceViewModels.Clear();

            foreach (var session in sessions)
            {
                DeviceViewModels.Add(new DeviceViewModel(session, deviceSelected, deviceDoubleClicked));
            }

            if (DeviceViewModels.Count > 0)
            {
                DeviceViewModels[0].IsSelected = true;
            }

            // A new view is created each time. Its reference is what NextButtonClicked and
            // RequestToSelectDevice compare with the current panel.
            _deviceSelectionView = new DeviceSelectionView() { DataContext = this };
        }
    }
}
