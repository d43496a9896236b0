/*
 * Runs the wizard steps for loading a settings file into a device, acting on events raised by a
 * LoadSettingsProcedure and passing the user's choices back to it. The constructor builds the
 * message and progress panels, subscribes to the procedure's events and the wizard's Next button,
 * and leaves the wizard busy until Start begins the procedure. Each handler switches the wizard
 * panel. Where the user must acknowledge or decide, the handler stores in _nextAction the
 * continuation that Next will run; for example, a preload message leads to
 * ContinueLoadWithPreloadMessage. The instance is also given to the procedure as its
 * ISettingsEditor, so the procedure can ask for settings to be edited through EditSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.SaveValues;
using Obtanix.ToolKit.Security;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKitWpf.Settings;
using Obtanix.Utility;
using Obtanix.ToolKitWpf.Security;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.SettingsConversion;
using System.Windows.Controls;
namespace Obtanix.ToolKitWpf.Wizard
{
    public class LoadSettings : IDisposable, ISettingsEditor
    {
        /// <summary>
        /// Starts as the file passed in and is replaced by the converted file when automatic
        /// conversion finishes, so later reads see the converted settings.
        /// </summary>
        private SettingsFile _settingsFile;
        private readonly IWizardUI _wizardUI;
        private ResolveSettingsView _resolveSettingsView;
        private ResolveSettingsViewModel _resolveSettingsViewModel;
        private ConversionResult _conversionResult;
        private ParameterDocumentUserRegistry _parameterDocumentUserRegistry;
        private readonly SettingsConversionMessagesView _settingsConversionMessagesView;
        private readonly SettingsConversionMessagesViewModel _settingsConversionMessagesViewModel;
        private readonly ProgressViewModel _progressViewModel;
        private readonly MessageViewModel _messageViewModel;
        private readonly MessageView _messageView;
        private readonly ProgressView _progressView;
        /// <summary>
        /// The file as first supplied. It provides the progress header path, the load message that
        /// is re-applied after a manual conversion, and the SID specification shown on the resolve
        /// panel.
        /// </summary>
        private readonly SettingsFile _originalSettings;
        private readonly ISidDocument _targetSidDocument;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Callback handed in by EditSettings. It runs at most once, on the next Next press, and is
        /// then cleared.
        /// </summary>
        private Action _editSettingsFinished;
        private readonly LoadSettingsProcedure _loadProcedure;
        /// <summary>
        /// Continuation run by the Next button. Every handler that enables Next assigns this first,
        /// so the button always resumes the step the current panel belongs to.
        /// </summary>
        private Action _nextAction;
        private readonly Action<string> _loadFailed;
        private readonly ISettingsViewFactory _settingsViewFactory;

        public bool IsResetting
        {
            get
            {
                return _loadProcedure.IsResetting;
            }
        }

        /// <summary>
        /// Becomes true on the first SettingWritten event, which happens once the procedure has
        /// reported writing at least one setting.
        /// </summary>
        public bool LoadingStarted { get; internal set; }

        /// <summary>
        /// The placeholder is filled with the original file's SidSpecification.
        /// </summary>
        private const string ResolveDifferencesMessage = "The selected file is intended for application: {0} and some settings in the file do not match settings in the device application.";
        
        /// <summary>
        /// The handlers are attached before Start is called, so they are in place when the
        /// procedure starts raising events. Next and Cancel remain disabled under the busy state
        /// until Start turns Cancel back on.
        /// </summary>
        public LoadSettings(SettingsFile settingsFile, IParameterDocument parameterDocument, IWizardUI wizardUI, IServiceProvider serviceProvider, Action loadFinished, Action<string> loadFailed, bool writeNonDefaultSettingsOnly)
        {
            _messageViewModel = new MessageViewModel();
            _messageView = new MessageView() { DataContext = _messageViewModel };
            _progressViewModel = new ProgressViewModel();
            _progressView = new ProgressView() { DataContext = _progressViewModel };

            _settingsFile = settingsFile;
            _originalSettings = settingsFile;
            _originalSettings = _settingsFile;
            _loadFailed = loadFailed;
            _targetSidDocument = parameterDocument.SidDocument;
            _serviceProvider = serviceProvider;
            _settingsViewFactory = (ISettingsViewFactory)serviceProvider.GetService(typeof(ISettingsViewFactory));
            _settingsConversionMessagesView = new SettingsConversionMessagesView();
            _settingsConversionMessagesViewModel = new SettingsConversionMessagesViewModel(showOkButton: false);
            _loadProcedure = new LoadSettingsProcedure(_settingsFile, parameterDocument, loadFinished, loadFailed, this, ToolKitApplication.SettingsConversionDirectory, true, true, _settingsConversionMessagesViewModel, writeNonDefaultSettingsOnly);

            _wizardUI = wizardUI;
            _wizardUI.NextButtonClicked += _wizardForm_NextButtonClicked;

            _loadProcedure.WaitingForPreloadMessageAcknowledge += ShowPreloadMessage;
            _loadProcedure.ReadyToConvert += ReadyToConvert;
            _loadProcedure.Converted += AutoConversionFinished;
            _loadProcedure.GettingRunStatus += GettingRunStatus;
            _loadProcedure.LockIOWarning += LockIOWarning;
            _loadProcedure.LockingIO += LockingIO;
            _loadProcedure.ExecutingPreLoadFunction += ExecutingPreLoadFunction;
            _loadProcedure.SettingWritten += SettingWritten;
            _loadProcedure.SaveValuesDisabled += SaveValuesDisabled;
            _loadProcedure.ConfirmSaveValues += ConfirmSaveValues;
            _loadProcedure.Saving += Saving;
            _loadProcedure.Resetting += Resetting;
            _loadProcedure.ExecutingPostLoadFunction += ExecutingPostLoadFunction;

            _wizardUI.NextButtonEnabled = false;
            _wizardUI.CancelButtonEnabled = false;
            _wizardUI.ShowBusyState();
        }

       

        /// <summary>
        /// Detaches from the procedure and the wizard, disposes the procedure, then releases the
        /// objects that exist only if the resolve or edit paths ran, which is why they are
        /// null-checked.
        /// </summary>
        public void Dispose()
        {
            _loadProcedure.ReadyToConvert -= ReadyToConvert;
            _loadProcedure.Converted -= AutoConversionFinished;
            _loadProcedure.GettingRunStatus -= GettingRunStatus;
            _loadProcedure.LockIOWarning -= LockIOWarning;
            _loadProcedure.LockingIO -= LockingIO;
            _loadProcedure.SettingWritten -= SettingWritten;
            _loadProcedure.Saving -= Saving;
            _loadProcedure.Resetting -= Resetting;
            _loadProcedure.Dispose();

            _wizardUI.NextButtonClicked -= _wizardForm_NextButtonClicked;

            if (_resolveSettingsViewModel != null)
                _resolveSettingsViewModel.Dispose();

            if (_parameterDocumentUserRegistry != null)
                _parameterDocumentUserRegistry.Dispose();
        }

        /// <summary>
        /// Shows a reading message, starts the procedure, and then lets the user cancel.
        /// </summary>
        public void Start()
        {
            _messageViewModel.MessageText = "Reading settings file...";
            _loadProcedure.Start();
            _wizardUI.CancelButtonEnabled = true;
            _wizardUI.ShowReadyState();
        }

        /// <summary>
        /// The icon and the title follow ShowLoadMessageAsWarning. A warning gives WarningXAML with
        /// the title "Settings File Warning"; otherwise it is InformationXAML with "Settings File
        /// Message". The body text comes from the current _settingsFile load message, formatted
        /// through PreLoadMessage.
        /// </summary>
        private void ShowPreloadMessage(SettingsFile settingsFile)
        {
            _nextAction = NextAction_ContinueLoadWithSettingsFileMessage;
            _wizardUI.NextButtonEnabled = true;
            _messageViewModel.MessageImageResourceKey = settingsFile.ShowLoadMessageAsWarning ? "WarningXAML" : "InformationXAML";
            _messageViewModel.MessageText = string.Format(PreLoadMessage, _settingsFile.LoadMessage);
            _wizardUI.SwitchPanel(_messageView, string.Format("Settings File {0}", settingsFile.ShowLoadMessageAsWarning ? "Warning" : "Message"), string.Empty);
        }

        private const string PreLoadMessage = "{0}\n\nTo continue press Next.  Otherwise, press Cancel";
        
        /// <summary>
        /// The message argument is ignored; only the shared converting panel is shown.
        /// </summary>
        private void ReadyToConvert(string message)
        {
            DisplaySettingsConvertingMessage();
        }

        /// <summary>
        /// The edit callback is cleared after it runs, so a later Next press cannot repeat it. The
        /// converting panel then disables Next while the procedure converts.
        /// </summary>
        private void NextAction_NotifySettingsEditFinished()
        {
            if (_editSettingsFinished != null)
            {
                _editSettingsFinished();
                _editSettingsFinished = null;
            }

            DisplaySettingsConvertingMessage();
        }

        private void DisplaySettingsConvertingMessage()
        {
            _messageViewModel.MessageText = "Please wait while settings are being converted...";
            _wizardUI.SwitchPanel(_messageView, "Converting Settings", string.Empty);
            _wizardUI.NextButtonEnabled = false;
        }

        /// <summary>
        /// Three outcomes. If the target is incomplete, the warnings and errors are shown. If the
        /// target is complete but some reference settings are unmatched, the user resolves them by
        /// hand. Otherwise SettingsConverted decides whether anything needs to be shown.
        /// </summary>
        private void AutoConversionFinished(ConversionResult result)
        {
            _conversionResult = result;
            _settingsFile = _conversionResult.SettingsFile;

            if (!result.TargetIsComplete)
            {
                _conversionResult.WriteWarningsAndErrors(_settingsConversionMessagesViewModel);
                DisplayConversionMessages();
                return;
            }

            if (result.SettingsFileDifference.HasUnmatchedReferenceSettings)
            {
                ResolveIncompleteConversion();
                return;
            }

            SettingsConverted();
        }

        /// <summary>
        /// Reached only after TargetIsComplete was found true, so Next starts enabled. The panel is
        /// built from a fresh registry, pages and settings view models, and an association view
        /// model that pairs the original file with the target SID document and the conversion
        /// result. Next then runs NextAction_ContinueLoadAfterConversion.
        /// </summary>
        private void ResolveIncompleteConversion()
        {
            _nextAction = NextAction_ContinueLoadAfterConversion;
            _wizardUI.NextButtonEnabled = _conversionResult.TargetIsComplete;
            var parameterDocumentUserRegistry = new ParameterDocumentUserRegistry();
            var pagesViewModel = new PagesViewModel(_serviceProvider, _wizardUI.UserInteraction, minimumAllowedPages: 0u);

            var settingsPageViewModel =
                new SettingsPageViewModel(pagesViewModel,
                    _serviceProvider, _wizardUI.UserInteraction);

            var settingsPresentationFactory =
                new CompositeWpfPresentationFactory(() => settingsPageViewModel, null);

            // Each call of this delegate returns a new NullParameterPollingGroupProvider.
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProviderCreator =
                () => new NullParameterPollingGroupProvider();

            _resolveSettingsView = new ResolveSettingsView();

            var settingsAssociationPanelViewModel = new SettingsAssociationPanelViewModel(
                _originalSettings, 
                _targetSidDocument, 
                _conversionResult,
                _settingsConversionMessagesViewModel,
                parameterDocumentUserRegistry,
                pollingGroupProviderCreator,
                pagesViewModel, 
                _serviceProvider, 
                _wizardUI.UserInteraction);

            _resolveSettingsViewModel = new ResolveSettingsViewModel(string.Format(ResolveDifferencesMessage, _originalSettings.SidSpecification),
                settingsAssociationPanelViewModel);

            _resolveSettingsView.DataContext = _resolveSettingsViewModel;
            _wizardUI.SwitchPanel(_resolveSettingsView, "Resolve Settings Differences", string.Empty);
        }

        /// <summary>
        /// When conversion produced no warnings or errors, loading continues at once without a
        /// stop. Otherwise the user must read the messages and press Next.
        /// </summary>
        private void SettingsConverted()
        {
            _conversionResult.WriteWarningsAndErrors(_settingsConversionMessagesViewModel);

            if (_settingsConversionMessagesViewModel.MessageCount == 0)
            {
                _loadProcedure.ContinueLoadAfterConversion();
                return;
            }

            DisplayConversionMessages();
        }

        /// <summary>
        /// Next is allowed only when there are no errors. For example, 2 warnings and 0 errors
        /// gives "Settings Conversion Finished" with Next enabled, while any error gives "Settings
        /// Conversion Failed" with Next disabled, leaving only Cancel. This method also sets
        /// _nextAction to the generic continuation, which callers can override afterwards.
        /// </summary>
        private void DisplayConversionMessages()
        {
            _nextAction = NextAction_ContinueLoadAfterGenericConversion;
            _wizardUI.NextButtonEnabled = _settingsConversionMessagesViewModel.ErrorCount == 0;
            _settingsConversionMessagesView.DataContext = _settingsConversionMessagesViewModel;
            var title = _settingsConversionMessagesViewModel.ErrorCount > 0 ? "Settings Conversion Failed" : "Settings Conversion Finished";
            _wizardUI.SwitchPanel(_settingsConversionMessagesView, title, string.Empty);
        }

        /// <summary>
        /// Progress text relies on MaxValue having been set by SetupProgressPanel. For example, a
        /// count of 12 with MaxValue 40 reads "Processing 12 of 40 settings." and moves the bar to
        /// 12.
        /// </summary>
        private void SettingWritten(int settingsWrittenCount)
        {
            LoadingStarted = true;
            _progressViewModel.Message = "Loading Settings...\n\nProcessing " + settingsWrittenCount.ToString() + " of " + _progressViewModel.MaxValue.ToString() + " settings.";
            _progressViewModel.Progress = settingsWrittenCount;
        }

        /// <summary>
        /// Sets the progress range to 0 through the device's setting count, so SettingWritten
        /// counts map straight onto the bar.
        /// </summary>
        private void SetupProgressPanel(int deviceSettingsCount)
        {
            _progressViewModel.HeaderMessage = "Settings File: \n" + _originalSettings.FilePath;
            _progressViewModel.MinValue = 0;
            _progressViewModel.MaxValue = deviceSettingsCount;
            _wizardUI.NextButtonEnabled = false;
            _messageViewModel.HideMessageButton();
        }

        /// <summary>
        /// Either this handler or LockingIO can be the first progress step, so both prepare the
        /// progress panel before showing it.
        /// </summary>
        private void GettingRunStatus(int deviceSettingsCount)
        {
            SetupProgressPanel(deviceSettingsCount);
            _progressViewModel.Message = "Getting device run status...";
            _wizardUI.SwitchPanel(_progressView, "Loading Settings", "Please wait");
        }

        /// <summary>
        /// Loading stays paused on this warning until Next runs ContinueLoadWithLockIO.
        /// </summary>
        private void LockIOWarning(string warning)
        {
            _nextAction = NextAction_ContinueLoadWithLockIO;
            _wizardUI.NextButtonEnabled = true;

            _messageViewModel.MessageImageResourceKey = "WarningXAML";
            _messageViewModel.MessageText = warning;
            
            _wizardUI.SwitchPanel(_messageView, "Load Settings", "Please acknowledge the following safety warning.");
        }

        private void NextAction_ContinueLoadWithLockIO()
        {
            _loadProcedure.ContinueLoadWithLockIO();
        }

        private void LockingIO(int deviceSettingsCount)
        {
            SetupProgressPanel(deviceSettingsCount);
            _progressViewModel.Message = "Locking device I/O...";
            _wizardUI.SwitchPanel(_progressView, "Loading Settings", "Please wait");
        }

        /// <summary>
        /// Dispatches to whichever continuation the current panel last stored.
        /// </summary>
        private void _wizardForm_NextButtonClicked()
        {
            _nextAction();
        }

        private void NextAction_ContinueLoadWithSettingsFileMessage()
        {
            _loadProcedure.ContinueLoadWithPreloadMessage();
        }

        /// <summary>
        /// Completes the conversion with the user's resolutions, re-applies the original load
        /// message, and rebuilds the message list. If messages remain, they are shown. _nextAction
        /// is assigned after DisplayConversionMessages because that call installs the generic
        /// continuation, which would not pass on the completed file. Any exception is reported
        /// through _loadFailed, and the procedure is not continued.
        /// </summary>
        private void NextAction_ContinueLoadAfterConversion()
        {
            SettingsFile conversionSettings;

            try
            {
                _conversionResult.CompleteConversion();
                _conversionResult.SettingsFile.UpdateLoadMessage(_originalSettings.LoadMessage, _originalSettings.ShowLoadMessageAsWarning);
                conversionSettings = _conversionResult.SettingsFile;
                _settingsConversionMessagesViewModel.ClearMessages();
                _conversionResult.WriteWarningsAndErrors(_settingsConversionMessagesViewModel);

                if (_settingsConversionMessagesViewModel.MessageCount > 0)
                {
                    DisplayConversionMessages();
                    // The closure captures the completed settings file, so the next Next press
                    // continues with that file.
                    _nextAction = () => _loadProcedure.ContinueLoadAfterConversion(conversionSettings);
                    return;
                }
            }
            catch (Exception eX)
            {
                _loadFailed(eX.Message);
                return;
            }

            _loadProcedure.ContinueLoadAfterConversion(conversionSettings);
        }

        /// <summary>
        /// Continues with no file argument; the procedure keeps the file it converted itself.
        /// </summary>
        private void NextAction_ContinueLoadAfterGenericConversion()
        {
            _loadProcedure.ContinueLoadAfterConversion();
        }

        /// <summary>
        /// Entry point for the procedure as ISettingsEditor. The registry built here is kept in a
        /// field so Dispose can release it. Next then runs the stored callback and moves to the
        /// converting panel.
        /// </summary>
        public void EditSettings(SettingsFile settings, IList<IParameterDescriptor> descriptors, Action editSettingsFinished)
        {
            _editSettingsFinished = editSettingsFinished;
            _parameterDocumentUserRegistry = new ParameterDocumentUserRegistry();
            var settingsView = _settingsViewFactory.GetSettingsInputView(settings, descriptors, _parameterDocumentUserRegistry, _serviceProvider, _wizardUI.UserInteraction);
            _wizardUI.SwitchPanel(settingsView, "Edit Settings", string.Empty);
            _wizardUI.NextButtonEnabled = true;
            _nextAction = NextAction_NotifySettingsEditFinished;
        }

        /// <summary>
        /// The progress text is the function name followed by an ellipsis; for example, "Calibrate"
        /// becomes "Calibrate...".
        /// </summary>
        private void ExecutingPreLoadFunction(string functionName)
        {
            _wizardUI.NextButtonEnabled = false;
            _progressViewModel.Message = string.Format("{0}...", functionName);
        }

        private void Saving()
        {
            _wizardUI.NextButtonEnabled = false;
            _progressViewModel.Message = "Saving settings within device...";
        }

        private void Resetting()
        {
            _wizardUI.NextButtonEnabled = false;
            _progressViewModel.Message = "Resetting device...";
        }

        private void ExecutingPostLoadFunction(string functionName)
        {
            _wizardUI.NextButtonEnabled = false;
            _progressViewModel.Message = string.Format("{0}...", functionName);
        }

        /// <summary>
        /// This handler and ConfirmSaveValues both send Next to NextAction_EnableSaveValuesCommand.
        /// They differ only in the view shown and in whether the disabled message and prompt text
        /// are supplied.
        /// </summary>
        private void SaveValuesDisabled(string disabledMessage, string confirmationMessage)
        {
            _nextAction = NextAction_EnableSaveValuesCommand;
            _wizardUI.NextButtonEnabled = true;
            var saveValuesDisabledView = new SaveValuesDisabledView() { DataContext = new SaveValuesDisabledViewModel(disabledMessage, confirmationMessage, "Press 'Next' to enable and execute...") };
            _wizardUI.SwitchPanel(saveValuesDisabledView, "Load Settings", "SaveValues Disabled.");
        }

        private void ConfirmSaveValues(string confirmationMessage)
        {
            _nextAction = NextAction_EnableSaveValuesCommand;
            _wizardUI.NextButtonEnabled = true;
            var saveValuesDisabledView = new SaveValuesConfirmationView() { DataContext = new SaveValuesDisabledViewModel(null, confirmationMessage, null) };
            _wizardUI.SwitchPanel(saveValuesDisabledView, "Load Settings", "Confirm SaveValues.");
        }

        /// <summary>
        /// Switches back to the progress panel and reuses Saving to set its text and disable Next
        /// before the procedure continues.
        /// </summary>
        private void NextAction_EnableSaveValuesCommand()
        {
            _wizardUI.SwitchPanel(_progressView, "Loading Settings", "Please wait");
            Saving();
            _loadProcedure.ContinueWithEnableSaveValues();
        }
    }
}
