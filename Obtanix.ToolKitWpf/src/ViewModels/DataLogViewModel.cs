/*
 * Opens data log files into a DataLogOptions object and shows it as a chart, a legend and a zoom
 * ribbon. It also exports samples and saves the settings to an options file. Files come from the
 * open dialog, the MRU list or drag and drop. From there they go down one of four paths: a fresh
 * open, a restore from a .wdlop options file, an overlay that adds sources, or a merge of more
 * files into an existing source. Each long read shares one CancellationTokenSource with a
 * cancellable progress dialog. Read errors are gathered by a callback and shown together once the
 * read has finished. When DataLogOptions is set, handlers are attached to it, to its sources and
 * to its plot events. CloseDataLogFile must run before new options are created, because that is
 * where those handlers are detached and the old options are disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Mru;

using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.Trending.Export;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKitWpf.Licensing;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.ViewModels.Chart;
using Obtanix.ToolKitWpf.ViewModels.DataLog;
using GongSolutions.Wpf.DragDrop;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class DataLogViewModel : INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// File dialog filter in "description|patterns" form. A .wdlop file picked through it is
        /// opened as an options file, not as a log.
        /// </summary>
        private readonly string DataLogFilter = "Data Log Files (*.wlog;*.log;*.wdlop;*.csv;*.tmd)|*.wlog;*.log;*.wdlop;*.csv;*.tmd";

        private const string DataLogFilterText = "Data Log Files";

        #region Private Members

        /// <summary>
        /// Called with each data log path or options file path so the MRU list can be updated.
        /// TryReadFilesAsync calls it before the file is actually read, so a file that then fails
        /// to load still reaches the list.
        /// </summary>
        private readonly Action<string> _updateMru;

        /// <summary>
        /// Every dialog, error message, wait cursor (Wait paired with StopWaiting) and telemetry
        /// call goes through this object.
        /// </summary>
        private readonly IUserInteraction _userInteraction;

        /// <summary>
        /// Filled by StoreDataLogReadError while a read runs. ReportDataLogReadErrors empties it
        /// every time it runs, even when it had nothing to show.
        /// </summary>
        private List<string> _dataLogFileOpenMessages = new List<string>();

        /// <summary>
        /// Set by ShowProgressView from ShowDialogAsync. While it is non-null, read errors are
        /// shown through the progress dialog's interaction instead of the main one. It is reset to
        /// null after each report.
        /// </summary>
        private IUserInteraction _progressViewUserInteraction;

        /// <summary>
        /// Used only to look up ILicenseProvider, each time the LicenseProvider property is read.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Plot view models created by AddPlot and removed by RemovePlot. When one source changes,
        /// GetMatchingPlotViewModels picks that source's plots out of this list so only they are
        /// redrawn.
        /// </summary>
        private List<PlotViewModelBase> _plotViewModels = new List<PlotViewModelBase>();

        /// <summary>
        /// Path of the .wdlop file the current options came from or were last saved to. While it is
        /// null, SaveOptions asks for a file name first.
        /// </summary>
        private string _optionsFileName;

        /// <summary>
        /// Created once and kept across files. SetupViewModels points it at the first source's data
        /// log each time a file is opened.
        /// </summary>
        private readonly CursorTextProvider _cursorTextProvider;

        /// <summary>
        /// Backing field. Always assign through the DataLogOptions property, because its setter
        /// moves the event subscriptions from the old options to the new ones.
        /// </summary>
        private DataLogOptions _dataLogOptions;

        private ChartViewModel _chartViewModel;

        private PlotLegendViewModel _plotLegendViewModel;

        /// <summary>
        /// A new instance is made by each ShowProgressView call. It can be null before the first
        /// read, which is why most callers use ?. on it.
        /// </summary>
        private CancellableProgressViewModel _progressViewModel;

        /// <summary>
        /// Replaced at the start of each read, merge, overlay or options open. The progress
        /// dialog's cancel lambda reads this field when it runs, so cancel always goes to the
        /// latest token source.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// True while a properties dialog is pending or open. ShowProperties checks it so a second
        /// dialog is not stacked on top.
        /// </summary>
        private bool _showingProperties;
        
        private FileDropAdapter _fileDropAdapter;

        /// <summary>
        /// Guards CanClose against asking the save question twice while the first question is still
        /// on screen.
        /// </summary>
        private bool _closingInProcess;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing is loaded here. DataLogOptions stays null until a file opens, so the Can…
        /// command checks that need options return false until then.
        /// </summary>
        public DataLogViewModel(Action<string> updateMru, MruMenuViewModel<FileMruItem> dataLogMruViewModel, IUserInteraction userInteraction, IServiceProvider serviceProvider)
        {
            _updateMru = updateMru;
            _userInteraction = userInteraction;
            _serviceProvider = serviceProvider;
            _cursorTextProvider = new CursorTextProvider();
            DataLogMruViewModel = dataLogMruViewModel;
            _fileDropAdapter = new FileDropAdapter(_userInteraction);
        }

        /// <summary>
        /// Closes the data log and releases the listeners.
        /// </summary>
        public void Dispose()
        {
            // Detaches the plot listeners, disposes the options and clears the chart before the
            // plot list and legend are released.
            CloseDataLogFile();
            if (DataLogOptions != null)
            {
                foreach (var source in DataLogOptions.Sources)
                {
                    source.PropertyChanged -= DataLogSourcePropertyChanged;
                }
                DataLogOptions.PropertyChanged -= DataLogOptionsPropertyChanged;
            }
            _plotViewModels.Clear();
            // The legend view model is disposed but the property keeps pointing at it.
            _plotLegendViewModel?.Dispose();
        }

        /// <summary>
        /// Gets the trend chart title.
        /// </summary>
        /// <value>The trend chart title.</value>
        public string TrendChartTitle
        {
            get
            {
                // If options have a window title, it wins. Otherwise the first file of the first
                // source is used, e.g. "C:\logs\run1.wlog" gives "run1.wlog - Data Log".
                var title = "Data Log";
                if (DataLogOptions == null)
                {
                    return title;
                }

                if (!string.IsNullOrWhiteSpace(DataLogOptions.WindowTitle))
                {
                    return DataLogOptions.WindowTitle;
                }

                // Needs at least one source with at least one file path whenever options are
                // loaded.
                return System.IO.Path.GetFileName(DataLogOptions?.Sources[0].FilePaths[0]) + " - " + title;
            }
        }

        /// <summary>
        /// Gets the data log options.
        /// </summary>
        /// <value>The data log options.</value>
        public DataLogOptions DataLogOptions
        {
            get
            {
                return _dataLogOptions;
            }
            set
            {
                // Detaches the old options and their sources before the swap, so options that are
                // closing can no longer call into this view model.
                if (_dataLogOptions != null)
                {
                    foreach(var source in _dataLogOptions.Sources)
                    {
                        source.PropertyChanged -= DataLogSourcePropertyChanged;
                    }
                    _dataLogOptions.PropertyChanged -= DataLogOptionsPropertyChanged;
                }
                _dataLogOptions = value;
                // Only the sources present now are subscribed here. Sources added later are picked
                // up by Sources_CollectionChanged, which the open methods subscribe separately.
                if (_dataLogOptions != null)
                {
                    foreach(var source in _dataLogOptions.Sources)
                    {
                        source.PropertyChanged += DataLogSourcePropertyChanged;
                    }
                    _dataLogOptions.PropertyChanged += DataLogOptionsPropertyChanged;
                }
                // DataLogSources, SelectedDataLogSource and IsOverlayMode are all computed from
                // DataLogOptions, so bindings to them are told to refresh too.
                SignalPropertyChanged("DataLogOptions");
                SignalPropertyChanged("DataLogSources");
                SignalPropertyChanged("SelectedDataLogSource");
                SignalPropertyChanged("IsOverlayMode");
            }
        }

        /// <summary>
        /// Gets or sets the name of the options file.
        /// </summary>
        /// <value>The name of the options file.</value>
        public string OptionsFileName
        {
            get
            {
                return _optionsFileName;
            }
            protected set
            {
                _optionsFileName = value;
                SignalPropertyChanged("OptionsFileName");
            }
        }

        /// <summary>
        /// Gets the chart view model.
        /// </summary>
        /// <value>The chart view model.</value>
        public ChartViewModel ChartViewModel
        {
            get
            {
                return _chartViewModel;
            }

            private set
            {
                // The ribbon wraps the chart. It is rebuilt for every new chart and is null
                // whenever there is no chart.
                ZoomRibbonViewModel = null;
                _chartViewModel = value;
                if (_chartViewModel != null)
                {
                    ZoomRibbonViewModel = new ZoomRibbonViewModel(value);
                }
                SignalPropertyChanged("ChartViewModel");
                SignalPropertyChanged("ZoomRibbonViewModel");
            }
        }

        /// <summary>
        /// Gets the plot legend view model.
        /// </summary>
        /// <value>The plot legend view model.</value>
        public PlotLegendViewModel PlotLegendViewModel
        {
            get
            {
                return _plotLegendViewModel;
            }
            private set
            {
                _plotLegendViewModel = value;
                SignalPropertyChanged("PlotLegendViewModel");
            }
        }

        /// <summary>
        /// Gets the zoom ribbon view model.
        /// </summary>
        /// <value>The zoom ribbon view model.</value>
        public ZoomRibbonViewModel ZoomRibbonViewModel { get; private set; }

        /// <summary>
        /// Gets the data log MRU view model.
        /// </summary>
        /// <value>The data log MRU view model.</value>
        public MruMenuViewModel<FileMruItem> DataLogMruViewModel { get; private set; }

        /// <summary>
        /// Gets the data logs.
        /// </summary>
        /// <value>The data logs.</value>
        public System.Collections.ObjectModel.ObservableCollection<DataLogSource> DataLogSources
        {
            get
            {
                // Null while no options are loaded, so bindings see an empty list.
                return DataLogOptions?.Sources;
            }
        }

        /// <summary>
        /// Gets or sets the selected data log source.
        /// </summary>
        /// <value>The selected data log source.</value>
        public DataLogSource SelectedDataLogSource
        {
            get
            {
                return DataLogOptions?.SelectedSource;
            }
            set
            {
                // With no options loaded the value is dropped and no change is signalled.
                if (DataLogOptions != null)
                {
                    DataLogOptions.SelectedSource = value;
                    SignalPropertyChanged("SelectedDataLogSource");
                }
            }
        }

        /// <summary>
        /// Gets whether overlay mode is on
        /// </summary>
        /// <value>true if the trend chart is being shown in overlay mode</value>   
        public bool IsOverlayMode
        {
            get
            {
                // Overlay mode means more than one source, e.g. two overlaid logs give true and
                // one log gives false.
                return (DataLogSources != null && DataLogSources.Count > 1);
            }
        }

        /// <summary>
        /// Get the current license provider
        /// </summary>
        private ILicenseProvider LicenseProvider { get => (ILicenseProvider)_serviceProvider.GetService(typeof(ILicenseProvider)); }

        /// <summary>
        /// Determines if a file can be opened
        /// </summary>
        /// <returns></returns>
        public bool CanOpenFile(object parameter)
        {
            // Opening is always allowed. OpenFile asks about unsaved changes itself.
            return true;
        }

        /// <summary>
        /// Attempts to open data log file(s)
        /// </summary>
        public async Task<bool> TryOpenFileAsync()
        {
            string[] fileNames;
            if (!PromptForFile(out fileNames))
            {
                return false;
            }

            // One file is always a plain open. With several files the action comes from the saved
            // default or from a prompt.
            if (fileNames.Length == 1)
            {
                return await TryReadFilesAsync(fileNames, DataLogFileOpenAction.Open);
            }
            else
            {
                DataLogFileOpenAction dataLogFileOpenAction = GetDataLogFileOpenAction(existingDataLogAction : false);
                // Any answer other than Open or Overlay, e.g. the prompt being cancelled, returns
                // false without reading.
                if(dataLogFileOpenAction == DataLogFileOpenAction.Open || dataLogFileOpenAction == DataLogFileOpenAction.Overlay)
                {
                    return await TryReadFilesAsync(fileNames.ToArray(), dataLogFileOpenAction);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Attempts to open data log file(s)
        /// </summary>
        public void OpenFile()
        {
            string[] fileNames;
            if (!PromptForFile(out fileNames))
            {
                return;
            }

            // Runs after the file prompt, so the user picks files first. Cancelling the save
            // question then drops those files.
            if(!CanClose(null))
            {
                return;
            }

            // The zoom history belongs to the chart that is about to be replaced.
            ChartViewModel?.ZoomHistory.Clear();
            TryReadFiles(fileNames);
        }

        /// <summary>
        /// Attempts to open data log file(s)
        /// </summary>
        private async void TryReadFiles(string[] fileNames)
        {
            // Async void wrapper so synchronous command handlers can start a read.
            // TryReadFilesAsync catches and shows its own errors, so its result is not needed
            // here.
            await TryReadFilesAsync(fileNames);
        }

        /// <summary>
        /// Attempts to open data log file(s)
        /// </summary>
        public async Task<bool> TryReadFilesAsync(string[] fileNames, DataLogFileOpenAction dataLogFileOpenAction = DataLogFileOpenAction.Open)
        {
            // A new token source for this read. Because the progress dialog's cancel reads the
            // field, cancel reaches this read.
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            try
            {
                // Matched by StopWaiting in the finally block. The inner open methods add their
                // own Wait/StopWaiting pair on top of this one.
                _userInteraction.Wait();

                //Close the current data log
                CloseDataLogFile();

                // Handle the odd case of multiple options files selected
                var optionFile = fileNames.Where(file => Path.GetExtension(file) == ".wdlop").FirstOrDefault();
                // If any .wdlop file was selected, only the first one is opened and every other
                // selected file is ignored. The log files to load come from the options file
                // itself.
                if (optionFile != null)
                {
                    ShowProgressView("Opening data log files");
                    if (await OpenOptionsFileAsync(optionFile) == false)
                    {
                        return false;
                    }
                    _updateMru(optionFile);
                    SignalPropertyChanged("TrendChartTitle");
                    return true;
                }

                // The current log has already been closed above, so any return false from here on
                // leaves the viewer with no log open.
                var extension = Path.GetExtension(fileNames[0]);
                // Open needs every file to share the first file's extension, e.g. a.wlog with
                // b.csv is rejected. Overlay lets mixed types through this check, but the loop
                // below still tests each file against the first file's extension.
                if(dataLogFileOpenAction == DataLogFileOpenAction.Open && fileNames.Any(fileName => Path.GetExtension(fileName) != extension))
                {
                    _userInteraction.DisplayError("File Types Mismatch", "Data Log files must be of the same type.");
                    return false;
                }

                // .wlog files must each pass CheckCompatibility. If the first extension is not one
                // of the four log types, the method returns false without any message. Every file
                // reaches the MRU callback before any reading starts.
                foreach (var dataLogFileName in fileNames)
                {
                    if (extension == ".wlog" && !CheckCompatibility(dataLogFileName))
                    {
                        return false;
                    }
                    if (extension != ".wlog" && extension != ".log" && extension != ".csv" && extension != ".tmd")
                    {
                        return false;
                    }
                    _updateMru(dataLogFileName);
                }
                // Only Open and Overlay lead to a read. Any other action returns false after the
                // old log has already been closed.
                if (dataLogFileOpenAction == DataLogFileOpenAction.Open)
                {
                    await OpenDataLogFilesAsync(fileNames, token);
                }
                else if(dataLogFileOpenAction == DataLogFileOpenAction.Overlay)
                {
                    await OpenDataLogFilesWithOverlayAsync(fileNames, token);
                }
                else
                {
                    return false;
                }

                SignalPropertyChanged("TrendChartTitle");
                return true;
            }
            catch (Exception exception)
            {
                // Clears anything partly loaded. When the failure comes from the user cancelling,
                // the token is marked cancelled and no error is shown.
                CloseDataLogFile();
                if (!token.IsCancellationRequested)
                {
                    Trace.WriteLine($"Error viewing datalog file: {exception.Message}");
                    _progressViewModel?.ProgressFinished();
                    _userInteraction.DisplayError("Cannot Open Data Log", exception.Message);
                }

                return false;
            }
            finally
            {
                // Runs on every exit, early return false included. ProgressFinished may therefore
                // be called here after an inner method has already called it.
                _userInteraction.StopWaiting();
                _progressViewModel?.ProgressFinished();
            }
        }

        /// <summary>
        /// Reads the file.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void ReadFile(object parameter)
        {
            // Used to open a single path, such as an MRU entry. The unsaved-changes check runs
            // first, and a parameter that is not a non-empty string does nothing after that.
            if(!CanClose(null))
            {
                return;
            }

            if(parameter is string fileName && !string.IsNullOrEmpty(fileName))
            {
                TryReadFiles(new[] {fileName});
            }
        }

        private bool PromptForFile(out string[] fileNames)
        {
            // Starts the dialog in the folder remembered from the last open. A cancelled dialog
            // returns false and leaves that folder as it was.
            if (!_userInteraction.PromptForDataLogFile(out fileNames, WpfApplicationProperties.Singleton.LastDataLogFileDirectory, DataLogFilter, null, "Open Data Log"))
            {
                return false;
            }
            // The folder of the first chosen file becomes the start folder for the next dialog.
            WpfApplicationProperties.Singleton.LastDataLogFileDirectory = Path.GetDirectoryName(fileNames[0]);
            return true;
        }

        /// <summary>
        /// Determines if the MergeDataLogFile can run.
        /// </summary>
        /// <returns>True if the MergeDataLogFile can run.</returns>
        public bool CanMergeDataLogFile()
        {
            // Merge needs loaded options with at least one source to merge into.
            return (DataLogOptions != null && DataLogOptions.Sources.Count > 0);
        }

        /// <summary>
        /// Merges data log file(s).
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void MergeDataLogFile(object parameter)
        {
            // Defaults to the first source when the parameter is not a DataLogSource. This relies
            // on CanMergeDataLogFile having returned true.
            DataLogSource dataLogSource = DataLogOptions.Sources[0];
            if (parameter is DataLogSource)
            {
                dataLogSource = (DataLogSource)parameter;
            }

            MergeDataLogFile(dataLogSource);
        }

        /// <summary>
        /// Merges data log file(s).
        /// </summary>
        public bool MergeDataLogFile(DataLogSource dataLogSource)
        {
            // The dialog only offers the target source's own file type, e.g. ".csv" gives "Data
            // Log Files (*.csv)|*.csv". It opens in that source's first file folder.
            var customFilter = "Data Log Files (*" + System.IO.Path.GetExtension(dataLogSource.FilePaths[0]) + ")|*" + System.IO.Path.GetExtension(dataLogSource.FilePaths[0]);
            string[] fileNames;
            if (!_userInteraction.PromptForDataLogFile(out fileNames, Path.GetDirectoryName(dataLogSource.FilePaths[0]), customFilter, null, "Open Data Log"))
            {
                return false;
            }

            return MergeDataLogFile(dataLogSource, fileNames);
        }

        /// <summary>
        /// Merges data log file.
        /// </summary>
        /// <param name="dataLogSource">The data log source.</param>
        /// <param name="fileNames">The files to include in the source.</param>
        public bool MergeDataLogFile(DataLogSource dataLogSource, string[] fileNames)
        {
            // A null list returns false with no message.
            if (fileNames == null)
            {
                return false;
            }

            // Merged files must match the extension of the source passed in, or of the first
            // source when none is given.
            var extension = dataLogSource?.FileExtension ?? DataLogOptions.Sources[0].FileExtension;
            // A single mismatching extension rejects the whole set.
            if(fileNames.Any(fileName => Path.GetExtension(fileName) != extension))
            {
                _userInteraction.DisplayError("File Types Mismatch", "Data Log files must be of the same type.");
                return false;
            }

            // The first legacy .wlog found stops the merge, after its error has been shown.
            foreach (var dataLogFileName in fileNames)
            {
                if (extension == ".wlog" && !CheckCompatibility(dataLogFileName))
                {
                    return false;
                }
            }

            // The wait cursor and progress dialog started here are released by
            // MergeDataLogFilesAsync's finally block. This method returns true as soon as the
            // merge starts, not when it ends.
            _userInteraction.Wait();
            ShowProgressView("Merging data log files");
            MergeDataLogFilesAsync(fileNames, dataLogSource);
            return true;
        }

        /// <summary>
        /// Merges the data log files.
        /// </summary>
        /// <param name="dataLogFileNames">The data log file names.</param>
        private async void MergeDataLogFilesAsync(string[] dataLogFileNames, DataLogSource dataLogSource)
        {
            // Replaces the token source so the progress dialog shown by the caller cancels this
            // merge.
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            try
            {
                // Adds the files to the given source. Read errors go to StoreDataLogReadError and
                // progress goes to UpdateProgress.
                await DataLogOptions.MergeFilesAsync(dataLogFileNames, dataLogSource, new Progress<OpenDataLogSourceProgressInfo>(UpdateProgress), token, StoreDataLogReadError);
                // Redraws only the plots that belong to the merged source, using that source's
                // overlay shift.
                ChartViewModel?.UpdateDataSeries(dataLogSource.OverlayShift, GetMatchingPlotViewModels(_dataLogOptions.GetPlots(dataLogSource)));
                // Telemetry is tagged with the first merged file's extension.
                _userInteraction.Telemetry.DataLogMerged(System.IO.Path.GetExtension(dataLogFileNames[0]));
                ReportDataLogReadErrors("Merging Data Log Error");
            }
            catch (Exception exception)
            {
                // Errors caused by cancelling are swallowed. Other errors are traced and shown.
                if (!token.IsCancellationRequested)
                {
                    Trace.WriteLine($"Error merging datalog file: {exception.Message}");
                    _progressViewModel?.ProgressFinished();
                    _userInteraction.DisplayError("Cannot Open Data Log", exception.Message);
                }
            }
            finally
            {
                _userInteraction.StopWaiting();
                _progressViewModel?.ProgressFinished();
            }
        }

        /// <summary>
        /// Determines if the OverlayDataLogFile can run.
        /// </summary>
        /// <returns>True if the OverlayDataLogFile can run.</returns>
        public bool CanOverlayDataLogFile()
        {
            // Overlay needs loaded options with at least one source.
            return DataLogOptions != null && DataLogOptions.Sources.Count > 0;
        }

        /// <summary>
        /// Overlay data log file.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void OverlayDataLogFile(object parameter)
        {
            string[] fileNames;
            // The dialog starts in the last used folder, with the full data log filter.
            if (!_userInteraction.PromptForDataLogFile(out fileNames, WpfApplicationProperties.Singleton.LastDataLogFileDirectory, DataLogFilter, null, "Open Data Log"))
            {
                return;
            }
            OverlayDataLogFile(fileNames);
        }

        private void OverlayDataLogFile(string[] fileNames)
        {
            // A null list returns without a message.
            if (fileNames == null)
            {
                return;
            }

            // Unlike merge, no extensions are compared here. The first existing source's extension
            // only decides whether the .wlog compatibility check runs, so with a .csv source the
            // new files are not checked at all.
            var extension = DataLogOptions.Sources[0].FileExtension;
            // The folder of the first new file is remembered for the next dialog.
            WpfApplicationProperties.Singleton.LastDataLogFileDirectory = System.IO.Path.GetDirectoryName(fileNames[0]);
            foreach (var dataLogFileName in fileNames)
            {
                if (extension == ".wlog" && !CheckCompatibility(dataLogFileName))
                {
                    return;
                }
            }

            // The wait cursor and progress dialog started here are released by
            // OverlayDataLogFilesAsync's finally block.
            _userInteraction.Wait();
            ShowProgressView("Overlaying data log files");
            // Not awaited. The zoom history below is cleared while the overlay may still be
            // loading, and ChartViewModel must be non-null at that point.
            OverlayDataLogFilesAsync(fileNames);
            ChartViewModel.ZoomHistory.Clear();
        }

        private async void OverlayDataLogFilesAsync(string[] dataLogFileNames)
        {
            // New token source so cancel in the progress dialog reaches this overlay.
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            try
            {
                // The second argument is the file count, which UpdateProgress uses to size the
                // progress bar.
                await DataLogOptions.OverlayFilesAsync(dataLogFileNames, dataLogFileNames.Length, new Progress<OpenDataLogSourceProgressInfo>(UpdateProgress), token, StoreDataLogReadError);
                // Opens the properties dialog once the new sources are in, before any read errors
                // are reported.
                ShowProperties();
                _userInteraction.Telemetry.DataLogOverlaid(System.IO.Path.GetExtension(dataLogFileNames[0]));
                ReportDataLogReadErrors("Overlaying Data Log Error");
            }
            catch (Exception exception)
            {
                if (!token.IsCancellationRequested)
                {
                    Trace.WriteLine($"Error overlaying datalog file: {exception.Message}");
                    _progressViewModel?.ProgressFinished();
                    _userInteraction.DisplayError("Cannot Open Data Log", exception.Message);
                }
            }
            finally
            {
                _userInteraction.StopWaiting();
                _progressViewModel?.ProgressFinished();
            }
        }

        /// <summary>
        /// Opens the data log file(s).
        /// </summary>
        /// <param name="dataLogFileNames">The data log file names.</param>
        private async Task OpenDataLogFilesAsync(string[] dataLogFileNames, CancellationToken token)
        {
            // All files are passed in one call to build the options. More than one file here is
            // counted as a merge in the telemetry below.
            _userInteraction.Wait();
            ShowProgressView("Opening data log files");
            try
            {
                // The setter subscribes the new options and their sources. The collection handler
                // on the next line is attached separately so sources added later are tracked too.
                DataLogOptions = await DataLogOptions.CreateAsync(dataLogFileNames, dataLogFileNames.Length, new Progress<OpenDataLogSourceProgressInfo>(UpdateProgress), token, StoreDataLogReadError);
                DataLogOptions.Sources.CollectionChanged += Sources_CollectionChanged;
                // Builds the chart and legend, then adds the plots. This needs the options set
                // first.
                SetupViewModels();
            }
            finally
            {
                _userInteraction.StopWaiting();
                // The caller has just run ShowProgressView, so _progressViewModel is non-null
                // here. Errors from the create call go past this finally to the caller's catch.
                _progressViewModel.ProgressFinished();
            }
            // Telemetry, the error report and the properties dialog run only after a successful
            // load.
            _userInteraction.Telemetry.DataLogOpened(System.IO.Path.GetExtension(dataLogFileNames[0]));
            if(dataLogFileNames.Length > 1)
            {
                _userInteraction.Telemetry.DataLogMerged(System.IO.Path.GetExtension(dataLogFileNames[0]));
            }
            // The error title depends on the file count: "Merging…" for several files, "Open…" for
            // one.
            ReportDataLogReadErrors(dataLogFileNames.Length > 1 ? "Merging Data Log Error" : "Open Data Log File Error");
            ShowProperties();
        }

        /// <summary>
        /// Opens the data log file(s) with overlay.
        /// </summary>
        /// <param name="dataLogFileNames">The data log file names.</param>
        private async Task OpenDataLogFilesWithOverlayAsync(string[] dataLogFileNames, CancellationToken token)
        {
            _userInteraction.Wait();
            ShowProgressView("Opening data log files");
            try
            {
                var progressInfo = new Progress<OpenDataLogSourceProgressInfo>(UpdateProgress);
                // Only the first file builds the options, but the total file count is passed so
                // the progress bar covers every file.
                DataLogOptions = await DataLogOptions.CreateAsync(new[] { dataLogFileNames.FirstOrDefault() }, dataLogFileNames.Length, progressInfo, token, StoreDataLogReadError);
                DataLogOptions.Sources.CollectionChanged += Sources_CollectionChanged;
                SetupViewModels();

                _userInteraction.Telemetry.DataLogOpened(System.IO.Path.GetExtension(dataLogFileNames[0]));
                _userInteraction.Telemetry.DataLogOverlaid(System.IO.Path.GetExtension(dataLogFileNames[0]));

                // The remaining files are overlaid one at a time, sharing the same progress
                // reporter and token. For example, with three files, file 1 is created, then file
                // 2 is overlaid, then file 3.
                foreach (string fileName in dataLogFileNames.Skip(1))
                {
                    await DataLogOptions.OverlayFilesAsync(new[] { fileName }, dataLogFileNames.Length, progressInfo, token, StoreDataLogReadError);
                    _userInteraction.Telemetry.DataLogOverlaid(System.IO.Path.GetExtension(fileName));
                }
                _userInteraction.Telemetry.DataLogOverlaid(System.IO.Path.GetExtension(dataLogFileNames[0]));
            }
            finally
            {
                _userInteraction.StopWaiting();
                _progressViewModel.ProgressFinished();
            }
            // Read errors from all files are shown together, after the progress dialog has closed.
            ReportDataLogReadErrors("Overlaying Data Log Error");
            ShowProperties();
        }

        /// <summary>
        /// Store the most recent disk read error message for display later.
        /// </summary>
        private void StoreDataLogReadError(string message)
        {
            // Every message is kept. ReportDataLogReadErrors shows them joined by newlines.
            _dataLogFileOpenMessages.Add(message);
        }

        /// <summary>
        /// Any change raised by the properties dialog makes the title refresh, because the dialog
        /// may have changed the window title.
        /// </summary>
        private void DataLogPropertiesChanged(object sender, PropertyChangedEventArgs e)
        {
            SignalPropertyChanged("TrendChartTitle");
        }

        /// <summary>
        /// Shows the progress view.
        /// </summary>
        private void ShowProgressView(string messageText)
        {
            // The cancel lambda reads _cancellationTokenSource when it is clicked, not when the
            // dialog is built.
            _progressViewModel = new CancellableProgressViewModel(() => _cancellationTokenSource.Cancel()) { MessageText = messageText, ProgressText = "Opening files..." };
            // Non-modal. It hands back an interaction tied to the progress dialog, which
            // ReportDataLogReadErrors then prefers.
            _userInteraction.ShowDialogAsync(_progressViewModel, out _progressViewUserInteraction);
        }

        /// <summary>
        /// Updates the progress.
        /// </summary>
        /// <param name="openDataLogSourceProgress">The open data log source progress.</param>
        private void UpdateProgress(OpenDataLogSourceProgressInfo openDataLogSourceProgress)
        {
            // When the bar is full the value goes back to 1, so a new phase starts from the
            // beginning. For example, after value 4 of maximum 4 the next report reads "Opened 1
            // of 3".
            if(_progressViewModel.ProgressValue == _progressViewModel.ProgressMaximum)
            {
                _progressViewModel.ProgressValue = 1;
            }

            // The maximum is one more than the file count, e.g. three files give a maximum of 4.
            // Progress<T> raises this handler on the context it was created on, which is the UI
            // thread for these calls.
            _progressViewModel.ProgressMaximum = openDataLogSourceProgress.FileCount + 1;
            if (string.IsNullOrEmpty(openDataLogSourceProgress.DataLogSourceName))
            {
                _progressViewModel.ProgressText = string.Format("Opened {0} of {1}", _progressViewModel.ProgressValue, openDataLogSourceProgress.FileCount);
            }
            else
            {
                _progressViewModel.ProgressText = string.Format("Opened {0} of {1} from data source {2}", _progressViewModel.ProgressValue, openDataLogSourceProgress.FileCount, openDataLogSourceProgress.DataLogSourceName);
            }
            _progressViewModel.PerformStep();
        }

        /// <summary>
        /// Opens the options file.
        /// </summary>
        /// <param name="optionsFileName">Name of the options file.</param>
        private async Task<bool> OpenOptionsFileAsync(string optionsFileName)
        {
            // This token source replaces the one created by TryReadFilesAsync, so the progress
            // dialog's cancel now reaches this open.
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            try
            {
                var dataLogOptions = await DataLogOptions.OpenAsync(optionsFileName);
                // If files listed in the options cannot be found, the progress dialog is closed
                // and the user is asked to locate them. Declining returns false, and a new
                // progress dialog is shown before loading continues.
                if(dataLogOptions.HasMissingFiles)
                {
                    _progressViewModel?.ProgressFinished();
                    var missingDataLogFilesViewModel = new MissingDataLogFilesViewModel(dataLogOptions, _userInteraction);
                    if (_userInteraction.ShowDialog(missingDataLogFilesViewModel) == false)
                    {
                        return false;
                    }
                    ShowProgressView("Opening data log files");
                }

                // Loads the logs named in the options. The license check result is passed along.
                var loadedDataLogOptions = await DataLogOptions.InitializeAsync(dataLogOptions, new Progress<OpenDataLogSourceProgressInfo>(UpdateProgress), token, StoreDataLogReadError, LicenseProvider.IsAdvancedLicenseAuthorized);

                DataLogOptions = loadedDataLogOptions;
                DataLogOptions.Sources.CollectionChanged += Sources_CollectionChanged;
                SetupViewModels();
                _userInteraction.Telemetry.DataLogOpened(DataLogOptions.Sources[0].FileExtension);
                // The file name is set and the change flag cleared only after the view models are
                // built. Anything recorded during setup therefore does not count as an unsaved
                // edit.
                OptionsFileName = optionsFileName;
                DataLogOptions.ClearChanges();
                _progressViewModel?.ProgressFinished();
                ReportDataLogReadErrors("Open Data Log File Error");
                return true;
            }
            catch(Exception exception)
            {
                // Errors stop here and are not rethrown, so TryReadFilesAsync only sees false.
                if (!token.IsCancellationRequested)
                {
                    _progressViewModel?.ProgressFinished();
                    _userInteraction.DisplayError("Cannot Open Options File.", exception.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Reports the data log read errors.
        /// </summary>
        private void ReportDataLogReadErrors(string title)
        {
            // The progress dialog's interaction is used when there is one, otherwise the main
            // interaction.
            if (_dataLogFileOpenMessages.Count > 0)
            {
                (_progressViewUserInteraction ?? _userInteraction).InformUserAndWaitForAcknowledgement(title, string.Join("\n", _dataLogFileOpenMessages));
            }
            // Both are reset on every call, so old messages or a closed dialog never carry over to
            // the next report.
            _dataLogFileOpenMessages.Clear();
            _progressViewUserInteraction = null;
        }

        /// <summary>
        /// Setups the view models.
        /// </summary>
        private void SetupViewModels()
        {
            // Cursor text is always taken from the first source's log, so at least one source must
            // exist.
            _cursorTextProvider.DataLog = DataLogOptions.Sources[0].DataLog;
            _cursorTextProvider.DataLogOptions = DataLogOptions;
            // The chart spans from the earliest original start time to the last update time across
            // all sources.
            ChartViewModel = new ChartViewModel(_cursorTextProvider, DataLogOptions, DataLogOptions.EarliestOriginalStartTime, DataLogOptions.LastUpdateTime);
            PlotLegendViewModel = new PlotLegendViewModel(DataLogOptions, WpfApplicationProperties.Singleton.DefaultDataLogPlotLegendConfiguration.DeepCopy(), ChartViewModel.PlotViewModels, PlotLegendConfigurationAction.All, showSignalRetrieveSettings: true, (IGapApiService)null, _userInteraction)
            {
                SetAsDefaultPlotLegendConfigurationRequested = SetDefaultPlotLegendConfiguration,
                RestoreDefaultPlotLegendConfigurationRequested = RestoreDefaultPlotLegendConfiguration,
                ShowPropertiesRequested = ShowProperties,
            };
            // Plots are added only after ChartViewModel exists, because AddPlot hands each plot to
            // it.
            AddPlotListeners(); 
        }

        private void SetDefaultPlotLegendConfiguration()
        {
            // Saves the current legend layout as the default used by later opens.
            WpfApplicationProperties.Singleton.DefaultDataLogPlotLegendConfiguration = PlotLegendViewModel.PlotLegendConfiguration.DeepCopy();
        }

        private void RestoreDefaultPlotLegendConfiguration()
        {
            // Applies the saved default layout to the current legend.
            PlotLegendViewModel.UpdatePlotLegendConfiguration(WpfApplicationProperties.Singleton.DefaultDataLogPlotLegendConfiguration);
        }

        private void CloseDataLogFile()
        {
            // With nothing open, this only clears the options file name and the chart.
            OptionsFileName = null;
            if (DataLogOptions != null)
            {
                // Plot listeners are removed while both the options and the chart still exist,
                // because RemovePlotListeners reads both.
                RemovePlotListeners();
                DataLogOptions.Sources.CollectionChanged -= Sources_CollectionChanged;
                DataLogOptions.Dispose();
                // The setter detaches the remaining source and options handlers.
                DataLogOptions = null;
            }

            ChartViewModel?.RemoveDescriptor();
            // Clearing the chart also clears the zoom ribbon through the ChartViewModel setter.
            ChartViewModel = null;
            SignalPropertyChanged("TrendChartTitle");
        }

        private bool CheckCompatibility(string fileName)
        {
            // A file that DataLogBase reports as not standalone is refused, with an error naming
            // it as legacy.
            if(!DataLogBase.IsStandalone(fileName))
            {
                _userInteraction.DisplayError("Error", $"The datalog {Path.GetFileName(fileName)} is a legacy version that cannot be displayed in the data log viewer.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the view model can be closed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        public bool CanClose(object parameter)
        {
            // Without loaded options or unsaved changes, closing is always allowed and no question
            // is asked.
            if (DataLogOptions != null && DataLogOptions.HasChanges)
            {
                // While the save prompt is up, a second close request returns false instead of
                // asking again. The flag is reset once the prompt has been answered.
                if (_closingInProcess)
                {
                    return false;
                }
                // Set before the prompt opens and cleared on every answer.
                _closingInProcess = true;

                var result = _userInteraction.AskUserYesNoCancel(null, "You have unsaved changes to the data log options. Would you like to save the changes?");
                if (result == UserSelection.Cancel)
                {
                    _closingInProcess = false;
                    return false;
                }

                // Yes saves, which may open the Save As dialog when there is no options file yet.
                // The method then returns true.
                if (result == UserSelection.Yes)
                {
                    SaveOptions();
                    _closingInProcess = false;
                }
                else
                {
                    // No throws the changes away by clearing the change flag, so later checks do
                    // not ask again.
                    _closingInProcess = false;
                    DataLogOptions?.ClearChanges();
                }
            }
            return true;
        }

        /// <summary>
        /// Closes the data log file.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Closing(object parameter)
        {
        }

        private void AddPlotListeners()
        {
            // Subscribes to future plot changes, then adds the plots that already exist. Each plot
            // gets exactly one view model this way.
            DataLogOptions.PlotAdded += AddPlot;
            DataLogOptions.PlotRemoved += RemovePlot;
            DataLogOptions.PlotOrderChanged += ReorderPlots;

            foreach (var plotMap in DataLogOptions.PlotDataLogSourceMaps)
            {
                AddPlot(plotMap.Plot, plotMap.DataLogSource);
            }
        }

        private void RemovePlotListeners()
        {
            // Unsubscribes first, then removes every mapped plot from the chart and from
            // _plotViewModels.
            DataLogOptions.PlotAdded -= AddPlot;
            DataLogOptions.PlotRemoved -= RemovePlot;
            DataLogOptions.PlotOrderChanged -= ReorderPlots;

            foreach (var plotMap in DataLogOptions.PlotDataLogSourceMaps)
            {
                RemovePlot(plotMap.Plot, plotMap.DataLogSource);
            }
        }

        private void AddPlot(Plot plot, DataLogSource dataLogSource)
        {
            // Adds the plot to the chart for its source, with that source's overlay shift.
            var plotViewModel = ChartViewModel.AddPlot(plot, dataLogSource.DataLog, dataLogSource, () => false, dataLogSource.OverlayShift);
            _plotViewModels.Add(plotViewModel);
            // The plot's scale is set from its data once the plot is in the chart.
            plotViewModel.InitializePlotScaleFromDataSeries();
            // Any messages gathered so far are shown under the "Adding Plot Error" title.
            ReportDataLogReadErrors("Adding Plot Error");
        }

        private void RemovePlot(Plot plot, DataLogSource dataLogSource)
        {
            // Works when the chart is already gone. Only the first view model for the plot is
            // removed from the list.
            ChartViewModel?.RemovePlot(plot);
            var plotListToRemoveFrom = _plotViewModels;
            var deletedPlotViewModel = plotListToRemoveFrom.FirstOrDefault(plotViewModel => plotViewModel.Plot == plot);
            if (deletedPlotViewModel != null)
            {
                plotListToRemoveFrom.Remove(deletedPlotViewModel);
            }
        }

        private void ReorderPlots()
        {
            // Passes the new plot order on to the chart.
            ChartViewModel.ReorderPlots();
        }

        /// <summary>
        /// Determines if the SaveOptions can run.
        /// </summary>
        /// <returns>True if the SaveOptions can run.</returns>
        public bool CanSaveOptions()
        {
            // Save is enabled only when there are unsaved changes.
            return DataLogOptions != null && DataLogOptions.HasChanges;
        }

        /// <summary>
        /// Save options to an options file
        /// </summary>
        public void SaveOptions()
        {
            // With no options file yet, SaveOptionsAs asks for one. It sets OptionsFileName and
            // then calls back into this method.
            if (string.IsNullOrEmpty(OptionsFileName))
            {
                SaveOptionsAs();
            }
            else
            {
                // Save is given the path without its extension. For example, "logs\run.wdlop"
                // becomes "logs\run". A failed save is reported and the changes stay unsaved.
                try
                {
                    // A failed save is caught and shown, and the change flag is left as it was.
                    DataLogOptions.Save(Path.Combine(Path.GetDirectoryName(OptionsFileName), Path.GetFileNameWithoutExtension(OptionsFileName)));
                }
                catch (Exception exception)
                {
                    _userInteraction.DisplayError("Cannot Save Options File.", exception.Message);
                }
            }
        }

        /// <summary>
        /// Determines if the SaveOptionsAs can run.
        /// </summary>
        /// <returns>True if the SaveOptionsAs can run.</returns>
        public bool CanSaveOptionsAs()
        {
            // Save As only needs loaded options, changed or not.
            return DataLogOptions != null;
        }

        /// <summary>
        /// Save options to an options file
        /// </summary>
        public void SaveOptionsAs()
        {
            // Grab the initial directory from the first dataLog sources filePath.
            string initialDirectory = Path.GetDirectoryName(DataLogOptions.Sources[0].FilePaths[0]);
            string fileName;
            // The dialog suggests the current options file name. Cancelling returns with nothing
            // saved.
            if (!_userInteraction.PromptToSaveDataLogOptionsFile(out fileName, OptionsFileName, initialDirectory, "Save Configuration"))
            {
                return;
            }

            // Set if any source file lives in a different folder from the chosen options file,
            // compared without regard to case. For example, options in C:\a and a log in C:\b set
            // it. The break only leaves the inner loop.
            bool locationChangeRequired = false;
            foreach (var source in DataLogOptions.Sources)
            {
                foreach (var file in source.FilePaths)
                {
                    if (!Path.GetDirectoryName(file).Equals(Path.GetDirectoryName(fileName), StringComparison.InvariantCultureIgnoreCase))
                    {
                        locationChangeRequired = true;
                        break;
                    }
                }
            }

            // The user may go ahead despite the folder warning, or stop without saving.
            if (locationChangeRequired && !_userInteraction.WarnUserYesNo(null, "One or more data log source files are not located in the same folder as the options file selected. You may be unable to open this file in the future. \n\nSave the options file anyway?"))
            {
                return;
            }

            // The name is set before SaveOptions, so SaveOptions saves straight to it and does not
            // call SaveOptionsAs again.
            OptionsFileName = fileName;
            SaveOptions();
            // The MRU list and the last used folder are updated even when SaveOptions reported an
            // error.
            _updateMru(fileName);
            WpfApplicationProperties.Singleton.LastDataLogFileDirectory = Path.GetDirectoryName(OptionsFileName);
        }

        /// <summary>
        /// Determines if the shift left can run.
        /// </summary>
        /// <returns>True if the shift left can run.</returns>
        public bool CanShiftLeft(object parameter)
        {
            // Both shift commands need a selected source and a float step. ShiftLeft and
            // ShiftRight cast the parameter to float on that basis.
            return (SelectedDataLogSource != null &&  parameter is float);
        }

        /// <summary>
        /// Shifts the data log source series to the left by increment
        /// </summary>
        /// <param name="increment"></param>
        public void ShiftLeft(object increment)
        {
            // Moves the selected source by the step. The source's PropertyChanged then redraws its
            // plots through DataLogSourcePropertyChanged.
            DataLogOptions.ShiftDataLogSourceLeft(SelectedDataLogSource, (float)increment);
        }

        /// <summary>
        /// Determines if the shift right can run.
        /// </summary>
        /// <returns>True if the shift right can run.</returns>
        public bool CanShiftRight(object parameter)
        {
            return (SelectedDataLogSource != null && parameter is float );
        }

        /// <summary>
        /// Shifts the data log source series to the right by increment
        /// </summary>
        /// <param name="increment"></param>
        public void ShiftRight(object increment)
        {
            DataLogOptions.ShiftDataLogSourceRight(SelectedDataLogSource, (float)increment);
        }

        /// <summary>
        /// Determines if the ShowProperties can run.
        /// </summary>
        /// <returns>True if the ShowProperties can run.</returns>
        public bool CanShowProperties()
        {
            return ChartViewModel != null;
        }

        /// <summary>
        /// Shows the properties.
        /// </summary>
        public void ShowProperties()
        {
            // Ignored while a properties dialog is already pending or open.
            if(_showingProperties)
            {
                return;
            }
            // The wait cursor is released in ShowPropertiesAsync's finally block.
            _userInteraction.Wait();
            ShowPropertiesAsync();
        }

        private async void ShowPropertiesAsync()
        {
            try
            {
                // The flag is set before the delay, so calls made during the 50 ms wait are
                // ignored.
                _showingProperties = true;
                await Task.Delay(50);
                // The dialog gets the merge and overlay methods so files can be added from inside
                // it. It is disposed once the modal dialog closes.
                using (var dataLogPropertiesViewModel = new DataLogPropertiesViewModel(DataLogOptions, MergeDataLogFile, OverlayDataLogFile, ChartViewModel.PlotViewModels, LicenseProvider.IsAdvancedLicenseAuthorized, _serviceProvider))
                {
                    dataLogPropertiesViewModel.PropertyChanged += DataLogPropertiesChanged;
                    _userInteraction.ShowDialog(dataLogPropertiesViewModel);
                    if (dataLogPropertiesViewModel != null)
                    {
                        // The handler is detached before the dialog is disposed, so a closed
                        // dialog no longer refreshes the title.
                        dataLogPropertiesViewModel.PropertyChanged -= DataLogPropertiesChanged;
                    }
                }
            }
            finally
            {
                _userInteraction.StopWaiting();
                _showingProperties = false;
            }
        }

        /// <summary>
        /// Determines if the Export can run.
        /// </summary>
        /// <returns>True if the Export can run.</returns>
        public bool CanExport()
        {
            // Export needs both a chart and loaded options.
            return ChartViewModel != null && DataLogOptions != null;
        }

        /// <summary>
        /// Show the Export options dialog.
        /// </summary>
        public void Export()
        {
            // The dialog calls GetExportDescriptor with the options the user picks.
            using (var exportOptionsViewModel = new ExportOptionsViewModel(GetExportDescriptor, WpfApplicationProperties.Singleton.TrendExportOptions, true, LicenseProvider.IsAdvancedLicenseAuthorized))
            {
                _userInteraction.ShowDialog(exportOptionsViewModel);
            }
        }

        private ExportDescriptor GetExportDescriptor(ITrendExportOptions trendExportOptions)
        {
            // Stored first because GetParameterValueSampleProviders reads the chosen parameter
            // options back from this setting.
            WpfApplicationProperties.Singleton.TrendExportOptions = trendExportOptions;

            DateTime startTime;
            TimeSpan timeSpan = new TimeSpan();
            switch (trendExportOptions.ExportSamples)
            {
                // Visible exports the chart's current horizontal range.
                case TrendExportSamples.Visible:
                    startTime = ChartViewModel.HorizontalRange.Min;
                    timeSpan = ChartViewModel.TimeSpan;
                    break;
                case TrendExportSamples.Cursor:
                    // Cursor exports from the earlier cursor to the later one. For example,
                    // cursors at 10:05 and 10:02 give a start of 10:02 and a span of 3 minutes.
                    startTime = ChartViewModel.Cursor1Date < ChartViewModel.Cursor2Date ? ChartViewModel.Cursor1Date : ChartViewModel.Cursor2Date;
                    var endTime = (ChartViewModel.Cursor1Date < ChartViewModel.Cursor2Date) ? ChartViewModel.Cursor2Date : ChartViewModel.Cursor1Date;
                    timeSpan = endTime - startTime;
                    break;
                default:
                    // Whole log: several sources start at DataLogBuffer.DataLogMinDate, and a
                    // single source starts at its original start time. The span is the longest
                    // log, e.g. logs of 2 h and 3 h give 3 h.
                    startTime = (DataLogSources.Count > 1) ? DataLogBuffer.DataLogMinDate : DataLogSources[0].OriginalStartTime;
                    foreach(var source in DataLogSources)
                    {
                        var logTimeSpan = source.LastUpdateTime - source.OriginalStartTime;
                        if(logTimeSpan > timeSpan)
                        {
                            timeSpan = logTimeSpan;
                        }
                    }
                    break;
            }

            // The resample rate is 0 when resampling is off. Overlay mode is on for more than one
            // source. Date-time stamps are used only for a single source whose data is time
            // stamped.
            return new ExportDescriptor(startTime, timeSpan, trendExportOptions.ResampleDataLog ? trendExportOptions.ResampleRateSeconds : 0f,
                                        GetParameterValueSampleProviders(startTime, timeSpan),
                                        overlayMode: DataLogSources.Count > 1, DataLogOptions.Sources.Count == 1 && DataLogOptions.Sources[0].DataLog.IsDateTimeStampedData, true);
        }

        private List<IParameterValueSampleProvider> GetParameterValueSampleProviders(DateTime startTime, TimeSpan timeSpan)
        {
            // All exports every parameter in the logs. Any other choice exports only the plots
            // shown on the chart.
            if (WpfApplicationProperties.Singleton.TrendExportOptions.ExportParameters == TrendExportParameters.All)
            {
                return GetAllParameterValueSampleProviders(startTime, timeSpan);
            }

            return GetChartedParameterValueSampleProviders(startTime, timeSpan);
        }

        private List<IParameterValueSampleProvider> GetAllParameterValueSampleProviders(DateTime startTime, TimeSpan timeSpan)
        {
            var parameterValueSampleProviders = new List<IParameterValueSampleProvider>();
            // Filtered lazily. Used only when calculated plots are included.
            var calculatedPlots = ChartViewModel.PlotViewModels.Where(plotVm => plotVm.Plot.IsCalculatedPlot);
            DateTime endTime = startTime + timeSpan;

            // Exporting calculated plots included in the chartviewmodel
            // since they are not in the calculation log. 
            if (WpfApplicationProperties.Singleton.TrendExportOptions.IncludeCalculatedPlots)
            {
                // Each calculated plot is read back from its view model, offset by its source's
                // overlay shift plus time shift, over the window from startTime to endTime.
                foreach (var plotViewModel in calculatedPlots)
                {
                    var dataLogSource = DataLogOptions.GetDataLogSource(plotViewModel.Plot);
                    var parameterDescriptor = new DataLogParameterDescriptor(plotViewModel.Plot.ToolParameterName, plotViewModel.Plot.ParameterValueLog.ParameterDescriptor, plotViewModel.Label, plotViewModel.Units, plotViewModel.Plot.IsCalculatedPlot ? plotViewModel.Plot.ParameterValueLog.ValueDataType : null);
                    parameterValueSampleProviders.Add(new DataLogBufferValueSampleProvider(new PlotViewModelParameterValueSampleEnumerator(plotViewModel), parameterDescriptor, plotViewModel.DataLogSourceName, dataLogSource.OverlayShift + dataLogSource.TimeShift, startTime, endTime, plotViewModel.Plot.IsCalculatedPlot));
                }
            }

            // Exporting the charted plots.  The charted plots may contain plots that did not initially come from a primary data log
            // however they are in the calculation log as long as they do not use option file header arguments.
            List<IParameterValueSampleProvider> chartedParameterValueSampleProviders = GetChartedParameterValueSampleProviders(startTime, timeSpan);

            // Exporting the rest of the data log
            foreach (var dataLogSource in DataLogSources)
            {
                // Each source's start is moved by its time shift minus its overlay shift. For
                // example, a 5 s time shift and a 2 s overlay shift move it by 3 s. The charted
                // providers are passed to every call but are not added to the result here.
                var dataLog = dataLogSource.DataLog;
                var sourceStartTime = startTime + (dataLogSource.TimeShift - dataLogSource.OverlayShift);
                parameterValueSampleProviders.AddRange(dataLog.GetAllParameterValueSampleProviders(sourceStartTime, timeSpan, dataLogSource.SourceName, dataLogSource.OverlayShift + dataLogSource.TimeShift, chartedParameterValueSampleProviders));
            }

            return parameterValueSampleProviders;
        }

        private List<IParameterValueSampleProvider> GetChartedParameterValueSampleProviders(DateTime startTime, TimeSpan timeSpan)
        {
            var parameterValueSampleProviders = new List<IParameterValueSampleProvider>();
            // Only plots that are shown are exported. Each window starts at startTime plus the
            // source's time shift and lasts timeSpan.
            foreach (var plotViewModel in ChartViewModel.PlotViewModels.Where(plotVm => plotVm.Show))
            {
                var dataLogSource = DataLogOptions.GetDataLogSource(plotViewModel.Plot);
                var plotStartTime = startTime + dataLogSource.TimeShift;
                var endTime = plotStartTime + timeSpan;
                var parameterDescriptor = new DataLogParameterDescriptor(plotViewModel.Plot.ToolParameterName, plotViewModel.Plot.ParameterValueLog.ParameterDescriptor, plotViewModel.Label, plotViewModel.Units, plotViewModel.Plot.IsCalculatedPlot ? plotViewModel.Plot.ParameterValueLog.ValueDataType : null);
                parameterValueSampleProviders.Add(new DataLogBufferValueSampleProvider(new PlotViewModelParameterValueSampleEnumerator(plotViewModel), parameterDescriptor, plotViewModel.DataLogSourceName, dataLogSource.TimeShift, plotStartTime, endTime, plotViewModel.Plot.IsCalculatedPlot));
            }

            return parameterValueSampleProviders;
        }

        /// <summary>
        /// Handles the CollectionChanged event of the Sources control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void Sources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps the PropertyChanged handlers in step with the source list. Only Add and Remove
            // are handled.
            if(e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach(var item in e.NewItems)
                {
                    ((DataLogSource)item).PropertyChanged += DataLogSourcePropertyChanged;
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    ((DataLogSource)item).PropertyChanged -= DataLogSourcePropertyChanged;
                }
            }

            // Adding or removing a source can switch overlay mode on or off.
            SignalPropertyChanged("IsOverlayMode");
        }

        private void DataLogSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only time shift, overlay state, overlay shift or file list changes redraw the plots.
            // Other property changes are ignored.
            if (e.PropertyName.Equals("TimeShift") || e.PropertyName.Equals("IsOverlaid") || e.PropertyName.Equals("OverlayShift") || e.PropertyName.Equals("FilePaths"))
            {
                var dataLogSource = sender as DataLogSource;
                // Only the plots belonging to the changed source are redrawn, using its overlay
                // shift.
                ChartViewModel?.UpdateDataSeries(dataLogSource.OverlayShift, GetMatchingPlotViewModels(_dataLogOptions.GetPlots(dataLogSource)));
            }
        }

        private IEnumerable<PlotViewModelBase> GetMatchingPlotViewModels(IEnumerable<Plot> plots)
        {
            // Evaluated lazily, when the chart walks the result, against the list contents at that
            // moment.
            return _plotViewModels.Where(pvm => plots.Contains(pvm.Plot));
        }

        private void DataLogOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Passes the options' selection change on to bindings on SelectedDataLogSource.
            if(e.PropertyName.Equals("SelectedSource"))
            {
                SignalPropertyChanged("SelectedDataLogSource");
            }
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            // Does nothing when no one is listening.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        /// <summary>
        /// Determines if the user's prompt for data log file open actions needs to be prompted
        /// </summary>
        /// <param name="existingDataLogAction"></param>
        /// <returns></returns>
        private DataLogFileOpenAction GetDataLogFileOpenAction(bool existingDataLogAction)
        {
            // The saved default is used as is unless it is AlwaysPrompt, in which case the user
            // chooses.
            var dataLogFileOpenAction = WpfApplicationProperties.Singleton.DefaultDataLogFileOpenAction;

            if (dataLogFileOpenAction == DataLogFileOpenAction.AlwaysPrompt)
            {
                // existingDataLogAction is passed to the prompt: true for a drop onto the viewer,
                // false for a multi-file open from the dialog.
                dataLogFileOpenAction = _userInteraction.PromptForDataLogFileOpenAction(existingDataLogAction);
            }

            return dataLogFileOpenAction;
        }

        /// <summary>
        /// Drag and Drop open files event handler
        /// </summary>
        /// <param name="dropInfo"></param>
        public void DragOver(IDropInfo dropInfo)
        {
            // The adapter decides what drop effect to show for file data. Any other payload is
            // refused.
            if (dropInfo.Data is IDataObject dataObject)
            {
                dropInfo.Effects = _fileDropAdapter.GetDragDropEffects(dataObject);
            }
            else
            {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Drag and Drop open files event handler
        /// </summary>
        /// <param name="dropInfo"></param>
        public void Drop(IDropInfo dropInfo)
        {
            // The adapter pulls the data log files out of the dropped data before the action is
            // chosen.
            string[] files = _fileDropAdapter.ExtractDataLogFiles(dropInfo.Data as IDataObject);
            var dataLogFileOpenAction = GetDataLogFileOpenAction(existingDataLogAction: true);

            // Open merges the dropped files into the selected source. With no source selected,
            // MergeDataLogFile checks against the first source's extension. Without loaded
            // options, neither branch does anything.
            if(dataLogFileOpenAction == DataLogFileOpenAction.Open)
            {
                if(CanMergeDataLogFile())
                {
                    MergeDataLogFile(SelectedDataLogSource, files.ToArray());
                }
            }
            else if (dataLogFileOpenAction == DataLogFileOpenAction.Overlay && CanOverlayDataLogFile())
            {
                // Overlay adds the dropped files as new sources.
                OverlayDataLogFile(files.ToArray());
            }
        }

        /// <summary>
        /// Drag and Drop open files event handler
        /// </summary>
        /// <param name="dropInfo"></param>
        public void DragEnter(IDropInfo dropInfo)
        {

        }

        /// <summary>
        /// Drag and Drop open files event handler
        /// </summary>
        /// <param name="dropInfo"></param>
        public void DragLeave(IDropInfo dropInfo)
        {
            
        }

        /// <summary>
        /// Drag and Drop open files event handler
        /// </summary>
        /// <param name="dropHintInfo"></param>
        public void DropHint(IDropHintInfo dropHintInfo)
        {
            
        }
    }
}
