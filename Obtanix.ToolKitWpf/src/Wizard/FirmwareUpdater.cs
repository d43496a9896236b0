/*
 * Runs the application load wizard as a state machine over one wizard window. The constructor
 * shows a safety warning, and Next leads to file selection. A FirmwareUpdateProcedure then takes
 * over and raises events. This class answers them by switching panels, prompting the user, or
 * starting helper workflows for network, device, settings, SID and login, most of which report
 * back through a Continue method on the procedure. _nextAction holds what the shared Next button
 * does at each step, and _currentState records the step, so replies that arrive out of order
 * throw. The procedure ends through LoadFinished, LoadFailed or LoadCancelled, and each path
 * finishes in Dispose, which tears down helpers, unhooks the buttons and closes the window.
 */
using System;
using System.IO;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Wizard;

namespace Obtanix.ToolKitWpf.Wizard
{
    public class FirmwareUpdater : IDisposable
    {
        /// <summary>
        /// Wizard steps; handlers that need a particular step call VerifyCurrentStateIs before
        /// acting on a reply.
        /// </summary>
        private enum State
        {
            WaitForWarningResponse,
            WaitForFileSelectResponse,
            WaitForPreserveResponse,
            WaitForNetworkSelectResponse,
            WaitForDeviceSelectResponse,
            WaitForSidIdentifierReply,
            WaitForProdIdReply,
            WaitForProdIdMismatchResponse,
            WaitForSettingsGroupSelectResponse,
            WaitForSettingsSaveReply,
            FirmwareLoadingInitializing,
            WaitForBootConnectReply,
            QueryingBootSecurity,
            WaitForBootLogIn,
            WaitForFirmwareLoadReply,
            WaitForSettingsLoadReply,
            WaitForUserFinishResponse
        }

        private const string WarningMessage =
            "The device will be I/O locked while the application is loaded.  Verify that the device and what it is controlling are in a safe state before proceeding.\n\n" +
            "Failure to do so may result in personal injury or damage to equipment.";

        private const string ProductIdMismatchMessage =
            "The product identifier of the script file and the product identifier of the device do not match.  The application you are loading may not be compatible with the device.\n\n" +
            "To continue anyway press Next.  Otherwise, press Cancel";                

        private State _currentState;
        /// <summary>
        /// Created on the first StartLoadProcedure and kept for retries after a bad file; whether
        /// it exists also decides what Cancel does.
        /// </summary>
        private FirmwareUpdateProcedure _firmwareUpdateProcedure;

        private Wizard.ProgressViewModel _progressViewModel;
        private Wizard.ProgressView _progressView;

        private MessageView _messageView;
        private Wizard.FileSelectionView _fileSelectionView;
        private Wizard.PreserveSettingsView _preserveSettingsView;

        private MessageViewModel _messageViewModel;
        private Wizard.FileSelectionViewModel _fileSelectionViewModel;
        private Wizard.PreserveSettingsViewModel _preserveSettingsViewModel;
        private SidNotFoundViewModel _sidNotFoundViewModel;

        private DeviceSelector _deviceSelector;
        private ConvertSettings _convertSettings;
        private SettingsSelector _groupSelector;
        private LoadSettings _loadSettings;
        private NetworkSelector _networkSelector;
        private SecurityLogin _securityLogin;
        private PreconnectionSecurityLogin _preconnectionSecurityLogin;

        private IWizardUI _wizardUI;

        private Window _wizardView;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// What the shared Next button runs at the current step; null makes Next do nothing, for
        /// example while the procedure is busy.
        /// </summary>
        private Action _nextAction;
        /// <summary>
        /// Kept from GettingProductInformation so FirmwareLoadingStarted can reset the progress
        /// range after the settings save has reused the bar.
        /// </summary>
        private long _totalBytes;
        private SettingsFile _settingsFile;
        /// <summary>
        /// True when no network was supplied, so the user must pick one; false makes GetNetwork
        /// skip straight to device selection with _originalNetwork.
        /// </summary>
        private readonly bool _createdNetwork;
        private INetwork _originalNetwork;
        /// <summary>
        /// The network picked in NetworkSelectionFinished, used later by GetNetworkAndSession.
        /// </summary>
        private INetwork _selectedNetwork;

        /// <summary>
        /// Each view and view model pair is built once and reused across steps. The buttons are
        /// hooked and the warning is shown before the constructor returns, so the wizard is live as
        /// soon as it is built.
        /// </summary>
        public FirmwareUpdater(IWizardUI wizardUI, Window wizardView, IServiceProvider serviceProvider)
        {
            // The default for the no-network constructor; the chained constructor below overrides
            // it afterwards.
            _createdNetwork = true;

            _messageViewModel = new MessageViewModel();
            _messageView = new MessageView();
            _messageView.DataContext = _messageViewModel;

            _fileSelectionViewModel = new FileSelectionViewModel(FileSelectionViewModel.FileDialogType.OpenFile, wizardUI.UserInteraction);
            _fileSelectionView = new FileSelectionView();
            _fileSelectionView.DataContext = _fileSelectionViewModel;

            _progressViewModel = new ProgressViewModel();
            _progressView = new ProgressView();
            _progressView.DataContext = _progressViewModel;

            _preserveSettingsViewModel = new PreserveSettingsViewModel();
            _preserveSettingsView = new PreserveSettingsView();
            _preserveSettingsView.DataContext = _preserveSettingsViewModel;

            _wizardUI = wizardUI;
            _wizardView = wizardView;
            _serviceProvider = serviceProvider;

            InitializeWizardUI();
            DisplayWarning();
        }

        /// <summary>
        /// The chained constructor has already shown the warning; the network is only needed later,
        /// in GetNetwork. Passing null leaves _createdNetwork true, so the user selects a network
        /// as usual.
        /// </summary>
        public FirmwareUpdater(IWizardUI wizardUI, Window wizardView, INetwork network, IServiceProvider serviceProvider)
            : this(wizardUI, wizardView, serviceProvider)
        {
            _originalNetwork = network;
            _createdNetwork = (_originalNetwork == null);
        }

        /// <summary>
        /// Reached from the Close button, from LoadCancelled, and from Cancel before the procedure
        /// exists. Helper fields are set to null after disposal so a repeated call skips them. The
        /// button handlers are unhooked so later clicks on the shared UI no longer reach this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            if (_firmwareUpdateProcedure != null)
            {
                _firmwareUpdateProcedure.Dispose();
                _firmwareUpdateProcedure = null;
            }

            if (_deviceSelector != null)
            {
                _deviceSelector.Dispose();
                _deviceSelector = null;
            }

            if (_loadSettings != null)
            {
                _loadSettings.Dispose();
                _loadSettings = null;
            }

            if (_convertSettings != null)
            {
                _convertSettings.Dispose();
                _convertSettings = null;
            }

            if (_securityLogin != null)
            {
                _securityLogin.Dispose();
                _securityLogin = null;
            }

            _wizardUI.NextButtonClicked -= NextButtonClick;
            _wizardUI.CancelButtonClicked -= CancelButtonClick;
            _wizardView.Close();
            _settingsFile = null;
            _fileSelectionViewModel.Dispose();
        }

        private void InitializeWizardUI()
        {
            _wizardUI.NextButtonClicked += NextButtonClick;
            _wizardUI.CancelButtonClicked += CancelButtonClick;
        }

        private void NextButtonClick()
        {
            if (_nextAction != null)
            {
                _nextAction();
            }
        }

        /// <summary>
        /// Once the procedure exists, cancellation is routed to it. Before that, nothing is
        /// running, so the wizard is torn down at once.
        /// </summary>
        private void CancelButtonClick()
        {
            if (_firmwareUpdateProcedure != null)
            {
                _firmwareUpdateProcedure.UserCancelled();
            }
            else
            {
                LoadCancelled();
            }
        }



        public string InitialDirectory
        {
            get { return _fileSelectionViewModel.InitialDirectory; }
            set { _fileSelectionViewModel.InitialDirectory = value; }
        }

        /// <summary>
        /// The first step: Next is enabled immediately, and pressing it moves to file selection.
        /// </summary>
        private void DisplayWarning()
        {
            _currentState = State.WaitForWarningResponse;
            _wizardUI.NextButtonEnabled = true;
            _nextAction = PromptForApplicationFile;

            _messageViewModel.MessageImageResourceKey = "WarningXAML";
            _messageViewModel.MessageText = WarningMessage;
            _wizardUI.SwitchPanel(_messageView, "Loading Application", "Please acknowledge the following safety warning.");
        }

        /// <summary>
        /// Next stays disabled until the file name changes. The handler is hooked before FileName
        /// is prefilled with the last used file, so if that assignment raises FileNameChanged, a
        /// remembered file enables Next at once.
        /// </summary>
        private void PromptForApplicationFile()
        {
            _currentState = State.WaitForFileSelectResponse;
            _wizardUI.NextButtonEnabled = false;
            _nextAction = ApplicationFileNameSelected;
            _fileSelectionViewModel.FileNameChanged += FileSelectionPanelFileNameChanged;
            _fileSelectionViewModel.FileFilter = "Application Files (*.wapp, *.scp, *.wupdt)|*.wapp;*.scp;*.wupdt";
            _fileSelectionViewModel.FileName = WpfApplicationProperties.Singleton.LastUsedAppFile;
            _wizardUI.SwitchPanel(_fileSelectionView, "Application File Selection", "Select the application file to load.");
        }

        private void FileSelectionPanelFileNameChanged()
        {
            _wizardUI.NextButtonEnabled = true;
        }

        /// <summary>
        /// Unhooking the file name handler keeps later edits from re-enabling Next while the load
        /// runs.
        /// </summary>
        private void ApplicationFileNameSelected()
        {
            _wizardUI.NextButtonEnabled = false;
            VerifyCurrentStateIs(State.WaitForFileSelectResponse);

            _fileSelectionViewModel.FileNameChanged -= FileSelectionPanelFileNameChanged;

            // Path.GetDirectoryName throws on malformed paths, so this call serves only as a
            // validity probe. An exception sends the user back to the file panel with an error.
            try
            {
                string appFile = Path.GetDirectoryName(_fileSelectionViewModel.FileName);
            }
            catch
            {
                FirmwarePathInvlaid();
                return;
            }
            
            if (_fileSelectionViewModel.UseAsDefaultDirectory)
            {
                WpfApplicationProperties.Singleton.ApplicationFileDirectory = Path.GetDirectoryName(_fileSelectionViewModel.FileName);
            }

            // Remembered so the next PromptForApplicationFile prefills this file.
            WpfApplicationProperties.Singleton.LastUsedAppFile = _fileSelectionViewModel.FileName;

            // Next is inert from here on; the procedure's events decide what it does next.
            _nextAction = null;
            StartLoadProcedure();
        }

        /// <summary>
        /// The procedure and its event subscriptions are created only once, so a retry after an
        /// invalid or incompatible file reuses them without doubling the handlers. Start runs on
        /// every pass with the currently selected file.
        /// </summary>
        private void StartLoadProcedure()
        {

            if (_firmwareUpdateProcedure == null)
            {
                // The settings directory and four callbacks are fixed at creation: finish,
                // failure, cancel, and a query for whether a settings load is resetting.
                _firmwareUpdateProcedure = new FirmwareUpdateProcedure(WpfApplicationProperties.Singleton.SettingsFileDirectory, LoadFinished, LoadFailed, LoadCancelled, IsResettingDuringSettingLoad);
                _firmwareUpdateProcedure.ClearCachedDeviceNetworkId += ClearCachedDeviceNetworkId;
                _firmwareUpdateProcedure.FirmwareFileInvalid += FirmwareFileInvalid;
                _firmwareUpdateProcedure.FirmwareFileIncompatible += FirmwareFileIncompatible;
                _firmwareUpdateProcedure.RequestForNetwork += GetNetwork;
                _firmwareUpdateProcedure.RequestForSession += GetSession;
                _firmwareUpdateProcedure.RequestForNetworkAndSession += GetNetworkAndSession;
                _firmwareUpdateProcedure.GettingProductInformation += GettingProductInformation;
                _firmwareUpdateProcedure.UpdateCompatibilityMismatch += ProductIdMismatch;
                _firmwareUpdateProcedure.RequestForSettingsPreserve += PromptForPreserve;
                _firmwareUpdateProcedure.ReadyForSettingsGroups += PromptForSettingsGroups;
                _firmwareUpdateProcedure.SaveSettingsStarted += SaveSettingsStarted;
                _firmwareUpdateProcedure.SettingRead += SettingRead;
                _firmwareUpdateProcedure.RequestToConvertSettings += RequestToConvertSettings;
                _firmwareUpdateProcedure.FirmwareLoadingStarted += FirmwareLoadingStarted;
                _firmwareUpdateProcedure.FirmwareLoadingStateChange += FirmwareLoadingStateChange;
                _firmwareUpdateProcedure.CredentialsRequested += CredentialsRequested;
                _firmwareUpdateProcedure.RequestForProgrammingLogin += RequestForProgrammingLogin;
                _firmwareUpdateProcedure.FirmwareWrite += FirmwareWrite;
                _firmwareUpdateProcedure.RequestForSidDocument += RequestForSidDocument;
                _firmwareUpdateProcedure.RequestForSecurityLogin += RequestForSecurityLogin;
                _firmwareUpdateProcedure.RequestToLoadSettings += RequestToLoadSettings;
            }

            _firmwareUpdateProcedure.Start(_fileSelectionViewModel.FileName);
        }

        private void LoadFinished()
        {
            NotifyUserExit("Application loaded successfully.", true);
        }

        private void LoadFailed(string failure)
        {
            NotifyUserExit(failure, false);
        }
        
        private void LoadCancelled()
        {
            Dispose();
        }

        /// <summary>
        /// Switches to a final message step. Next becomes Close and runs Dispose, and Cancel is
        /// hidden.
        /// </summary>
        private void NotifyUserExit(string message, bool successful)
        {
            _currentState = State.WaitForUserFinishResponse;
            _nextAction = Dispose;

            // Disposing the settings loader here also makes IsResettingDuringSettingLoad return
            // false from now on.
            if (_loadSettings != null)
            {
                _loadSettings.Dispose();
                _loadSettings = null;
            }
            
            _wizardUI.CancelButtonVisible = false;
            _wizardUI.NextButtonText = "_Close";
            _wizardUI.NextButtonEnabled = true;

            _messageViewModel.MessageText = message;
            _messageViewModel.MessageImageResourceKey = successful ? "InformationXAML" : "WarningXAML";

            _wizardUI.SwitchPanel(_messageView, successful ? "Finished" : "Failed", string.Empty);
        }

        /// <summary>
        /// Has no effect until GetNetworkAndSession has created _deviceSelector.
        /// </summary>
        private void ClearCachedDeviceNetworkId()
        {
            if (_firmwareUpdateProcedure != null && _deviceSelector != null)
            {
                _deviceSelector.ClearPreviouslyUsedDeviceNetworkId();
            }
        }

        /// <summary>
        /// Stays on the current panel and leaves _currentState unchanged. The retry through
        /// ApplicationFileNameSelected passes its state check only if the state is still
        /// WaitForFileSelectResponse. Next is enabled here directly because the file name handler
        /// has already been removed.
        /// </summary>
        private void FirmwareFileInvalid()
        {
            _wizardUI.ShowReadyState();
            _nextAction = ApplicationFileNameSelected;
            _fileSelectionViewModel.ErrorMessage = "The file selected is not a valid application file.  Choose another file and try again.";
            _wizardUI.NextButtonEnabled = true;
            _wizardUI.CancelButtonEnabled = true;
        }

        /// <summary>
        /// Unlike FirmwareFileInvalid, this resets both the panel and _currentState. The retry's
        /// state check then passes even if later steps have moved the wizard on.
        /// </summary>
        private void FirmwareFileIncompatible()
        {
            _wizardUI.ShowReadyState();
            _currentState = State.WaitForFileSelectResponse;
            _wizardUI.SwitchPanel(_fileSelectionView, "Application File Selection", "Select the application file to load.");
            _nextAction = ApplicationFileNameSelected;
            _fileSelectionViewModel.ErrorMessage = "The file selected is not compatible with this device.  Choose another file and try again.";
            _wizardUI.NextButtonEnabled = true;
            _wizardUI.CancelButtonEnabled = true;
        }

        /// <summary>
        /// Raised before the procedure starts, while the file panel and WaitForFileSelectResponse
        /// are still current, so only the error text and the buttons need restoring.
        /// </summary>
        private void FirmwarePathInvlaid()
        {
            _wizardUI.ShowReadyState();
            _nextAction = ApplicationFileNameSelected;
            _fileSelectionViewModel.ErrorMessage = "The file selected is not a valid path.  Choose a file in a valid path and try again.";
            _wizardUI.NextButtonEnabled = true;
            _wizardUI.CancelButtonEnabled = true;
        }

        /// <summary>
        /// Next is enabled at once, so the choice currently on the panel is accepted. GetNetwork,
        /// GetNetworkAndSession, FirmwareLoadingStarted and RequestToLoadSettings all read that
        /// choice later.
        /// </summary>
        private void PromptForPreserve()
        {
            _currentState = State.WaitForPreserveResponse;
            _wizardUI.NextButtonEnabled = true;
            _nextAction = PreserveSelected;

            _wizardUI.SwitchPanel(_preserveSettingsView, "Restore Settings", "What do you want to do?");
        }

        private void PreserveSelected()
        {
            VerifyCurrentStateIs(State.WaitForPreserveResponse);

            _nextAction = null;
            _wizardUI.NextButtonEnabled = false;
            // The procedure is told which way to continue; Next stays inert until the procedure
            // raises another prompt.
            if (_preserveSettingsViewModel.PreserveSettings)
            {
                _firmwareUpdateProcedure.ContinueLoadWithSettingsPreserve();
            }
            else
            {
                _firmwareUpdateProcedure.ContinueLoadWithoutSettingsPreserve();
            }
        }

        /// <summary>
        /// When a network was supplied, network selection is skipped. The call goes straight to
        /// device selection, which sets WaitForDeviceSelectResponse, so NetworkSelectionFinished is
        /// not expected on that path.
        /// </summary>
        private void GetNetwork()
        {
            _currentState = State.WaitForNetworkSelectResponse;
            _wizardUI.NextButtonEnabled = false;

            if (!_createdNetwork)
            {
                GetNetworkAndSession();
                return;
            }
            // The result comes back through NetworkSelectionFinished, and the procedure's Cancel
            // serves as the abort path.
            _networkSelector = new NetworkSelector(null, true, _wizardUI, _preserveSettingsViewModel.PreserveSettings, _serviceProvider, NetworkSelectionFinished, _firmwareUpdateProcedure.Cancel);
            _networkSelector.SelectNetwork();
        }

        private void GetSession()
        {
            GetNetworkAndSession();
        }

        /// <summary>
        /// Uses _selectedNetwork from an earlier network step, or _originalNetwork when one was
        /// supplied. If no network step has run, _selectedNetwork is still null and that null is
        /// passed on.
        /// </summary>
        private void GetNetworkAndSession()
        {
            _currentState = State.WaitForDeviceSelectResponse;
            _wizardUI.NextButtonEnabled = false;
            INetwork network = _selectedNetwork;
            if (!_createdNetwork)
            {
                network = _originalNetwork;
            }
            // Kept in a field so ClearCachedDeviceNetworkId and Dispose can reach it. Credentials
            // are passed as a delegate, not a value.
            _deviceSelector = new DeviceSelector(network, true, _wizardUI, _progressViewModel, _progressView, _preserveSettingsViewModel.PreserveSettings, _serviceProvider, GetSecurityCredentials, DeviceSelectionFinished, _firmwareUpdateProcedure.Cancel);
        }

        /// <summary>
        /// Read when DeviceSelector asks for it, so it returns the procedure's credentials as they
        /// are at that moment.
        /// </summary>
        private AccountBasedSecurityCredentials GetSecurityCredentials()
        {
            return _firmwareUpdateProcedure.AccountBasedSecurityCredentials;
        }

        /// <summary>
        /// Stores the network before continuing, so a later combined network and session request
        /// reuses it.
        /// </summary>
        private void NetworkSelectionFinished(INetwork network)
        {
            VerifyCurrentStateIs(State.WaitForNetworkSelectResponse);

            _wizardUI.NextButtonEnabled = false;

            _selectedNetwork = network; 
            _firmwareUpdateProcedure.ContinueLoadWithNetwork(network);
        }

        private void DeviceSelectionFinished(INetwork network, ISession session, IParameterDocument parameterDocument)
        {
            VerifyCurrentStateIs(State.WaitForDeviceSelectResponse);

            _wizardUI.NextButtonEnabled = false;

            _firmwareUpdateProcedure.ContinueLoadWithNetworkAndSession(network, session);
        }

        /// <summary>
        /// The byte total is saved because FirmwareLoadingStarted needs it again after
        /// SaveSettingsStarted has set MaxValue to a settings count.
        /// </summary>
        private void GettingProductInformation(long totalBytes)
        {
            _currentState = State.WaitForProdIdReply;
            _totalBytes = totalBytes;

            _progressViewModel.MinValue = 0;
            _progressViewModel.MaxValue = _totalBytes;
            _progressViewModel.Message = "Reading Product Information...";

            _wizardUI.SwitchPanel(_progressView, "Loading Application", "Please wait");
        }

        /// <summary>
        /// Cancel remains wired to the procedure's UserCancelled; Next acknowledges the mismatch
        /// and continues.
        /// </summary>
        private void ProductIdMismatch()
        {
            _currentState = State.WaitForProdIdMismatchResponse;
            _nextAction = ContinueWithProductIdMismatch;
            _wizardUI.NextButtonEnabled = true;

            _messageViewModel.MessageImageResourceKey = "WarningXAML";
            _messageViewModel.MessageText = ProductIdMismatchMessage;
            _wizardUI.SwitchPanel(_messageView, "Product Identifier Mismatch", "What do you want to do?");
        }

        private void ContinueWithProductIdMismatch()
        {
            // Clearing Next first prevents a second click from acknowledging twice.
            _nextAction = null;
            _wizardUI.NextButtonEnabled = false;
            _firmwareUpdateProcedure.ContinueLoadAfterProductIdAcknowledge();
        }

        private void PromptForSettingsGroups(IParameterDocument parameterDocument)
        {
            _currentState = State.WaitForSettingsGroupSelectResponse;
            // The selector reports back through GroupSelectionFinished, which passes its
            // SelectedGroups to the procedure.
            _groupSelector = new SettingsSelector(_wizardUI, parameterDocument, GroupSelectionFinished);
            _groupSelector.SelectGroups();
        }

        private void GroupSelectionFinished()
        {
            _firmwareUpdateProcedure.ContinueLoadWithGroups(_groupSelector.SelectedGroups);
        }

        private void SaveSettingsStarted(long numberOfSettings)
        {
            _wizardUI.NextButtonEnabled = false;
            _currentState = State.WaitForSettingsSaveReply;
            _progressViewModel.MinValue = 0;
            _progressViewModel.MaxValue = numberOfSettings;
            _progressViewModel.Message = "Saving Settings...";

            _wizardUI.SwitchPanel(_progressView, "Saving Settings", "Please wait");
        }

        /// <summary>
        /// The count is shown one-based and only while below the total, and Progress is capped at
        /// the total. With MaxValue 50, saveCount 0 shows "Saving 1 of 50". saveCount 50 leaves the
        /// message unchanged and sets Progress to 50.
        /// </summary>
        private void SettingRead(long saveCount)
        {
            VerifyCurrentStateIs(State.WaitForSettingsSaveReply);

            if(saveCount < _progressViewModel.MaxValue)
            {
                _progressViewModel.Message = "Saving Settings...\n\nSaving " + (saveCount + 1) + " of " + _progressViewModel.MaxValue + " settings.";
            }

            _progressViewModel.Progress = Math.Min(saveCount, _progressViewModel.MaxValue);
        }

        /// <summary>
        /// A conversion failure goes straight to LoadFailed, which ends the wizard with the failure
        /// message.
        /// </summary>
        private void RequestToConvertSettings(SettingsFile settingsFile, ApplicationIdentifier appId)
        {
            _convertSettings = new ConvertSettings(settingsFile, appId, _wizardUI, _serviceProvider, SettingsConversionFinished, LoadFailed);
            _convertSettings.Start();
        }

        /// <summary>
        /// The file at the converted settings' current path is deleted first; the settings are then
        /// repointed to a new timestamped file.
        /// </summary>
        private void SettingsConversionFinished(SettingsFile targetSettings)
        {
            File.Delete(targetSettings.FilePath);
            
            _settingsFile = targetSettings;
            // Builds the new path as settings directory, backslash, SID file name, a space, the
            // current time and ".wset". The time pattern uses dots instead of colons, which
            // Windows file names do not allow.
            _settingsFile.FilePath = WpfApplicationProperties.Singleton.SettingsFileDirectory + @"\" + _settingsFile.SidIdentifier.AsFilenameWithoutExtension + " " + DateTime.Now.ToString("yyyy-MMM-dd HH.mm.ss") + ".wset";

            // On success the procedure continues with this saved file; a save failure ends the
            // wizard through LoadFailed.
            _settingsFile.Save(SettingsFileSaved, LoadFailed);
        }

        private void SettingsFileSaved()
        {
            _firmwareUpdateProcedure.ContinueLoadWithConvertedSettings(_settingsFile);
        }

        private void FirmwareLoadingStarted()
        {
            // Telemetry receives only the file name, not its directory, along with the preserve
            // choice.
            _wizardUI.UserInteraction.Telemetry.LoadApplication(_preserveSettingsViewModel.PreserveSettings, Path.GetFileName(_fileSelectionViewModel.FileName));

            _currentState = State.FirmwareLoadingInitializing;
            // Resets the bar to 0 of _totalBytes, replacing the settings count left by the save
            // step.
            _progressViewModel.Progress = 0;
            _progressViewModel.MinValue = 0;
            _progressViewModel.MaxValue = _totalBytes;
            _progressViewModel.Message = String.Empty;

            _wizardUI.SwitchPanel(_progressView, "Loading Application", "Please wait");
        }

        /// <summary>
        /// The progress panel is shown again in case a login or other panel has replaced it.
        /// </summary>
        private void FirmwareLoadingStateChange(String state)
        {
            _progressViewModel.Message = state;
            _wizardUI.SwitchPanel(_progressView, "Loading Application", "Please wait");
        }

        /// <summary>
        /// The procedure's callback goes straight to the login prompt, so the credentials return to
        /// the procedure without passing through this class.
        /// </summary>
        private void CredentialsRequested(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            _preconnectionSecurityLogin = new PreconnectionSecurityLogin(session.Identifier, _wizardUI, credentialsSupplied);
            _preconnectionSecurityLogin.PromptForCredentials();
        }

        private void RequestForProgrammingLogin(IProgrammingSecurityLoginOperationFactory securityLoginOperationFactory)
        {
            _currentState = State.WaitForBootLogIn;
            _securityLogin = new SecurityLogin(securityLoginOperationFactory, _wizardUI, ContinueLoadAfterSecurityLogin);
            _securityLogin.BeginLogIn();
        }

        /// <summary>
        /// Checks that the login matches the WaitForBootLogIn step set by
        /// RequestForProgrammingLogin, then clears Next before the procedure resumes.
        /// </summary>
        private void ContinueLoadAfterSecurityLogin()
        {
            VerifyCurrentStateIs(State.WaitForBootLogIn);

            _nextAction = null;
            _wizardUI.NextButtonEnabled = false;
            _firmwareUpdateProcedure.ContinueLoadAfterSecurityLogin();
        }

        /// <summary>
        /// Sets WaitForFirmwareLoadReply on every write. RequestForSidDocument relies on this state
        /// to choose a SID file lookup. The panel is switched only when another panel is showing.
        /// </summary>
        private void FirmwareWrite(long byteCount)
        {
            _currentState = State.WaitForFirmwareLoadReply;

            if (_wizardUI.CurrentPanel != _progressView)
            {
                _wizardUI.SwitchPanel(_progressView, "Loading Application", "Please wait");
            }

            // The written count uses integer division and is truncated, while the total uses a
            // decimal divisor. For example, 12345 bytes of 200000 reads "12 KB of 200 KB".
            _progressViewModel.Message = "Writing to Memory...\n\n" + (byteCount / 1000) + " KB of " + (_progressViewModel.MaxValue / 1000.0) + " KB";
            _progressViewModel.Progress = byteCount;
        }

        /// <summary>
        /// In WaitForBootConnectReply a NullSidDocument for the session's application id is
        /// supplied. In WaitForFirmwareLoadReply a real SID file is looked up. In any other state
        /// the request is left unanswered.
        /// </summary>
        private void RequestForSidDocument(ISession session)
        {
            if (_currentState == State.WaitForBootConnectReply)
            {
                _firmwareUpdateProcedure.ContinueWithSidDocument(new NullSidDocument(session.ApplicationId));
            }
            else if (_currentState == State.WaitForFirmwareLoadReply)
            {
                FindSidFile(session);
            }
        }
        /// <summary>
        /// Tries the SID document provider from the service provider first, then GetSidFromDevice.
        /// Only when GetSidFromDevice returns false does it show a manual selection panel, which
        /// answers through SidSelectionPanelSidSelected. A true result takes no further action
        /// here.
        /// </summary>
        private void FindSidFile(ISession session)
        {
            ISidDocumentProvider sidDocumentProvider = (ISidDocumentProvider) _serviceProvider.GetService(typeof (ISidDocumentProvider));
            ISidDocument sidDocument = null;

            try
            {
                sidDocument = sidDocumentProvider.GetSidDocument(session.ApplicationId);

                if(sidDocument != null)
                {
                    _firmwareUpdateProcedure.ContinueWithSidDocument(sidDocument);
                }
                else
                {
                    if (!session.GetSidFromDevice(sidDocumentProvider, _firmwareUpdateProcedure.Cancel))
                    {
                        _sidNotFoundViewModel = new SidNotFoundViewModel(session.ApplicationId, _serviceProvider,
                            SidSelectionPanelSidSelected);
                        _sidNotFoundViewModel.SetUserInteraction(_wizardUI.UserInteraction);
                        SidSelectionView sidSelectionView = new SidSelectionView();
                        sidSelectionView.DataContext = _sidNotFoundViewModel;

                        _wizardUI.SwitchPanel(sidSelectionView, "SID File Selection", "Select the SID file to use.");
                        // Next is disabled because the selection panel reports its choice through
                        // its own callback, not through Next.
                        _wizardUI.NextButtonEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception, a document that was already obtained is disposed, and the
                // error is traced. The load is then cancelled with the message and the application
                // id.
                if(sidDocument != null)
                {
                    sidDocument.Dispose();
                }

                System.Diagnostics.Trace.WriteLine(ex.ToString());
                _firmwareUpdateProcedure.Cancel(ex.Message + "\nApplication ID: " + session.ApplicationId);
            }
        }

        private void SidSelectionPanelSidSelected()
        {
            _firmwareUpdateProcedure.ContinueWithSidDocument(_sidNotFoundViewModel.SidDocument);
        }

        /// <summary>
        /// Reuses the _securityLogin field shared with RequestForProgrammingLogin, so Dispose
        /// cleans up whichever login was started last.
        /// </summary>
        private void RequestForSecurityLogin(Device device)
        {
            _securityLogin = new SecurityLogin(device, _wizardUI, SecurityLoginFinished);
            _securityLogin.BeginLogIn();
        }

        private void SecurityLoginFinished()
        {
            _firmwareUpdateProcedure.ContinueWithSecurity();
        }

        /// <summary>
        /// The procedure's finished callback goes straight to LoadSettings. The procedure's Cancel
        /// serves as the failure path, and the preserve choice decides whether only non-default
        /// settings are restored.
        /// </summary>
        private void RequestToLoadSettings(SettingsFile settingsFile, IParameterDocument parameterDocument, Action finished)
        {
            _currentState = State.WaitForSettingsLoadReply;

            _wizardUI.SwitchPanel(_progressView, "Loading Settings", "Please wait");
            _wizardUI.NextButtonEnabled = false;
            _loadSettings = new LoadSettings(settingsFile, parameterDocument, _wizardUI, _serviceProvider, finished, _firmwareUpdateProcedure.Cancel, _preserveSettingsViewModel.PreserveNonDefaultSettingsOnly);
            _loadSettings.Start();
        }

        /// <summary>
        /// Passed to the procedure at creation; true only while a LoadSettings instance exists and
        /// reports that it is resetting.
        /// </summary>
        private bool IsResettingDuringSettingLoad()
        {
            return _loadSettings != null && _loadSettings.IsResetting;
        }

        /// <summary>
        /// Throws InvalidOperationException with no message when a reply arrives at a different
        /// step than expected.
        /// </summary>
        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
