using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolOptions.Services;

namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// What the data log window shows and its options file keeps: the data log sources (each one
    /// or more files merged; several sources are overlaid), the plots and the source each one
    /// draws from, the window title, the time span shown and the cursors. The chart reads it as
    /// its trend options, the plot lists as their plot provider.
    /// </summary>
    public partial class DataLogOptions : ITrendOptions, IPlotProvider, IDisposable
    {
        /// <summary>
        /// How many plots a chart holds without an advanced licence.
        /// </summary>
        public const int BasicLicensePlotLimit = 3;

        [JsonProperty("Sources")]
        private ObservableCollection<DataLogSource> _sources = new ObservableCollection<DataLogSource>();

        [JsonProperty("PlotDataLogSourceMaps")]
        private List<PlotDataLogSourceMap> _plotDataLogSourceMaps = new List<PlotDataLogSourceMap>();

        [JsonProperty("WindowTitle")]
        private string _windowTitle;

        [JsonProperty("TimeSpan")]
        private System.TimeSpan _timeSpan;

        [JsonProperty("VisualStartTime")]
        private DateTime _visualStartTime;

        [JsonProperty("VisualEndTime")]
        private DateTime _visualEndTime;

        [JsonProperty("Cursor1Pos")]
        private double _cursor1Pos;

        [JsonProperty("Cursor2Pos")]
        private double _cursor2Pos;

        [JsonProperty("SampleRate")]
        private int _sampleRate = TrendChartDescriptor.DefaultSampleRate;

        [JsonProperty("SelectedSourceName")]
        private string _selectedSourceName;

        private ObservableCollection<DataLogSource> _attachedSources;

        private DataLogSource _selectedSource;

        private bool _isFrozen;

        private bool _hasChanges;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with the plot and its source when a plot was added.
        /// </summary>
        public event Action<Plot, DataLogSource> PlotAdded;

        /// <summary>
        /// Raised with the plot and its source when a plot was removed.
        /// </summary>
        public event Action<Plot, DataLogSource> PlotRemoved;

        /// <summary>
        /// Raised when the order of the plots changed.
        /// </summary>
        public event Action PlotOrderChanged;

        #region Opening

        /// <summary>
        /// Options of one source merging the files.
        /// </summary>
        /// <param name="fileCount">How many files the whole operation opens, for the progress.</param>
        public static async Task<DataLogOptions> CreateAsync(string[] filePaths, int fileCount, IProgress<OpenDataLogSourceProgressInfo> progress, CancellationToken cancellationToken,
            Action<string> informUser)
        {
            var options = new DataLogOptions();
            var source = new DataLogSource(filePaths, DataLogSource.GetSourceName(0));
            try
            {
                await source.OpenAsync(fileCount, progress, cancellationToken, informUser);
            }
            catch
            {
                source.Dispose();
                throw;
            }
            options._sources.Add(source);
            options.AttachSources();
            options._selectedSource = source;
            options._timeSpan = options.GetWholeTimeSpan();
            options._hasChanges = false;
            return options;
        }

        /// <summary>
        /// Reads the options file; its sources' files are looked for where they were saved, else
        /// beside the options file (<see cref="HasMissingFiles"/> tells of those found in neither).
        /// The sources are opened by <see cref="InitializeAsync"/>.
        /// </summary>
        public static async Task<DataLogOptions> OpenAsync(string optionsFilePath)
        {
            var options = await Task.Run(() => (DataLogOptions)new JsonFileService().LoadOptions(OptionsType.DataLog, optionsFilePath));
            var folder = Path.GetDirectoryName(optionsFilePath);
            foreach (var source in options._sources)
            {
                source.CheckFiles(folder);
            }
            return options;
        }

        /// <summary>
        /// Opens the sources of options read from a file and gives each plot the log of its
        /// parameter in its source; a plot whose source or parameter is gone is left out, and
        /// without an advanced licence only the first plots up to the limit are kept (informUser
        /// is told of both).
        /// </summary>
        public static async Task<DataLogOptions> InitializeAsync(DataLogOptions options, IProgress<OpenDataLogSourceProgressInfo> progress, CancellationToken cancellationToken,
            Action<string> informUser, bool allowUnlimitedPlots)
        {
            if (options._sources.Count == 0)
            {
                throw new InvalidDataException("The data log options name no data log source.");
            }
            int fileCount = options._sources.Sum(source => source.FilePaths.Count);
            foreach (var source in options._sources)
            {
                await source.OpenAsync(fileCount, progress, cancellationToken, informUser);
            }

            var maps = options._plotDataLogSourceMaps.Where(map => map?.Plot != null).ToList();
            options._plotDataLogSourceMaps = new List<PlotDataLogSourceMap>();
            foreach (var map in maps)
            {
                if (!allowUnlimitedPlots && options._plotDataLogSourceMaps.Count >= BasicLicensePlotLimit)
                {
                    informUser?.Invoke(string.Format("Only {0} plots are allowed on a chart with the Basic license; the plot of {1} is left out.", BasicLicensePlotLimit, map.Plot.ToolParameterName));
                    continue;
                }
                var source = options._sources.FirstOrDefault(candidate => candidate.SourceName == map.SourceName) ?? (options._sources.Count == 1 ? options._sources[0] : null);
                if (source == null)
                {
                    informUser?.Invoke(string.Format("The data log source {0} of the plot of {1} is not in the options; the plot is left out.", map.SourceName, map.Plot.ToolParameterName));
                    continue;
                }
                if (!(map.Plot.ParameterValueLog is CalculatedParameterValueLog))
                {
                    var log = source.DataLog?.ParameterValueLogs[map.Plot.ToolParameterName];
                    if (log == null)
                    {
                        informUser?.Invoke(string.Format("{0} is not logged in the data log source {1}; its plot is left out.", map.Plot.ToolParameterName, source.SourceName));
                        continue;
                    }
                    CopyPresentation(map.Plot.ParameterValueLog, log);
                    map.Plot.UseParameterValueLog(log);
                }
                else
                {
                    // A calculated plot reads its variables from the sources.
                    ((CalculatedParameterValueLog)map.Plot.ParameterValueLog).ExpressionEvaluator?.Initialize(options._sources);
                }
                map.DataLogSource = source;
                options._plotDataLogSourceMaps.Add(map);
                map.Plot.PlotChanged += options.PlotChanged;
            }

            options.AttachSources();
            options._selectedSource = options._sources.FirstOrDefault(source => source.SourceName == options._selectedSourceName) ?? options._sources[0];
            if (options._timeSpan <= System.TimeSpan.Zero)
            {
                options._timeSpan = options.GetWholeTimeSpan();
            }
            options._hasChanges = false;
            return options;
        }

        /// <summary>
        /// Adds each file as a new source overlaid on those there are.
        /// </summary>
        /// <param name="fileCount">How many files the whole operation opens, for the progress.</param>
        public async Task OverlayFilesAsync(string[] filePaths, int fileCount, IProgress<OpenDataLogSourceProgressInfo> progress, CancellationToken cancellationToken,
            Action<string> informUser)
        {
            foreach (var filePath in filePaths)
            {
                var source = new DataLogSource(new[] { filePath }, GetNewSourceName());
                try
                {
                    await source.OpenAsync(fileCount, progress, cancellationToken, informUser);
                }
                catch
                {
                    source.Dispose();
                    throw;
                }
                _sources.Add(source);
            }
            UpdateOverlay();
        }

        /// <summary>
        /// Adds the files to the source and reads its files again; when that fails the source
        /// keeps the files it had.
        /// </summary>
        public async Task MergeFilesAsync(string[] filePaths, DataLogSource dataLogSource, IProgress<OpenDataLogSourceProgressInfo> progress, CancellationToken cancellationToken,
            Action<string> informUser)
        {
            var added = filePaths.Where(filePath => !dataLogSource.FilePaths.Contains(filePath)).ToList();
            foreach (var filePath in added)
            {
                dataLogSource.AddFile(filePath);
            }
            try
            {
                await dataLogSource.OpenAsync(dataLogSource.FilePaths.Count, progress, cancellationToken, informUser);
            }
            catch
            {
                dataLogSource.RemoveFiles(added);
                throw;
            }
            dataLogSource.SignalFilesRead();
            UpdateOverlay();
            MarkChanged();
        }

        #endregion

        #region Sources

        public ObservableCollection<DataLogSource> Sources => _sources;

        /// <summary>
        /// The source whose parameters are offered for new plots.
        /// </summary>
        public DataLogSource SelectedSource
        {
            get { return _selectedSource; }
            set
            {
                if (_selectedSource == value)
                {
                    return;
                }
                _selectedSource = value;
                _selectedSourceName = value?.SourceName;
                SignalPropertyChanged(nameof(SelectedSource));
            }
        }

        /// <summary>
        /// True when several sources are shown over one another.
        /// </summary>
        public bool IsOverlayed => _sources.Count > 1;

        /// <summary>
        /// True when some source has files that were not found.
        /// </summary>
        public bool HasMissingFiles => _sources.Any(source => source.MissingFilePaths.Count > 0);

        /// <summary>
        /// The plots and the sources they draw from, in the order the plots are drawn.
        /// </summary>
        public IList<PlotDataLogSourceMap> PlotDataLogSourceMaps => _plotDataLogSourceMaps;

        public string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                if (_windowTitle == value)
                {
                    return;
                }
                _windowTitle = value;
                SignalPropertyChanged(nameof(WindowTitle));
                MarkChanged();
            }
        }

        /// <summary>
        /// When the first sample of the sources is shown.
        /// </summary>
        public DateTime EarliestOriginalStartTime
        {
            get
            {
                var opened = _sources.Where(source => source.DataLog != null).ToList();
                return opened.Count == 0 ? DataLogBuffer.DataLogMinDate : opened.Min(source => source.OriginalStartTime + source.OverlayShift);
            }
        }

        /// <summary>
        /// When the last sample of the sources is shown.
        /// </summary>
        public DateTime LastUpdateTime
        {
            get
            {
                var opened = _sources.Where(source => source.DataLog != null).ToList();
                return opened.Count == 0 ? DataLogBuffer.DataLogMinDate : opened.Max(source => source.LastUpdateTime + source.OverlayShift);
            }
        }

        /// <summary>
        /// Takes the source, its plots first, out of the options.
        /// </summary>
        public void RemoveDataLogSource(DataLogSource dataLogSource)
        {
            foreach (var plot in GetPlots(dataLogSource).ToList())
            {
                RemovePlot(plot);
            }
            if (!_sources.Remove(dataLogSource))
            {
                return;
            }
            dataLogSource.Dispose();
            if (_selectedSource == dataLogSource)
            {
                SelectedSource = _sources.FirstOrDefault();
            }
        }

        public void ShiftDataLogSourceLeft(DataLogSource dataLogSource, float seconds)
        {
            dataLogSource.TimeShift -= System.TimeSpan.FromSeconds(seconds);
        }

        public void ShiftDataLogSourceRight(DataLogSource dataLogSource, float seconds)
        {
            dataLogSource.TimeShift += System.TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// The plots drawing from the source.
        /// </summary>
        public IEnumerable<Plot> GetPlots(DataLogSource dataLogSource)
        {
            return _plotDataLogSourceMaps.Where(map => map.DataLogSource == dataLogSource).Select(map => map.Plot).ToList();
        }

        /// <summary>
        /// The source the plot draws from.
        /// </summary>
        public DataLogSource GetDataLogSource(Plot plot)
        {
            return _plotDataLogSourceMaps.FirstOrDefault(map => map.Plot == plot)?.DataLogSource;
        }

        #endregion

        #region Changes and saving

        /// <summary>
        /// True when the options changed since they were created, read or saved.
        /// </summary>
        public bool HasChanges => _hasChanges;

        public void ClearChanges()
        {
            _hasChanges = false;
        }

        /// <summary>
        /// Saves the options under the path (given without its extension) with the options file
        /// extension.
        /// </summary>
        public void Save(string filePathWithoutExtension)
        {
            _selectedSourceName = _selectedSource?.SourceName;
            // A map keeps its source's name as it was made: sources renamed since are named anew.
            _plotDataLogSourceMaps = _plotDataLogSourceMaps.Select(map => map.DataLogSource != null && map.SourceName != map.DataLogSource.SourceName
                ? new PlotDataLogSourceMap(map.Plot, map.DataLogSource)
                : map).ToList();
            // The file keeps each plot with the name of its parameter only: the parameter's
            // description comes from the data log file when the options are opened again.
            var maps = _plotDataLogSourceMaps;
            _plotDataLogSourceMaps = maps.Select(map => map.DataLogSource == null ? map : new PlotDataLogSourceMap(GetSavedPlot(map.Plot), map.DataLogSource)).ToList();
            try
            {
                new JsonFileService().SaveOptions(OptionsType.DataLog, this, filePathWithoutExtension + JsonFileService.DataLogOptionsFileExtension);
            }
            finally
            {
                _plotDataLogSourceMaps = maps;
            }
            ClearChanges();
        }

        #endregion

        #region ITrendOptions

        public double Cursor1Pos
        {
            get { return _cursor1Pos; }
            set
            {
                _cursor1Pos = value;
                SignalPropertyChanged(nameof(Cursor1Pos));
            }
        }

        public double Cursor2Pos
        {
            get { return _cursor2Pos; }
            set
            {
                _cursor2Pos = value;
                SignalPropertyChanged(nameof(Cursor2Pos));
            }
        }

        /// <summary>
        /// The time range shown; the default range until the user pans or zooms.
        /// </summary>
        public Range<DateTime> VisualHorizontalRange
        {
            get { return _visualEndTime > _visualStartTime ? new Range<DateTime>(_visualStartTime, _visualEndTime) : DefaultHorizontalRange; }
            set
            {
                _visualStartTime = value.Min;
                _visualEndTime = value.Max;
                SignalPropertyChanged(nameof(VisualHorizontalRange));
            }
        }

        /// <summary>
        /// The time span from the first sample shown.
        /// </summary>
        public Range<DateTime> DefaultHorizontalRange
        {
            get
            {
                var start = EarliestOriginalStartTime;
                return new Range<DateTime>(start, start + (_timeSpan > System.TimeSpan.Zero ? _timeSpan : GetWholeTimeSpan()));
            }
        }

        public System.TimeSpan TimeSpan
        {
            get { return _timeSpan; }
            set
            {
                if (_timeSpan == value)
                {
                    return;
                }
                _timeSpan = value;
                SignalPropertyChanged(nameof(TimeSpan));
                MarkChanged();
            }
        }

        /// <summary>
        /// A data log does not move on with new samples; the chart keeps it for its own use.
        /// </summary>
        public bool IsFrozen
        {
            get { return _isFrozen; }
            set
            {
                _isFrozen = value;
                SignalPropertyChanged(nameof(IsFrozen));
            }
        }

        public int SampleRate => _sampleRate;

        /// <summary>
        /// A plot of a data log shows all its samples.
        /// </summary>
        public int? MaxSampleCount => null;

        public IList<Plot> Plots => _plotDataLogSourceMaps.Select(map => map.Plot).ToList();

        #endregion

        #region IPlotProvider

        /// <summary>
        /// The logs of all the sources.
        /// </summary>
        public IEnumerable<ParameterValueLog> ParameterValueLogs => _sources.SelectMany(source => source.ParameterValueLogs).ToList();

        public SerializableColor GetNextColor()
        {
            return PlotColorGenerator.Singleton.GetNextColor(Plots);
        }

        /// <summary>
        /// Adds the plot, drawing from the source whose log it shows (a calculated plot from the
        /// selected source); each log is plotted once.
        /// </summary>
        public void AddPlot(Plot plot)
        {
            if (_plotDataLogSourceMaps.Any(map => map.Plot == plot || map.Plot.ParameterValueLog == plot.ParameterValueLog))
            {
                throw new InvalidOperationException(string.Format("{0} is already plotted on this chart.", plot.ToolParameterName));
            }
            var source = _sources.FirstOrDefault(candidate => candidate.ParameterValueLogs.Contains(plot.ParameterValueLog)) ?? _selectedSource ?? _sources.FirstOrDefault();
            if (source == null)
            {
                throw new InvalidOperationException("The data log has no source to plot from.");
            }
            _plotDataLogSourceMaps.Add(new PlotDataLogSourceMap(plot, source));
            plot.PlotChanged += PlotChanged;
            MarkChanged();
            PlotAdded?.Invoke(plot, source);
        }

        public void RemovePlot(Plot plot)
        {
            var map = _plotDataLogSourceMaps.FirstOrDefault(candidate => candidate.Plot == plot);
            if (map == null)
            {
                return;
            }
            _plotDataLogSourceMaps.Remove(map);
            plot.PlotChanged -= PlotChanged;
            MarkChanged();
            PlotRemoved?.Invoke(plot, map.DataLogSource);
        }

        public bool CanMovePlotUp(Plot plot)
        {
            return IndexOf(plot) > 0;
        }

        public void MovePlotUp(Plot plot)
        {
            SetPlotIndex(plot, IndexOf(plot) - 1);
        }

        public bool CanMovePlotDown(Plot plot)
        {
            int index = IndexOf(plot);
            return index >= 0 && index < _plotDataLogSourceMaps.Count - 1;
        }

        public void MovePlotDown(Plot plot)
        {
            SetPlotIndex(plot, IndexOf(plot) + 1);
        }

        /// <summary>
        /// Puts the plot at that position among the plots.
        /// </summary>
        public void SetPlotIndex(Plot plot, int index)
        {
            int current = IndexOf(plot);
            if (current < 0)
            {
                return;
            }
            index = Math.Max(0, Math.Min(index, _plotDataLogSourceMaps.Count - 1));
            if (index == current)
            {
                return;
            }
            var map = _plotDataLogSourceMaps[current];
            _plotDataLogSourceMaps.RemoveAt(current);
            _plotDataLogSourceMaps.Insert(index, map);
            MarkChanged();
            PlotOrderChanged?.Invoke();
        }

        #endregion

        public void Dispose()
        {
            foreach (var map in _plotDataLogSourceMaps)
            {
                map.Plot.PlotChanged -= PlotChanged;
            }
            DetachSources();
            foreach (var source in _sources)
            {
                source.Dispose();
            }
        }

        /// <summary>
        /// The plot as the options file keeps it: a calculated plot as it is (its expression names
        /// its variables), any other drawn the same way from a log that names its parameter, with
        /// the label and units the user gave it.
        /// </summary>
        private static Plot GetSavedPlot(Plot plot)
        {
            var log = plot.ParameterValueLog;
            if (log is CalculatedParameterValueLog)
            {
                return plot;
            }
            // Neither a description nor an enumeration: both come from the data log file.
            var savedLog = new ParameterValueLog(log.ToolParameterName, log.Label, log.Units, null, null);
            return new Plot(plot.Color, savedLog, plot.StartTime, plot.NumberFormat, plot.LinearInterpolate, plot.ShowSamples, plot.ScalePosition)
            {
                AutoScale = plot.AutoScale,
                ScaleLow = plot.ScaleLow,
                ScaleHigh = plot.ScaleHigh,
                BoldLineThickness = plot.BoldLineThickness,
                LabelOrientation = plot.LabelOrientation
            };
        }

        private int IndexOf(Plot plot)
        {
            return _plotDataLogSourceMaps.FindIndex(map => map.Plot == plot);
        }

        private System.TimeSpan GetWholeTimeSpan()
        {
            var span = LastUpdateTime - EarliestOriginalStartTime;
            return span > System.TimeSpan.Zero ? span : TrendChartDescriptor.DefaultTimeSpan;
        }

        /// <summary>
        /// A new source's name, one no source has.
        /// </summary>
        private string GetNewSourceName()
        {
            int index = _sources.Count;
            while (_sources.Any(source => source.SourceName == DataLogSource.GetSourceName(index)))
            {
                index++;
            }
            return DataLogSource.GetSourceName(index);
        }

        /// <summary>
        /// Several sources are all overlaid, each moved to start with the first; a single source
        /// is not.
        /// </summary>
        private void UpdateOverlay()
        {
            bool overlaid = _sources.Count > 1;
            var first = _sources.FirstOrDefault();
            var reference = first?.DataLog == null ? DataLogBuffer.DataLogMinDate : first.OriginalStartTime - first.TimeShift;
            foreach (var source in _sources)
            {
                source.AlignTo(reference);
                source.IsOverlaid = overlaid;
            }
        }

        /// <summary>
        /// The label (and units a parameter has no fixed units for) the user gave the plot go to
        /// the log it draws now.
        /// </summary>
        private static void CopyPresentation(ParameterValueLog saved, ParameterValueLog log)
        {
            if (saved == null || saved == log)
            {
                return;
            }
            if (saved.Label != null)
            {
                log.Label = saved.Label;
            }
            if (saved.Units != null && string.IsNullOrEmpty(log.ParameterDescriptor?.Units))
            {
                log.Units = saved.Units;
            }
        }

        private void AttachSources()
        {
            if (_attachedSources == _sources)
            {
                return;
            }
            DetachSources();
            _attachedSources = _sources;
            _attachedSources.CollectionChanged += SourcesCollectionChanged;
            foreach (var source in _attachedSources)
            {
                source.PropertyChanged += SourcePropertyChanged;
            }
            UpdateOverlay();
        }

        private void DetachSources()
        {
            if (_attachedSources == null)
            {
                return;
            }
            _attachedSources.CollectionChanged -= SourcesCollectionChanged;
            foreach (var source in _attachedSources)
            {
                source.PropertyChanged -= SourcePropertyChanged;
            }
            _attachedSources = null;
        }

        private void SourcesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var source in e.OldItems?.OfType<DataLogSource>() ?? Enumerable.Empty<DataLogSource>())
            {
                source.PropertyChanged -= SourcePropertyChanged;
            }
            foreach (var source in e.NewItems?.OfType<DataLogSource>() ?? Enumerable.Empty<DataLogSource>())
            {
                source.PropertyChanged += SourcePropertyChanged;
            }
            UpdateOverlay();
            SignalPropertyChanged(nameof(Sources));
            SignalPropertyChanged(nameof(IsOverlayed));
            MarkChanged();
        }

        private void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DataLogSource.TimeShift) || e.PropertyName == nameof(DataLogSource.IsOverlaid)
                || e.PropertyName == nameof(DataLogSource.FilePaths) || e.PropertyName == nameof(DataLogSource.SourceName))
            {
                MarkChanged();
            }
        }

        private void PlotChanged(Plot plot)
        {
            MarkChanged();
        }

        private void MarkChanged()
        {
            _hasChanges = true;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
