/*
 * Runs the load wizard as a chain of callbacks. The constructor starts a DeviceSelector.
 * DeviceSelected shows the file panel and points _nextAction at SettingsFileSelected, which starts
 * LoadSettings. LoadFinished or LoadFailed ends in NotifyUserExit, which points _nextAction at
 * Dispose. Next always goes through _nextAction, so a single button serves every step, while
 * Cancel calls Dispose directly. The progress, message and file views are built once and reused as
 * panels. Dispose does its work only once: it unhooks the events, disposes the step objects and
 * closes the window.
 */
using System;
using System.IO;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.Settings;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// The wizard that loads a settings file into a device: the device (connected on the network
    /// given, or on one the user selects: DeviceSelector), the settings file, then the load
    /// (LoadSettings, over Obtanix.Settings' LoadSettingsProcedure). The result is shown; Close
    /// or Cancel ends the wizard and closes its window.
    /// </summary>
    public class SettingsLoader : IDisposable
    {
        private readonly IWizardUI _wizardUI;
        private readonly Window _wizardView;
        private readonly IServiceProvider _serviceProvider;
        private readonly ProgressViewModel _progressViewModel = new ProgressViewModel();
        private readonly ProgressView _progressView = new ProgressView();
        private readonly MessageViewModel _messageViewModel = new MessageViewModel();
        private readonly MessageView _messageView = new MessageView();
        private readonly FileSelectionViewModel _fileSelectionViewModel;
        private readonly FileSelectionView _fileSelectionView = new FileSelectionView();
        private DeviceSelector _deviceSelector;
        private LoadSettings _loadSettings;
        private IParameterDocument _parameterDocument;
        /// <summary>
        /// Holds what Next does in the current step; it is null while the device selection or the
        /// load runs, so Next does nothing then.
        /// </summary>
        private Action _nextAction;
        /// <summary>
        /// Set by the first Dispose, so a second call from Cancel or Close returns at once and late
        /// callbacks touch no UI.
        /// </summary>
        private bool _disposed;

        public SettingsLoader(IWizardUI wizardUI, Window wizardView, INetwork network, IServiceProvider serviceProvider)
        {
            _wizardUI = wizardUI;
            _wizardView = wizardView;
            _serviceProvider = serviceProvider;
            _progressView.DataContext = _progressViewModel;
            _messageView.DataContext = _messageViewModel;
            _fileSelectionViewModel = new FileSelectionViewModel(FileSelectionViewModel.FileDialogType.OpenFile, wizardUI.UserInteraction)
            {
                FileFilter = WpfUserInteraction.SaveSettingsFileFilter,
                InitialDirectory = WpfApplicationProperties.Singleton.SettingsFileDirectory
            };
            _fileSelectionView.DataContext = _fileSelectionViewModel;

            _wizardUI.NextButtonClicked += NextButtonClicked;
            _wizardUI.CancelButtonClicked += Dispose;
            // Next stays off until a device is selected and a file name is entered.
            _wizardUI.NextButtonEnabled = false;
            // The device selection starts at once: it asks for the network where none is given.
            _deviceSelector = new DeviceSelector(network, false, _wizardUI, _progressViewModel, _progressView, true, _serviceProvider, null, DeviceSelected, LoadFailed);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // The flag is set before the teardown starts, so a Dispose reached again during it
            // returns at once.
            _disposed = true;
            _wizardUI.NextButtonClicked -= NextButtonClicked;
            _wizardUI.CancelButtonClicked -= Dispose;
            _fileSelectionViewModel.FileNameChanged -= FileNameChanged;
            _loadSettings?.Dispose();
            _loadSettings = null;
            _deviceSelector?.Dispose();
            _deviceSelector = null;
            _fileSelectionViewModel.Dispose();
            _wizardView.Close();
        }

        private void NextButtonClicked()
        {
            _nextAction?.Invoke();
        }

        private void DeviceSelected(INetwork network, ISession session, IParameterDocument parameterDocument)
        {
            // Without a parameter document nothing can be loaded; the failure is shown on the same
            // panel as any load failure.
            if (parameterDocument == null)
            {
                LoadFailed("The device " + session.DeviceNetworkId + " has no interface description: settings cannot be loaded into it.");
                return;
            }
            _parameterDocument = parameterDocument;
            _nextAction = SettingsFileSelected;
            // FileNameChanged is hooked only for this step, so Next follows the file name only
            // while the file panel is shown.
            _fileSelectionViewModel.FileNameChanged += FileNameChanged;
            // Next starts from the name already in the view model, because the subscription just
            // above sees only later changes.
            _wizardUI.NextButtonEnabled = !string.IsNullOrEmpty(_fileSelectionViewModel.FileName);
            _wizardUI.ShowReadyState();
            _wizardUI.SwitchPanel(_fileSelectionView, "Settings File Selection", "Select the settings file to load into " + session.DeviceNetworkId + ".");
        }

        private void FileNameChanged()
        {
            _wizardUI.NextButtonEnabled = !string.IsNullOrEmpty(_fileSelectionViewModel.FileName);
        }

        private void SettingsFileSelected()
        {
            var fileName = _fileSelectionViewModel.FileName;
            // A missing file keeps the step as it is and shows an error, so the user can choose
            // another file and click Next again.
            if (!File.Exists(fileName))
            {
                _fileSelectionViewModel.ErrorMessage = "The file " + fileName + " does not exist. Choose another file.";
                return;
            }
            if (_fileSelectionViewModel.UseAsDefaultDirectory)
            {
                WpfApplicationProperties.Singleton.SettingsFileDirectory = Path.GetDirectoryName(fileName);
            }
            // Clearing the next action and unhooking the file name keep Next switched off and
            // without effect while the load runs.
            _nextAction = null;
            _fileSelectionViewModel.FileNameChanged -= FileNameChanged;
            _wizardUI.NextButtonEnabled = false;
            _wizardUI.SwitchPanel(_progressView, "Loading Settings", "Please wait");
            // LoadFailed is also the failure callback of the device selector, so failures from
            // both stages end on the same exit panel.
            _loadSettings = new LoadSettings(new SettingsFile(fileName), _parameterDocument, _wizardUI, _serviceProvider, LoadFinished, LoadFailed, false);
            _loadSettings.Start();
        }

        private void LoadFinished()
        {
            NotifyUserExit("The settings were loaded into the device.", true);
        }

        private void LoadFailed(string failure)
        {
            NotifyUserExit(failure, false);
        }

        private void NotifyUserExit(string message, bool successful)
        {
            // A callback that arrives after Dispose, such as a load finishing after Cancel, must
            // not switch panels in a closed window.
            if (_disposed)
            {
                return;
            }
            // The only way on is Close, which ends the wizard.
            _nextAction = Dispose;
            _wizardUI.ShowReadyState();
            _wizardUI.CancelButtonVisible = false;
            _wizardUI.NextButtonText = "_Close";
            _wizardUI.NextButtonEnabled = true;
            _messageViewModel.MessageText = message;
            // The image is chosen by resource key, information on success and warning on failure;
            // the panel title follows the same flag.
            _messageViewModel.MessageImageResourceKey = successful ? "InformationXAML" : "WarningXAML";
            _wizardUI.SwitchPanel(_messageView, successful ? "Finished" : "Failed", string.Empty);
        }
    }
}
