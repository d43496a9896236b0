using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.ToolKit.Tool.Trending.Calculations;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A plot as the trend chart shows it: the direction of its scale's labels, the range its
    /// vertical axis shows (zoomed or panned away from the plot's scale), and for a calculated plot
    /// the expression it plots.
    /// </summary>
    public partial class Plot
    {
        /// <summary>
        /// The direction of the labels of the plot's scale.
        /// </summary>
        public enum Orientation
        {
            Horizontal,
            Vertical,
            HORIZONTAL = Horizontal,
            VERTICAL = Vertical
        }

        [JsonProperty("LabelOrientation")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Orientation _labelOrientation = Orientation.Horizontal;

        [NonSerialized]
        private Range<double> _verticalVisualRange;

        [NonSerialized]
        private bool _overrideDefaultScale;

        [NonSerialized]
        private bool _restoringDefaultScale;

        [NonSerialized]
        private IServiceProvider _expressionServiceProvider;

        public Orientation LabelOrientation
        {
            get { return _labelOrientation; }
            set { Set(ref _labelOrientation, value, nameof(LabelOrientation)); }
        }

        /// <summary>
        /// True when the plot draws an expression over other plots' values (its log is a calculated
        /// log) rather than a parameter of a device.
        /// </summary>
        public bool IsCalculatedPlot => _parameterValueLog is CalculatedParameterValueLog;

        /// <summary>
        /// The expression of a calculated plot; null for a plot of a parameter.
        /// </summary>
        public ExpressionEvaluator Expression
        {
            get => (_parameterValueLog as CalculatedParameterValueLog)?.ExpressionEvaluator;
            set => ((CalculatedParameterValueLog)_parameterValueLog).ExpressionEvaluator = value;
        }

        /// <summary>
        /// The services the expression builder of a calculated plot works with (the data log
        /// sources and the user interaction), while the plot's properties are shown.
        /// </summary>
        public IServiceProvider ExpressionServiceProvider
        {
            get { return _expressionServiceProvider; }
            set { _expressionServiceProvider = value; }
        }

        /// <summary>
        /// True for a plot of a trend chart kept from the former (WinForms) layout, whose scale
        /// position and label orientation the chart does not offer.
        /// </summary>
        public bool IsOldPlot => System.Linq.Enumerable.Any(System.Linq.Enumerable.OfType<TrendChartDescriptor>(Parents), chart => chart.IsOldTrendChart);

        /// <summary>
        /// The range the plot's vertical axis shows; not saved.
        /// </summary>
        public Range<double> VerticalVisualRange
        {
            get { return _verticalVisualRange; }
            set
            {
                if (_verticalVisualRange == value)
                {
                    return;
                }
                _verticalVisualRange = value;
                SignalPropertyChanged(nameof(VerticalVisualRange));
            }
        }

        /// <summary>
        /// True while the user has zoomed or panned the axis away from the plot's scale.
        /// </summary>
        public bool OverrideDefaultScale
        {
            get { return _overrideDefaultScale; }
            set
            {
                if (_overrideDefaultScale == value)
                {
                    return;
                }
                _overrideDefaultScale = value;
                SignalPropertyChanged(nameof(OverrideDefaultScale));
            }
        }

        /// <summary>
        /// True while the axis is being put back to the plot's scale.
        /// </summary>
        public bool RestoringDefaultScale
        {
            get { return _restoringDefaultScale; }
            set
            {
                if (_restoringDefaultScale == value)
                {
                    return;
                }
                _restoringDefaultScale = value;
                SignalPropertyChanged(nameof(RestoringDefaultScale));
            }
        }
    }
}
