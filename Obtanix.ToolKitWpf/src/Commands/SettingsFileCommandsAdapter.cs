/*
 * Binds two routed commands that create settings files for the main window. The first asks the
 * user for a SID in a selector dialog and opens a generic settings editor on a new file built from
 * it. The second asks for an existing settings file, loads it asynchronously, adds it to the
 * recent-files menu, then shows a modal partial-settings dialog owned by the window. Both commands
 * are blocked while the tool is designed. Bindings are created lazily; the owner adds them with
 * AddCommandBindings, and Dispose takes them off the window before disposing them.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKitWpf.Settings;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Commands
{
    /// <summary>
    /// Connects the commands that create settings files to the settings editors for the main
    /// window: a new file from the defaults of a SID, or a partial file from the settings of an
    /// existing one.
    /// </summary>
    public class SettingsFileCommandsAdapter : BaseCommandsAdapter
    {
        /// <summary>
        /// Static so menus and key gestures can refer to them; the bindings of each adapter handle
        /// them.
        /// </summary>
        public static RoutedCommand CreateSettingsFromSidDefaults = new RoutedCommand();
        public static RoutedCommand CreateSettingsFromExisting = new RoutedCommand();

        /// <summary>
        /// The base class keeps its window private, so this copy is kept to own the
        /// partial-settings dialog.
        /// </summary>
        private readonly Window _window;
        private readonly ISettingsManagerService _settingsManagerService;
        private readonly FileManagementService _fileManagementService;
        private readonly IUserInteraction _userInteraction;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Each binding is created on first use by the properties below, so the same instance is
        /// added, removed and disposed.
        /// </summary>
        private RelayCommandBinding _createSettingsFromSidDefaultsCommandBinding;
        private RelayCommandBinding _createSettingsFromExistingCommandBinding;

        public SettingsFileCommandsAdapter(Window window, ISettingsManagerService settingsManagerService, FileManagementService fileManagementService,
            IUserInteraction userInteraction, IServiceProvider serviceProvider)
            : base(window)
        {
            _window = window;
            _settingsManagerService = settingsManagerService;
            _fileManagementService = fileManagementService;
            _userInteraction = userInteraction;
            _serviceProvider = serviceProvider;
        }

        public override void Dispose()
        {
            // The base call first removes the bindings from the window, since base(window) asks
            // for removal on dispose. Only then are the bindings disposed; a binding never added
            // is created here just to be disposed.
            base.Dispose();
            CreateSettingsFromSidDefaultsCommandBinding.Dispose();
            CreateSettingsFromExistingCommandBinding.Dispose();
        }

        private RelayCommandBinding CreateSettingsFromSidDefaultsCommandBinding =>
            _createSettingsFromSidDefaultsCommandBinding ?? (_createSettingsFromSidDefaultsCommandBinding = new RelayCommandBinding(CreateSettingsFromSidDefaults, ExecuteCreateSettingsFromSidDefaults, CanCreateSettings));

        private RelayCommandBinding CreateSettingsFromExistingCommandBinding =>
            _createSettingsFromExistingCommandBinding ?? (_createSettingsFromExistingCommandBinding = new RelayCommandBinding(CreateSettingsFromExisting, ExecuteCreateSettingsFromExisting, CanCreateSettings));

        internal override void AddCommandBindings()
        {
            AddCommandBinding(CreateSettingsFromSidDefaultsCommandBinding);
            AddCommandBinding(CreateSettingsFromExistingCommandBinding);
        }

        /// <summary>
        /// Settings are not created while the tool is designed.
        /// </summary>
        private bool CanCreateSettings(object parameter)
        {
            // The service is looked up on every query, not cached; if the provider has none,
            // creating settings is allowed.
            var applicationStateService = (IApplicationStateService)_serviceProvider.GetService(typeof(IApplicationStateService));
            return applicationStateService == null || !applicationStateService.Designing;
        }

        /// <summary>
        /// Opens a new settings file with the default values of the SID the user selects.
        /// </summary>
        private void ExecuteCreateSettingsFromSidDefaults(object parameter)
        {
            // Null when the user cancels or the SID cannot be read, and nothing is opened then.
            ISidDocument sidDocument = SelectSidDocument();
            if (sidDocument == null)
            {
                return;
            }

            var settingsFile = new SettingsFile(sidDocument);
            _settingsManagerService.OpenGenericEditor(settingsFile, SettingsEditorTitleFactory.CreatedFromFile(settingsFile));
        }

        /// <summary>
        /// Opens a settings file the user selects and lets the user pick the settings of a new
        /// partial settings file from it.
        /// </summary>
        private async void ExecuteCreateSettingsFromExisting(object parameter)
        {
            // The prompt is called through WpfUserInteraction, so the user interaction given to
            // this adapter must be of that type. The dialog starts in the settings file directory
            // from the application properties; a cancel ends the command here.
            if (!((WpfUserInteraction)_userInteraction).PromptForSettingsFile(out string fileName, WpfApplicationProperties.Singleton.SettingsFileDirectory))
            {
                return;
            }

            SettingsFile settingsFile = await _settingsManagerService.OpenSettingsFileAsync(_userInteraction, fileName);
            // The file could not be opened, so the recent-files menu and the dialog are left
            // alone.
            if (settingsFile == null)
            {
                return;
            }

            // Added to the recent-files menu only after the file opened successfully.
            _fileManagementService.UpdateSettingsMruMenu(fileName);
            var viewModel = new PartialSettingsCreationViewModel(settingsFile,
                (SettingsEditorFactory)_serviceProvider.GetService(typeof(SettingsEditorFactory)), _fileManagementService.ToolDocument);
            var view = new PartialSettingsCreationView { Owner = _window, DataContext = viewModel };
            // The dialog gets its own user interaction so its messages are owned by the dialog,
            // not the main window; it still reports to the main window's telemetry.
            viewModel.SetUserInteraction(new WpfUserInteraction(view, ToolKitApplication.ProductName, _userInteraction.Telemetry));
            // Modal: the command returns only after the dialog is closed.
            view.ShowDialog();
        }

        private ISidDocument SelectSidDocument()
        {
            SidSpecSelectorViewModel sidSpecSelector = null;
            try
            {
                // The try covers both building the selector and showing it, so a FormatException
                // from reading a SID file in either step is handled below.
                sidSpecSelector = new SidSpecSelectorViewModel(_serviceProvider)
                {
                    Message = "Select the Service Interface Definition (SID) Specification of the settings."
                };
                // A cancelled dialog gives null. The return value is read here, before the finally
                // block disposes the selector.
                return _userInteraction.ShowDialog(sidSpecSelector) ? sidSpecSelector.SidDocument : null;
            }
            catch (FormatException exception)
            {
                // The full exception goes to the trace log; the user only sees a short message
                // that points to that log.
                Trace.WriteLine("Unable to open SID file: " + exception);
                _userInteraction.InformUser(ToolKitApplication.ProductName, "Error: unable to open SID file. Check the diagnostics log for more information.");
                return null;
            }
            finally
            {
                // The selector is disposed whether a SID was chosen, the dialog was cancelled, or
                // reading failed. It is null here only if its constructor threw.
                sidSpecSelector?.Dispose();
            }
        }
    }
}
