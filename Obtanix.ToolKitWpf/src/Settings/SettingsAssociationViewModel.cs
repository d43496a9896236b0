/*
 * Drives the settings association window around a SettingsAssociationPanelViewModel, which it
 * creates, owns and disposes. Around that panel it adds commands for browsing for a settings file,
 * picking a SID specification, associating, saving, showing errors and closing. On construction it
 * opens the first most-recently-used settings file that still exists on disk. Association runs
 * asynchronously, and while it runs AssociateInProgress blocks both further association and
 * saving. Some panel property changes are re-raised under this object's own property names so that
 * bindings here refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Diagnostics;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKitWpf;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.ToolKitWpf.Wizard;

namespace Obtanix.ToolKitWpf.Settings
{
    public class SettingsAssociationViewModel : IDisposable, INotifyPropertyChanged, IServiceProvider
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The panel is built with its first constructor and the given write-constraint service,
        /// and its property changes are forwarded from here on.
        /// </summary>
        public SettingsAssociationViewModel(Action CloseAction, IWriteConstraintChangeService writeConstraintChangeService,
            IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            this._settingsAssociationPanelViewModel = new SettingsAssociationPanelViewModel(writeConstraintChangeService,
                serviceProvider, userInteraction);
            this._settingsAssociationPanelViewModel.PropertyChanged += new PropertyChangedEventHandler(
                this._settingsAssociationPanelViewModel_PropertyChanged);

            this._closeAction = CloseAction;
            this._serviceProvider = serviceProvider;
            this._userInteraction = userInteraction;

            this._fileSelectionViewModel = new FileSelectionViewModel(FileSelectionViewModel.FileDialogType.OpenFile, this._userInteraction);

            // Opens only the first listed path that exists. Because OpenOriginalSettingsFile is
            // async void, the constructor does not wait for the file to finish opening.
            foreach (string mruFile in MruSettingsFilePaths)
            {
                if(File.Exists(mruFile))
                {
                    this._settingsAssociationPanelViewModel.OpenOriginalSettingsFile(mruFile);
                    break;
                }
            }
        }

        /// <summary>
        /// Unsubscribes before disposing the panel, which also disposes the opened settings file
        /// and the selected target document.
        /// </summary>
        public void Dispose()
        {
            this._settingsAssociationPanelViewModel.PropertyChanged -= new PropertyChangedEventHandler(this._settingsAssociationPanelViewModel_PropertyChanged);
            this._settingsAssociationPanelViewModel.Dispose();

            if (this._sidSelectionViewModel != null)
            {
                this._sidSelectionViewModel.Dispose();
            }

            _fileSelectionViewModel?.Dispose();
        }

        /// <summary>
        /// The getter returns the MRU entry whose text equals the opened file's path, or null if no
        /// file is open or no entry matches. The setter opens the given path and ignores null.
        /// Bindings re-read it whenever the panel raises OriginalSettingsFile.
        /// </summary>
        public string SelectedMruSettingsFilePath
        {
            get
            {
                if (this._settingsAssociationPanelViewModel.OriginalSettingsFile == null)
                {
                    return null;
                }

                return this.MruSettingsFilePaths.FirstOrDefault(delegate(string path)
                    {
                        return path.Equals(_settingsAssociationPanelViewModel.OriginalSettingsFile.FilePath);
                    });
            }

            set
            {
                if (value != null)
                {
                    this._settingsAssociationPanelViewModel.OpenOriginalSettingsFile(value);
                }
            }
        }

        public SettingsAssociationPanelViewModel SettingsAssociationPanelViewModel { get { return _settingsAssociationPanelViewModel; } }

        /// <summary>
        /// The list comes from the application-wide properties singleton.
        /// </summary>
        public ObservableCollection<string> MruSettingsFilePaths
		{
			get { return WpfApplicationProperties.Singleton.SettingsMRUList; }
		}

        public string SelectedSidSpecName { get { return SelectedSidDocument != null ? SelectedSidDocument.Specification : null; } }

        /// <summary>
        /// The selection is stored in the panel, and setting it clears the panel's current
        /// association.
        /// </summary>
        public ISidDocument SelectedSidDocument
        {
            get
            {
                return this._settingsAssociationPanelViewModel.TargetSidDocument;
            }
            private set
            {
                this._settingsAssociationPanelViewModel.TargetSidDocument = value;
                SignalPropertyChanged("SelectedSidDocument");
                SignalPropertyChanged("SelectedSidSpecName");
            }
        }

        public string SettingsCountText { get { return _settingsAssociationPanelViewModel.SettingsCountText; } }

        public bool HasErrors { get { return _settingsAssociationPanelViewModel.HasErrors; } }

        public bool CanShowErrors()
        {
            return (HasErrors);
        }

        public void ShowErrors()
        {
            _settingsAssociationPanelViewModel.ShowErrors();
        }

        public bool CanBrowseForSettings()
        {
            return (true);
        }

        /// <summary>
        /// An empty file name after the dialog means nothing was chosen, and nothing is opened.
        /// </summary>
        public void BrowseForSettings()
        {
            _fileSelectionViewModel.FileFilter = WpfUserInteraction.SettingsFileFilter;
            _fileSelectionViewModel.InitialDirectory = WpfApplicationProperties.Singleton.SettingsFileDirectory;
            _fileSelectionViewModel.ClickBrowseButton();

            if (string.IsNullOrEmpty(_fileSelectionViewModel.FileName))
            {
                return;
            }

            _settingsAssociationPanelViewModel.OpenOriginalSettingsFile(_fileSelectionViewModel.FileName);
        }

        public bool CanSelectSid()
        {
            return (true);
        }

        /// <summary>
        /// The selector is created on first use, reused on later calls and disposed in Dispose; the
        /// target changes only when the dialog returns true.
        /// </summary>
        public void SelectSid()
        {
            if (_sidSelectionViewModel == null)
            {
                _sidSelectionViewModel = new SidSpecSelectorViewModel(_serviceProvider);
            }

            if (this._userInteraction.ShowDialog(_sidSelectionViewModel))
            {
                SelectedSidDocument = _sidSelectionViewModel.SidDocument;
            }
        }

        /// <summary>
        /// Association needs an opened settings file, a selected SID document and no association
        /// already running.
        /// </summary>
        public bool CanAssociate()
        {
            return (this._settingsAssociationPanelViewModel.OriginalSettingsFile != null &&
                    SelectedSidDocument != null && !AssociateInProgress);
        }

        /// <summary>
        /// Fire-and-forget: this returns before the conversion finishes.
        /// </summary>
        public void Associate()
        {
            this.AssociateAsync();
        }

        public bool AssociateInProgress 
        {
            get { return _associateInProgress; }
            set 
            {
                _associateInProgress = value;
                SignalPropertyChanged("AssociateInProgress");
            } 
        }

        /// <summary>
        /// The finally block resets the flag even if Associate throws, so the Can methods unblock
        /// again.
        /// </summary>
        private async void AssociateAsync()
        {
            try
            {
                AssociateInProgress = true;
                await this._settingsAssociationPanelViewModel.Associate();
            }
            finally
            {
                AssociateInProgress = false;
            }
        }

        /// <summary>
        /// Saving is blocked while an association is running, even if an earlier conversion could
        /// be saved.
        /// </summary>
        public bool CanSaveSettings()
        {
            return (this._settingsAssociationPanelViewModel.CanSaveSettings() && !AssociateInProgress);
        }

        public void SaveSettings()
        {
             this._settingsAssociationPanelViewModel.SaveSettings();
        }

        public void CloseSettingsAssociation()
        {
            if (this._closeAction != null)
            {
                this._closeAction();
            }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Requests for IWriteConstraintChangeService are answered with the panel view model; all
        /// other requests go to the injected provider.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IWriteConstraintChangeService))
            {
                return _settingsAssociationPanelViewModel;
            }

            return _serviceProvider.GetService(serviceType);
        }

        /// <summary>
        /// SettingsCountText and HasErrors are re-raised under the same names, and
        /// OriginalSettingsFile becomes SelectedMruSettingsFilePath because that getter depends on
        /// the opened file.
        /// </summary>
        private void _settingsAssociationPanelViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SettingsCountText"))
            {
                SignalPropertyChanged("SettingsCountText");
            }
            else if (e.PropertyName.Equals("OriginalSettingsFile"))
            {
                SignalPropertyChanged("SelectedMruSettingsFilePath");
            }
            else if (e.PropertyName.Equals("HasErrors"))
            {
                SignalPropertyChanged("HasErrors");
            }
        }

        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;
        private readonly Action _closeAction;

        private FileSelectionViewModel _fileSelectionViewModel;
        private SidSpecSelectorViewModel _sidSelectionViewModel;

        private readonly SettingsAssociationPanelViewModel _settingsAssociationPanelViewModel;
        private bool _associateInProgress;
    }
}
