/*
 * Describes a trend chart node and keeps its data log in step with its plots. Adding a plot
 * registers that plot's parameter value log with the data log. Removing the last plot that uses a
 * log removes the log as well. Changing SampleRate or Capacity recomputes the data log's
 * MaxSampleCount. A chart is built empty, with one plot, as a copy on another data log, from an
 * older user-options JSON object, or by Json.NET or binary deserialization. The constructors that
 * take a data log fall back to a new data log and the default legend configuration when given
 * none, and Deserialized fills either in when reading leaves it missing. Designer edits of
 * settings go through Set, which records an undoable operation before signalling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A trend chart: plots of parameters over time. The plots are its children; the values they
    /// draw are logged by the chart's data log, one parameter value log per plotted parameter,
    /// sampled every SampleRate milliseconds. The chart shows TimeSpan at a time and keeps
    /// Capacity in memory (in the data log's file when one is named).
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class TrendChartDescriptor : Node, IControlDescriptor, IVisualAttributesProvider
    {
        public static readonly TimeSpan DefaultTimeSpan = TimeSpan.FromMinutes(1);
        public static readonly TimeSpan DefaultCapacity = TimeSpan.FromMinutes(10);
        /// <summary>
        /// With the defaults, UpdateMaxSampleCount gives Ceiling(600000 ms / 100 ms) = 6000
        /// samples.
        /// </summary>
        public const int DefaultSampleRate = 100;
        /// <summary>
        /// LegendHeight may be null; binary data without the key keeps this default.
        /// </summary>
        public const int DefaultLegendHeight = 150;

        /// <summary>
        /// A new chart starts at the origin, 600 wide and 400 high.
        /// </summary>
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 600, 400);

        [JsonProperty("SampleRate")]
        private int _sampleRate = DefaultSampleRate;

        [JsonProperty("TimeSpan")]
        private TimeSpan _timeSpan = DefaultTimeSpan;

        [JsonProperty("Capacity")]
        private TimeSpan _capacity = DefaultCapacity;

        [JsonProperty("LegendHeight")]
        private int? _legendHeight = DefaultLegendHeight;

        [JsonProperty("PlotLegendConfiguration")]
        private PlotLegendConfiguration _plotLegendConfiguration;

        /// <summary>
        /// Serialized with the chart; it holds the parameter value logs that the plots refer to.
        /// </summary>
        [JsonProperty("DataLog")]
        private DataLogBase _dataLog;

        /// <summary>
        /// Not saved, so a loaded chart always starts unfrozen.
        /// </summary>
        [NonSerialized]
        private bool _isFrozen;

        /// <summary>
        /// A chart without plots, with a data log of its own.
        /// </summary>
        public TrendChartDescriptor(PlotLegendConfiguration plotLegendConfiguration)
            : this(new ToolKitDataLog(new DataLogBufferProvider(true)), plotLegendConfiguration)
        {
        }

        /// <summary>
        /// A chart without plots on the given data log.
        /// </summary>
        public TrendChartDescriptor(DataLogBase dataLog, PlotLegendConfiguration plotLegendConfiguration)
        {
            // A null data log is replaced by a new ToolKitDataLog, so after this constructor the
            // chart always has a data log.
            _dataLog = dataLog ?? new ToolKitDataLog(new DataLogBufferProvider(true));
            _plotLegendConfiguration = plotLegendConfiguration ?? PlotLegendConfiguration.GetDefaultTrendChartConfiguration();
            // Sizes the log from the default capacity and sample rate, i.e. 6000 samples.
            UpdateMaxSampleCount();
            AddHelpInformationDescriptor();
        }

        /// <summary>
        /// A chart with one plot, of the given parameter.
        /// </summary>
        public TrendChartDescriptor(LocalizedString identifier, ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider,
            NumberFormat numberFormat, bool linearInterpolate, bool showSamples, PlotLegendConfiguration plotLegendConfiguration, Plot.VerticalAxisPosition scalePosition)
            : this(plotLegendConfiguration)
        {
            // The log is made in the chart's data log first. AddPlot then adds it to
            // ParameterValueLogs only if it is not already there.
            var log = _dataLog.AddParameterValueLog(identifier, toolParameterName, parameterDescriptor, GetLocalizedEnumeration(toolParameterName, parameterDescriptor, descriptorProvider));
            AddPlot(new Plot(GetNextColor(), log, EarliestOriginalStartTime, numberFormat, linearInterpolate, showSamples, scalePosition));
        }

        /// <summary>
        /// A copy of the chart's settings and plots, on the given data log (which holds the logs
        /// of the plots).
        /// </summary>
        public TrendChartDescriptor(TrendChartDescriptor other, DataLogBase dataLog)
            : this(other, dataLog, other._plotLegendConfiguration?.DeepCopy())
        {
        }

        /// <summary>
        /// The chained constructor sets up the data log and legend; the other chart's settings are
        /// copied over the defaults afterwards.
        /// </summary>
        public TrendChartDescriptor(TrendChartDescriptor other, DataLogBase dataLog, PlotLegendConfiguration plotLegendConfiguration)
            : this(dataLog, plotLegendConfiguration)
        {
            _bounds = other._bounds;
            _sampleRate = other._sampleRate;
            _timeSpan = other._timeSpan;
            _capacity = other._capacity;
            _legendHeight = other._legendHeight;
            // A copy of a chart from the former layout keeps that layout.
            _isOldTrendChart = other._isOldTrendChart;
            // Called again because the copied capacity and sample rate can differ from the
            // defaults used in the chained constructor.
            UpdateMaxSampleCount();
            foreach (var plot in other.Plots)
            {
                // When the target data log already holds the plot's log, the copy reuses it.
                // Otherwise a new log is added for the same parameter, label, units, descriptor
                // and enumeration.
                var log = _dataLog.ParameterValueLogs.Contains(plot.ParameterValueLog)
                    ? plot.ParameterValueLog
                    : _dataLog.AddParameterValueLog(plot.ToolParameterName, plot.Label, plot.Units, plot.ParameterValueLog.ParameterDescriptor, plot.Enumeration);
                // Added with AddChild rather than AddPlot, so no duplicate check runs. Colour,
                // start time and scale settings carry over.
                AddChild(new Plot(plot.Color, log, plot.StartTime, plot.NumberFormat, plot.LinearInterpolate, plot.ShowSamples, plot.ScalePosition)
                {
                    AutoScale = plot.AutoScale,
                    ScaleLow = plot.ScaleLow,
                    ScaleHigh = plot.ScaleHigh,
                    BoldLineThickness = plot.BoldLineThickness
                });
            }
        }

        public TrendChartDescriptor DeepCopy()
        {
            return DeepCopy<TrendChartDescriptor>();
        }

        /// <summary>
        /// A chart read from user options of an older version (2 to 10): the same properties,
        /// read from the JSON object as it stands.
        /// </summary>
        public TrendChartDescriptor(JObject jObject, JsonSerializer serializer, int version)
        {
            // "$id" and "$type" are Json.NET metadata properties. The id is kept so it can be
            // registered, and both are removed so that Populate sees only data.
            var id = (string)jObject["$id"];
            jObject.Remove("$id");
            jObject.Remove("$type");
            if (id != null)
            {
                // Registering this instance under the id before populating lets later "$ref"
                // entries resolve to it; with no id, nothing is registered.
                serializer.ReferenceResolver.AddReference(serializer, id, this);
            }
            using (var reader = jObject.CreateReader())
            {
                // Populate fills the opted-in fields of this already constructed chart.
                serializer.Populate(reader, this);
            }
        }

        /// <summary>
        /// Used by Json.NET; fields keep their initializer values until populated, and Deserialized
        /// supplies any missing data log or legend configuration.
        /// </summary>
        [JsonConstructor]
        protected TrendChartDescriptor()
        {
        }

        /// <summary>
        /// Binary deserialization constructor; the keys match those written in GetObjectData.
        /// </summary>
        protected TrendChartDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            _sampleRate = info.GetInt32("_sampleRate");
            _timeSpan = info.Get<TimeSpan>("_timeSpan");
            _capacity = info.Get<TimeSpan>("_capacity");
            // Binary data without this key keeps the default of 150.
            if (info.Exists("_legendHeight"))
            {
                _legendHeight = info.Get<int?>("_legendHeight");
            }
            // When the key is missing the configuration stays null here, and Deserialized sets the
            // default.
            if (info.Exists("_plotLegendConfiguration"))
            {
                _plotLegendConfiguration = info.Get<PlotLegendConfiguration>("_plotLegendConfiguration");
            }
            _dataLog = info.Get<DataLogBase>("_dataLog");
            // The same rule as for labels: documents before version 68 store bounds in the legacy
            // form that LegacyUIDeserializer converts.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            // Sets IsOldTrendChart when the document's version is below 68.
            MarkOldTrendChart(documentContext);
            AddHelpInformationDescriptor();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_sampleRate", _sampleRate);
            info.AddValue("_timeSpan", _timeSpan);
            info.AddValue("_capacity", _capacity);
            info.AddValue("_legendHeight", _legendHeight);
            info.AddValue("_plotLegendConfiguration", _plotLegendConfiguration);
            info.AddValue("_dataLog", _dataLog);
            info.AddValue("Bounds", _bounds);
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // Runs after both JSON and binary reading, so a chart read without a data log still
            // gets one.
            if (_dataLog == null)
            {
                _dataLog = new ToolKitDataLog(new DataLogBufferProvider(true));
            }
            if (_plotLegendConfiguration == null)
            {
                _plotLegendConfiguration = PlotLegendConfiguration.GetDefaultTrendChartConfiguration();
            }
            // MaxSampleCount is recomputed from the loaded capacity and sample rate.
            UpdateMaxSampleCount();
            // The binary constructor has already added the help node, so only JSON reading adds it
            // here.
            if (context.UsingJsonSerialization())
            {
                AddHelpInformationDescriptor();
            }
        }

        /// <summary>
        /// The designer's default property for a chart is its sample rate.
        /// </summary>
        public string DefaultPropertyName => nameof(SampleRate);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation captures the current bounds and the new ones, with the size
                // unchanged, before the location is written.
                var operation = new EditBoundsOperation(this, nameof(Location), _bounds, new SerializableBounds(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableSize Size
        {
            get { return _bounds.Size; }
            set
            {
                // As for Location, with the location kept and the size replaced.
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Milliseconds between two samples of a plotted parameter.
        /// </summary>
        public int SampleRate
        {
            get { return _sampleRate; }
            set
            {
                // Zero or a negative rate would break the division in UpdateMaxSampleCount. The
                // check runs before Set, so a rejected value records no undo step.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(SampleRate), "The sample rate must be a positive number of milliseconds.");
                }
                Set(ref _sampleRate, value, nameof(SampleRate));
                // Runs after Set so the count uses the new rate; for example, 250 ms with 10
                // minutes kept gives 2400 samples.
                UpdateMaxSampleCount();
            }
        }

        /// <summary>
        /// The time the chart shows at once.
        /// </summary>
        public TimeSpan TimeSpan
        {
            get { return _timeSpan; }
            // TimeSpan does not change MaxSampleCount; it changes only the shown range,
            // DefaultHorizontalRange.
            set { Set(ref _timeSpan, value, nameof(TimeSpan)); }
        }

        /// <summary>
        /// The time of samples kept; older samples are dropped from memory.
        /// </summary>
        public TimeSpan Capacity
        {
            get { return _capacity; }
            set
            {
                Set(ref _capacity, value, nameof(Capacity));
                // For example, a capacity of 30 seconds at 100 ms gives 300 samples.
                UpdateMaxSampleCount();
            }
        }

        /// <summary>
        /// The data log file the samples are also written to; none keeps them in memory only.
        /// </summary>
        public string FileName
        {
            // The file name is stored on the data log, not on the chart.
            get { return _dataLog.FileName; }
            set
            {
                // Built by hand rather than through Set because the value lives on the data log;
                // it records the old and new names.
                var operation = new EditOperation<string>(this, nameof(FileName), _dataLog.FileName, value);
                _dataLog.FileName = value;
                SignalPropertyChanged(operation);
            }
        }

        public int? LegendHeight
        {
            get { return _legendHeight; }
            set { Set(ref _legendHeight, value, nameof(LegendHeight)); }
        }

        public PlotLegendConfiguration PlotLegendConfiguration
        {
            get { return _plotLegendConfiguration; }
            set { Set(ref _plotLegendConfiguration, value, nameof(PlotLegendConfiguration)); }
        }

        public DataLogBase DataLog => _dataLog;

        /// <summary>
        /// While frozen the chart stops scrolling with new samples; not saved.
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

        /// <summary>
        /// A new list on every call. Changing it does not change the children, and the plot move
        /// methods take indexes from it.
        /// </summary>
        public IList<Plot> Plots => Children.OfType<Plot>().ToList();

        /// <summary>
        /// When the data log began logging.
        /// </summary>
        public DateTime EarliestOriginalStartTime => _dataLog.OriginalStartTime;

        public HelpInformationDescriptor HelpInformation => Children.OfType<HelpInformationDescriptor>().FirstOrDefault();

        /// <summary>
        /// The same fixed name for every chart.
        /// </summary>
        public string DisplayName => "Trend Chart";

        public string ImageResourceKey => "TrendChartTreeXAML";

        /// <summary>
        /// The first colour of the palette that no plot of the chart has.
        /// </summary>
        public SerializableColor GetNextColor()
        {
            // The current plots are passed so that their colours are skipped.
            return PlotColorGenerator.Singleton.GetNextColor(Plots);
        }

        /// <summary>
        /// The enumeration a plot of the parameter shows: the parameter's, or for a parameter
        /// computed from another that other's, when the provider has it.
        /// </summary>
        public LocalizedEnumeration GetLocalizedEnumeration(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            // A null descriptor is passed on as null to LocalizedEnumeration.Get.
            var source = parameterDescriptor;
            var expression = parameterDescriptor?.ExpressionDescriptor;
            if (expression != null && descriptorProvider != null)
            {
                // Looks up the expression's parameter on the same device. If the provider does not
                // have it, the plotted parameter's own descriptor is kept.
                source = descriptorProvider.ParameterDescriptor(new ToolParameterName(toolParameterName.DeviceName, expression.ParameterName)) ?? parameterDescriptor;
            }
            return LocalizedEnumeration.Get(source);
        }

        /// <summary>
        /// Adds a plot; each parameter is plotted once.
        /// </summary>
        public void AddPlot(Plot plot)
        {
            // Plots are compared by ToolParameterName. A duplicate throws before the data log or
            // the children change.
            if (Plots.Any(existing => Equals(existing.ToolParameterName, plot.ToolParameterName)))
            {
                throw new InvalidOperationException(string.Format("{0} is already plotted on this chart.", plot.ToolParameterName));
            }
            // A log the data log already holds, for example one made by AddParameterValueLog, is
            // not added twice.
            if (!_dataLog.ParameterValueLogs.Contains(plot.ParameterValueLog))
            {
                _dataLog.ParameterValueLogs.Add(plot.ParameterValueLog);
            }
            AddChild(plot);
        }

        /// <summary>
        /// Removes the plot, and its log from the data log.
        /// </summary>
        public void RemovePlot(Plot plot)
        {
            // A plot that is not a child is not removed, but its log is still checked below.
            if (IsParentOf(plot))
            {
                RemoveChild(plot);
            }
            // Checked after the removal, so the log stays while any remaining plot uses it.
            if (plot.ParameterValueLog != null && !Plots.Any(other => other.ParameterValueLog == plot.ParameterValueLog))
            {
                _dataLog.RemoveParameterValueLog(plot.ParameterValueLog);
            }
        }

        public override bool CanParent(IToolGraphNode child)
        {
            // Refuses everything but plots and help information, even if the base class would
            // accept it.
            return (child is Plot || child is HelpInformationDescriptor) && base.CanParent(child);
        }

        /// <summary>
        /// Whether plots of all the parameters can be added: numeric or boolean parameters not
        /// plotted yet.
        /// </summary>
        public bool CanParent(IDictionary<ToolParameterName, IParameterDescriptor> descriptors)
        {
            // Each descriptor must be a ParameterDescriptor of a numeric or boolean type, not yet
            // plotted. An empty dictionary gives true.
            return descriptors.All(pair => pair.Value is ParameterDescriptor descriptor
                                           && (descriptor.DataTypeDescriptor is INumericDescriptor || descriptor.DataTypeDescriptor is BooleanDescriptor)
                                           && !Plots.Any(plot => Equals(plot.ToolParameterName, pair.Key)));
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // The data log file name is searchable, and help text and help link are added when a
            // help node exists.
            var properties = new List<SearchableProperty>
            {
                new StringSearchableProperty(this, nameof(FileName), () => FileName, value => FileName = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents))
            };
            if (HelpInformation != null)
            {
                // The lambdas read HelpInformation again each time they run.
                properties.Add(new LocaliazedStringSearchableProperty(this, "Help Text", () => HelpInformation.Description, value => HelpInformation.Description = value,
                    ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help));
                properties.Add(new StringSearchableProperty(this, "Help Link", () => HelpInformation.HelpLink, value => HelpInformation.HelpLink = value,
                    ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help));
            }
            return properties;
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderTrendChart(SampleRate, TimeSpan, Capacity, FileName, LegendHeight, Location, Size, IsShared, PlotLegendConfiguration);
        }

        /// <summary>
        /// The data log keeps Capacity worth of samples at the sample rate.
        /// </summary>
        private void UpdateMaxSampleCount()
        {
            // With no data log or a rate of zero or less, the count is left unchanged.
            if (_dataLog != null && _sampleRate > 0)
            {
                // Rounds up, so part of a sample counts as a whole one: 1000 ms at 300 ms is 3.33,
                // giving 4.
                _dataLog.MaxSampleCount = (int)Math.Ceiling(_capacity.TotalMilliseconds / _sampleRate);
            }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // Built before the assignment so that it captures the old value.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }
    }
}
