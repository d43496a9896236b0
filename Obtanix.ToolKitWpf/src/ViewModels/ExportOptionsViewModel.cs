using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool.Trending.Export;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// The export of a chart (a trend chart or a data log) to a CSV file: which parameters (those
    /// charted or all), which samples (all, those visible, those between the cursors), resampling
    /// (data logs) and calculated plots (advanced licence). Export asks for the file, has the
    /// chart describe what is exported with the options chosen, and writes it with a cancellable
    /// progress dialog.
    /// </summary>
    public class ExportOptionsViewModel : INotifyPropertyChanged, IDisposable
    {
        private const string CsvFileFilter = "Comma Separated Values (*.csv)|*.csv";

        private readonly Func<ITrendExportOptions, ExportDescriptor> _getExportDescriptor;
        private TrendExportParameters _exportParameters;
        private TrendExportSamples _exportSamples;
        private bool _resampleDataLog;
        private float _resampleRateSeconds;
        private bool _includeCalculatedPlots;
        private string _fileName;

        /// <param name="getExportDescriptor">Describes what is exported with the options given.</param>
        /// <param name="options">The options of the last export.</param>
        /// <param name="allowResampling">True for a data log, whose samples can be resampled at a fixed rate.</param>
        /// <param name="allowCalculatedPlots">True with an advanced licence: calculated plots can be exported too.</param>
        public ExportOptionsViewModel(Func<ITrendExportOptions, ExportDescriptor> getExportDescriptor, ITrendExportOptions options,
            bool allowResampling, bool allowCalculatedPlots)
        {
            _getExportDescriptor = getExportDescriptor;
            AllowResampling = allowResampling;
            AllowCalculatedPlots = allowCalculatedPlots;
            _exportParameters = options.ExportParameters;
            _exportSamples = options.ExportSamples;
            _resampleDataLog = allowResampling && options.ResampleDataLog;
            _resampleRateSeconds = options.ResampleRateSeconds;
            _includeCalculatedPlots = allowCalculatedPlots && options.IncludeCalculatedPlots;
            _fileName = (options as TrendExportOptions)?.FileName ?? string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reports to the user from the export dialog.
        /// </summary>
        public IUserInteraction UserInteraction { get; set; }

        public bool AllowResampling { get; }

        public bool AllowCalculatedPlots { get; }

        public bool ExportAllParameters
        {
            get { return _exportParameters == TrendExportParameters.All; }
            set { SetExportParameters(value ? TrendExportParameters.All : TrendExportParameters.ChartScope); }
        }

        public bool ExportChartedParameters
        {
            get { return _exportParameters == TrendExportParameters.ChartScope; }
            set { SetExportParameters(value ? TrendExportParameters.ChartScope : TrendExportParameters.All); }
        }

        public bool ExportAllSamples
        {
            get { return _exportSamples == TrendExportSamples.AllSamples; }
            set { if (value) SetExportSamples(TrendExportSamples.AllSamples); }
        }

        public bool ExportVisibleSamples
        {
            get { return _exportSamples == TrendExportSamples.Visible; }
            set { if (value) SetExportSamples(TrendExportSamples.Visible); }
        }

        public bool ExportSamplesBetweenCursors
        {
            get { return _exportSamples == TrendExportSamples.Cursor; }
            set { if (value) SetExportSamples(TrendExportSamples.Cursor); }
        }

        public bool ResampleDataLog
        {
            get { return _resampleDataLog; }
            set
            {
                _resampleDataLog = AllowResampling && value;
                SignalPropertyChanged(nameof(ResampleDataLog));
            }
        }

        /// <summary>
        /// Seconds between the samples written while resampling.
        /// </summary>
        public float ResampleRateSeconds
        {
            get { return _resampleRateSeconds; }
            set
            {
                _resampleRateSeconds = value;
                SignalPropertyChanged(nameof(ResampleRateSeconds));
            }
        }

        public bool IncludeCalculatedPlots
        {
            get { return _includeCalculatedPlots; }
            set
            {
                _includeCalculatedPlots = AllowCalculatedPlots && value;
                SignalPropertyChanged(nameof(IncludeCalculatedPlots));
            }
        }

        public bool CanExport()
        {
            return !_resampleDataLog || _resampleRateSeconds > 0;
        }

        /// <summary>
        /// Asks for the CSV file and writes the export to it.
        /// </summary>
        public void Export()
        {
            var userInteraction = UserInteraction;
            string initialDirectory = string.IsNullOrEmpty(_fileName) ? null : Path.GetDirectoryName(_fileName);
            if (!userInteraction.PromptToSaveFileName(out string fileName, Path.GetFileName(_fileName), initialDirectory, CsvFileFilter, "Export", ".csv"))
            {
                return;
            }

            _fileName = fileName;
            var options = new TrendExportOptions
            {
                FileName = fileName,
                ExportParameters = _exportParameters,
                ExportSamples = _exportSamples,
                ResampleDataLog = _resampleDataLog,
                ResampleRateSeconds = _resampleRateSeconds,
                IncludeCalculatedPlots = _includeCalculatedPlots
            };
            ExportAsync(_getExportDescriptor(options), fileName, userInteraction);
        }

        public void Dispose()
        {
            UserInteraction = null;
        }

        /// <summary>
        /// The samples are written on a worker thread; the progress dialog counts them and can
        /// stop the export, which leaves a partial file.
        /// </summary>
        private async void ExportAsync(ExportDescriptor exportDescriptor, string fileName, IUserInteraction userInteraction)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var progressViewModel = new CancellableProgressViewModel(() => cancellationTokenSource.Cancel())
            {
                MessageText = "Exporting to " + Path.GetFileName(fileName),
                ProgressText = "Exporting samples..."
            };
            userInteraction.ShowDialogAsync(progressViewModel, out _);
            var progress = new Progress<int>(value => progressViewModel.ProgressValue = value);
            try
            {
                await Task.Run(() =>
                {
                    using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                    using (var formatter = new DataLogCsvFormatter())
                    {
                        var exporter = new DataLogExporter(exportDescriptor, stream, formatter, exportDescriptor.UseCommonTimeColumn, cancellationTokenSource.Token, progress);
                        progressViewModel.ProgressMaximum = Math.Max(exporter.SampleCount, 1);
                        exporter.Export();
                    }
                });
            }
            catch (OperationCanceledException)
            {
                Trace.WriteLine("Export to " + fileName + " cancelled.");
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Export to " + fileName + " failed: " + exception);
                userInteraction.DisplayError("Export", "Error exporting to file.\n\n" + exception.Message);
            }
            finally
            {
                progressViewModel.ProgressFinished();
            }
        }

        private void SetExportParameters(TrendExportParameters exportParameters)
        {
            _exportParameters = exportParameters;
            SignalPropertyChanged(nameof(ExportAllParameters));
            SignalPropertyChanged(nameof(ExportChartedParameters));
        }

        private void SetExportSamples(TrendExportSamples exportSamples)
        {
            _exportSamples = exportSamples;
            SignalPropertyChanged(nameof(ExportAllSamples));
            SignalPropertyChanged(nameof(ExportVisibleSamples));
            SignalPropertyChanged(nameof(ExportSamplesBetweenCursors));
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
