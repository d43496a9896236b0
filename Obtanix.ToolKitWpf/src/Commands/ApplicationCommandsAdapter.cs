using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Commands
{
    /// <summary>
    /// The commands of the main window: opening files, the tool file and settings file commands,
    /// page navigation, and the page editing commands of quick tools. Built once the application
    /// has started; the bindings are on the window from then on.
    /// </summary>
    public class ApplicationCommandsAdapter : BaseCommandsAdapter
    {
        private readonly MainViewModel _mainViewModel;
        private readonly FileManagementService _fileManagementService;
        private readonly ToolFileCommandsAdapter _toolFileCommandsAdapter;
        private readonly SettingsFileCommandsAdapter _settingsFileCommandsAdapter;
        private readonly PageNavCommandsAdapter _pageNavCommandsAdapter;
        private readonly QuickToolCommandsAdapter _quickToolCommandsAdapter;
        private RelayCommandBinding _openCommandBinding;
        private bool _quickToolEditingCommandsAdded;

        /// <param name="window">The main window.</param>
        /// <param name="mainViewModel">The main window's view model.</param>
        /// <param name="quickToolService">Edits the pages of a quick tool.</param>
        /// <param name="fileManagementService">Holds the open tool.</param>
        /// <param name="settingsManagerService">Opens the settings editors.</param>
        /// <param name="userInteraction">The main window's user interaction.</param>
        /// <param name="serviceProvider">The application's services.</param>
        /// <param name="telemetry">Usage reporting.</param>
        public ApplicationCommandsAdapter(Window window, MainViewModel mainViewModel, QuickToolService quickToolService,
            FileManagementService fileManagementService, ISettingsManagerService settingsManagerService, IUserInteraction userInteraction,
            IServiceProvider serviceProvider, ITelemetry telemetry)
            : base(window)
        {
            _mainViewModel = mainViewModel;
            _fileManagementService = fileManagementService;
            _toolFileCommandsAdapter = new ToolFileCommandsAdapter(window, fileManagementService);
            _settingsFileCommandsAdapter = new SettingsFileCommandsAdapter(window, settingsManagerService, fileManagementService, userInteraction, serviceProvider);
            _pageNavCommandsAdapter = new PageNavCommandsAdapter(window, mainViewModel.SideTabViewModel.PageHistoryViewModel, mainViewModel.PagesViewModel);
            _quickToolCommandsAdapter = new QuickToolCommandsAdapter(window, quickToolService);

            // Cut, copy and paste of quick tool rows are on the window only while a quick tool runs;
            // in design mode the designer has them.
            _mainViewModel.PropertyChanged += MainViewModelPropertyChanged;
            AddCommandBindings();
        }

        public override void Dispose()
        {
            _mainViewModel.PropertyChanged -= MainViewModelPropertyChanged;
            base.Dispose();
            OpenCommandBinding.Dispose();
            _toolFileCommandsAdapter.Dispose();
            _settingsFileCommandsAdapter.Dispose();
            _pageNavCommandsAdapter.Dispose();
            _quickToolCommandsAdapter.Dispose();
        }

        private RelayCommandBinding OpenCommandBinding => _openCommandBinding ?? (_openCommandBinding = new RelayCommandBinding(ApplicationCommands.Open, ExecuteOpen, CanExecuteOpen));

        internal override void AddCommandBindings()
        {
            AddCommandBinding(OpenCommandBinding);
            _toolFileCommandsAdapter.AddCommandBindings();
            _settingsFileCommandsAdapter.AddCommandBindings();
            _pageNavCommandsAdapter.AddCommandBindings();
            _quickToolCommandsAdapter.AddCommandBindings();
            UpdateQuickToolEditingCommands();
        }

        internal override void RemoveCommandBindings()
        {
            base.RemoveCommandBindings();
            _toolFileCommandsAdapter.RemoveCommandBindings();
            _settingsFileCommandsAdapter.RemoveCommandBindings();
            _pageNavCommandsAdapter.RemoveCommandBindings();
            _quickToolCommandsAdapter.RemoveCommandBindings();
            if (_quickToolEditingCommandsAdded)
            {
                _quickToolCommandsAdapter.RemoveCutCopyPasteCommandBindings();
                _quickToolEditingCommandsAdded = false;
            }
        }

        /// <summary>
        /// Files are not opened while the tool is designed.
        /// </summary>
        private bool CanExecuteOpen(object parameter)
        {
            return !_mainViewModel.Designing;
        }

        /// <summary>
        /// Opens the file given with the command, else one the user selects: a tool, settings or
        /// data log file.
        /// </summary>
        private void ExecuteOpen(object parameter)
        {
            if (parameter is string fileName && !string.IsNullOrEmpty(fileName))
            {
                _fileManagementService.OpenFile(fileName);
            }
            else
            {
                _fileManagementService.OpenFile();
            }
        }

        private void MainViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainViewModel.ToolOpen) || e.PropertyName == nameof(MainViewModel.Designing))
            {
                UpdateQuickToolEditingCommands();
            }
        }

        private void UpdateQuickToolEditingCommands()
        {
            bool quickToolRunning = _mainViewModel.ToolOpen && _mainViewModel.IsQuickToolOpen && !_mainViewModel.Designing;
            if (quickToolRunning && !_quickToolEditingCommandsAdded)
            {
                _quickToolCommandsAdapter.AddCutCopyPasteCommandBindings();
                _quickToolEditingCommandsAdded = true;
            }
            else if (!quickToolRunning && _quickToolEditingCommandsAdded)
            {
                _quickToolCommandsAdapter.RemoveCutCopyPasteCommandBindings();
                _quickToolEditingCommandsAdded = false;
            }
        }
    }
}
