/*
 * Runs the settings-conversion step of a wizard. It finds the SID document for the given
 * application identifier, runs a ConvertSettingsProcedure on the settings file, and hands the
 * outcome to either the finished or the failed callback. The wizard's Next button calls a
 * replaceable _nextAction delegate, so what Next does depends on which panel was shown last:
 * conversion messages, resolve differences, or edit settings. The class is also the
 * ISettingsEditor that the procedure calls back through EditSettings, which waits for Next before
 * resuming. Start must be called after construction. Next and Cancel are unhooked as soon as
 * either callback fires, and Dispose releases everything else.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Obtanix.DataAccess;
using Obtanix.Servlink;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Util;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Wizard;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Settings;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.Wizard
{
    public class ConvertSettings : IDisposable, ISettingsEditor
    {
        private readonly MessageViewModel _messageViewModel;
        private readonly MessageView _messageView;
        private ResolveSettingsView _resolveSettingsView;

        private ResolveSettingsViewModel _resolveSettingsViewModel;
        private ParameterDocumentUserRegistry _parameterDocumentUserRegistry;
        private readonly SettingsConversionMessagesView _settingsConversionMessagesView;
        private readonly SettingsConversionMessagesViewModel _settingsConversionMessagesViewModel;
        /// <summary>
        /// Receives the converted file. NotifyConversionFinished calls it only after unhooking both
        /// wizard buttons.
        /// </summary>
        private readonly Action<SettingsFile> _conversionFinished;
        /// <summary>
        /// Receives a failure text, from FindSid or from the procedure, after both wizard buttons
        /// are unhooked.
        /// </summary>
        private readonly Action<string> _conversionFailed;

        private readonly ApplicationIdentifier _applicationIdentifier;
        private readonly IServiceProvider _serviceProvider;
        private readonly IWizardUI _wizardUI;
        private readonly SidPrompter _sidPrompter;
        private readonly ISettingsViewFactory _settingsViewFactory;

        private SettingsFile _originalSettings;
        private Action _editSettingsFinished;
        private ConvertSettingsProcedure _convertProcedure;
        /// <summary>
        /// Set by DisplayConversionMessages, ResolveIncompleteConversion and EditSettings. The
        /// constructor disables Next, and only those methods re-enable it, so nothing calls this
        /// before one of them has set it.
        /// </summary>
        private Action _nextAction;
        private ConversionResult _conversionResult;
        /// <summary>
        /// Stays null until FindSid resolves it. Start skips the lookup when it is already set.
        /// </summary>
        private ISidDocument _targetSidDocument;

        /// <summary>
        /// The {0} placeholder is filled with the original file's SidSpecification in
        /// ResolveIncompleteConversion.
        /// </summary>
        private const string ResolveDifferencesMessage
            = "The selected file is intended for application: {0} and some settings in the file do not match settings in the device application.";

        public ConvertSettings(SettingsFile settingsFile,
                        ApplicationIdentifier applicationIdentifier,
                        IWizardUI wizardUI,
                        IServiceProvider serviceProvider,
                        Action<SettingsFile> conversionFinished,
                        Action<string> conversionFailed)
        {
            _messageViewModel = new MessageViewModel();
            _messageView = new MessageView() { DataContext = _messageViewModel };

            _originalSettings = settingsFile;
            _applicationIdentifier = applicationIdentifier;
            _serviceProvider = serviceProvider;
            _conversionFinished = conversionFinished;
            _conversionFailed = conversionFailed;
            _settingsConversionMessagesView = new SettingsConversionMessagesView();
            // No OK button of its own: the wizard's Next button advances past the messages panel
            // instead.
            _settingsConversionMessagesViewModel = new SettingsConversionMessagesViewModel(showOkButton: false);
            _settingsViewFactory = (ISettingsViewFactory)serviceProvider.GetService(typeof(ISettingsViewFactory));
            _wizardUI = wizardUI;
            _sidPrompter = new SidPrompter(_serviceProvider, _wizardUI);

            // Both buttons start disabled. Each panel enables Next as needed, and Cancel is
            // enabled only after Convert has been awaited.
            _wizardUI.NextButtonClicked += _wizardForm_NextButtonClicked;
            _wizardUI.CancelButtonClicked += _wizardForm_CancelButtonClicked;
            _wizardUI.NextButtonEnabled = false;
            _wizardUI.CancelButtonEnabled = false;

            // The wizard stays busy until StartConversionProcedure has finished awaiting Convert
            // and calls ShowReadyState.
            _wizardUI.ShowBusyState();
        }

        public void Dispose()
        {
            if (_convertProcedure != null)
            {
                // Converting is unhooked before the procedure is disposed, so a late event cannot
                // switch panels on a torn-down wizard.
                _convertProcedure.Converting -= ReadyToConvert;
                _convertProcedure.Dispose();
                _convertProcedure = null;
            }

            _wizardUI.NextButtonClicked -= _wizardForm_NextButtonClicked;
            _wizardUI.CancelButtonClicked -= _wizardForm_CancelButtonClicked;
            _sidPrompter?.Dispose();
            _parameterDocumentUserRegistry?.Dispose();
        }

        public void Start()
        {
            // The wait panel appears first, so it is visible during both the SID lookup and the
            // conversion.
            DisplayConvertingMessage();

            if (_targetSidDocument == null)
            {
                FindSid();
            }
            else
            {
                StartConversionProcedure();
            }
        }

        /// <summary>
        /// The outcome arrives through the SettingsConverted and NotifyConversionFailed callbacks
        /// passed to the procedure. The lines after the await only enable Cancel and leave the busy
        /// state.
        /// </summary>
        private async void StartConversionProcedure()
        {
            // This object is passed as the settings editor, so the procedure can call EditSettings
            // in the middle of a conversion.
            _convertProcedure = new ConvertSettingsProcedure(_originalSettings,
                                ToolKitApplication.SettingsConversionDirectory,
                                this,
                                _targetSidDocument,
                                this.SettingsConverted,
                                this.NotifyConversionFailed,
                                _settingsConversionMessagesViewModel,
                                  null);
            // Each Converting event shows the wait panel again, for example after the user has
            // finished editing settings.
            _convertProcedure.Converting += ReadyToConvert;

            await _convertProcedure.Convert();

            _wizardUI.CancelButtonEnabled = true;
            _wizardUI.ShowReadyState();
        }

        private void FindSid()
        {
            var sidDocumentProvider = (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));
            _targetSidDocument = sidDocumentProvider.GetSidDocument(_applicationIdentifier);

            // With no SID document, no procedure is created and the failed callback ends the step.
            if (_targetSidDocument == null)
            {
                NotifyConversionFailed("The required sid document for the settings conversion could not be found.");
                return;
            }

            StartConversionProcedure();
        }

        private void ResolveIncompleteConversion()
        {
            // SettingsConverted reaches this only when TargetIsComplete is true, so Next starts
            // enabled and leads to the generic continuation.
            _nextAction = NextAction_ContinueAfterGenericConversion;
            _wizardUI.NextButtonEnabled = _conversionResult.TargetIsComplete;
            // This registry is local to the resolve panel and separate from the field that
            // EditSettings uses.
            var parameterDocumentUserRegistry = new ParameterDocumentUserRegistry();

            var pagesVm = new PagesViewModel(_serviceProvider, _wizardUI.UserInteraction);
            var pageVm = new SettingsPageViewModel(pagesVm, _serviceProvider, _wizardUI.UserInteraction);

            var toolWpfFactory = new CompositeWpfPresentationFactory(() => pageVm);

            // Each request for a polling group provider yields a new
            // NullParameterPollingGroupProvider.
            var pollingGroupProvider =
                new ParameterDocumentUserRegistry.PollingGroupProviderDelegate(()
                    => new NullParameterPollingGroupProvider());
            
            _resolveSettingsView = new ResolveSettingsView();
            var resolvePanelViewModel
                        = new SettingsAssociationPanelViewModel(_originalSettings,
                                                                _targetSidDocument,
                                                                _conversionResult,
                                                                _settingsConversionMessagesViewModel,
                                                                parameterDocumentUserRegistry,
                                                                pollingGroupProvider,
                                                                pagesVm,
                                                                _serviceProvider,
                                                                _wizardUI.UserInteraction);

            // The header text names the application the file was meant for, taken from
            // SidSpecification.
            _resolveSettingsViewModel = new ResolveSettingsViewModel(string.Format(ResolveDifferencesMessage, _originalSettings.SidSpecification), resolvePanelViewModel);
            _resolveSettingsView.DataContext = _resolveSettingsViewModel;
            _wizardUI.SwitchPanel(_resolveSettingsView, "Resolve Settings Differences", string.Empty);
        }

        /// <summary>
        /// The message argument is ignored; the method only shows the wait panel again.
        /// </summary>
        private void ReadyToConvert(string message)
        {
            DisplayConvertingMessage();
        }

        /// <summary>
        /// The stored callback runs once and is then cleared, so a repeated Next cannot resume the
        /// procedure twice. The wait panel follows while conversion continues.
        /// </summary>
        private void NextAction_NotifySettingsEditFinished()
        {
            if (_editSettingsFinished != null)
            {
                _editSettingsFinished();
                _editSettingsFinished = null;
            }

            DisplayConvertingMessage();
        }

        private void DisplayConvertingMessage()
        {
            _messageViewModel.MessageText = "Please wait while settings are being converted...";
            _wizardUI.SwitchPanel(_messageView, "Converting Settings", string.Empty);
            // Next stays disabled while the wait panel is shown; the next panel decides whether to
            // enable it.
            _wizardUI.NextButtonEnabled = false;
        }

        /// <summary>
        /// The checks run in order. An incomplete target shows the messages. Unmatched reference
        /// settings show the resolve panel. Otherwise, no messages finishes at once, and any
        /// messages are shown first. Example: a complete target with nothing unmatched, 2 warnings
        /// and 0 errors shows the messages panel with Next enabled, and Next then finishes.
        /// </summary>
        private void SettingsConverted(ConversionResult result)
        {
            _conversionResult = result;
            // Messages are written before MessageCount and ErrorCount are read below, and before
            // either panel displays them.
            result.WriteWarningsAndErrors(_settingsConversionMessagesViewModel);

            if (result.TargetIsComplete == false)
            {
                DisplayConversionMessages();
                return;
            }

            if (result.SettingsFileDifference.HasUnmatchedReferenceSettings)
            {
                ResolveIncompleteConversion();
                return;
            }

            bool conversionHasNoNotes = _settingsConversionMessagesViewModel.MessageCount == 0;

            if (conversionHasNoNotes)
            {
                NotifyConversionFinished(result.SettingsFile);
                return;
            }

            DisplayConversionMessages();
        }

        private void DisplayConversionMessages()
        {
            _nextAction = NextAction_ContinueAfterConversion;
            // Any error keeps Next disabled, so a failed conversion can only be left by Cancel.
            // The header below uses the same count.
            _wizardUI.NextButtonEnabled = _settingsConversionMessagesViewModel.ErrorCount == 0;
            
            _settingsConversionMessagesView.DataContext = _settingsConversionMessagesViewModel;            
            string header = _settingsConversionMessagesViewModel.ErrorCount > 0 ? "Settings Conversion Failed" : "Settings Conversion Finished";
            _wizardUI.SwitchPanel(_settingsConversionMessagesView, header, string.Empty);
        }

        private void _wizardForm_NextButtonClicked()
        {
            _nextAction();
        }

        private void NextAction_ContinueAfterGenericConversion()
        {
            // Before the result is handed over, the messages are written again, the conversion is
            // completed, and the original file's load message and warning flag are copied onto the
            // converted file.
            _conversionResult.WriteWarningsAndErrors(_settingsConversionMessagesViewModel);
            _conversionResult.CompleteConversion();

            _conversionResult.SettingsFile.UpdateLoadMessage(_originalSettings.LoadMessage, _originalSettings.ShowLoadMessageAsWarning);

            NotifyConversionFinished(_conversionResult.SettingsFile);
        }

        private void NextAction_ContinueAfterConversion()
        {
            NotifyConversionFinished(_conversionResult.SettingsFile);
        }

        private void _wizardForm_CancelButtonClicked()
        {
            // Cancel is unhooked after one click, so later clicks do not reach the procedure
            // again.
            _convertProcedure.Cancel("The settings load was cancelled.");
            _wizardUI.CancelButtonClicked -= _wizardForm_CancelButtonClicked;
        }

        /// <summary>
        /// Called by the procedure as the settings editor. It shows the input view and enables
        /// Next, and Next then calls editSettingsFinished. Each call assigns a new registry to the
        /// field, and Dispose releases it.
        /// </summary>
        public void EditSettings(SettingsFile settings, IList<IParameterDescriptor> descriptors, Action editSettingsFinished)
        {
            _editSettingsFinished = editSettingsFinished;

            _parameterDocumentUserRegistry = new ParameterDocumentUserRegistry();
            var settingsView = _settingsViewFactory.GetSettingsInputView(settings,
                                                                   descriptors,
                                                                   _parameterDocumentUserRegistry,
                                                                   _serviceProvider,
                                                                   _wizardUI.UserInteraction);
            _wizardUI.SwitchPanel(settingsView, "Edit Settings", string.Empty);
            _wizardUI.NextButtonEnabled = true;
            _nextAction = NextAction_NotifySettingsEditFinished;   
        }

        private void NotifyConversionFinished(SettingsFile settingsFile)
        {
            // Unhooking before the callback keeps later clicks on the shared wizard UI from
            // reaching this object.
            _wizardUI.NextButtonClicked -= _wizardForm_NextButtonClicked;
            _wizardUI.CancelButtonClicked -= _wizardForm_CancelButtonClicked;

            _conversionFinished(settingsFile);
        }

        private void NotifyConversionFailed(string failure)
        {
            _wizardUI.NextButtonClicked -= _wizardForm_NextButtonClicked;
            _wizardUI.CancelButtonClicked -= _wizardForm_CancelButtonClicked;

            _conversionFailed(failure);
        }
    }
}
