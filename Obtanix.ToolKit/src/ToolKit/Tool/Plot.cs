/*
 * Holds the settings of one trend-chart line and sends most edits through one path. The setters
 * that call Set record the old and new value in an EditOperation, raise the property change with
 * it, and then raise PlotChanged. The scale setters also raise ScaleChanged after that. The
 * parameter value log holds the data behind the plot, so the names, label and units are read from
 * it, and Label and Units write through to it. The fields are saved two ways, by Json.NET through
 * the JsonProperty fields and through SerializationInfo by the protected constructor and
 * GetObjectData, whose keys must match. GetSamples and FormatValue turn the log's buffered samples
 * into what the chart draws and shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// One line of a trend chart: the logged values of a parameter (its parameter value log),
    /// drawn in the plot's colour against its own vertical scale, automatic or from ScaleLow to
    /// ScaleHigh, as steps or linearly interpolated, with or without the samples marked.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [TypeConverter(typeof(PlotConverter))]
    public partial class Plot : Node, IScalePropertyProvider, IParameterAssociate, IDeviceAssociate
    {
        /// <summary>
        /// Where the plot's scale is drawn, if at all.
        /// </summary>
        public enum VerticalAxisPosition
        {
            None,
            Left,
            Right
        }

        /// <summary>
        /// The JSON names here differ from the SerializationInfo keys, for example
        /// "ParameterValueLog" against "_parameterValueLog", so renaming a field means keeping both
        /// sets of names as saved files expect them.
        /// </summary>
        [JsonProperty("ParameterValueLog")]
        private ParameterValueLog _parameterValueLog;

        [JsonProperty("Color")]
        private SerializableColor _color;

        [JsonProperty("StartTime")]
        private DateTime _startTime;

        [JsonProperty("NumberFormat")]
        private NumberFormat _numberFormat;

        /// <summary>
        /// A plot starts with automatic scaling; ScaleLow 0 and ScaleHigh 100 are the fixed range
        /// it shows if AutoScale is turned off before the limits are set.
        /// </summary>
        [JsonProperty("AutoScale")]
        private bool _autoScale = true;

        [JsonProperty("ScaleLow")]
        private float _scaleLow;

        [JsonProperty("ScaleHigh")]
        private float _scaleHigh = 100;

        /// <summary>
        /// These defaults only reach the JSON path, because the public constructor overwrites
        /// LinearInterpolate and ShowSamples with the caller's values.
        /// </summary>
        [JsonProperty("LinearInterpolate")]
        private bool _linearInterpolate = true;

        [JsonProperty("ShowSamples")]
        private bool _showSamples;

        [JsonProperty("BoldLineThickness")]
        private bool _boldLineThickness;

        /// <summary>
        /// Saved by member name through StringEnumConverter, so renaming a member of
        /// VerticalAxisPosition stops older JSON from reading that value.
        /// </summary>
        [JsonProperty("ScalePosition")]
        [JsonConverter(typeof(StringEnumConverter))]
        private VerticalAxisPosition _scalePosition = VerticalAxisPosition.Left;

        /// <summary>
        /// Not saved; the PlotScale property creates it on first use after construction or loading.
        /// </summary>
        [NonSerialized]
        private PlotScale _plotScale;

        [NonSerialized]
        private SearchableProperty _highlightedProperty;

        /// <summary>
        /// Raised with the plot when something that shows changed.
        /// </summary>
        [field: NonSerialized]
        public event Action<Plot> PlotChanged;

        /// <summary>
        /// Raised when the scale (automatic, low or high) changed.
        /// </summary>
        [field: NonSerialized]
        public event Action ScaleChanged;

        /// <param name="startTime">When the plot was added: its samples count from then.</param>
        public Plot(SerializableColor color, ParameterValueLog parameterValueLog, DateTime startTime, NumberFormat numberFormat, bool linearInterpolate,
            bool showSamples, VerticalAxisPosition scalePosition)
        {
            _color = color;
            // A plot needs a log to be built. AutoScale, ScaleLow, ScaleHigh and BoldLineThickness
            // are not parameters here and keep their field defaults: automatic, 0, 100, not bold.
            _parameterValueLog = parameterValueLog ?? throw new ArgumentNullException(nameof(parameterValueLog));
            _startTime = startTime;
            _numberFormat = numberFormat;
            _linearInterpolate = linearInterpolate;
            _showSamples = showSamples;
            _scalePosition = scalePosition;
        }

        /// <summary>
        /// Json.NET calls this and then fills each JsonProperty field present in the JSON; a field
        /// missing from it keeps its initializer value, such as Left for ScalePosition.
        /// </summary>
        [JsonConstructor]
        protected Plot()
        {
        }

        /// <summary>
        /// The keys must match those written by GetObjectData; the reads before the two Exists
        /// checks expect their keys to be present.
        /// </summary>
        protected Plot(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _parameterValueLog = info.Get<ParameterValueLog>("_parameterValueLog");
            _color = info.Get<SerializableColor>("_color");
            _startTime = info.GetDateTime("_startTime");
            _numberFormat = info.Get<NumberFormat>("_numberFormat");
            _autoScale = info.GetBoolean("_autoScale");
            _scaleLow = info.GetSingle("_scaleLow");
            _scaleHigh = info.GetSingle("_scaleHigh");
            _linearInterpolate = info.GetBoolean("_linearInterpolate");
            _showSamples = info.GetBoolean("_showSamples");
            // Data without these two keys still loads, because the field initializers have already
            // run: the line stays normal weight and the scale stays on the left.
            if (info.Exists("_boldLineThickness"))
            {
                _boldLineThickness = info.GetBoolean("_boldLineThickness");
            }
            if (info.Exists("_scalePosition"))
            {
                _scalePosition = info.Get<VerticalAxisPosition>("_scalePosition");
            }
        }

        /// <summary>
        /// Writes all eleven fields under the keys the protected constructor reads, including the
        /// two that constructor accepts as missing.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_parameterValueLog", _parameterValueLog);
            info.AddValue("_color", _color);
            info.AddValue("_startTime", _startTime);
            info.AddValue("_numberFormat", _numberFormat);
            info.AddValue("_autoScale", _autoScale);
            info.AddValue("_scaleLow", _scaleLow);
            info.AddValue("_scaleHigh", _scaleHigh);
            info.AddValue("_linearInterpolate", _linearInterpolate);
            info.AddValue("_showSamples", _showSamples);
            info.AddValue("_boldLineThickness", _boldLineThickness);
            info.AddValue("_scalePosition", _scalePosition);
        }

        /// <summary>
        /// The log of the values this plot draws; it belongs to the chart's data log.
        /// </summary>
        public ParameterValueLog ParameterValueLog => _parameterValueLog;

        /// <summary>
        /// These three come from the log and are null when the plot has none.
        /// </summary>
        public ToolParameterName ToolParameterName => _parameterValueLog?.ToolParameterName;

        public ParameterName ParameterName => _parameterValueLog?.ParameterName;

        public DeviceName DeviceName => _parameterValueLog?.DeviceName;

        public LocalizedString Label
        {
            get { return _parameterValueLog?.Label; }
            // The label is kept on the log, not on the plot. Setting it raises PlotChanged through
            // SignalPlotChanged but records no EditOperation, unlike the properties that use Set.
            set
            {
                _parameterValueLog.Label = value;
                SignalPlotChanged(nameof(Label));
            }
        }

        public LocalizedString Units
        {
            get { return _parameterValueLog?.Units; }
            // Writes through to the log in the same way as Label.
            set
            {
                _parameterValueLog.Units = value;
                SignalPlotChanged(nameof(Units));
            }
        }

        /// <summary>
        /// The names the parameter gives some of its values.
        /// </summary>
        public LocalizedEnumeration Enumeration => _parameterValueLog?.Enumeration ?? LocalizedEnumeration.NullLocalizedEnumeration;

        /// <summary>
        /// Whether values are being logged, or why not.
        /// </summary>
        public ParameterValueLog.ParameterValueLogState State => _parameterValueLog?.State ?? ParameterValueLog.ParameterValueLogState.Disabled;

        /// <summary>
        /// Set at construction or load; no setter here changes it, so GetSamples keeps cutting at
        /// the same time.
        /// </summary>
        public DateTime StartTime => _startTime;

        public SerializableColor Color
        {
            get { return _color; }
            set { Set(ref _color, value, nameof(Color)); }
        }

        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set { Set(ref _numberFormat, value, nameof(NumberFormat)); }
        }

        public bool AutoScale
        {
            get { return _autoScale; }
            set
            {
                // Set raises the property change and PlotChanged first; ScaleChanged follows, so
                // its handlers already read the new value.
                Set(ref _autoScale, value, nameof(AutoScale));
                ScaleChanged?.Invoke();
            }
        }

        public float ScaleLow
        {
            get { return _scaleLow; }
            set
            {
                Set(ref _scaleLow, value, nameof(ScaleLow));
                ScaleChanged?.Invoke();
            }
        }

        public float ScaleHigh
        {
            get { return _scaleHigh; }
            set
            {
                Set(ref _scaleHigh, value, nameof(ScaleHigh));
                ScaleChanged?.Invoke();
            }
        }

        /// <summary>
        /// Created once and then reused. It reads and writes AutoScale, ScaleLow and ScaleHigh
        /// through this plot, so edits made through it are still recorded and still raise
        /// ScaleChanged.
        /// </summary>
        public PlotScale PlotScale => _plotScale ?? (_plotScale = new PlotScale(this));

        /// <summary>
        /// Lines between samples when set, else steps.
        /// </summary>
        public bool LinearInterpolate
        {
            get { return _linearInterpolate; }
            set { Set(ref _linearInterpolate, value, nameof(LinearInterpolate)); }
        }

        public bool ShowSamples
        {
            get { return _showSamples; }
            set { Set(ref _showSamples, value, nameof(ShowSamples)); }
        }

        public bool BoldLineThickness
        {
            get { return _boldLineThickness; }
            set { Set(ref _boldLineThickness, value, nameof(BoldLineThickness)); }
        }

        public VerticalAxisPosition ScalePosition
        {
            get { return _scalePosition; }
            set { Set(ref _scalePosition, value, nameof(ScalePosition)); }
        }

        /// <summary>
        /// The values logged since the plot was added, oldest first, taken from the data log's
        /// buffer that the parameter value log writes to.
        /// </summary>
        public IEnumerable<ParameterValueSample> GetSamples(DataLogBase dataLog)
        {
            // Returns an empty sequence when either the data log or the plot's own log is missing.
            if (dataLog == null || _parameterValueLog == null)
            {
                return Enumerable.Empty<ParameterValueSample>();
            }
            // The filter is lazy and runs when the caller enumerates. A sample stamped exactly at
            // StartTime is kept, and one stamped a second earlier is dropped, so values logged
            // before the plot was added are not drawn.
            return dataLog.GetAllSamples(_parameterValueLog.ToolParameterName).Where(sample => sample.Time >= _startTime);
        }

        /// <summary>
        /// A sample value as the plot shows it: the enumeration's name for it, else the number in
        /// the plot's format; a gap (NaN) shows as nothing.
        /// </summary>
        public string FormatValue(double value)
        {
            if (double.IsNaN(value))
            {
                return string.Empty;
            }
            // The NumberFormat's text is used as the format string in the current culture. The
            // result goes to the enumeration, which is NullLocalizedEnumeration when there is no
            // log.
            return Enumeration.GetDisplayString(value.ToString(_numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture));
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // Label and Units are the two searchable fields. Their setters go through the Label
            // and Units properties, so a replace writes through to the log and raises PlotChanged.
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(Label), () => Label, value => Label = value, "TrendChartTreeXAML",
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(Units), () => Units, value => Units = value, "TrendChartTreeXAML",
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units)
            };
        }

        public override SearchableProperty HighlightedProperty
        {
            get { return _highlightedProperty; }
            set
            {
                // Not saved and not recorded as an edit; only the property change is raised.
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // The renderer gets the label, units, colour, scale settings, ShowSamples and
            // BoldLineThickness; NumberFormat, LinearInterpolate and ScalePosition are not passed.
            formatter.RenderPlot(ToolParameterName, Label, Units, Color, AutoScale, ScaleLow, ScaleHigh, ShowSamples, BoldLineThickness);
        }

        public override string ToString()
        {
            // Uses the label text first, then the parameter's display name, then an empty string
            // when neither exists.
            return Label?.ToString() ?? ParameterName?.DisplayName ?? string.Empty;
        }

        private void SignalPlotChanged(string propertyName)
        {
            SignalPropertyChanged(propertyName);
            PlotChanged?.Invoke(this);
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // The EditOperation takes the old value before the field is overwritten, so these two
            // lines must stay in this order. There is no equality check, so assigning the same
            // value still raises both notifications.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
            PlotChanged?.Invoke(this);
        }
    }
}
