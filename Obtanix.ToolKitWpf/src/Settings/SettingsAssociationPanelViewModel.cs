/*
 * Converts an opened settings file so that it targets a chosen SID document, then shows the result
 * in an editor panel, a differences-resolution view model or a status message, and can save the
 * converted file. Associate clears any earlier association and returns early when the
 * specification already matches. Otherwise it runs a ConvertSettingsProcedure whose callbacks,
 * AutoConversionFinished or ConversionFailed, decide what is shown. The editor panel and any input
 * view model each register their settings file with the shared ParameterDocumentUserRegistry and
 * unregister it when disposed, so creation and disposal must stay paired. Changes are raised by
 * property name so bindings and the owning SettingsAssociationViewModel can refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf;
using static Obtanix.ToolKitWpf.Controls.StatusDisplay;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.ToolKitWpf.Wizard;

namespace Obtanix.ToolKitWpf.Settings
{
    public class SettingsAssociationPanelViewModel : ISettingsEditor, IDisposable, INotifyPropertyChanged, IServiceProvider
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used before any settings file or target exists. It creates its own registry, a save-file
        /// selector and a polling provider, and turns notes on; OriginalSettingsFile and
        /// TargetSidDocument must both be set before Associate is called.
        /// </summary>
        public SettingsAssociationPanelViewModel(
            IWriteConstraintChangeService writeConstraintChangeService,
            IServiceProvider serviceProvider,
            IUserInteraction userInteraction)
        {
            this.ParameterDocumentUserRegistry = new ParameterDocumentUserRegistry();
            // Each call of this delegate returns a new NullParameterPollingGroupProvider.
            this._pollingGroupProvider = () => new NullParameterPollingGroupProvider();
            this._writeConstraintChangeService = writeConstraintChangeService;
            this._serviceProvider = serviceProvider;
            this._userInteraction = userInteraction;
            _settingsConversionMessagesViewModel = new SettingsConversionMessagesViewModel(true);
            // Closing the messages view calls FinishedViewingMessages, which hides the messages
            // again.
            _settingsConversionMessagesViewModel.FinishedViewingMessages += new System.Action(FinishedViewingMessages);
            _fileSelectionViewModel = new FileSelectionViewModel(FileSelectionViewModel.FileDialogType.SaveFile, _userInteraction);
            _showNotes = true;
        }

        /// <summary>
        /// Used when a conversion has already produced a result: the caller supplies the registry,
        /// the polling provider and the pages view model, and notes are turned off.
        /// </summary>
        public SettingsAssociationPanelViewModel(
            SettingsFile originalSettings,
            ISidDocument targetSidDocument,
            ConversionResult conversionResult,
            SettingsConversionMessagesViewModel settingsConversionMessagesViewModel,
            ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
            PagesViewModel pagesViewModel,
            IServiceProvider serviceProvider,
            IUserInteraction userInteraction)
        {
            _originalSettings = originalSettings;
            _targetSidDocument = targetSidDocument;
            _settingsConversionMessagesViewModel = settingsConversionMessagesViewModel;
            _settingsConversionMessagesViewModel.FinishedViewingMessages += new System.Action(FinishedViewingMessages);
            this.ParameterDocumentUserRegistry = registry;
            _pollingGroupProvider = pollingGroupProvider;
            this._pagesViewModel = pagesViewModel;
            this._serviceProvider = serviceProvider;
            this._userInteraction = userInteraction;
            _showNotes = false;
            // This runs last because building the editor panel reads the registry, polling
            // provider and pages view model assigned above.
            AutoConversionFinished( conversionResult );
        }

        /// <summary>
        /// The editor panel is disposed first so that its settings file is unregistered before the
        /// registry itself is disposed further down; the target document and the original settings
        /// file are disposed here too.
        /// </summary>
        public void Dispose()
        {
            DisposeSettingsPanelViewModel();

            if (_targetSidDocument != null)
            {
                _targetSidDocument.Dispose();
            }

            if (_originalSettings != null)
            {
                _originalSettings.Dispose();
            }

            if (_convertSettingsProcedure != null)
            {
                _convertSettingsProcedure.Dispose();
            }

            if (_settingsResolutionViewModel != null)
            {
                _settingsResolutionViewModel.Dispose();
            }

            // Removal succeeds with a new delegate because delegate equality compares the target
            // and the method.
            _settingsConversionMessagesViewModel.FinishedViewingMessages -= new System.Action(FinishedViewingMessages);
            _pagesViewModel?.Dispose();
            ParameterDocumentUserRegistry.Dispose();
            _fileSelectionViewModel?.Dispose();
        }

        /// <summary>
        /// Reads the target document, so it needs TargetSidDocument to be set.
        /// </summary>
        public bool IsPartialAllowed
        {
            get
            {
                return _targetSidDocument.AllowPartialSettingsCreation == PartialSettingsAllowed.Allow;
            }
        }

        public SettingsFile OriginalSettingsFile
        {
            get
            {
                return _originalSettings;
            }
            // A newly opened file makes any pending difference resolution meaningless, so the
            // resolution view model is dropped along with it.
            private set
            {
                _originalSettings = value;
                SettingsResolutionViewModel = null;
                SignalPropertyChanged("OriginalSettingsFile");
            }
        }

        public ISidDocument TargetSidDocument
        {
            get
            {
                return _targetSidDocument;
            }
            // A different target invalidates the converted settings, so the current association is
            // cleared and IsPartialAllowed is re-raised for the new document.
            set
            {
                _targetSidDocument = value;
                ClearCurrentAssociation();
                SignalPropertyChanged("IsPartialAllowed");
            }
        }

        /// <summary>
        /// True only while a resolution view model exists, which AutoConversionFinished creates
        /// when the conversion found differences.
        /// </summary>
        public bool IsConversionRequired { get { return _settingsResolutionViewModel != null; } }
        public SettingsResolutionViewModel SettingsResolutionViewModel
        {
            get { return _settingsResolutionViewModel; }
            private set
            {
                _settingsResolutionViewModel = value;
                SignalPropertyChanged("SettingsResolutionViewModel");
                SignalPropertyChanged("IsConversionRequired");
            }
        }

        public GenericSettingsEditorPanelViewModel SettingsEditorPanelViewModel 
        { 
            get { return _settingsEditorPanelViewModel; } 
        }

        /// <summary>
        /// For a panel reporting 12 filtered settings this returns "12 settings"; with no panel it
        /// returns null.
        /// </summary>
        public string SettingsCountText
        {
            get
            {
                if (SettingsEditorPanelViewModel != null)
                {
                    return string.Format("{0} settings", SettingsEditorPanelViewModel.FilteredSettingsCount);
                }

                return null;
            }
        }

        public string AssociationStatusMessage
        {
            get { return _associationStatusMessage; }
            set {
                _associationStatusMessage = value;
                SignalPropertyChanged("AssociationStatusMessage");
            }
        }

        public SettingsInputViewModel SettingsInputViewModel
        {
            get { return _settingsInputViewModel; }
            set
            {
                _settingsInputViewModel = value;
                SignalPropertyChanged("SettingsInputViewModel");
            }
        }

        public SettingsConversionMessagesViewModel SettingsConversionMessagesViewModel
        {
            get { return _settingsConversionMessagesViewModel; }
        }

        public bool ShowConversionMessages
        {
            get { return _showConversionMessages; }
            set
            {
                _showConversionMessages = value;
                SignalPropertyChanged("ShowConversionMessages");
            }
        }

        public StatusType StatusDisplayType
        {
            get { return _statusDisplayType; }
            set
            {
                _statusDisplayType = value;
                SignalPropertyChanged("StatusDisplayType");
            }
        }

        public ParameterDocumentUserRegistry ParameterDocumentUserRegistry { get; private set; }

        /// <summary>
        /// True only when an editor panel and a conversion result both exist and the target is
        /// incomplete. Because ClearCurrentAssociation removes the panel but keeps
        /// _conversionResult, the panel check keeps a stale result from counting.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                if (SettingsEditorPanelViewModel == null)
                {
                    return false;
                }

                if (_conversionResult == null)
                {
                    return false;
                }

                if (!_conversionResult.TargetIsComplete)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Errors are offered only while the message list is hidden.
        /// </summary>
        public bool CanShowErrors()
        {
            return (!ShowConversionMessages && HasErrors);
        }

        /// <summary>
        /// Needs a conversion result. The message list is refilled from it, and it is made visible
        /// only if the target is incomplete.
        /// </summary>
        public void ShowErrors()
        {
            _settingsConversionMessagesViewModel.ClearMessages();
            _conversionResult.WriteWarningsAndErrors(_settingsConversionMessagesViewModel);

            if (!_conversionResult.TargetIsComplete)
            {
                ShowConversionMessages = true;
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it and the file is applied after they
        /// return. OriginalSettingsFile is assigned even when opening gives null, which still drops
        /// the resolution view model; only a non-null file clears the rest of the association.
        /// </summary>
        public async void OpenOriginalSettingsFile(string filePath)
        {
            ISettingsManagerService settingsManager = (ISettingsManagerService)_serviceProvider.GetService(typeof(ISettingsManagerService));
            SettingsFile settingsFile = await settingsManager.OpenSettingsFileAsync(_userInteraction, filePath);

            OriginalSettingsFile = settingsFile;

            if (settingsFile == null)
                return;

            ClearCurrentAssociation();
        }

        /// <summary>
        /// Drops the resolution view model and disposes the input view model, which runs its
        /// edit-finished callback, then the editor panel. SettingsCountText is re-raised because it
        /// now returns null.
        /// </summary>
        private void ClearCurrentAssociation()
        {
            AssociationStatusMessage = null;
            SettingsResolutionViewModel = null;
            DisposeEditSettingsViewModel();
            DisposeSettingsPanelViewModel();

            SignalPropertyChanged("SettingsCountText");
        }

        /// <summary>
        /// If the original file already names the target's specification, an information message is
        /// shown and no conversion runs. Otherwise any earlier procedure is disposed and a new one
        /// converts the file, reporting back through AutoConversionFinished or ConversionFailed.
        /// </summary>
        public async Task Associate()
        {
            ClearCurrentAssociation();

            if (_targetSidDocument.Specification.Equals(_originalSettings.SidSpecification))
            {
                AssociationStatusMessage = Path.GetFileNameWithoutExtension(_originalSettings.FilePath) + " is already targeted for " + _targetSidDocument.ApplicationDescription + ".";
                StatusDisplayType = StatusType.Information;
                _userInteraction.RequestUIUpdate();
                return;
            }

            _userInteraction.Telemetry.ReassociateSettings();

            if (_convertSettingsProcedure != null)
            {
                _convertSettingsProcedure.Dispose();
            }

            _settingsConversionMessagesViewModel.ClearMessages();
            // Passing this as the service provider lets the procedure obtain
            // IWriteConstraintChangeService through GetService below.
            _convertSettingsProcedure = new ConvertSettingsProcedure(_originalSettings,
                ToolKitApplication.SettingsConversionDirectory, this, _targetSidDocument,
                new Action<ConversionResult>(AutoConversionFinished),
                new Action<string>(ConversionFailed), _settingsConversionMessagesViewModel, null);
            await _convertSettingsProcedure.Convert();
        }

        /// <summary>
        /// Saving needs a finished conversion whose target is complete.
        /// </summary>
        public bool CanSaveSettings()
        {
            if (_conversionResult == null)
            {
                return false;
            }

            return _conversionResult.TargetIsComplete;
        }

        public void SaveSettings()
        {
            // The user is asked only when all three conditions hold; declining cancels the save.
            if (!this._convertSettingsProcedure.UsedConversionLibrary &&
                this._conversionResult.SettingsFile.PartialSettingsCreationAllowed == PartialSettingsAllowed.Default &&
                this._conversionResult.HasMissingTargetSettings
                && !this._userInteraction.AskUserToEditPartialUndefinedSettingsFile())
            {
                return;
            }

            this._fileSelectionViewModel.FileFilter = WpfUserInteraction.SaveSettingsFileFilter;
            // Clearing the name first means the emptiness check below only sees a name chosen in
            // this dialog.
            this._fileSelectionViewModel.FileName = null;
            this._fileSelectionViewModel.InitialDirectory = WpfApplicationProperties.Singleton.SettingsFileDirectory;
            this._fileSelectionViewModel.UseAsDefaultDirectory = false;
            this._fileSelectionViewModel.ClickBrowseButton();

            if (string.IsNullOrEmpty(this._fileSelectionViewModel.FileName))
            {
                return;
            }

            // CompleteConversion is called only once a file name has been chosen, so a cancelled
            // save leaves the conversion as it was.
            this._conversionResult.CompleteConversion();
            this.SaveConvertedSettingsFile();
        }

        /// <summary>
        /// The file path is set before Save, and Save reports later through the finished and failed
        /// callbacks. The MRU menu is updated as soon as Save returns, and any exception thrown on
        /// this path is logged and shown as an error status.
        /// </summary>
        private void SaveConvertedSettingsFile()
        {
            try
            {
                this._conversionResult.SettingsFile.FilePath = this._fileSelectionViewModel.FileName;
                this._conversionResult.SettingsFile.Save(new System.Action(this.SaveSettingsFinished), new Action<string>(this.SaveSettingsFailed));
                this.FileManagementService.UpdateSettingsMruMenu(this._fileSelectionViewModel.FileName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error creating settings file from sid: " + ex.Message);
                this.NotifyError("Settings File could not be created. See the Diagnostic Log for more information.", true);
            }
        }

        /// <summary>
        /// Shows an input view model for the given settings and registers them with the registry.
        /// When input completes, DisposeEditSettingsViewModel unregisters the settings and calls
        /// editSettingsFinished.
        /// </summary>
        public void EditSettings(SettingsFile settings, IList<IParameterDescriptor> descriptors, System.Action editSettingsFinished)
        {
            _editSettingsFinished = editSettingsFinished;

            SettingsInputViewModel = new SettingsInputViewModel(settings, descriptors, _pagesViewModel,
                ParameterDocumentUserRegistry, this, _userInteraction);
            SettingsInputViewModel.InputComplete += new System.Action(DisposeEditSettingsViewModel);

            ParameterDocumentUserRegistry.ParametersAvailable(settings);
        }

        /// <summary>
        /// In Compress mode the conversion is completed at once and the panel is later made
        /// read-only. Otherwise, unmatched reference settings or any value difference (one value
        /// difference is enough) lead to a resolution view model, and with neither a success
        /// message is shown.
        /// </summary>
        private void AutoConversionFinished(ConversionResult result)
        {
            _conversionResult = result;

            if (_conversionResult.SettingsFile.PartialSettingsCreationAllowed == PartialSettingsAllowed.Compress)
            {
                _conversionResult.CompleteConversion();
            }

            this.SettingsFileCreated(result.SettingsFile);
            if (result.SettingsFileDifference.HasUnmatchedReferenceSettings || result.SettingsFileDifference.ValueDifferences.Count > 0)
            {
                ResolveSettingsDifferences(result);
            }
            else
            {
                AssociationStatusMessage = "Settings reassociated successfully.";
                StatusDisplayType = StatusType.Information;

                _userInteraction.RequestUIUpdate();
            }
            // HasErrors depends on the new result and panel, so bindings are told to re-read it.
            SignalPropertyChanged("HasErrors");
        }

        private void FinishedViewingMessages()
        {
            ShowConversionMessages = false;
        }

        private void ResolveSettingsDifferences(ConversionResult result)
        {
            SettingsResolutionViewModel = new SettingsResolutionViewModel(result, _targetSidDocument, _serviceProvider, _userInteraction);
        }

        /// <summary>
        /// Resolved from the injected provider on each access; the as cast yields null if the
        /// provider returns no FileManagementService.
        /// </summary>
        private FileManagementService FileManagementService
        {
            get
            {
                return _serviceProvider.GetService(typeof(FileManagementService)) 
                    as FileManagementService;
            }
        }

        /// <summary>
        /// The check is posted to the context held by SynchronizationContextProvider, so
        /// ShowConversionMessages and its notification change there whatever thread ends the save.
        /// </summary>
        private void SaveSettingsFinished()
        {
            SynchronizationContextProvider.Singleton.Context.Post(
                delegate(object state)
                {
                    if (_settingsConversionMessagesViewModel.MessageCount > 0)
                    {
                        ShowConversionMessages = true;
                    }
                }, null);
        }

        /// <summary>
        /// Conversion failures are written to the trace and shown as an error status.
        /// </summary>
        private void ConversionFailed(string failure)
        {
            Trace.WriteLine("Error converting settings file: " + failure);
            NotifyError("Settings file could not be converted: " + failure, false);
        }

        private void SaveSettingsFailed(string failure)
        {
            Trace.WriteLine("Error saving settings file: " + failure);
            NotifyError("Settings file could not be saved: " + failure, true);
        }

        /// <summary>
        /// The file is recorded before the strict check, so it is kept even when no editor panel is
        /// built. A strictly compatible file gets no panel, which leaves HasErrors false and
        /// SettingsCountText null.
        /// </summary>
        private void SettingsFileCreated(SettingsFile settingsFile)
        {
            _associatedSettingsFile = settingsFile;

            if (settingsFile.StrictSpecificationCompatibility)
            {
                return;
            }

            GenericSettingsEditorTreeViewModel treeViewModel = new GenericSettingsEditorTreeViewModel(
                new SettingsDataGridDescriptor { Size = new SerializableSize(double.NaN, double.NaN), },
                WpfApplicationProperties.Singleton.DefaultSettingsColumnsConfiguration.DeepCopy(),
                ParameterDocumentUserRegistry, _pagesViewModel, _pollingGroupProvider, this, _userInteraction);

            _settingsEditorPanelViewModel = new GenericSettingsEditorPanelViewModel(treeViewModel, 
                ParameterDocumentUserRegistry, _userInteraction, settingsFile, _writeConstraintChangeService,
                _serviceProvider, _showNotes);
            // Compress conversions were already completed in AutoConversionFinished, so their
            // panel is not editable.
            _settingsEditorPanelViewModel.IsEditMode = settingsFile.PartialSettingsCreationAllowed != PartialSettingsAllowed.Compress;
            _settingsEditorPanelViewModel.AllowDelete = true;
            _settingsEditorPanelViewModel.PropertyChanged += new PropertyChangedEventHandler(GenericSettingsEditorPanelViewModelPropertyChanged);

            SignalPropertyChanged("SettingsEditorPanelViewModel");

            // Registration happens after the panel exists; DisposeSettingsPanelViewModel undoes it
            // using _associatedSettingsFile.
            ParameterDocumentUserRegistry.ParametersAvailable(settingsFile);
        }

        /// <summary>
        /// Shows the error as the association status and asks for a UI update.
        /// </summary>
        private void NotifyError(string error, bool allowSave)
        {
            AssociationStatusMessage = error;
            StatusDisplayType = StatusType.Error;

            _userInteraction.RequestUIUpdate();
        }

        /// <summary>
        /// The count text is derived from FilteredSettingsCount, so a change there is re-raised as
        /// SettingsCountText.
        /// </summary>
        private void GenericSettingsEditorPanelViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("FilteredSettingsCount"))
            {
                SignalPropertyChanged("SettingsCountText");
            }
        }

        /// <summary>
        /// Does nothing when there is no panel. Otherwise it unregisters the file and unsubscribes
        /// from the panel, then disposes the panel and its grid descriptor with every row, and
        /// clears both fields.
        /// </summary>
        private void DisposeSettingsPanelViewModel()
        {
            if (_settingsEditorPanelViewModel == null)
            {
                return;
            }

            ParameterDocumentUserRegistry.ParametersUnavailable(_associatedSettingsFile);
            _settingsEditorPanelViewModel.PropertyChanged -= new PropertyChangedEventHandler(GenericSettingsEditorPanelViewModelPropertyChanged);

            // The descriptor is read before the panel is disposed, so its rows can still be
            // disposed afterwards.
            SettingsDataGridDescriptor settingsDescriptor = _settingsEditorPanelViewModel?.GenericSettingsEditorTreeViewModel?.DataGridDescriptor; 
            _settingsEditorPanelViewModel.Dispose();
            if (settingsDescriptor != null)
            {
                // Iterates a copy of Rows, so the loop does not enumerate the live collection
                // while its rows are disposed.
                foreach (DataGridRowDescriptor rowDescriptor in settingsDescriptor.Rows.ToList())
                {
                    rowDescriptor.Dispose();
                }
                settingsDescriptor.Dispose();
            }
            
            _settingsEditorPanelViewModel = null;
            _associatedSettingsFile = null;

            SignalPropertyChanged("SettingsEditorPanelViewModel");
            SignalPropertyChanged("HasErrors");
        }

        /// <summary>
        /// Runs on InputComplete or from ClearCurrentAssociation and does nothing without an input
        /// view model. The callback is invoked and then cleared, so it runs once for each
        /// EditSettings call.
        /// </summary>
        private void DisposeEditSettingsViewModel()
        {
            if (SettingsInputViewModel == null)
            {
                return;
            }

            ParameterDocumentUserRegistry.ParametersUnavailable(SettingsInputViewModel.SettingsFile);
            SettingsInputViewModel.InputComplete -= new System.Action(DisposeEditSettingsViewModel);
            SettingsInputViewModel.Dispose();
            SettingsInputViewModel = null;

            _editSettingsFinished();
            _editSettingsFinished = null;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// A write-constraint service passed to the first constructor takes precedence; every other
        /// request, or that type when none was given, goes to the injected provider.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IWriteConstraintChangeService) && _writeConstraintChangeService != null)
                return _writeConstraintChangeService;

            return _serviceProvider.GetService(serviceType);
        }

        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;
        private readonly SettingsConversionMessagesViewModel _settingsConversionMessagesViewModel;

        private readonly PagesViewModel _pagesViewModel;

        private readonly ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;

        private readonly IWriteConstraintChangeService _writeConstraintChangeService;
        /// <summary>
        /// True from the first constructor, false from the second; it is passed to the editor
        /// panel.
        /// </summary>
        private readonly bool _showNotes;

        private SettingsResolutionViewModel _settingsResolutionViewModel;
        /// <summary>
        /// Set only by AutoConversionFinished and not reset when the association is cleared.
        /// </summary>
        private ConversionResult _conversionResult;

        private SettingsFile _originalSettings;
        private ISidDocument _targetSidDocument;
        private ConvertSettingsProcedure _convertSettingsProcedure;

        private GenericSettingsEditorPanelViewModel _settingsEditorPanelViewModel;
        /// <summary>
        /// The settings file registered for the editor panel, kept so the same file can be
        /// unregistered on disposal.
        /// </summary>
        private SettingsFile _associatedSettingsFile;
        private string _associationStatusMessage;
        private SettingsInputViewModel _settingsInputViewModel;
        private System.Action _editSettingsFinished;
        private bool _showConversionMessages;
        private StatusType _statusDisplayType;

        private FileSelectionViewModel _fileSelectionViewModel;
    }
}
