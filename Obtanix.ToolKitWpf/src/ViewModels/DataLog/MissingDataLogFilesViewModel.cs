/*
 * Backs a dialog that lists each data log source's file paths, flags the ones recorded as missing,
 * and lets the user retarget files, delete files or drop whole sources. The constructor copies
 * each source's paths into a dictionary of observable lists keyed by source name, and
 * SelectedSourceName chooses which list SourceFilePaths exposes. Every edit is applied both to the
 * DataLogOptions sources and to these lists, which must stay in step. The action methods take
 * command parameters as object and do nothing when the parameter has the wrong type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKit;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace Obtanix.ToolKitWpf.ViewModels.DataLog
{
    public class MissingDataLogFilesViewModel : INotifyPropertyChanged
    {
        private DataLogOptions _dataLogOptions;
        /// <summary>
        /// Each list mirrors one source's FilePaths with a missing flag. A source with no paths
        /// gets no entry until it is selected.
        /// </summary>
        private Dictionary<string, ObservableCollection<DataLogSourceFile>> _dataLogOptionsSources;
        private IUserInteraction _userInteraction;

        private ObservableCollection<string> _sourceNames;
        private string _selectedSourceName;

        private ObservableCollection<DataLogSourceFile> _sourceFilePaths;


        public event PropertyChangedEventHandler PropertyChanged;
               

        public MissingDataLogFilesViewModel(DataLogOptions dataLogOptions, IUserInteraction userInteraction)
        {
            _dataLogOptions = dataLogOptions;
            _userInteraction = userInteraction;

            // The first source with at least one missing path becomes the initial selection, so
            // the dialog opens on a source that needs attention.
            _selectedSourceName = dataLogOptions.Sources.FirstOrDefault(s => s.MissingFilePaths.Count > 0).SourceName;

            _sourceNames = new ObservableCollection<string> (from x in dataLogOptions.Sources select x.SourceName);

            _dataLogOptionsSources = new Dictionary<string, ObservableCollection<DataLogSourceFile>>();

            foreach(DataLogSource source in dataLogOptions.Sources)
            {
                foreach (string path in source.FilePaths)
                {
                    // Lists are created on a source's first path. Sources that share a name would
                    // share one list.
                    if (_dataLogOptionsSources.ContainsKey(source.SourceName))
                    {
                        _dataLogOptionsSources[source.SourceName].Add(new DataLogSourceFile(path, source.MissingFilePaths.Contains(path)));
                    }
                    else
                    {
                        _dataLogOptionsSources.Add(source.SourceName, new ObservableCollection<DataLogSourceFile>() { new DataLogSourceFile(path, source.MissingFilePaths.Contains(path))});
                    }                                      
                }                
            }
            
            SourceFilePaths = _dataLogOptionsSources[_selectedSourceName];
        }
                
        public ObservableCollection<string> SourceNames
        {
            get
            {
                return _sourceNames;
            }
            set
            {
                _sourceNames = value;
                NotifyPropertyChanged();
            }
        }

        public string SelectedSourceName
        {
            get
            {
                return _selectedSourceName;
            }

            set
            {
                _selectedSourceName = value;
                // A name without a list gets an empty one, so selecting a source with no paths
                // still gives SourceFilePaths a collection.
                if (!_dataLogOptionsSources.ContainsKey(_selectedSourceName))
                {
                    _dataLogOptionsSources.Add(_selectedSourceName, new ObservableCollection<DataLogSourceFile>());
                }
                SourceFilePaths = _dataLogOptionsSources[_selectedSourceName];
                NotifyPropertyChanged();
            }
        }

        public ObservableCollection<DataLogSourceFile> SourceFilePaths
        {
            get
            {
                return _sourceFilePaths;
            }

            set
            {
                _sourceFilePaths = value;
                NotifyPropertyChanged();
            }
        }

        public bool CanDeleteDataLogSource(object parameter)
        {
            // Deletion needs a string parameter and at least two sources, so the last source
            // cannot be deleted here.
            if (!(parameter is string) || _dataLogOptions.Sources.Count <= 1)
            {
                return false;
            }

            return true;
        }

        public void DeleteDataLogSource(object parameter)
        {
            if (!CanDeleteDataLogSource(parameter))
            {
                return;
            }

            // The source removed is the current selection; the parameter only has to be a string.
            string removedSourceName = SelectedSourceName;
            DataLogSource removedDataLogSource = _dataLogOptions.Sources.FirstOrDefault(s => s.SourceName.Equals(removedSourceName));

            if ( removedDataLogSource == null)
            {
                return;
            }

            // find the first source name not in removed source name
            string newSource = _sourceNames.FirstOrDefault(s => !s.Equals(removedSourceName));
            // The selection moves off the removed source before its list and name are removed, so
            // SourceFilePaths stops showing the list that is about to be dropped.
            SelectedSourceName = newSource;

            // remove the relevant file list for removed source name
            _dataLogOptionsSources.Remove(removedSourceName);

            // remove from source list
            _sourceNames.Remove(removedSourceName);

            // remove any plot mappings
            foreach (PlotDataLogSourceMap plotMap in (from s in _dataLogOptions.PlotDataLogSourceMaps where s.SourceName.Equals(removedSourceName) select s).ToList())
            {
                // The matching maps are copied with ToList first, because removing items while
                // enumerating the live query would invalidate it.
                _dataLogOptions.PlotDataLogSourceMaps.Remove(plotMap);
            }

            // remove source
            _dataLogOptions.Sources.Remove(removedDataLogSource);

            // The first remaining source becomes both the options' selected source and the
            // dialog's selection. The count check above guarantees that one remains.
            DataLogSource nextSource = _dataLogOptions.Sources.FirstOrDefault();
            _dataLogOptions.SelectedSource = nextSource;

            SelectedSourceName = nextSource.SourceName;

            // When only one source is left, its IsOverlaid flag is cleared.
            if (_dataLogOptions.Sources.Count == 1)
            {
                _dataLogOptions.Sources.FirstOrDefault().IsOverlaid = false;
            }            
        }

        public bool CanRetargetDataLogSource(object parameter)
        {
            return parameter is System.Collections.IList selectedItems && selectedItems.Count > 0;
        }

        public void RetargetDataLogSource(object parameter)
        {
            var selectedItems = parameter as System.Collections.IList;
            if (selectedItems != null)
            {
                List<string> selectedDataLogFilePaths = new List<string>();
                // Only DataLogSourceFile items contribute paths; other selected objects are
                // skipped.
                foreach(object item in selectedItems)
                {
                    if (item is DataLogSourceFile)
                    {
                        selectedDataLogFilePaths.Add(((DataLogSourceFile)item).FilePath);
                    }
                }

                string[] selectedNewFileNames;

                selectedNewFileNames = GetRetargetFileNames(selectedDataLogFilePaths.FirstOrDefault());

                // A null result means the prompt returned false, and nothing is changed.
                if (selectedNewFileNames == null)
                {
                    return;
                }

                // All selected old files are replaced by all newly chosen files; the two counts
                // need not match.
                RetargetFiles(selectedDataLogFilePaths.ToArray(), selectedNewFileNames);
            }
        }

        public bool CanRetargetDataLogFile(object parameter)
        {
            return parameter is string;
        }

        public void RetargetDataLogFile(object parameter)
        {
            string selectedFileName = parameter as string;

            if (selectedFileName != null)
            {             
                string[] selectedNewFileNames;

                selectedNewFileNames = GetRetargetFileNames(selectedFileName);

                if (selectedNewFileNames == null)
                {
                    return;
                }

                RetargetFiles(new string[] { selectedFileName }, selectedNewFileNames);
            }
        }

        public bool CanDeleteDataLogFile(object parameter)
        {
            // Returns false when the visible list has one entry or fewer; the parameter is not
            // examined.
            return _sourceFilePaths.Count > 1;
        }

        public void DeleteDataLogFile(object parameter)
        {
            string fileName = parameter as string;          

            if (fileName != null)
            {
                // The file is removed from the selected source's options first, then from the
                // visible list by matching path. If no entry matches, Remove gets null and removes
                // nothing.
                _dataLogOptions.Sources.FirstOrDefault(s => s.SourceName.Equals(SelectedSourceName)).RemoveFiles(new string[] { fileName });

                _sourceFilePaths.Remove((from s in _sourceFilePaths where s.FilePath.Equals(fileName) select s).FirstOrDefault());                
            }
        }

        public bool AllowClose()
        {
            // The dialog may close only when the options report no missing files.
            return !_dataLogOptions.HasMissingFiles;
        }

        private void RetargetFiles(string[] oldFiles, string[] newFiles)
        {
            // The source is resolved before the deletions, and each old file goes through
            // DeleteDataLogFile so the options and the list both change.
            DataLogSource currentDataLogSource = _dataLogOptions.Sources.FirstOrDefault(s => s.SourceName.Equals(SelectedSourceName));

            foreach (string oldFile in oldFiles)
            {
                // DeleteDataLogFile is called directly rather than through CanDeleteDataLogFile,
                // so even a source's last file can be replaced.
                DeleteDataLogFile(oldFile);
            }

            foreach (string newFile in newFiles)
            {
                currentDataLogSource.AddFile(newFile);
                // New files are added unflagged to the selected name's list, which is the
                // collection SourceFilePaths was set to.
                _dataLogOptionsSources[_selectedSourceName].Add(new DataLogSourceFile(newFile, false));
            }
        }

        private string[] GetRetargetFileNames(string deaultfilePath)
        {
            // The filter uses the default path's extension. For a path ending in .log it is "Data
            // Log Files (*.log)|*.log", and the prompt opens in that path's folder.
            string filters = "Data Log Files (*" + Path.GetExtension(deaultfilePath) + ")|*" + Path.GetExtension(deaultfilePath);
            string[] filenames;

            // The prompt may return several names, and all of them are returned.
            if (!_userInteraction.PromptForDataLogFile(out filenames, Path.GetDirectoryName(deaultfilePath), filters, null, "Open Data Log"))
            {
                return null;
            }

            return filenames;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One row of the file list: a path and whether it was recorded as missing. Setting either
    /// value raises PropertyChanged.
    /// </summary>
    public class DataLogSourceFile : INotifyPropertyChanged
    {
        private string _filePath;
        private bool _isMissing;

        public event PropertyChangedEventHandler PropertyChanged;

        public DataLogSourceFile(string filePath, bool isMissing)
        {
            _filePath = filePath;
            _isMissing = isMissing;
        }

        public string FilePath
        {
            get
            {
                return _filePath;
            }

            set
            {
                _filePath = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsMissing
        {
            get
            {
                return _isMissing;
            }

            set
            {
                _isMissing = value;
                NotifyPropertyChanged();
            }
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
