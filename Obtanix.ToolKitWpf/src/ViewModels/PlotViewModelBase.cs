using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SciChart.Charting.Model.DataSeries;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// A plot of a chart: the samples of its parameter as the chart's data series (each moved by
    /// the sample time offset), its label, units and colour, the values at the two cursors, and
    /// whether it is shown and selected. A subclass says where the samples come from; while the
    /// chart trends live, the samples logged later are appended as they come (TrendPlotViewModel),
    /// keeping at most the capacity given.
    /// </summary>
    public abstract class PlotViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private readonly Func<bool> _isLiveTrending;
        private int? _capacity;
        private TimeSpan _sampleTimeOffset;
        private bool _isSelected;
        private bool _isSelectedInPlotList;
        private bool _show = true;
        private DateTime _cursor1Date;
        private DateTime _cursor2Date;

        /// <param name="plot">The plot shown.</param>
        /// <param name="id">The plot's identity in the chart; its vertical axis has the same.</param>
        /// <param name="isLiveTrending">True while the chart follows samples as they are logged.</param>
        /// <param name="capacity">How many samples are kept; null for all.</param>
        /// <param name="sampleTimeOffset">Added to the time of each sample (an overlaid data log's shift).</param>
        protected PlotViewModelBase(Plot plot, Guid id, Func<bool> isLiveTrending, int? capacity, TimeSpan sampleTimeOffset)
        {
            Plot = plot;
            Id = id;
            _isLiveTrending = isLiveTrending;
            _capacity = capacity;
            _sampleTimeOffset = sampleTimeOffset;
            DataSeries = new XyDataSeries<DateTime, double>();
            Plot.PlotChanged += PlotChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with each sample appended while trending live.
        /// </summary>
        public event Action<ParameterValueSample> PlotValueUpdated;

        public Plot Plot { get; }

        public Guid Id { get; }

        /// <summary>
        /// The vertical axis the plot is drawn against.
        /// </summary>
        public string YAxisId => Id.ToString();

        public XyDataSeries<DateTime, double> DataSeries { get; }

        public string Label => Plot.Label?.ToString();

        public string Units => Plot.Units?.ToString();

        public SerializableColor Color => Plot.Color;

        /// <summary>
        /// The data log (source) the samples come from; empty where there is only one.
        /// </summary>
        public virtual string DataLogSourceName => string.Empty;

        /// <summary>
        /// The type of the values (Enum for enumerations); it decides how the axis labels them.
        /// </summary>
        public Type SampleDataType => Plot.ParameterValueLog?.ValueDataType;

        /// <summary>
        /// True while the plot is drawn.
        /// </summary>
        public bool Show
        {
            get { return _show; }
            set
            {
                _show = value;
                OnPropertyChanged(nameof(Show));
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public bool IsVisible => Show;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsSelectedInPlotList
        {
            get { return _isSelectedInPlotList; }
            set
            {
                _isSelectedInPlotList = value;
                OnPropertyChanged(nameof(IsSelectedInPlotList));
            }
        }

        /// <summary>
        /// The value at the first cursor, as the plot formats it.
        /// </summary>
        public string Cursor1Value => FormatValueAt(_cursor1Date);

        /// <summary>
        /// The value at the second cursor, as the plot formats it.
        /// </summary>
        public string Cursor2Value => FormatValueAt(_cursor2Date);

        public bool IsForPlot(Plot plot)
        {
            return ReferenceEquals(Plot, plot);
        }

        public void SetCursorDates(DateTime cursor1Date, DateTime cursor2Date)
        {
            _cursor1Date = cursor1Date;
            _cursor2Date = cursor2Date;
            OnPropertyChanged(nameof(Cursor1Value));
            OnPropertyChanged(nameof(Cursor2Value));
        }

        /// <summary>
        /// Reads the samples again, moved by the offset given.
        /// </summary>
        public void UpdateDataSeries(TimeSpan sampleTimeOffset)
        {
            _sampleTimeOffset = sampleTimeOffset;
            ClearDataSeries();
            StartDataSeries();
        }

        public void ClearDataSeries()
        {
            DataSeries.Clear();
        }

        /// <summary>
        /// Keeps at most that many samples, the latest; null keeps all.
        /// </summary>
        public void SetCapacity(int? capacity)
        {
            _capacity = capacity;
            TrimToCapacity();
        }

        /// <summary>
        /// An automatically scaled plot takes the range of its samples as its scale.
        /// </summary>
        public void InitializePlotScaleFromDataSeries()
        {
            var values = DataSeries.YValues.Where(value => !double.IsNaN(value)).ToList();
            if (!Plot.AutoScale || values.Count == 0)
            {
                return;
            }

            double low = values.Min();
            double high = values.Max();
            if (low == high)
            {
                low -= 1;
                high += 1;
            }

            Plot.ScaleLow = (float)low;
            Plot.ScaleHigh = (float)high;
        }

        public virtual void Dispose()
        {
            Plot.PlotChanged -= PlotChanged;
            DataSeries.Clear();
        }

        /// <summary>
        /// The samples of the plot, oldest first.
        /// </summary>
        protected abstract IEnumerable<ParameterValueSample> GetSamples();

        /// <summary>
        /// True while the chart follows the samples as they are logged.
        /// </summary>
        protected bool IsLiveTrending => _isLiveTrending();

        /// <summary>
        /// Fills the data series with the plot's samples.
        /// </summary>
        protected void StartDataSeries()
        {
            foreach (var sample in GetSamples())
            {
                DataSeries.Append(sample.Time + _sampleTimeOffset, sample.Value);
            }

            TrimToCapacity();
        }

        /// <summary>
        /// A sample logged while trending live is added at the end.
        /// </summary>
        protected void AppendSample(ParameterValueSample sample)
        {
            DataSeries.Append(sample.Time + _sampleTimeOffset, sample.Value);
            TrimToCapacity();
            PlotValueUpdated?.Invoke(sample);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void TrimToCapacity()
        {
            if (!_capacity.HasValue || DataSeries.Count <= _capacity.Value)
            {
                return;
            }

            int excess = DataSeries.Count - _capacity.Value;
            var times = DataSeries.XValues.Skip(excess).ToList();
            var values = DataSeries.YValues.Skip(excess).ToList();
            DataSeries.Clear();
            for (int index = 0; index < times.Count; index++)
            {
                DataSeries.Append(times[index], values[index]);
            }
        }

        /// <summary>
        /// The value of the last sample at or before the time; empty before the first sample.
        /// </summary>
        private string FormatValueAt(DateTime time)
        {
            int index = -1;
            for (int candidate = 0; candidate < DataSeries.Count && DataSeries.XValues[candidate] <= time; candidate++)
            {
                index = candidate;
            }

            return index < 0 ? string.Empty : Plot.FormatValue(DataSeries.YValues[index]);
        }

        /// <summary>
        /// The label, units and colour are read from the plot each time, so they are signalled as
        /// the plot changes.
        /// </summary>
        private void PlotChanged(Plot plot)
        {
            OnPropertyChanged(nameof(Label));
            OnPropertyChanged(nameof(Units));
            OnPropertyChanged(nameof(Color));
        }
    }
}
