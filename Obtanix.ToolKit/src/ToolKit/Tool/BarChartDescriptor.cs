/*
 * A bar chart is a tool graph node whose children are its bars, thresholds, reference lines, the
 * two DoubleValueSourceDescriptor limits and a help descriptor. The chart settings sit in fields
 * that are saved both by Json.NET and by the ISerializable pair of constructor and GetObjectData.
 * Every setter goes through Set, or builds an EditBoundsOperation, so each change is recorded as
 * an undoable operation. Bars, Thresholds and ReferenceLines are observable views built lazily
 * from the children. InsertChild, RemoveChild and a ChildrenOrderChanged handler keep them in step
 * with the children, and the move rules keep each kind together. The help child is added in each
 * constructor path and after JSON deserialization, and SpecificationChanged updates the bars'
 * enumerations from new device descriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using ReferenceLineDescriptor = Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLine;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A bar chart on a tool screen: one bar per parameter (numeric, enumerated or boolean) drawn
    /// between a low and a high value (constants or device parameters), with thresholds that
    /// colour the bars above them and reference lines across the chart. The bars, thresholds,
    /// reference lines, the two limits and the help information are children of the chart;
    /// <see cref="Bars"/>, <see cref="Thresholds"/> and <see cref="ReferenceLines"/> follow the
    /// children in their order.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class BarChartDescriptor : Node, IControlDescriptor, IFormatable, IVisualAttributesProvider, IImageResourceKeyProvider,
        ISpecificationChangeListener, ICompatibleTypesFilterProvider, IDeviceAssociate, ILocalizable
    {
        /// <summary>
        /// New charts copy this location and size into their own bounds object, because the
        /// Location and Size setters change _bounds in place.
        /// </summary>
        public static readonly SerializableBounds DefaultBounds = new SerializableBounds(0, 0, 300, 250);
        public static readonly SerializableColor DefaultBarColor = new SerializableColor(SerializableColor.KnownColor.SteelBlue);
        /// <summary>
        /// These are used only when the parameter's range gives no minimum or maximum.
        /// </summary>
        private const double DefaultLowValue = 0;
        private const double DefaultHighValue = 100;

        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(DefaultBounds.Location, DefaultBounds.Size);

        [JsonProperty("ChartTitle")]
        private LocalizedString _chartTitle = new LocalizedString(string.Empty);

        [JsonProperty("GridAxisTitle")]
        private LocalizedString _gridAxisTitle = new LocalizedString(string.Empty);

        [JsonProperty("ParameterNameAxisTitle")]
        private LocalizedString _parameterNameAxisTitle = new LocalizedString(string.Empty);

        [JsonProperty("BarColor")]
        private SerializableColor _barColor = DefaultBarColor;

        [JsonProperty("NumberFormat")]
        private NumberFormat _numberFormat = NumberFormat.Auto;

        /// <summary>
        /// There is no initializer: the parameter constructor sets both limits through CreateLimit,
        /// and deserialization reads them back; the JSON constructor leaves them null until
        /// Json.NET fills them.
        /// </summary>
        [JsonProperty("LowValue")]
        private DoubleValueSourceDescriptor _lowValue;

        [JsonProperty("HighValue")]
        private DoubleValueSourceDescriptor _highValue;

        /// <summary>
        /// By default there are 5 major grid marks and 1 minor mark between two major ones.
        /// </summary>
        [JsonProperty("MajorGrid")]
        private int _majorGrid = 5;

        [JsonProperty("MinorGrid")]
        private int _minorGrid = 1;

        /// <summary>
        /// StringEnumConverter stores the member name in JSON rather than its number, so reordering
        /// the enum does not change how saved values are read.
        /// </summary>
        [JsonProperty("Orientation")]
        [JsonConverter(typeof(StringEnumConverter))]
        private ChartOrientation _orientation = ChartOrientation.Vertical;

        [JsonProperty("DisplayChartValues")]
        private bool _displayChartValues = true;

        [JsonProperty("UpdatePriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updatePriority = Priority.BackgroundHumanInLoop;

        /// <summary>
        /// The three views are not saved; each is rebuilt from the children on first read.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<Bar> _bars;

        [NonSerialized]
        private ObservableCollection<Threshold> _thresholds;

        [NonSerialized]
        private ObservableCollection<ReferenceLineDescriptor> _referenceLines;

        [NonSerialized]
        private SearchableProperty _highlightedProperty;

        /// <summary>
        /// A chart of one bar, named by the default identifier of the parameter.
        /// </summary>
        public BarChartDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
            : this(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor, descriptorProvider)
        {
        }

        /// <summary>
        /// A chart of one bar for the parameter, labelled with the identifier. The limits are the
        /// parameter's own (a constant, or the parameter giving it on the same device; 0 and 100
        /// when it has none) and the grid axis is titled with its units.
        /// </summary>
        public BarChartDescriptor(LocalizedString identifier, ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            // The check comes first because the limits and the bar both read the device and
            // parameter name from this argument.
            if (toolParameterName == null)
            {
                throw new ArgumentNullException(nameof(toolParameterName));
            }
            // With no descriptor, both limits are constants: 0 for the low value and 100 for the
            // high value.
            _lowValue = CreateLimit(parameterDescriptor?.Minimum, toolParameterName.DeviceName, DefaultLowValue);
            _highValue = CreateLimit(parameterDescriptor?.Maximum, toolParameterName.DeviceName, DefaultHighValue);
            if (!string.IsNullOrEmpty(parameterDescriptor?.Units))
            {
                _gridAxisTitle = new LocalizedString(parameterDescriptor.Units);
            }
            // The children are ordered low limit, high limit, help, then bar; the bar's neighbour
            // above is the help, so CanMoveChildUp refuses to move it.
            AddChild(_lowValue);
            AddChild(_highValue);
            AddHelpInformationDescriptor();
            // When no identifier is given, the label falls back to the parameter's display name.
            AddChild(new Bar(toolParameterName, parameterDescriptor, descriptorProvider, identifier?.DefaultText ?? toolParameterName.ParameterName.DisplayName));
        }

        [JsonConstructor]
        public BarChartDescriptor()
        {
        }

        protected BarChartDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            // The bounds are read directly when there is no ToolKit context or when the document
            // version is 68 or higher; for versions below 68 they are read through the legacy
            // deserializer.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            _chartTitle = info.Get<LocalizedString>("_chartTitle");
            _gridAxisTitle = info.Get<LocalizedString>("_gridAxisTitle");
            _parameterNameAxisTitle = info.Get<LocalizedString>("_parameterNameAxisTitle");
            _barColor = info.Get<SerializableColor>("_barColor");
            _numberFormat = info.Get<NumberFormat>("_numberFormat");
            _lowValue = info.Get<DoubleValueSourceDescriptor>("_lowValue");
            _highValue = info.Get<DoubleValueSourceDescriptor>("_highValue");
            _majorGrid = info.GetInt32("_majorGrid");
            _minorGrid = info.GetInt32("_minorGrid");
            _orientation = info.Get<ChartOrientation>("_orientation");
            _displayChartValues = info.GetBoolean("_displayChartValues");
            // When the value is missing, the priority keeps its field default,
            // BackgroundHumanInLoop.
            if (info.CanGetValue("_updatePriority", typeof(Priority)))
            {
                _updatePriority = info.Get<Priority>("_updatePriority");
            }
            // GetObjectData does not write the help child, so it is added here after the fields
            // are read.
            AddHelpInformationDescriptor();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // This key is written without the underscore, matching the "Bounds" key that the
            // constructor reads.
            info.AddValue("Bounds", _bounds);
            info.AddValue("_chartTitle", _chartTitle);
            info.AddValue("_gridAxisTitle", _gridAxisTitle);
            info.AddValue("_parameterNameAxisTitle", _parameterNameAxisTitle);
            info.AddValue("_barColor", _barColor);
            info.AddValue("_numberFormat", _numberFormat);
            info.AddValue("_lowValue", _lowValue);
            info.AddValue("_highValue", _highValue);
            info.AddValue("_majorGrid", _majorGrid);
            info.AddValue("_minorGrid", _minorGrid);
            info.AddValue("_orientation", _orientation);
            info.AddValue("_displayChartValues", _displayChartValues);
            info.AddValue("_updatePriority", _updatePriority);
        }

        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            // Only JSON needs this, because the ISerializable constructor already adds the help
            // child itself.
            if (context.UsingJsonSerialization())
            {
                AddHelpInformationDescriptor();
            }
        }

        public string DefaultPropertyName => nameof(ChartTitle);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation is given the current bounds and a new bounds built from the value
                // and the current Size, before _bounds is changed.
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
                // This works the same way as Location: the old bounds and new bounds built from
                // the current Location are captured before the size changes.
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString ChartTitle
        {
            get { return _chartTitle; }
            set { Set(ref _chartTitle, value, nameof(ChartTitle)); }
        }

        /// <summary>
        /// The title of the value axis; the units of the bars' parameters by default.
        /// </summary>
        public LocalizedString GridAxisTitle
        {
            get { return _gridAxisTitle; }
            set { Set(ref _gridAxisTitle, value, nameof(GridAxisTitle)); }
        }

        /// <summary>
        /// The title of the axis along which the bars stand.
        /// </summary>
        public LocalizedString ParameterNameAxisTitle
        {
            get { return _parameterNameAxisTitle; }
            set { Set(ref _parameterNameAxisTitle, value, nameof(ParameterNameAxisTitle)); }
        }

        /// <summary>
        /// The colour of a bar below every threshold.
        /// </summary>
        public SerializableColor BarColor
        {
            get { return _barColor; }
            set { Set(ref _barColor, value, nameof(BarColor)); }
        }

        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set { Set(ref _numberFormat, value, nameof(NumberFormat)); }
        }

        /// <summary>
        /// The value at the base of the bars, where the value axis starts.
        /// </summary>
        public DoubleValueSourceDescriptor LowValue => _lowValue;

        /// <summary>
        /// The value where the value axis ends.
        /// </summary>
        public DoubleValueSourceDescriptor HighValue => _highValue;

        /// <summary>
        /// The number of major grid marks along the value axis.
        /// </summary>
        public int MajorGrid
        {
            get { return _majorGrid; }
            set { Set(ref _majorGrid, value, nameof(MajorGrid)); }
        }

        /// <summary>
        /// The number of minor grid marks between two major ones.
        /// </summary>
        public int MinorGrid
        {
            get { return _minorGrid; }
            set { Set(ref _minorGrid, value, nameof(MinorGrid)); }
        }

        public ChartOrientation Orientation
        {
            get { return _orientation; }
            set { Set(ref _orientation, value, nameof(Orientation)); }
        }

        /// <summary>
        /// Whether each bar shows its value as text.
        /// </summary>
        public bool DisplayChartValues
        {
            get { return _displayChartValues; }
            set { Set(ref _displayChartValues, value, nameof(DisplayChartValues)); }
        }

        public Priority UpdatePriority
        {
            get { return _updatePriority; }
            set { Set(ref _updatePriority, value, nameof(UpdatePriority)); }
        }

        /// <summary>
        /// This is null when the chart has no help child; the help search properties read through
        /// it.
        /// </summary>
        public HelpInformationDescriptor HelpInformation => Children.OfType<HelpInformationDescriptor>().FirstOrDefault();

        /// <summary>
        /// The ?? caches the collection, so CreateCollection, and its ChildrenOrderChanged
        /// subscription, run once per chart.
        /// </summary>
        public ObservableCollection<Bar> Bars => _bars ?? (_bars = CreateCollection<Bar>());

        public ObservableCollection<Threshold> Thresholds => _thresholds ?? (_thresholds = CreateCollection<Threshold>());

        public ObservableCollection<ReferenceLineDescriptor> ReferenceLines => _referenceLines ?? (_referenceLines = CreateCollection<ReferenceLineDescriptor>());

        /// <summary>
        /// The device of the first bar.
        /// </summary>
        public DeviceName DeviceName => Bars.FirstOrDefault()?.DeviceName;

        /// <summary>
        /// A bar shows a numeric, enumerated or boolean parameter.
        /// </summary>
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
            => CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(FloatDescriptor), typeof(IntegerDescriptor), typeof(FixedRealDescriptor),
                typeof(EnumeratedIntegerDescriptor), typeof(BooleanDescriptor));

        public string ImageResourceKey => "BarChartTreeXAML";

        /// <summary>
        /// The chart title is preferred, and the first bar's label is the fallback; a chart without
        /// bars falls back to an empty string.
        /// </summary>
        public string DisplayName => GetDisplayName(ChartTitle?.ToString(), Bars.FirstOrDefault()?.Label?.ToString() ?? string.Empty);

        /// <summary>
        /// The chart holds bars, thresholds, reference lines, its two limits and its help.
        /// </summary>
        public override bool CanParent(IToolGraphNode child)
        {
            // A child of any other type is refused before the base rule is consulted.
            return (child is Bar || child is DoubleValueSourceDescriptor || child is HelpInformationDescriptor) && base.CanParent(child);
        }

        public override IToolGraphNode InsertChild(IToolGraphNode child, int index)
        {
            // The base insert must run first, because Insert works out each view's position from
            // the updated children.
            var inserted = base.InsertChild(child, index);
            // Each call changes only the view whose element type matches the child; the other two
            // ignore it.
            Insert(Bars, child);
            Insert(Thresholds, child);
            Insert(ReferenceLines, child);
            return inserted;
        }

        public override void RemoveChild(IToolGraphNode child)
        {
            // The child is removed from the children, and then from whichever views hold its type.
            base.RemoveChild(child);
            if (child is Bar bar)
            {
                Bars.Remove(bar);
            }
            if (child is Threshold threshold)
            {
                Thresholds.Remove(threshold);
            }
            if (child is ReferenceLineDescriptor referenceLine)
            {
                ReferenceLines.Remove(referenceLine);
            }
        }

        /// <summary>
        /// A bar, threshold or reference line moves among those of its kind; the limits and the
        /// help do not move.
        /// </summary>
        public override bool CanMoveChildUp(IToolGraphNode child)
        {
            // The base check runs first; when it is false, the neighbour is not read. With
            // children low, high, help, bar A, bar B, bar B may move up past A, but bar A may not
            // move up past the help.
            return base.CanMoveChildUp(child) && IsSameKind(child, Children[IndexOf(child) - 1]);
        }

        public override bool CanMoveChildDown(IToolGraphNode child)
        {
            return base.CanMoveChildDown(child) && IsSameKind(child, Children[IndexOf(child) + 1]);
        }

        /// <summary>
        /// The limits and the bars' enumerations follow the device's new description of the
        /// parameters.
        /// </summary>
        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
        {
            // Each bar is looked up by its device and parameter name in the new maps.
            foreach (var bar in Bars)
            {
                var parameterDescriptor = toolDeviceToSidSpecificationsMaps.ParameterDescriptor(bar.ToolParameterName);
                if (parameterDescriptor == null)
                {
                    // A bar whose parameter has vanished is reported and keeps its current
                    // enumeration.
                    specificationChangedReport?.AddMessage(string.Format("The parameter {0} of the bar chart is not in the device's specification.", bar.ParameterName.DisplayName));
                    continue;
                }
                // A null result is stored as the null enumeration; the assignment goes through the
                // setter, so it is recorded as an edit and raises BarChanged.
                bar.Enumeration = LocalizedEnumeration.Get(bar.Enumeration, parameterDescriptor) ?? LocalizedEnumeration.NullLocalizedEnumeration;
            }
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // There are five entries: the three titles, and the help text and link, which are read
            // and written through the HelpInformation child.
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(ChartTitle), () => ChartTitle, value => ChartTitle = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(GridAxisTitle), () => GridAxisTitle, value => GridAxisTitle = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
                new LocaliazedStringSearchableProperty(this, nameof(ParameterNameAxisTitle), () => ParameterNameAxisTitle, value => ParameterNameAxisTitle = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, "Help Text", () => HelpInformation.Description, value => HelpInformation.Description = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
                new StringSearchableProperty(this, "Help Link", () => HelpInformation.HelpLink, value => HelpInformation.HelpLink = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help)
            };
        }

        public override SearchableProperty HighlightedProperty
        {
            get { return _highlightedProperty; }
            set
            {
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Only the chart's three titles are added here.
            indices.Add(_chartTitle.LocalizationIndex);
            indices.Add(_gridAxisTitle.LocalizationIndex);
            indices.Add(_parameterNameAxisTitle.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Unlike a bar's label, the titles have no parameter name to key on, so null is passed
            // with the default text.
            ChartTitle = new LocalizedString(_chartTitle.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _chartTitle.DefaultText));
            GridAxisTitle = new LocalizedString(_gridAxisTitle.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _gridAxisTitle.DefaultText));
            ParameterNameAxisTitle = new LocalizedString(_parameterNameAxisTitle.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _parameterNameAxisTitle.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Each title keeps its default text and loses its index, through the setters, so the
            // change is undoable.
            ChartTitle = new LocalizedString(_chartTitle.DefaultText);
            GridAxisTitle = new LocalizedString(_gridAxisTitle.DefaultText);
            ParameterNameAxisTitle = new LocalizedString(_parameterNameAxisTitle.DefaultText);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // The renderer receives the chart settings and limits; the children are not passed
            // here.
            formatter.RenderBarChart(ChartTitle, BarColor, NumberFormat, GridAxisTitle, ParameterNameAxisTitle, LowValue, HighValue, MinorGrid, MajorGrid,
                Orientation, DisplayChartValues, Location, Size, IsShared, UpdatePriority);
        }

        /// <summary>
        /// A limit from the parameter's range: its constant, or the parameter that gives it on
        /// the same device; the default when the range has none.
        /// </summary>
        private static DoubleValueSourceDescriptor CreateLimit(RangeLimitDescriptor limit, DeviceName deviceName, double defaultValue)
        {
            // With no limit in the range, the default constant is used.
            if (limit == null)
            {
                return new DoubleValueSourceDescriptor(defaultValue);
            }
            // A constant maximum of 250 gives the constant 250, while a maximum given by another
            // parameter gives a source that reads that parameter on the chart's device.
            return limit.IsConstant
                ? new DoubleValueSourceDescriptor(limit.ConstantValue.AsDouble())
                : new DoubleValueSourceDescriptor(deviceName, limit.ParameterName);
        }

        /// <summary>
        /// The children of one kind in their order; the collection follows a change of the
        /// children's order.
        /// </summary>
        private ObservableCollection<T> CreateCollection<T>() where T : class, IToolGraphNode
        {
            // The view starts with the children of type T in their current order; the handler then
            // keeps it ordered for the chart's lifetime.
            var collection = new ObservableCollection<T>(Children.OfType<T>());
            ChildrenOrderChanged += () => Reorder(collection);
            return collection;
        }

        private void Insert<T>(ObservableCollection<T> collection, IToolGraphNode child) where T : class, IToolGraphNode
        {
            // The Contains check covers a view created during this very call, when the getter has
            // already built it from children that include the new item. The index is the item's
            // position among the children of its kind; for example, inserting bar C between bars A
            // and B gives 1. This depends on the base insert having already placed the item,
            // because otherwise IndexOf returns -1 and Insert throws.
            if (child is T item && !collection.Contains(item))
            {
                collection.Insert(Children.OfType<T>().ToList().IndexOf(item), item);
            }
        }

        private void Reorder<T>(ObservableCollection<T> collection) where T : class, IToolGraphNode
        {
            // Each item is moved to its position among the children of its kind. For example,
            // children order B, A with view A, B moves B from 1 to 0, and then A already sits at
            // 1. Items not in the view are skipped.
            var ordered = Children.OfType<T>().ToList();
            for (int i = 0; i < ordered.Count; i++)
            {
                int current = collection.IndexOf(ordered[i]);
                if (current >= 0 && current != i)
                {
                    collection.Move(current, i);
                }
            }
        }

        private static bool IsSameKind(IToolGraphNode child, IToolGraphNode neighbour)
        {
            // Limits and help match no case here, so they never count as the same kind and never
            // move.
            return child is Bar && neighbour is Bar
                   || child is Threshold && neighbour is Threshold
                   || child is ReferenceLineDescriptor && neighbour is ReferenceLineDescriptor;
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // Set does not check for equality, so every assignment records an operation holding
            // the old and new values.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }
    }
}
