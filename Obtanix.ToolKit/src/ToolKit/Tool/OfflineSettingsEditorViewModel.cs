using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The offline settings editor of an offline editor button: the button's pages, shown on a
    /// settings file that holds the settings of those pages as read from the device. The values
    /// are edited in the file, away from the device, and written to the device together (Apply,
    /// or OK, which then closes). The reading starts once the window is up (IsGuiReady). Opened
    /// for designing, it has no device and designs the button's pages.
    /// </summary>
    public class OfflineSettingsEditorViewModel : BaseSettingsEditorViewModel, IComponentSelectionService
    {
        private readonly IParameterDocument _parameterDocument;
        private SaveSettingsProcedure _saveSettingsProcedure;
        private LoadSettingsProcedure _loadSettingsProcedure;
        private IDesignEnvironment _designEnvironment;
        private bool _isGuiReady;
        private bool _closeOnLoadFinish;
        private int _settingsCount;
        private int _progress;
        private string _status = string.Empty;

        /// <param name="userInteraction">The editor window's user interaction.</param>
        /// <param name="button">The button whose pages are edited.</param>
        /// <param name="parameterDocument">The device's parameters; null while designing.</param>
        /// <param name="serviceContainer">The editor's services, over the application's.</param>
        /// <param name="onClose">Told when the editor has closed.</param>
        /// <param name="initializedInDesignMode">Opened for designing the pages.</param>
        /// <param name="pageHistoryViewModelProvider">Makes the history of the pages shown.</param>
        public OfflineSettingsEditorViewModel(IUserInteraction userInteraction, OfflineEditorButtonDescriptor button, IParameterDocument parameterDocument,
            IServiceContainer serviceContainer, Action onClose, bool initializedInDesignMode,
            Func<PagesViewModel, IServiceProvider, PageHistoryViewModel> pageHistoryViewModelProvider)
            : base(userInteraction, SettingsEditorTitleFactory.CreatedFromOfflineEditor(button), null, onClose, null, serviceContainer, null)
        {
            Button = button;
            _parameterDocument = parameterDocument;
            ServiceContainer = serviceContainer;
            InitializedInDesignMode = initializedInDesignMode;

            // The page view model and the history follow the page list, so it comes first.
            PagesViewModel = new OfflineSettingsEditorPagesViewModel(button, this, userInteraction, initializedInDesignMode, 0);
            PageViewModel = new SettingsPageViewModel(PagesViewModel, this, userInteraction);
            PageHistoryViewModel = pageHistoryViewModelProvider(PagesViewModel, this);
            PageHistoryViewModel.ShowAllHistoryRequested += ShowAllHistory;
            PageHistoryViewModel.HideAllHistoryRequested += HideAllHistory;

            if (_parameterDocument?.Session != null)
            {
                _parameterDocument.Session.Reconnecting += SessionReconnecting;
                _parameterDocument.Session.Connected += SessionConnected;
            }
        }

        /// <summary>
        /// Asks the editor's window to close (and so the editor); without a window the editor
        /// closes at once.
        /// </summary>
        public event Action CloseRequested;

        public OfflineEditorButtonDescriptor Button { get; }

        public IServiceContainer ServiceContainer { get; }

        public bool InitializedInDesignMode { get; }

        public PagesViewModel PagesViewModel { get; private set; }

        public SettingsPageViewModel PageViewModel { get; private set; }

        public PageHistoryViewModel PageHistoryViewModel { get; private set; }

        public IDesignEnvironment DesignEnvironment => _designEnvironment;

        /// <summary>
        /// What the editor is doing with the device (reading or writing); empty while idle.
        /// </summary>
        public string Status
        {
            get => _status;
            private set
            {
                _status = value ?? string.Empty;
                SignalPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// The settings read or written so far, of SettingsCount.
        /// </summary>
        public int Progress
        {
            get => _progress;
            private set
            {
                _progress = value;
                SignalPropertyChanged(nameof(Progress));
            }
        }

        public int SettingsCount
        {
            get => _settingsCount;
            private set
            {
                _settingsCount = value;
                SignalPropertyChanged(nameof(SettingsCount));
            }
        }

        /// <summary>
        /// True while the settings are read from or written to the device.
        /// </summary>
        public bool IsBusy => _saveSettingsProcedure != null || _loadSettingsProcedure != null;

        /// <summary>
        /// Set by the window once it is drawn: the settings are read from the device then, once.
        /// </summary>
        public bool IsGuiReady
        {
            get => _isGuiReady;
            set
            {
                if (_isGuiReady || !value)
                {
                    return;
                }

                _isGuiReady = true;
                if (_parameterDocument != null)
                {
                    ReadSettings();
                }
            }
        }

        /// <summary>
        /// The edited settings can be written while the device is connected and nothing else runs.
        /// </summary>
        public bool CanApply()
        {
            return SettingsFile != null && SettingsFile.HasChanged && !IsBusy && _parameterDocument?.Session != null && _parameterDocument.Session.IsConnected;
        }

        /// <summary>
        /// Writes the settings file to the device (running the button's lock-I/O-and-reset and
        /// save-values steps when it asks for them).
        /// </summary>
        public void Apply()
        {
            if (!CanApply())
            {
                return;
            }

            _loadSettingsProcedure = new LoadSettingsProcedure(SettingsFile, _parameterDocument, LoadSettingsFinished, LoadSettingsFailed, null, null,
                Button.ExecuteLockIOAndReset, Button.ExecuteSaveValues, null, false);
            _loadSettingsProcedure.GettingRunStatus += GettingRunStatus;
            _loadSettingsProcedure.LockIOWarning += LockIOWarning;
            _loadSettingsProcedure.ExecutingPreLoadFunction += function => Status = "Executing the function " + function;
            _loadSettingsProcedure.SettingWritten += SettingWritten;
            _loadSettingsProcedure.Saving += () => Status = "Saving the values in the device";
            _loadSettingsProcedure.Resetting += () => Status = "Resetting the device";
            _loadSettingsProcedure.ExecutingPostLoadFunction += function => Status = "Executing the function " + function;
            SignalPropertyChanged(nameof(IsBusy));
            _loadSettingsProcedure.Start();
        }

        public bool CanOk()
        {
            return CanApply();
        }

        /// <summary>
        /// Writes the settings and closes the editor once the writing has ended.
        /// </summary>
        public void Ok()
        {
            if (!CanApply())
            {
                return;
            }

            _closeOnLoadFinish = true;
            Apply();
        }

        public bool CanCancel()
        {
            return IsBusy;
        }

        /// <summary>
        /// Stops the reading or writing under way.
        /// </summary>
        public void Cancel()
        {
            if (_saveSettingsProcedure != null)
            {
                SaveSettingsFailed("User cancelled the operation");
            }
            else if (_loadSettingsProcedure != null)
            {
                LoadSettingsFailed("User cancelled the operation");
            }
        }

        /// <summary>
        /// Shows the page; the first page of the button when null.
        /// </summary>
        public void GoToPage(Page page)
        {
            PagesViewModel.CurrentPage = page ?? Button.PageContainers.Pages.FirstOrDefault();
            UserInteraction.RequestUIUpdate();
        }

        /// <summary>
        /// Designs the button's pages in the design environment from now on.
        /// </summary>
        public void LoadDesignEnvironment(IDesignEnvironment designEnvironment)
        {
            _designEnvironment = designEnvironment;
            _designEnvironment.ShowDesignToolsWindow((IToolDocumentProvider)ServiceContainer.GetService(typeof(IToolDocumentProvider)), ServiceContainer);
            _designEnvironment.ChangeDesigningView(UserInteraction, Button);
            GoToPage(PagesViewModel.CurrentPage);
        }

        /// <summary>
        /// The window became active: the design environment designs this editor's pages.
        /// </summary>
        public void Activated()
        {
            _designEnvironment?.ChangeDesigningView(UserInteraction, Button);
        }

        #region IComponentSelectionService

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

        public override object GetService(Type serviceType)
        {
            if (serviceType == typeof(IWriteConstraintChangeService))
            {
                return this;
            }

            if (serviceType == typeof(PagesViewModel))
            {
                return PagesViewModel;
            }

            if (serviceType == typeof(IUserInteraction))
            {
                return UserInteraction;
            }

            return base.GetService(serviceType);
        }

        /// <summary>
        /// The report holds the settings of the button's pages, page by page.
        /// </summary>
        public override void Export(SettingsFile settingsFile, IExportFormatter formatter)
        {
            settingsFile.ExportHeader(formatter, string.Empty);
            foreach (var page in Button.PageContainers.Pages)
            {
                var exportables = page.Children.OfType<IControlDescriptor>().Where(control => control is IExportable).ToList();
                exportables.Sort(new ControlDescriptorLocationComparer());
                foreach (var exportable in exportables)
                {
                    ((IExportable)exportable).Export(settingsFile, new ParameterName(new[] { page.Name.ToString() }), formatter, System.Globalization.CultureInfo.CurrentCulture);
                }
            }

            formatter.Close();
        }

        public override void Dispose()
        {
            base.Dispose();
            _saveSettingsProcedure?.Dispose();
            _saveSettingsProcedure = null;
            _loadSettingsProcedure?.Dispose();
            _loadSettingsProcedure = null;
            if (_parameterDocument?.Session != null)
            {
                _parameterDocument.Session.Reconnecting -= SessionReconnecting;
                _parameterDocument.Session.Connected -= SessionConnected;
            }

            if (SettingsFile != null)
            {
                SettingsFile.Changed -= SettingsFileChanged;
            }

            // The design environment is the application's: it is let go, not disposed.
            _designEnvironment = null;
            if (PageHistoryViewModel != null)
            {
                PageHistoryViewModel.ShowAllHistoryRequested -= ShowAllHistory;
                PageHistoryViewModel.HideAllHistoryRequested -= HideAllHistory;
                PageHistoryViewModel.Dispose();
                PageHistoryViewModel = null;
            }
            PageViewModel?.Dispose();
            PageViewModel = null;
            if (PagesViewModel != null)
            {
                PagesViewModel.CurrentPage = null;
                PagesViewModel.Dispose();
                PagesViewModel = null;
            }

            Button.PagesViewModel = null;
        }

        #region Reading the settings

        private void ReadSettings()
        {
            SettingsFile = new SettingsFile(string.Empty);
            _saveSettingsProcedure = new SaveSettingsProcedure(_parameterDocument, SettingsFile, false, false, SaveSettingsFinished, SaveSettingsFailed);
            _saveSettingsProcedure.ReadyForGroups += ReadyForGroups;
            _saveSettingsProcedure.SaveStarted += SaveStarted;
            _saveSettingsProcedure.SettingRead += SettingRead;
            SignalPropertyChanged(nameof(IsBusy));
            _saveSettingsProcedure.Start();
        }

        /// <summary>
        /// Only the settings on the button's pages are read.
        /// </summary>
        private void ReadyForGroups(IParameterDocument parameterDocument)
        {
            var parameterNames = new List<ParameterName>();
            foreach (var page in Button.PageContainers.Pages)
            {
                AddParameterNames(page, parameterNames);
            }

            _saveSettingsProcedure?.ContinueSaveWithGroups(new[] { new GroupDescriptor(Button.ButtonText?.ToString(), GroupDescriptor.GroupType.Settings, parameterNames) });
        }

        private static void AddParameterNames(IToolGraphNode node, List<ParameterName> parameterNames)
        {
            foreach (IToolGraphNode child in node.Children)
            {
                if (child is IParameterAssociate associate && associate.ParameterName != null && !parameterNames.Contains(associate.ParameterName))
                {
                    parameterNames.Add(associate.ParameterName);
                }

                AddParameterNames(child, parameterNames);
            }
        }

        private void SaveStarted(int numberOfSettings)
        {
            SettingsCount = numberOfSettings;
            Progress = 0;
            SettingRead(0);
        }

        private void SettingRead(int readCount)
        {
            Progress = readCount;
            Status = string.Format("Reading {0} of {1} settings from the device", readCount + 1, SettingsCount);
        }

        /// <summary>
        /// The pages show the settings read; edits made from now on mark the file changed.
        /// </summary>
        private void SaveSettingsFinished()
        {
            _saveSettingsProcedure = null;
            Status = string.Empty;
            Progress = 0;
            PageViewModel.NotifyParametersAvailable(SettingsFile);
            PagesViewModel.ParameterDocumentAvailable(SettingsFile);
            // Settings read from the device bring no message to show before they are written
            // (a file on disk keeps its own in its header).
            SettingsFile.LoadMessage = string.Empty;
            SettingsFile.ClearChanged();
            SettingsFile.Changed += SettingsFileChanged;
            SignalPropertyChanged(nameof(SettingsFile));
            SignalPropertyChanged(nameof(IsBusy));
            UserInteraction.RequestUIUpdate();
        }

        /// <summary>
        /// Without the settings there is nothing to edit: the editor closes.
        /// </summary>
        private void SaveSettingsFailed(string reason)
        {
            _saveSettingsProcedure?.Dispose();
            _saveSettingsProcedure = null;
            Status = string.Empty;
            SignalPropertyChanged(nameof(IsBusy));
            UserInteraction.DisplayError("Error Reading Settings", "Reading the settings from the device failed:\n\n" + reason);
            // What was read in part is not offered for saving.
            SettingsFile.ClearChanged();
            RequestClose();
        }

        #endregion

        #region Writing the settings

        private void GettingRunStatus(int numberOfSettings)
        {
            SettingsCount = numberOfSettings;
            Progress = 0;
            Status = "Getting RunStatus from the device";
        }

        private void LockIOWarning(string warning)
        {
            if (UserInteraction.AskUserYesNo("Lock I/O Warning", warning))
            {
                _loadSettingsProcedure?.ContinueLoadWithLockIO();
            }
            else
            {
                LoadSettingsFailed("User cancelled the operation");
            }
        }

        private void SettingWritten(int writtenCount)
        {
            Progress = writtenCount;
            Status = string.Format("Writing {0} of {1} settings to the device", writtenCount, SettingsCount);
        }

        private void LoadSettingsFinished()
        {
            _loadSettingsProcedure = null;
            SettingsFile.ClearChanged();
            Status = string.Empty;
            Progress = 0;
            SignalPropertyChanged(nameof(IsBusy));
            UserInteraction.RequestUIUpdate();
            if (_closeOnLoadFinish)
            {
                RequestClose();
            }
        }

        /// <summary>
        /// The file stays changed, so its settings can be written again.
        /// </summary>
        private void LoadSettingsFailed(string reason)
        {
            _loadSettingsProcedure?.Dispose();
            _loadSettingsProcedure = null;
            _closeOnLoadFinish = false;
            Status = string.Empty;
            Progress = 0;
            SignalPropertyChanged(nameof(IsBusy));
            UserInteraction.DisplayError("Error Writing Settings", "Writing the settings to the device failed:\n\n" + reason);
        }

        #endregion

        private void RequestClose()
        {
            if (CloseRequested != null)
            {
                CloseRequested();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// The whole history of the pages shown is shown beside the page, and hidden again.
        /// </summary>
        private void ShowAllHistory()
        {
            PageHistoryViewModel.AllHistoryShowing = true;
        }

        private void HideAllHistory()
        {
            PageHistoryViewModel.AllHistoryShowing = false;
        }

        private void SettingsFileChanged(object sender)
        {
            UserInteraction.RequestUIUpdate();
        }

        private void SessionReconnecting(ISession session)
        {
            UserInteraction.RequestUIUpdate();
        }

        private void SessionConnected(ISession session, bool wasReconnecting)
        {
            UserInteraction.RequestUIUpdate();
        }
    }
}
