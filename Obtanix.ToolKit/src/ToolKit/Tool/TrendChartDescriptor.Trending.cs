using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The trend chart as its chart and its plot lists use it (ITrendOptions, IPlotProvider): the
    /// cursors and the time range shown (neither saved), the order of the plots, and whether the
    /// chart comes from the former (WinForms) layout.
    /// </summary>
    public partial class TrendChartDescriptor : ITrendOptions, IPlotProvider
    {
        [NonSerialized]
        private double _cursor1Pos;

        [NonSerialized]
        private double _cursor2Pos;

        [NonSerialized]
        private Range<DateTime> _visualHorizontalRange;

        [NonSerialized]
        private bool _isOldTrendChart;

        /// <summary>
        /// True for a chart read from a tool of the former (WinForms) layout: it keeps the view
        /// of that layout (OldTrendChartView).
        /// </summary>
        public bool IsOldTrendChart => _isOldTrendChart;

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
        /// The time range the chart shows; the default range until the user pans or zooms.
        /// </summary>
        public Range<DateTime> VisualHorizontalRange
        {
            get { return _visualHorizontalRange == default(Range<DateTime>) ? DefaultHorizontalRange : _visualHorizontalRange; }
            set
            {
                _visualHorizontalRange = value;
                SignalPropertyChanged(nameof(VisualHorizontalRange));
            }
        }

        /// <summary>
        /// The last <see cref="TimeSpan"/> of the log, up to its latest sample.
        /// </summary>
        public Range<DateTime> DefaultHorizontalRange
        {
            get
            {
                var end = _dataLog?.LastUpdateTime ?? DataLogBuffer.DataLogMinDate;
                var start = end - _timeSpan;
                return new Range<DateTime>(start < DataLogBuffer.DataLogMinDate ? DataLogBuffer.DataLogMinDate : start, end);
            }
        }

        public int? MaxSampleCount => _dataLog?.MaxSampleCount;

        public IEnumerable<ParameterValueLog> ParameterValueLogs => _dataLog?.ParameterValueLogs ?? Enumerable.Empty<ParameterValueLog>();

        public bool CanMovePlotUp(Plot plot)
        {
            var plots = Plots;
            return plots.IndexOf(plot) > 0;
        }

        public void MovePlotUp(Plot plot)
        {
            var plots = Plots;
            int index = plots.IndexOf(plot);
            if (index > 0)
            {
                MoveChild(plot, IndexOf(plots[index - 1]));
            }
        }

        public bool CanMovePlotDown(Plot plot)
        {
            var plots = Plots;
            int index = plots.IndexOf(plot);
            return index >= 0 && index < plots.Count - 1;
        }

        public void MovePlotDown(Plot plot)
        {
            var plots = Plots;
            int index = plots.IndexOf(plot);
            if (index >= 0 && index < plots.Count - 1)
            {
                MoveChild(plot, IndexOf(plots[index + 1]));
            }
        }

        /// <summary>
        /// Puts the plot at the index among the plots.
        /// </summary>
        public void SetPlotIndex(Plot plot, int index)
        {
            var plots = Plots;
            if (!plots.Contains(plot) || plots.Count == 0)
            {
                return;
            }
            index = Math.Max(0, Math.Min(index, plots.Count - 1));
            MoveChild(plot, IndexOf(plots[index]));
        }

        /// <summary>
        /// Takes the legend set-up edited in the legend dialog, as one step the designer can undo
        /// (back to the set-up before the dialog).
        /// </summary>
        public void AddPlotLegendConfigurationChangeOperation(PlotLegendConfiguration before, PlotLegendConfiguration after)
        {
            var operation = new UndoRedo.EditOperation<PlotLegendConfiguration>(this, nameof(PlotLegendConfiguration), before, after);
            _plotLegendConfiguration = after;
            SignalPropertyChanged(operation);
        }

        /// <summary>
        /// A chart read from a tool of a version before the WPF layout (68) comes from the former
        /// layout.
        /// </summary>
        private void MarkOldTrendChart(Serialization.ToolKitDocumentSerializationContext documentContext)
        {
            _isOldTrendChart = documentContext != null && documentContext.Version < 68;
        }
    }
}
