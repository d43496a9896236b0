/*
 * Backs a panel for choosing a file to open or save. The path comes from a Browse dialog or from
 * an optional list of recently used paths. Each new path goes into FileName, which raises change
 * notifications for dependent properties and the FileNameChanged event. When saving, choosing an
 * existing file from the list asks before replacing it. Setting ErrorMessage also sets or clears
 * an error image resource key.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Wizard
{
    public class FileSelectionViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly FileDialogType _dialogType;
        private readonly IUserInteraction _userInteraction;

        private string _message;
        private string _errorMessage;
        private string _fileName;
        private string _errorImageResourceKey;
        private bool _useAsDefaultDirectory;

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action FileNameChanged;

        public enum FileDialogType
        {
            OpenFile,
            SaveFile
        }

        /// <summary>
        /// The title for the open dialog. The save dialog always uses "Save As".
        /// </summary>
        public string OpenTitle { get; set; } = "Open";

        public FileSelectionViewModel(FileDialogType dialogType, IUserInteraction userInteraction, ObservableCollection<string> mruFilePaths = null)
        {
            _dialogType = dialogType;
            _userInteraction = userInteraction;
            MruFilePaths = mruFilePaths;

            if (MruFilePaths != null)
            {
                MruFilePaths.CollectionChanged += MruFilePaths_CollectionChanged;
            }
            Message = "Click 'Browse' to select the file.";
        }

        public void Dispose()
        {
            if (MruFilePaths != null)
            {
                MruFilePaths.CollectionChanged -= MruFilePaths_CollectionChanged;
            }
        }

        /// <summary>
        /// Keeps the list's selection in step with FileName. The getter returns the entry equal to
        /// FileName, or null when there is none.
        /// </summary>
        public string SelectedMruFilePath
        {
            get
            {
                if (FileName == null)
                {
                    return null;
                }

                var mruFilePaths = MruFilePaths;
                if (mruFilePaths == null)
                {
                    return null;
                }

                // string.Equals is ordinal and case-sensitive, so a path differing only in letter
                // case does not match.
                return mruFilePaths.FirstOrDefault(path => path.Equals(FileName));
            }
            set
            {
                // Null (the list lost its selection) and the current FileName are both ignored.
                if (value != null)
                {
                    if (value.Equals(FileName))
                    {
                        return;
                    }

                    if (_dialogType == FileDialogType.SaveFile
                        && File.Exists(value)
                        && !_userInteraction.AskUserYesNo("Save As", "'" + value + "' already exists.\nDo you want to replace it?"))
                    {
                        // When the user declines, the notification makes the list read the getter
                        // again and go back to the current FileName's entry. FileName itself is
                        // unchanged.
                        SignalPropertyChanged("SelectedMruFilePath");
                        return;
                    }

                    FileName = value;
                }
            }
        }

        public ObservableCollection<string> MruFilePaths { get; }

        public bool UseFileMRU
        {
            // True only when a list was passed in and it holds at least one path.
            get { return MruFilePaths != null && MruFilePaths.Count > 0; }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                SignalPropertyChanged("Message");
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                SignalPropertyChanged("ErrorMessage");
                // Any non-empty message sets the key "ErrorXAML"; null or empty clears it.
                if (!string.IsNullOrEmpty(value))
                {
                    ErrorImageResourceKey = "ErrorXAML";
                }
                else
                {
                    ErrorImageResourceKey = null;
                }
            }
        }

        public string FileName
        {
            get { return _fileName; }
            // Every set raises all three notifications and the event, even when the value is the
            // same.
            set
            {
                _fileName = value;
                SignalPropertyChanged("FileName");
                SignalPropertyChanged("SelectedMruFilePath");
                SignalPropertyChanged("UseFileMRU");
                FileNameChanged?.Invoke();
            }
        }

        public string ErrorImageResourceKey
        {
            get { return _errorImageResourceKey; }
            set
            {
                _errorImageResourceKey = value;
                SignalPropertyChanged("ErrorImageResourceKey");
            }
        }

        public bool UseAsDefaultDirectory
        {
            get { return _useAsDefaultDirectory; }
            set
            {
                _useAsDefaultDirectory = value;
                SignalPropertyChanged("UseAsDefaultDirectory");
            }
        }

        /// <summary>
        /// Write-only from outside; it is used as the filter of both dialogs.
        /// </summary>
        public string FileFilter { private get; set; }
        public string InitialDirectory { get; set; }

        public void ClickBrowseButton()
        {
            // A cancelled dialog changes nothing. On success the error is cleared and
            // FileNameChanged is raised again, after the FileName setter has already raised it.
            if (!Browse())
            {
                return;
            }

            ErrorMessage = string.Empty;
            FileNameChanged?.Invoke();
        }

        public bool Browse()
        {
            // Example: FileName "C:\data\a.xml" starts the dialog in "C:\data". A blank FileName
            // uses InitialDirectory.
            var initialDirectory = string.IsNullOrWhiteSpace(FileName) ? InitialDirectory : Path.GetDirectoryName(FileName);
            if (_dialogType == FileDialogType.OpenFile)
            {
                var filePaths = new string[] { };
                if (_userInteraction.PromptForFileName(out filePaths,
                                                        initialDirectory,
                                                        filter: FileFilter,
                                                        title: OpenTitle))
                {
                    // Only the first returned path is used.
                    FileName = filePaths[0];
                    return true;
                }
            }
            else
            {
                var filePath = string.Empty;
                // The save dialog starts with an empty file name.
                if (_userInteraction.PromptToSaveFileName(out filePath, string.Empty, initialDirectory, FileFilter, title: "Save As"))
                {
                    FileName = filePath;
                    return true;
                }
            }

            return false;
        }

        private void MruFilePaths_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Adding or removing entries can change which entry matches FileName.
            SignalPropertyChanged("SelectedMruFilePath");
        }

        private void SignalPropertyChanged(string propertyName)
        {
            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // invoke null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
