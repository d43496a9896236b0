/*
 * Backs a window that compares two settings files. Two file pickers supply the paths. Compare
 * opens both files through the settings manager service, builds their difference and exposes it as
 * value-difference rows and a name-differences panel. One file watcher per opened file posts an
 * information status when that file changes on disk, and changing either picked path clears the
 * displayed result. Errors from comparing, saving or exporting land in ComparisonStatusMessage
 * with an error status rather than being thrown. The opened files stay held until the next Compare
 * or Dispose, because saving partial files and viewing composite differences read from them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKitWpf.Settings.Resolution;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.ToolKitWpf.Wizard;

namespace Obtanix.ToolKitWpf.Settings
{
    public class SettingsComparisonViewModel : ISettingsResolutionService, INotifyPropertyChanged, IDisposable
    {
        private readonly Window _owner;
        private readonly SettingsManagerService _settingsManagerService;
        private readonly IUserInteraction _userInteraction;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Files opened by the last Compare. They are null before the first Compare, after Dispose,
        /// or when opening failed. They are kept open so saves and composite detail views can read
        /// them.
        /// </summary>
        private SettingsFile _file1;
        private SettingsFile _file2;
        /// <summary>
        /// Result of the last successful Compare. It is reset to null at the start of each Compare,
        /// so CanExport is false until a new difference is built.
        /// </summary>
        private SettingsFileDifference _settingsFileDifference;        
        private IList<ValueDifferenceViewModel> _valueDifferences;
        private NameDifferencesPanelViewModel _nameDifferencesPanelViewModel;

        private const string SettingsNotFoundMessage = "Settings not found in: {0}";
        private const string DefaultExportFileName = "{0}_{1} Settings Differences";
        private bool _isNotFirstCompareInWindow;

        private StatusDisplay.StatusType _statusDisplayType;
        private string _comparisonStatusMessage;
        /// <summary>
        /// Each watcher follows one opened file: Compare points it at that file's directory and
        /// name, and DisposeOpenFiles switches it off.
        /// </summary>
        private FileSystemWatcher _file1Watcher;
        private FileSystemWatcher _file2Watcher;
        /// <summary>
        /// Shared by all instances and only incremented, so the third instance created in the
        /// process is titled "Settings Differences - 3".
        /// </summary>
        private static int WindowNumber;

        public event PropertyChangedEventHandler PropertyChanged;

        public SettingsComparisonViewModel(SettingsManagerService settingsManagerService, Window owner, 
            IUserInteraction userInteraction, IServiceProvider serviceProvider)
        {
            _settingsManagerService = settingsManagerService;
            _owner = owner;
            _userInteraction = userInteraction;
            _serviceProvider = serviceProvider;

            // Each selector picks a basic or composite template per row. DataTemplatesDictionary
            // builds a fresh dictionary on each access, so each of the four lookups loads the
            // resource file again.
            Value1DataTemplateSelector = new ValueDataTemplateSelector(
                (DataTemplate)(DataTemplatesDictionary["ComparisonBasicValue1DataTemplate"]),
                (DataTemplate)(DataTemplatesDictionary["ComparisonCompositeValue1DataTemplate"]));

            Value2DataTemplateSelector = new ValueDataTemplateSelector(
                (DataTemplate)(DataTemplatesDictionary["ComparisonBasicValue2DataTemplate"]),
                (DataTemplate)(DataTemplatesDictionary["ComparisonCompositeValue2DataTemplate"]));

            // Both pickers share the settings MRU list, file filter and start directory, and
            // differ only in dialog title.
            File1SelectionViewModel = new FileSelectionViewModel(FileSelectionViewModel.FileDialogType.OpenFile, userInteraction, WpfApplicationProperties.Singleton.SettingsMRUList)
            {
                FileFilter = WpfUserInteraction.SettingsFileFilter,
                InitialDirectory = WpfApplicationProperties.Singleton.SettingsFileDirectory,
                OpenTitle = "Select File1 for comparison."
            };

            File2SelectionViewModel = new FileSelectionViewModel(FileSelectionViewModel.FileDialogType.OpenFile, userInteraction, WpfApplicationProperties.Singleton.SettingsMRUList)
            {
                FileFilter = WpfUserInteraction.SettingsFileFilter,
                InitialDirectory = WpfApplicationProperties.Singleton.SettingsFileDirectory,
                OpenTitle = "Select File2 for comparison."
            };

            // One handler serves both pickers, so a path change in either one discards the shown
            // comparison.
            File1SelectionViewModel.FileNameChanged += FileSelectionViewModel_FileNameChanged;
            File2SelectionViewModel.FileNameChanged += FileSelectionViewModel_FileNameChanged;


            // Watchers are created idle. Compare sets their path and filter and enables them only
            // after the matching file has opened.
            _file1Watcher = new FileSystemWatcher();
            _file1Watcher.Changed += File1Changed;
            _file2Watcher = new FileSystemWatcher();
            _file2Watcher.Changed += File2Changed;
            WindowNumber++;
            WindowTitle = string.Format("Settings Differences - {0}", WindowNumber);
        }

        /// <summary>
        /// Unsubscribes before disposing the pickers, so no FileNameChanged raised during their
        /// disposal reaches this instance. It then closes both files, which also stops the
        /// watchers, and unhooks the name-differences panel.
        /// </summary>
        public void Dispose()
        {
            File1SelectionViewModel.FileNameChanged -= FileSelectionViewModel_FileNameChanged;
            File2SelectionViewModel.FileNameChanged -= FileSelectionViewModel_FileNameChanged;

            File1SelectionViewModel.Dispose();
            File2SelectionViewModel.Dispose();

            DisposeOpenFiles();
            ClearCurrentComparison();
        }

        public string WindowTitle { get; }
        /// <summary>
        /// File1Name reads the difference's other file name and File2Name its reference file name.
        /// Both are null until a Compare completes.
        /// </summary>
        public string File1Name
        {
            get { return _settingsFileDifference?.OtherFileName; }
        }

        public string File2Name
        {
            get { return _settingsFileDifference?.ReferenceFileName; }
        }

        public IValueDifference SelectedValueDifference { get; set; }

        public IList<ValueDifferenceViewModel> ValueDifferences
        {
            get
            {
                return _valueDifferences;
            }

            private set
            {
                _valueDifferences = value;
                SignalPropertyChanged("ValueDifferences");
            }
        }

        public NameDifferencesPanelViewModel NameDifferencesPanelViewModel
        {
            get
            {
                return _nameDifferencesPanelViewModel;
            }

            private set
            {
                _nameDifferencesPanelViewModel = value;
                SignalPropertyChanged("NameDifferencesPanelViewModel");
            }
        }

        public DataTemplateSelector Value1DataTemplateSelector { get; }
        public DataTemplateSelector Value2DataTemplateSelector { get; }

        public FileSelectionViewModel File1SelectionViewModel { get; }
        public FileSelectionViewModel File2SelectionViewModel { get; }

        public string ComparisonStatusMessage
        {
            get => _comparisonStatusMessage;
            set
            {
                _comparisonStatusMessage = value;
                SignalPropertyChanged("ComparisonStatusMessage");
            }
        }

        public StatusDisplay.StatusType StatusDisplayType
        {
            get => _statusDisplayType;
            set
            {
                _statusDisplayType = value;
                SignalPropertyChanged("StatusDisplayType");
            }
        }

        /// <summary>
        /// Only checks that both paths are non-blank. Whether the files exist or can be opened is
        /// found out by Compare.
        /// </summary>
        public bool CanCompare()
        {
            return !string.IsNullOrWhiteSpace(File1SelectionViewModel.FileName) &&
                   !string.IsNullOrWhiteSpace(File2SelectionViewModel.FileName);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions. The whole
        /// body is wrapped so that failures surface through DisplayError instead.
        /// </summary>
        public async void Compare()
        {
            try
            {
                // Telemetry receives false on the first Compare of this window and true
                // afterwards, because the flag is set only after the call.
                _userInteraction.Telemetry.CompareSettings(_isNotFirstCompareInWindow);
                this._isNotFirstCompareInWindow = true;
                // Every path out of the try, including the early returns when a file fails to
                // open, reaches StopWaiting in the finally block.
                _userInteraction.Wait();

                // Clearing first unhooks DisplayError from the previous panel while it is still
                // referenced. The previous files are then closed and their watchers stopped.
                ClearCurrentComparison();
                DisposeOpenFiles();
                _settingsFileDifference = null;

                _file1 = await _settingsManagerService.OpenSettingsFileAsync(_userInteraction, File1SelectionViewModel.FileName);
                // A null result means the file could not be opened, and the comparison stops with
                // nothing shown.
                if (_file1 == null)
                {
                    return;
                }

                // Path gets the directory and Filter gets the bare file name, so only changes to
                // that one file raise File1Changed.
                _file1Watcher.Path = Path.GetDirectoryName(_file1.FilePath);
                _file1Watcher.Filter = Path.GetFileName(_file1.FilePath);
                _file1Watcher.EnableRaisingEvents = true;

                // If File2 fails to open, File1 stays open and watched, but no differences are
                // built.
                _file2 = await _settingsManagerService.OpenSettingsFileAsync(_userInteraction, File2SelectionViewModel.FileName);
              
                if (_file2 == null)
                {
                    return;
                }

                _file2Watcher.Path = Path.GetDirectoryName(_file2.FilePath);
                _file2Watcher.Filter = Path.GetFileName(_file2.FilePath);
                _file2Watcher.EnableRaisingEvents = true;

                _settingsFileDifference = _settingsManagerService.BuildSettingsDifferences(_file1, _file2);

                // File1Name and File2Name are derived from the new difference, so their change is
                // signalled only after it exists.
                SignalPropertyChanged("File1Name");
                SignalPropertyChanged("File2Name");

                // Save errors from the new panel are routed to this window's status line.
                // ClearCurrentComparison removes the handler again.
                NameDifferencesPanelViewModel = new NameDifferencesPanelViewModel(_settingsFileDifference, _file1, _file2, _serviceProvider, _userInteraction);
                NameDifferencesPanelViewModel.ErrorWhileSavingSettings += DisplayError;

                var differences = new List<ValueDifferenceViewModel>();
                // Composite differences get a view model that can open a detail window through
                // ViewDifferences; every other difference gets the basic row. Each row receives
                // this instance as its resolution service.
                foreach (var valueDifference in _settingsFileDifference.ValueDifferences)
                {
                    var compositeDifference = valueDifference as CompositeValueDifference;
                    if (compositeDifference != null)
                    {
                        differences.Add(new CompositeValueDifferenceViewModel(compositeDifference, this));
                    }
                    else
                    {
                        differences.Add(new ValueDifferenceViewModel(valueDifference, this));
                    }    
                }
                
                // Assigned once after the list is complete, so the view gets a single change
                // notification carrying the full set.
                ValueDifferences = differences;
            }
            catch (Exception exception)
            {
                string message = "Error occurred while comparing settings files: " + exception.Message;
                Trace.WriteLine(message);
                DisplayError(message);
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Disabling each watcher as its file is closed keeps a later disk change from reporting a
        /// file that is no longer being compared.
        /// </summary>
        private void DisposeOpenFiles()
        {
            if (_file1 != null)
            {
                _file1.Dispose();
                _file1 = null;
                _file1Watcher.EnableRaisingEvents = false;
            }

            if (_file2 != null)
            {
                _file2.Dispose();
                _file2 = null;
                _file2Watcher.EnableRaisingEvents = false;
            }
        }

        /// <summary>
        /// Resolves the settings manager through the service provider on each call and passes both
        /// open files together with their display names.
        /// </summary>
        public void ViewDifferences(CompositeValueDifference valueDifference)
        {
            var settingsManagerService = (ISettingsManagerService)_serviceProvider.GetService(typeof(ISettingsManagerService));
            settingsManagerService.ShowCompositeDifferences(valueDifference, _file1, this.File1Name, _file2, this.File2Name, _userInteraction);
        }

        public void BrowseForSettingsFile1()
        {
            File1SelectionViewModel.ClickBrowseButton();
        }

        public void BrowseForSettingsFile2()
        {
            File2SelectionViewModel.ClickBrowseButton();
        }

        /// <summary>
        /// Always throws NotSupportedException; this comparison service does not write values into
        /// target settings.
        /// </summary>
        public void SetValueInTargetSettings(IParameter parameter, ParameterName targetParameterName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Requires that File1 does not forbid partial settings and that at least one value
        /// difference exists. With _file1 null, the null-conditional yields null, which is unequal
        /// to NotAllowed, so only the difference count decides.
        /// </summary>
        public bool CanSaveFile1ValueDifferences()
        {
            return _file1?.PartialSettingsCreationAllowed != PartialSettingsAllowed.NotAllowed && ValueDifferences?.Count > 0;
        }

        private FileManagementService FileManagementService
        {
            get
            {
                return (FileManagementService)_serviceProvider.GetService(typeof(FileManagementService));
            }
        }

        /// <summary>
        /// Shows the wait state, asks for a target path and writes a new partial settings file. An
        /// empty or null path counts as cancel and ends the wait.
        /// </summary>
        public void SaveFile1ValueDifferences()
        {
            try
            {   
                _userInteraction.Wait();
                var fileName = _userInteraction.PromptForSaveSettingsFileName(null);
                if (string.IsNullOrEmpty(fileName))
                {
                    _userInteraction.StopWaiting();
                    return;
                }

                // The new file is based on _file1 and holds the Parameter1 side of every value
                // difference, so only the differing parameters are written.
                var file = new SettingsFile(_file1, _settingsFileDifference.ValueDifferences.Select(valueDifference => valueDifference.Parameter1).ToList())
                {
                    FilePath = fileName
                };
                // Save reports back through callbacks. Success stops the wait indicator and adds
                // the path to the recent-files menu, while failure shows the error in the status
                // line.
                file.Save(() =>
                {
                    _userInteraction.StopWaiting();
                    FileManagementService.UpdateSettingsMruMenu(fileName);
                }, error => DisplayError(error));
            }
            catch (Exception exception)
            {
                // Reached for exceptions thrown while building the file or starting the save; the
                // wait is ended here.
                string message = "Error occurred while saving partial settings file from differences: " + exception.Message;
                Trace.WriteLine(message);
                DisplayError(message);
                _userInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Same rule as CanSaveFile1ValueDifferences, written with an explicit null check. A
        /// missing _file2 does not block saving; only NotAllowed or an empty or null difference
        /// list does.
        /// </summary>
        public bool CanSaveFile2ValueDifferences()
        {
            return (_file2 == null || _file2.PartialSettingsCreationAllowed != PartialSettingsAllowed.NotAllowed)
                && ValueDifferences?.Count > 0;
        }

        /// <summary>
        /// Mirror of SaveFile1ValueDifferences that bases the new file on _file2 and takes the
        /// Parameter2 side of each difference.
        /// </summary>
        public void SaveFile2ValueDifferences()
        {
            try
            {                
                _userInteraction.Wait();
                var fileName = _userInteraction.PromptForSaveSettingsFileName(null);
                if (string.IsNullOrEmpty(fileName))
                {
                    _userInteraction.StopWaiting();
                    return;
                }

                var file = new SettingsFile(_file2, _settingsFileDifference.ValueDifferences.Select(valueDifference => valueDifference.Parameter2).ToList())
                {
                    FilePath = fileName
                };
                file.Save(() => 
                {
                    _userInteraction.StopWaiting();
                    FileManagementService.UpdateSettingsMruMenu(fileName);
                }, error => DisplayError(error));
            }
            catch (Exception exception)
            {
                string message = "Error occurred while saving partial settings file from differences: " + exception.Message;
                Trace.WriteLine(message);
                DisplayError(message);
                _userInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Suggests a name built from both file names, for example "A_B Settings Differences" when
        /// File1Name is A and File2Name is B. It opens in File2's directory with an HTML filter and
        /// exports only if the prompt returns true.
        /// </summary>
        public void Export()
        {
            string fileName;
            if (_userInteraction.PromptToSaveFileName(out fileName, string.Format(DefaultExportFileName, File1Name, File2Name), 
                Path.GetDirectoryName(_file2.FilePath), "HTML documents (.htm)|*.htm", "Save As", ""))
            {
                ExportDifferences(fileName);
            }
        }

        public bool CanExport()
        {
            // && binds tighter than ||, so this is true when a difference exists and it has either
            // unmatched reference settings or at least one value difference.
            return _settingsFileDifference != null && _settingsFileDifference.HasUnmatchedReferenceSettings || _settingsFileDifference != null && _settingsFileDifference.ValueDifferences.Count > 0;
        }

        /// <summary>
        /// An existing read-only target is refused with a warning before any waiting starts. Other
        /// failures during the export are caught and shown in the status line.
        /// </summary>
        private void ExportDifferences(string fileName)
        {
            if (File.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                _userInteraction.WarnUser("ToolKit", "Cannot save the file '" + Path.GetFileName(fileName) + "'. The file exists and is marked Read-only. Save the file with a different file name or to another location.");
                return;
            }

            _userInteraction.Wait();
            try
            {
                // The configured decimal precision is passed in its string form.
                _settingsFileDifference.Export(fileName, WpfApplicationProperties.Singleton.DecimalPrecision.ToString());
            }
            catch (Exception exception)
            {
                string message = "Error occurred while exporting settings differences: " + exception.Message;
                Trace.WriteLine(message);
                DisplayError(message);
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Changing either path clears the shown result but leaves the previously opened files open
        /// until the next Compare or Dispose.
        /// </summary>
        private void FileSelectionViewModel_FileNameChanged()
        {
            ClearCurrentComparison();
        }

        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread. The field is read once into a
        /// local, so a concurrent close that sets it to null cannot strike between the check and
        /// the use.
        /// </summary>
        private void File1Changed(object sender, FileSystemEventArgs e)
        {
            var file1 = _file1;
            if (file1 == null)
            {
                return;
            }

            StatusDisplayType = StatusDisplay.StatusType.Information;
            ComparisonStatusMessage = "File " + Path.GetFileName(file1.FilePath) + " changed since the compare was executed.  Press the compare button again to reload the file";
        }

        private void File2Changed(object sender, FileSystemEventArgs e)
        {
            var file2 = _file2;
            if (file2 == null)
            {
                return;
            }

            StatusDisplayType = StatusDisplay.StatusType.Information;
            ComparisonStatusMessage = "File " + Path.GetFileName(file2.FilePath) + " changed since the compare was executed.  Press the compare button again to reload the file";
        }

        /// <summary>
        /// Unhooks the panel's error event and empties the status message and the value rows. The
        /// panel object itself stays assigned.
        /// </summary>
        private void ClearCurrentComparison()
        {
            if (NameDifferencesPanelViewModel != null)
            {
                NameDifferencesPanelViewModel.ErrorWhileSavingSettings -= DisplayError;
            }
            
            ComparisonStatusMessage = null;
            ValueDifferences = null;
        }

        /// <summary>
        /// Switches the status to Error and replaces any previous message instead of throwing.
        /// </summary>
        private void DisplayError(string error)
        {
            StatusDisplayType = StatusDisplay.StatusType.Error;
            ComparisonStatusMessage = error;
        }

        /// <summary>
        /// Builds a new dictionary and loads it from the relative pack URI on each access.
        /// </summary>
        private ResourceDictionary DataTemplatesDictionary
        {
            get
            {
                return new ResourceDictionary
                {
                    Source = new Uri("/ToolKitWin;component/Resources/ValueDifferenceDataTemplates.xaml", UriKind.Relative)
                };
            }
        }

        /// <summary>
        /// Callers pass property names as string literals, so renaming a property means updating
        /// its literal as well.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
