using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// One data log shown in the data log window: its files (merged into one log), its name, and
    /// how far its samples are shifted in time. Its log holds the samples of its files moved by
    /// the user's time shift; overlaid on other sources, they are moved on to start with those of
    /// the first source (OverlayShift). The options file
    /// keeps the name, the files, the time shift and the overlay; the log is read from the files.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DataLogSource : INotifyPropertyChanged, IDisposable
    {
        [JsonProperty("SourceName")]
        private string _sourceName;

        [JsonProperty("FilePaths")]
        private ObservableCollection<string> _filePaths = new ObservableCollection<string>();

        [JsonProperty("TimeShift")]
        private TimeSpan _timeShift;

        [JsonProperty("IsOverlaid")]
        private bool _isOverlaid;

        private readonly List<string> _missingFilePaths = new List<string>();

        private TimeSpan _overlayAlignment;

        private MergedDataLog _dataLog;

        private bool _opening;

        private bool _reopenRequested;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A source of one file, named after its position among the sources (0 gives "Source 1").
        /// </summary>
        public DataLogSource(string filePath, int sourceIndex)
            : this(new[] { filePath }, GetSourceName(sourceIndex))
        {
        }

        public DataLogSource(IEnumerable<string> filePaths, string sourceName)
        {
            _sourceName = sourceName;
            foreach (var filePath in filePaths.Where(path => !string.IsNullOrEmpty(path)).Distinct())
            {
                _filePaths.Add(filePath);
            }
            CheckFiles();
        }

        [JsonConstructor]
        protected DataLogSource()
        {
        }

        /// <summary>
        /// The name of the source at that position among the sources (0 gives "Source 1").
        /// </summary>
        public static string GetSourceName(int sourceIndex)
        {
            return "Source " + (sourceIndex + 1);
        }

        public string SourceName
        {
            get { return _sourceName; }
            set
            {
                if (_sourceName == value)
                {
                    return;
                }
                _sourceName = value;
                SignalPropertyChanged(nameof(SourceName));
            }
        }

        /// <summary>
        /// The files of the source, merged into its log.
        /// </summary>
        public ObservableCollection<string> FilePaths => _filePaths;

        /// <summary>
        /// The files that are not where the source expects them.
        /// </summary>
        public IList<string> MissingFilePaths => _missingFilePaths;

        /// <summary>
        /// The extension of the source's first file (with its dot).
        /// </summary>
        public string FileExtension => _filePaths.Count == 0 ? string.Empty : Path.GetExtension(_filePaths[0]);

        /// <summary>
        /// True when the files are the tool's binary data logs.
        /// </summary>
        public bool IsBinary => _filePaths.Count > 0 && MergedDataLog.IsBinaryFile(_filePaths[0]);

        /// <summary>
        /// The log read from the files; null until the source is opened.
        /// </summary>
        public MergedDataLog DataLog => _dataLog;

        public IEnumerable<ParameterValueLog> ParameterValueLogs => (IEnumerable<ParameterValueLog>)_dataLog?.ParameterValueLogs ?? Enumerable.Empty<ParameterValueLog>();

        public DateTime OriginalStartTime => _dataLog?.OriginalStartTime ?? DataLogBuffer.DataLogMinDate;

        public DateTime LastUpdateTime => _dataLog?.LastUpdateTime ?? DataLogBuffer.DataLogMinDate;

        /// <summary>
        /// The user's shift of the source's samples in time.
        /// </summary>
        public TimeSpan TimeShift
        {
            get { return _timeShift; }
            set
            {
                if (_timeShift == value)
                {
                    return;
                }
                _timeShift = value;
                if (_dataLog != null)
                {
                    _dataLog.TimeShift = value;
                }
                SignalPropertyChanged(nameof(TimeShift));
            }
        }

        /// <summary>
        /// True while the source is overlaid on others: its samples start with the first source's.
        /// </summary>
        public bool IsOverlaid
        {
            get { return _isOverlaid; }
            set
            {
                if (_isOverlaid == value)
                {
                    return;
                }
                _isOverlaid = value;
                SignalPropertyChanged(nameof(IsOverlaid));
                SignalPropertyChanged(nameof(OverlayShift));
            }
        }

        /// <summary>
        /// How far the samples of the log are moved where they are shown: to the first source's
        /// start when overlaid. The time shift is not part of it: the log's samples are moved by
        /// that already.
        /// </summary>
        public TimeSpan OverlayShift => _isOverlaid ? _overlayAlignment : TimeSpan.Zero;

        /// <summary>
        /// Adds a file to the source (it is read the next time the source is opened).
        /// </summary>
        public void AddFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || _filePaths.Contains(filePath))
            {
                return;
            }
            _filePaths.Add(filePath);
            if (!File.Exists(filePath))
            {
                _missingFilePaths.Add(filePath);
            }
            SignalPropertyChanged(nameof(FilePaths));
        }

        /// <summary>
        /// Takes the files out of the source; an opened source reads the files left at once.
        /// </summary>
        public void RemoveFiles(IEnumerable<string> filePaths)
        {
            bool removed = false;
            foreach (var filePath in filePaths.ToList())
            {
                removed |= _filePaths.Remove(filePath);
                _missingFilePaths.Remove(filePath);
            }
            if (!removed)
            {
                return;
            }
            if (_opening)
            {
                // The files are read again once the reading going on has finished.
                _reopenRequested = true;
            }
            else if (_dataLog != null && _filePaths.Count > 0)
            {
                try
                {
                    _dataLog.Open(_filePaths.Where(path => !_missingFilePaths.Contains(path)), CancellationToken.None, null, null);
                }
                catch (Exception exception) when (!(exception is OperationCanceledException))
                {
                    // The log keeps the samples of the files it had until it is opened again.
                    Trace.WriteLine(string.Format("Reading the data log files of {0} again failed: {1}", _sourceName, exception.Message));
                }
            }
            SignalPropertyChanged(nameof(FilePaths));
        }

        /// <summary>
        /// Finds the files again: a file that is not where it was saved is looked for under its
        /// name in the folder given (that of the options file), and what is not found either way
        /// is missing.
        /// </summary>
        public void CheckFiles(string alternativeFolder = null)
        {
            _missingFilePaths.Clear();
            for (int index = 0; index < _filePaths.Count; index++)
            {
                var filePath = _filePaths[index];
                if (File.Exists(filePath))
                {
                    continue;
                }
                var alternative = string.IsNullOrEmpty(alternativeFolder) ? null : Path.Combine(alternativeFolder, Path.GetFileName(filePath));
                if (alternative != null && File.Exists(alternative) && !_filePaths.Contains(alternative))
                {
                    _filePaths[index] = alternative;
                }
                else
                {
                    _missingFilePaths.Add(filePath);
                }
            }
        }

        /// <summary>
        /// Reads the source's files into its log (the files found; missing ones are named to
        /// informUser), reporting each file to the progress with the count of files the whole
        /// operation opens.
        /// </summary>
        public async Task OpenAsync(int fileCount, IProgress<OpenDataLogSourceProgressInfo> progress, CancellationToken cancellationToken, Action<string> informUser)
        {
            _opening = true;
            try
            {
                var dataLog = _dataLog ?? new MergedDataLog { TimeShift = _timeShift };
                do
                {
                    // The file list is read here, on the caller's thread, each time: files taken
                    // out while the files were read are left out when they are read again.
                    _reopenRequested = false;
                    CheckFiles();
                    foreach (var missing in _missingFilePaths)
                    {
                        informUser?.Invoke(string.Format("The data log file {0} of {1} was not found.", missing, _sourceName));
                    }
                    var filePaths = _filePaths.Where(path => !_missingFilePaths.Contains(path)).ToList();
                    await Task.Run(() => dataLog.Open(filePaths, cancellationToken, informUser,
                        filePath => progress?.Report(new OpenDataLogSourceProgressInfo(fileCount, _sourceName))), cancellationToken);
                }
                while (_reopenRequested && _filePaths.Count > 0);
                _dataLog = dataLog;
            }
            finally
            {
                _opening = false;
            }
        }

        /// <summary>
        /// Moves the samples, while overlaid, to start at that time (then moved by the time
        /// shift).
        /// </summary>
        internal void AlignTo(DateTime referenceStartTime)
        {
            var alignment = _dataLog == null ? TimeSpan.Zero : referenceStartTime - (OriginalStartTime - _timeShift);
            if (alignment == _overlayAlignment)
            {
                return;
            }
            _overlayAlignment = alignment;
            SignalPropertyChanged(nameof(OverlayShift));
        }

        /// <summary>
        /// The files were read again.
        /// </summary>
        internal void SignalFilesRead()
        {
            SignalPropertyChanged(nameof(FilePaths));
        }

        public void Dispose()
        {
            _dataLog?.Dispose();
            _dataLog = null;
        }

        public override string ToString()
        {
            return _sourceName;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
