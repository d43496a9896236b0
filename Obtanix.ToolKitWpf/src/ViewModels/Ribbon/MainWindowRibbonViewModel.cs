using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Diagnostics;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.Mru;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKitWpf.Commands;
using Obtanix.ToolKitWpf.Settings;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.Wizard;

namespace Obtanix.ToolKitWpf.ViewModels.Ribbon
{
    /// <summary>
    /// View model used to manage the ribbon.
    /// </summary>
    public class MainWindowRibbonViewModel : LicenseViewModel
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;
        private readonly Func<bool> _designing;
        private readonly Func<bool> _canReplace;
        private readonly Action _associateSettings;
        private DesignModeViewModel _designModeVM;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serviceProvider">Service Provider used to find various services.</param>
        /// <param name="designing">Function to determine if the user is designing.</param>
        /// <param name="canReplace">Function to determine if the user can replace files.</param>
        /// <param name="userInteraction">The user interaction object used to create informational messages.</param>
        /// <param name="connectionViewModel">The view model that controls connections.</param>
        /// <param name="pagesViewModel">The view model that manages the SID pages.</param>
        /// <param name="pageHistoryViewModel">The view model that manages the history panel.</param>
        /// <param name="toolMruViewModel">The view model that manages the menu of most recently used tool files.</param>
        /// <param name="settingsMruViewModel">The view model that manages the menu of most recently used settings files.</param>
        /// <param name="dataLogMruViewModel">The view model that manages the menu of most recently used data log files.</param>
        /// <param name="trendingViewModel">The view model to support trend chart operations.</param>
        /// <param name="licenseAuthorizationViewModel">The modelview that supports license authorization operations.</param>
        /// <param name="toolHelpProvider">Provider for the help file for the tool</param>
        /// <param name="associateSettings">An action to associate a settings file.</param>
        public MainWindowRibbonViewModel(IServiceProvider serviceProvider, Func<bool> designing, Func<bool> canReplace, IUserInteraction userInteraction,
            IConnectionViewModel connectionViewModel, PageHistoryViewModel pageHistoryViewModel, PagesViewModel pagesViewModel,
            MruMenuViewModel<ToolFileMruItem> toolMruViewModel, MruMenuViewModel<SettingsFileMruItem> settingsMruViewModel,
            MruMenuViewModel<FileMruItem> dataLogMruViewModel, TrendingViewModel trendingViewModel, ILicenseAuthorizationViewModel licenseAuthorizationViewModel,
            IToolHelpProvider toolHelpProvider, Action associateSettings)
            : base(serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _designing = designing;
            _canReplace = canReplace;
            _userInteraction = userInteraction;
            ToolHelpProvider = toolHelpProvider;
            _associateSettings = associateSettings;
            PageHistoryViewModel = pageHistoryViewModel;
            ConnectionViewModel = connectionViewModel;
            UndoRedoViewModel = new UndoRedoViewModel(pagesViewModel, _userInteraction);

            ToolMruViewModel = toolMruViewModel;
            SettingsMruViewModel = settingsMruViewModel;
            DataLogMruViewModel = dataLogMruViewModel;
            // Array order sets the order of the MRU groups: tools, then settings, then data logs.
            MruGroups = new Object[] { ToolMruViewModel, SettingsMruViewModel, DataLogMruViewModel };
            MruGroupItemTemplateSelector = new MruGroupItemTemplateSelector();
            TrendingViewModel = trendingViewModel;
            LicenseAuthorizationViewModel = licenseAuthorizationViewModel;
            // Must exist before LicenseAuthorizationChanged runs, because that call fills it.
            NewToolMenuItems = new ObservableCollection<CommandListItemSource>();
            // Applies shortcuts and menu entries for the licence state at construction. Later
            // changes arrive through the licence provider's event.
            LicenseAuthorizationChanged();
            CreateNewToolMenuItems();
            ToolDocumentProvider.ToolDocumentOpened += SiglnalPropertiesChanged;
            ToolDocumentProvider.NewToolDocumentOpened += SiglnalPropertiesChanged;
            // The closed document is not needed; both properties are read fresh from the provider.
            ToolDocumentProvider.ToolDocumentClosed += toolDoc => SiglnalPropertiesChanged();
        }

        /// <summary>
        /// Whether or not the user is currently editing in design mode.
        /// </summary>
        public bool Designing
        {
            get
            {
                // Evaluated on every read. Toggling design mode notifies only when
                // DesigningChanged is called.
                return _designing();
            }
        }

        /// <summary>
        /// Whether or not file replacement is possible.
        /// </summary>
        public bool CanReplace
        {
            get
            {
                return _canReplace();
            }
        }

        /// <summary>
        /// Method that triggers loading of the settings file.
        /// </summary>
        public void AssociateSettings()
        {
            _associateSettings?.Invoke();
        }

        /// <summary>
        /// Opens a window that compares two settings files; each comparison has a window of its
        /// own, whose dialogs it owns.
        /// </summary>
        public void CompareSettings()
        {
            var owner = _userInteraction.Owner as Window;
            var view = new SettingsComparisonView { Owner = owner };
            view.DataContext = new SettingsComparisonViewModel((SettingsManagerService)_serviceProvider.GetService(typeof(SettingsManagerService)), owner,
                new WpfUserInteraction(view, ToolKitApplication.ProductName, _userInteraction.Telemetry), _serviceProvider);
            view.Show();
        }

        /// <summary>
        /// Shows the About dialog: the version, the part number and the licence, which can be
        /// verified from there.
        /// </summary>
        public void ShowAbout()
        {
            _userInteraction.ShowDialog(new AboutViewModel(_serviceProvider));
        }

        /// <summary>
        /// The application's options.
        /// </summary>
        public void ShowOptions()
        {
            _userInteraction.ShowDialog(new OptionsViewModel(_serviceProvider));
        }

        /// <summary>
        /// The diagnostics log, followed while it is shown.
        /// </summary>
        public void ShowDiagnostics()
        {
            using (var diagnosticsViewModel = new DiagnosticsViewModel((IDiagnosticLogger)_serviceProvider.GetService(typeof(IDiagnosticLogger))))
            {
                _userInteraction.ShowDialog(diagnosticsViewModel);
            }
        }

        /// <summary>
        /// Loads an application into a device, in its wizard.
        /// </summary>
        public void LoadApplication()
        {
            ((WizardActions)_serviceProvider.GetService(typeof(ISettingsActionProvider))).LoadApplication();
        }

        /// <summary>
        /// Loads a settings file into a device, in its wizard.
        /// </summary>
        public void LoadSettings()
        {
            ((ISettingsActionProvider)_serviceProvider.GetService(typeof(ISettingsActionProvider))).RunSettingsLoadAction(
                "Loading Settings", "Load Settings File to Device", "LoadToDeviceXAML", "Html/Settings/LoadSettings.htm");
        }

        /// <summary>
        /// The localization of the tool designed: its translation add-in and resource files.
        /// </summary>
        public void LocalizeTool()
        {
            _userInteraction.ShowDialog(new LocalizationViewModel(ToolDocumentProvider.ToolDocument));
        }

        /// <summary>
        /// A sealed tool file of the tool designed, with the SID files of its devices.
        /// </summary>
        public void CreateSealedTool()
        {
            _userInteraction.ShowDialog(new SealedToolFileCreationViewModel(ToolDocumentProvider.ToolDocument, SidDocumentProvider, _userInteraction));
        }

        /// <summary>
        /// View model that supports undo and redo.
        /// </summary>
        public UndoRedoViewModel UndoRedoViewModel { get; }

        public DataTemplateSelector MruGroupItemTemplateSelector { get; }

        public Object[] MruGroups { get; }

        public MruMenuViewModel<ToolFileMruItem> ToolMruViewModel { get; }

        public MruMenuViewModel<FileMruItem> DataLogMruViewModel { get; }

        public MruMenuViewModel<SettingsFileMruItem> SettingsMruViewModel { get; }

        /// <summary>
        /// Method that handles the Designing property being changed.
        /// The user is toggling in/out of design mode.
        /// </summary>
        public void DesigningChanged()
        {
            SignalPropertyChanged(nameof(Designing));
            SignalPropertyChanged(nameof(CanReplace));
        }

        /// <summary>
        /// Whether or not a tool is open.
        /// </summary>
        public bool ToolOpen => (ToolDocumentProvider.ToolDocument != null);

        public IConnectionViewModel ConnectionViewModel { get; }

        public ILicenseAuthorizationViewModel LicenseAuthorizationViewModel { get; }

        public PagesViewModel PagesViewModel => (PagesViewModel)_serviceProvider.GetService(typeof(PagesViewModel));

        public PageHistoryViewModel PageHistoryViewModel { get; }

        public DesignModeViewModel DesignModeViewModel
        {
            get
            {
                // Created on first access and reused. The toolbar view model creates its own,
                // separate instance.
                if (_designModeVM == null)
                {
                    _designModeVM = new DesignModeViewModel(_userInteraction, _serviceProvider);
                }
                return _designModeVM;
            }
        }

        /// <summary>
        /// Example: with an Advanced licence only, saving is allowed with a quick tool open and
        /// refused with a custom tool open. A Developer licence always allows it, even with no tool
        /// open.
        /// </summary>
        public bool SaveAllowed => DeveloperLicenseAuthorized || 
            (AdvancedLicenseAuthorized && ToolOpen && ToolDocumentProvider.ToolDocument.IsQuickTool);

        public ObservableCollection<CommandListItemSource> NewToolMenuItems { get; }


        public ObservableCollection<TrendChartConfigurationListItemSource> TrendChartConfigurationMenuItems { get; }

        public IToolHelpProvider ToolHelpProvider { get; }

        public bool SupportsDistribute => true;

        public TrendingViewModel TrendingViewModel { get; }

        /// <summary>
        /// Handle license tier authorization property change.
        /// </summary>
        protected override void LicenseAuthorizationChanged()
        {
            // Rebuild first, so the New menu matches the current licence before anything is
            // signalled.
            CreateNewToolMenuItems();
            base.LicenseAuthorizationChanged();
            // These gesture collections are static and shared across the application. Removing
            // index 0 before re-adding keeps repeated licence changes from stacking shortcuts. On
            // the first call it also drops WPF's built-in Ctrl+S and Ctrl+N, so those keys work
            // only when licensed.
            if (ToolFileCommandsAdapter.NewQuickTool.InputGestures.Count > 0)
            {
                ToolFileCommandsAdapter.NewQuickTool.InputGestures.RemoveAt(0);
            }
            if (ApplicationCommands.Save.InputGestures.Count > 0)
            {
                ApplicationCommands.Save.InputGestures.RemoveAt(0);
            }
            if (ApplicationCommands.New.InputGestures.Count > 0)
            {
                ApplicationCommands.New.InputGestures.RemoveAt(0);
            }
            // Advanced grants Ctrl+Q and Ctrl+S; Developer grants only Ctrl+N.
            if (AdvancedLicenseAuthorized)
            {
                ToolFileCommandsAdapter.NewQuickTool.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));
                ApplicationCommands.Save.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            }
            if (DeveloperLicenseAuthorized)
            {
                ApplicationCommands.New.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
            }
            // SaveAllowed depends on both licence flags.
            SignalPropertyChanged(nameof(SaveAllowed));
        }

        private void CreateNewToolMenuItems()
        {
            NewToolMenuItems.Clear();

            // The custom tool entry appears only with a Developer licence. Quick Tool is always
            // listed, though Ctrl+Q is bound only with Advanced.
            if (DeveloperLicenseAuthorized)
            {
                NewToolMenuItems.Add(new CommandListItemSource(ApplicationCommands.New, "Custom Tool", "Ctrl+N", "Create a new custom tool from a SID file.", "ToolDocXAML"));
            }
            NewToolMenuItems.Add(new CommandListItemSource(ToolFileCommandsAdapter.NewQuickTool, "Quick Tool", "Ctrl+Q", "Create a new quick tool from a SID file.", "QuickToolDocXAML"));

        }

        /// <summary>
        /// SaveAllowed reads ToolOpen and the quick tool flag, so it changes when a document opens
        /// or closes.
        /// </summary>
        private void SiglnalPropertiesChanged()
        {
            SignalPropertyChanged(nameof(SaveAllowed));
            SignalPropertyChanged(nameof(CanReplace));
        }
    }
}
