/*
 * Describes a lookup table with two index arrays as a node of a tool graph. It keeps the table's
 * device and parameter name, the layout bounds and, for the vertical axis, the horizontal axis and
 * the output, a label, units, number format, update settings and a help entry. The table's
 * LookupTableDescriptor fixes the row and column counts, any units the SID assigns and the arrays
 * the help entries point to; SetDescriptor applies it from the constructor, a parameter-name
 * change or a specification change. Most settings go through setters that build an EditOperation
 * before writing the field and signal it afterwards. The state is saved by binary serialization
 * (GetObjectData and the protected constructor, which must agree on keys) and by JSON (the
 * opted-in fields plus Deserialized), and is rendered for export and for the graph renderer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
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

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Descriptor of a lookup table with two index arrays, shown as a vertical index grid (rows),
    /// a horizontal index grid (columns) and the output grid between them. Index array 0 is the
    /// vertical axis and index array 1 the horizontal one; SwapIndices exchanges them, together
    /// with every per-axis setting.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class LookupTable3DDescriptor : Node, IControlDescriptor, IExportable, ISpecificationChangeListener, ISearchable, ILocalizable,
        ICompatibleTypesFilterProvider, ILayoutPropertyProvider, IParameterNameSynchronizer
    {
        /// <summary>
        /// Layout units for DefaultLayoutSize: one column width for each grid column plus the
        /// vertical index column, one row height for each grid row plus the horizontal index row,
        /// and two label bands.
        /// </summary>
        public const int DefaultColumnWidth = 68;
        public const int DefaultRowHeight = 19;
        public const int DefaultLabelHeight = 30;

        /// <summary>
        /// Starting highlight color, also the field initializer below, so a JSON object without
        /// HighlightColor keeps this color.
        /// </summary>
        public static readonly SerializableColor HighlightDefaultColor = new SerializableColor(SerializableColor.KnownColor.LightSteelBlue);

        /// <summary>
        /// Device and table name. The JSON property is "ToolParameterName" but the binary key is
        /// "_paramName", so each serializer keeps its own key.
        /// </summary>
        [JsonProperty(PropertyName = "ToolParameterName")]
        private ToolParameterName _toolParameterName;
        /// <summary>
        /// The table's SID description. It is neither a JSON property nor written by GetObjectData,
        /// so after loading it stays null until SetDescriptor runs; ArrayDescriptor, CheckUnits,
        /// OutputUnits and Specify all allow for that null.
        /// </summary>
        private LookupTableDescriptor _parameterDescriptor;
        /// <summary>
        /// Location and size. Only the first constructor sets the height (from DefaultLayoutSize);
        /// the Size setter afterwards keeps the height and changes only the width.
        /// </summary>
        [JsonProperty(PropertyName = "Bounds")]
        private SerializableBounds _bounds;
        [JsonProperty(PropertyName = "LayoutProperties")]
        private object _layoutProperties;
        /// <summary>
        /// Row and column counts follow the sizes of the vertical and horizontal index arrays;
        /// SetDescriptor sets them and SwapIndices trades them.
        /// </summary>
        [JsonProperty(PropertyName = "Rows")]
        private int _rows;
        [JsonProperty(PropertyName = "Columns")]
        private int _columns;
        /// <summary>
        /// Which index array is vertical, read through HorizontalIndex and VerticalIndex by every
        /// per-axis lookup.
        /// </summary>
        [JsonProperty(PropertyName = "SwapIndices")]
        private bool _swapIndices;
        [JsonProperty(PropertyName = "HighlightColor")]
        private SerializableColor _highlightColor = HighlightDefaultColor;

        [JsonProperty(PropertyName = "HorizontalIndexLabel")]
        private LocalizedString _horizontalIndexLabel;
        [JsonProperty(PropertyName = "VerticalIndexLabel")]
        private LocalizedString _verticalIndexLabel;
        [JsonProperty(PropertyName = "OutputLabel")]
        private LocalizedString _outputLabel;
        /// <summary>
        /// Units start as empty LocalizedStrings rather than null, so DefaultText, ToString and
        /// LocalizationIndex can be read before any units are assigned.
        /// </summary>
        [JsonProperty(PropertyName = "HorizontalIndexUnits")]
        private LocalizedString _horizontalIndexUnits = new LocalizedString(string.Empty);
        [JsonProperty(PropertyName = "VerticalIndexUnits")]
        private LocalizedString _verticalIndexUnits = new LocalizedString(string.Empty);
        [JsonProperty(PropertyName = "OutputUnits")]
        private LocalizedString _outputUnits = new LocalizedString(string.Empty);

        [JsonProperty(PropertyName = "HorizontalIndexNumberFormat")]
        private NumberFormat _horizontalIndexNumberFormat;
        [JsonProperty(PropertyName = "VerticalIndexNumberFormat")]
        private NumberFormat _verticalIndexNumberFormat;
        [JsonProperty(PropertyName = "OutputNumberFormat")]
        private NumberFormat _outputNumberFormat;

        /// <summary>
        /// The first constructor sets these from whether each array is read-only; the JSON and
        /// binary paths load the saved values instead.
        /// </summary>
        [JsonProperty(PropertyName = "UpdateHorizontalIndexContinuously")]
        private bool _updateHorizontalIndexContinuously;
        [JsonProperty(PropertyName = "UpdateVerticalIndexContinuously")]
        private bool _updateVerticalIndexContinuously;
        [JsonProperty(PropertyName = "UpdateOutputContinuously")]
        private bool _updateOutputContinuously;

        /// <summary>
        /// Stored in JSON by enum name rather than number; every priority starts at Low.
        /// </summary>
        [JsonProperty(PropertyName = "UpdateHorizontalIndexPriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updateHorizontalIndexPriority = Priority.Low;
        [JsonProperty(PropertyName = "UpdateVerticalIndexPriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updateVerticalIndexPriority = Priority.Low;
        [JsonProperty(PropertyName = "UpdateOutputPriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updateOutputPriority = Priority.Low;
        [JsonProperty(PropertyName = "UpdateHorizontalInputParameterPriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updateHorizontalInputParameterPriority = Priority.Low;
        [JsonProperty(PropertyName = "UpdateVerticalInputParameterPriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updateVerticalInputParameterPriority = Priority.Low;

        /// <summary>
        /// Help entries are added as child nodes through AddChild and stay null until
        /// SetDescriptor, the binary constructor or Deserialized fills them.
        /// </summary>
        [JsonProperty(PropertyName = "HorizontalIndexHelpInformation")]
        private SidHelpInformationDescriptor _horizontalIndexHelpInformation;
        [JsonProperty(PropertyName = "VerticalIndexHelpInformation")]
        private SidHelpInformationDescriptor _verticalIndexHelpInformation;
        [JsonProperty(PropertyName = "OutputHelpInformation")]
        private SidHelpInformationDescriptor _outputHelpInformation;

        /// <summary>
        /// The search hit to highlight; neither serializer saves it.
        /// </summary>
        private SearchableProperty _highlightedProperty;

        /// <summary>
        /// A table with the labels given, labelled by index array 0 (vertical), index array 1
        /// (horizontal) and the output array.
        /// </summary>
        public LookupTable3DDescriptor(LocalizedString verticalIndexLabel, LocalizedString horizontalIndexLabel, LocalizedString outputLabel,
            ToolParameterName toolParameterName, LookupTableDescriptor parameterDescriptor)
        {
            // The name goes first because SetDescriptor builds the help entries' names from its
            // device name.
            _toolParameterName = toolParameterName;
            // The descriptor comes first: SetDescriptor sets the rows, columns and units the
            // setters check against it.
            SetDescriptor(parameterDescriptor);
            // Labels are set after SetDescriptor and, unlike units, are never checked against the
            // SID.
            _verticalIndexLabel = verticalIndexLabel;
            _horizontalIndexLabel = horizontalIndexLabel;
            _outputLabel = outputLabel;
            // Read-only arrays can only show the device's values, so they follow them.
            _updateVerticalIndexContinuously = _parameterDescriptor.IndexArrayDescriptors[0].IsReadOnly;
            _updateHorizontalIndexContinuously = _parameterDescriptor.IndexArrayDescriptors[1].IsReadOnly;
            _updateOutputContinuously = _parameterDescriptor.OutputArrayDescriptor.IsReadOnly;
            // Default size from the Rows and Columns SetDescriptor has just set; for example, 3
            // rows and 5 columns give a width of (5 + 1) * 68 = 408 and a height of (3 + 1) * 19 +
            // 2 * 30 = 136.
            _bounds.Size = DefaultLayoutSize;
        }

        /// <summary>A table labelled with the last part of each array's name.</summary>
        public LookupTable3DDescriptor(ToolParameterName toolParameterName, LookupTableDescriptor parameterDescriptor)
            : this(new LocalizedString(parameterDescriptor.IndexArrayDescriptors[0].Name.LastSubName),
                   new LocalizedString(parameterDescriptor.IndexArrayDescriptors[1].Name.LastSubName),
                   new LocalizedString(parameterDescriptor.OutputArrayDescriptor.Name.LastSubName),
                   toolParameterName, parameterDescriptor)
        {
        }

        /// <summary>
        /// Used by JSON: the fields keep their initializers until Newtonsoft fills the opted-in
        /// ones; no descriptor or help entry is made here, and Deserialized supplies missing help
        /// entries afterwards.
        /// </summary>
        [JsonConstructor]
        public LookupTable3DDescriptor()
        {
        }

        /// <summary>
        /// Binary load: reads each key GetObjectData writes, under the same names, so renaming a
        /// key on one side needs the same change on the other.
        /// </summary>
        protected LookupTable3DDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _toolParameterName = info.Get<ToolParameterName>("_paramName");
            _bounds = info.Get<SerializableBounds>("Bounds");
            _rows = info.GetInt32("Rows");
            _columns = info.GetInt32("Columns");
            // SwapIndices is read before the help entries below, because HorizontalIndex and
            // VerticalIndex depend on it when default entries are made.
            _swapIndices = info.GetBoolean("SwapIndices");
            _highlightColor = info.Get<SerializableColor>("HighlightColor");
            _horizontalIndexLabel = info.Get<LocalizedString>("HorizontalIndexLabel");
            _verticalIndexLabel = info.Get<LocalizedString>("VerticalIndexLabel");
            _outputLabel = info.Get<LocalizedString>("OutputLabel");
            _horizontalIndexUnits = info.Get<LocalizedString>("HorizontalIndexUnits");
            _verticalIndexUnits = info.Get<LocalizedString>("VerticalIndexUnits");
            _outputUnits = info.Get<LocalizedString>("OutputUnits");
            _horizontalIndexNumberFormat = info.Get<NumberFormat>("HorizontalIndexNumberFormat");
            _verticalIndexNumberFormat = info.Get<NumberFormat>("VerticalIndexNumberFormat");
            _outputNumberFormat = info.Get<NumberFormat>("OutputNumberFormat");
            _updateHorizontalIndexContinuously = info.GetBoolean("UpdateHorizontalIndexContinuously");
            _updateVerticalIndexContinuously = info.GetBoolean("UpdateVerticalIndexContinuously");
            _updateOutputContinuously = info.GetBoolean("UpdateOutputContinuously");
            _updateHorizontalIndexPriority = info.Get<Priority>("_updateHorizontalIndexPriority");
            _updateVerticalIndexPriority = info.Get<Priority>("_updateVerticalIndexPriority");
            _updateOutputPriority = info.Get<Priority>("_updateOutputPriority");
            _updateHorizontalInputParameterPriority = info.Get<Priority>("_updateHorizontalInputParameterPriority");
            _updateVerticalInputParameterPriority = info.Get<Priority>("_updateVerticalInputParameterPriority");
            // Read only when present, so data without this key leaves the layout properties null.
            if (info.Exists("_layoutProperties"))
            {
                _layoutProperties = info.Get<object>("_layoutProperties");
            }
            // Help entries are written only when they hold something; the others are made anew.
            _horizontalIndexHelpInformation = info.Exists("_horizontalIndexHelpInformation")
                ? info.Get<SidHelpInformationDescriptor>("_horizontalIndexHelpInformation")
                : AddDefaultHelpInformation(HorizontalIndex);
            // Here _parameterDescriptor is still null, so ArrayToolParameterName gives entries
            // made here a null parameter name until SetDescriptor retargets them.
            _verticalIndexHelpInformation = info.Exists("_verticalIndexHelpInformation")
                ? info.Get<SidHelpInformationDescriptor>("_verticalIndexHelpInformation")
                : AddDefaultHelpInformation(VerticalIndex);
            // The output entry uses -1, which ArrayDescriptor maps to the output array rather than
            // an index array.
            _outputHelpInformation = info.Exists("_outputHelpInformation")
                ? info.Get<SidHelpInformationDescriptor>("_outputHelpInformation")
                : AddDefaultHelpInformation(-1);
        }

        /// <summary>
        /// JSON fills the fields directly; help entries it did not hold are made here.
        /// </summary>
        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // Binary loading makes its own defaults in the protected constructor, so only the JSON
            // path fills gaps here; entries JSON already supplied are kept as they are.
            if (context.UsingJsonSerialization())
            {
                _horizontalIndexHelpInformation = _horizontalIndexHelpInformation ?? AddDefaultHelpInformation(HorizontalIndex);
                _verticalIndexHelpInformation = _verticalIndexHelpInformation ?? AddDefaultHelpInformation(VerticalIndex);
                _outputHelpInformation = _outputHelpInformation ?? AddDefaultHelpInformation(-1);
            }
        }

        /// <summary>
        /// Writes the keys the protected constructor reads. Help entries whose
        /// IncludeInSerialization is false are left out, and loading then makes fresh default
        /// entries for them.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("Bounds", _bounds);
            info.AddValue("Rows", _rows);
            info.AddValue("Columns", _columns);
            info.AddValue("SwapIndices", _swapIndices);
            info.AddValue("HighlightColor", _highlightColor);
            info.AddValue("HorizontalIndexLabel", _horizontalIndexLabel);
            info.AddValue("VerticalIndexLabel", _verticalIndexLabel);
            info.AddValue("OutputLabel", _outputLabel);
            info.AddValue("HorizontalIndexUnits", _horizontalIndexUnits);
            info.AddValue("VerticalIndexUnits", _verticalIndexUnits);
            info.AddValue("OutputUnits", _outputUnits);
            info.AddValue("HorizontalIndexNumberFormat", _horizontalIndexNumberFormat);
            info.AddValue("VerticalIndexNumberFormat", _verticalIndexNumberFormat);
            info.AddValue("OutputNumberFormat", _outputNumberFormat);
            info.AddValue("UpdateHorizontalIndexContinuously", _updateHorizontalIndexContinuously);
            info.AddValue("UpdateVerticalIndexContinuously", _updateVerticalIndexContinuously);
            info.AddValue("UpdateOutputContinuously", _updateOutputContinuously);
            info.AddValue("_updateHorizontalIndexPriority", _updateHorizontalIndexPriority);
            info.AddValue("_updateVerticalIndexPriority", _updateVerticalIndexPriority);
            info.AddValue("_updateOutputPriority", _updateOutputPriority);
            info.AddValue("_updateHorizontalInputParameterPriority", _updateHorizontalInputParameterPriority);
            info.AddValue("_updateVerticalInputParameterPriority", _updateVerticalInputParameterPriority);
            // Written even when null; the reader still checks for the key before reading it.
            info.AddValue("_layoutProperties", _layoutProperties);
            if (_horizontalIndexHelpInformation.IncludeInSerialization)
            {
                info.AddValue("_horizontalIndexHelpInformation", _horizontalIndexHelpInformation);
            }
            if (_verticalIndexHelpInformation.IncludeInSerialization)
            {
                info.AddValue("_verticalIndexHelpInformation", _verticalIndexHelpInformation);
            }
            if (_outputHelpInformation.IncludeInSerialization)
            {
                info.AddValue("_outputHelpInformation", _outputHelpInformation);
            }
        }

        /// <summary>Raised before SwapIndices exchanges the axes (the edits that follow form one change).</summary>
        public event Action SwapIndicesChanging;

        /// <summary>Raised once SwapIndices has exchanged the axes.</summary>
        public event Action SwapIndicesChanged;

        /// <summary>
        /// Raised by SetParameterName after a direct change of the table name, with this node as
        /// the source that other nodes follow through SynchronizeParameterName.
        /// </summary>
        public event Action<IParameterNameSynchronizer> SynchronizationRequsted;

        #region properties

        public string DefaultPropertyName => nameof(OutputLabel);

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            // Goes through SetParameterName, which throws ArgumentException for a name with no
            // table on the device and otherwise retargets rows, columns, units and help entries
            // before the name changes.
            set { SetParameterName(value, false); }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // The EditOperation captures the old and new device name before the field changes;
                // this setter looks up no table for the new device.
                var operation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>Number of rows: the size of the vertical index array.</summary>
        public int Rows
        {
            get { return _rows; }
            set
            {
                // Rows and Columns signal only their property name, with no EditOperation, and do
                // not resize the bounds.
                _rows = value;
                SignalPropertyChanged(nameof(Rows));
            }
        }

        /// <summary>Number of columns: the size of the horizontal index array.</summary>
        public int Columns
        {
            get { return _columns; }
            set
            {
                _columns = value;
                SignalPropertyChanged(nameof(Columns));
            }
        }

        /// <summary>
        /// False: index array 0 is vertical and 1 horizontal; true: the other way round. Setting
        /// it exchanges the labels, units, formats, update settings, help and sizes of the two axes.
        /// </summary>
        public bool SwapIndices
        {
            get { return _swapIndices; }
            set
            {
                // Setting the same value returns before SwapIndicesChanging, so listeners see
                // nothing.
                if (_swapIndices == value)
                {
                    return;
                }
                // Listeners hear of the swap before any field changes, and the operation records
                // the old flag and the new one.
                SwapIndicesChanging?.Invoke();
                var operation = new EditOperation<bool>(this, nameof(SwapIndices), _swapIndices, value);
                // The flag goes first, so the units setters check each axis against its new array.
                _swapIndices = value;

                // For example, a table whose array 0 has 3 entries and array 1 has 5 shows 3 rows
                // and 5 columns; after a swap every axis setting below has traded places and Rows
                // is 5, Columns 3.
                var label = _horizontalIndexLabel;
                HorizontalIndexLabel = _verticalIndexLabel;
                VerticalIndexLabel = label;
                // Units trade through their setters, which run CheckUnits against the arrays the
                // new flag selects; each units value moves with its own array, so the check
                // passes.
                var units = _horizontalIndexUnits;
                HorizontalIndexUnits = _verticalIndexUnits;
                VerticalIndexUnits = units;
                var numberFormat = _horizontalIndexNumberFormat;
                HorizontalIndexNumberFormat = _verticalIndexNumberFormat;
                VerticalIndexNumberFormat = numberFormat;
                var updateContinuously = _updateHorizontalIndexContinuously;
                UpdateHorizontalIndexContinuously = _updateVerticalIndexContinuously;
                UpdateVerticalIndexContinuously = updateContinuously;
                var priority = _updateHorizontalIndexPriority;
                UpdateHorizontalIndexPriority = _updateVerticalIndexPriority;
                UpdateVerticalIndexPriority = priority;
                var inputPriority = _updateHorizontalInputParameterPriority;
                UpdateHorizontalInputParameterPriority = _updateVerticalInputParameterPriority;
                UpdateVerticalInputParameterPriority = inputPriority;
                // Help entries trade through the fields without a signal; each entry still names
                // its own array, which now lies on the other axis.
                var help = _horizontalIndexHelpInformation;
                _horizontalIndexHelpInformation = _verticalIndexHelpInformation;
                _verticalIndexHelpInformation = help;
                // The old row count is kept first because the Rows setter overwrites _rows before
                // Columns would read it.
                var rows = _rows;
                Rows = _columns;
                Columns = rows;

                // The swap's own operation is signalled after every per-axis change made inside
                // it.
                SignalPropertyChanged(operation);
                SwapIndicesChanged?.Invoke();
            }
        }

        public SerializableColor HighlightColor
        {
            get { return _highlightColor; }
            set
            {
                // Builds the EditOperation from the old color before writing, as the other plain
                // setters do; the value is not checked.
                var operation = new EditOperation<SerializableColor>(this, nameof(HighlightColor), _highlightColor, value);
                _highlightColor = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString HorizontalIndexLabel
        {
            get { return _horizontalIndexLabel; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, nameof(HorizontalIndexLabel), _horizontalIndexLabel, value);
                _horizontalIndexLabel = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString VerticalIndexLabel
        {
            get { return _verticalIndexLabel; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, nameof(VerticalIndexLabel), _verticalIndexLabel, value);
                _verticalIndexLabel = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString OutputLabel
        {
            get { return _outputLabel; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, nameof(OutputLabel), _outputLabel, value);
                _outputLabel = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>Units the SID gives the array cannot be changed.</summary>
        public LocalizedString HorizontalIndexUnits
        {
            get { return _horizontalIndexUnits; }
            set
            {
                // CheckUnits throws ArgumentException before anything changes when the SID gives
                // this axis's array units and value's default text differs; with no table known,
                // any value is accepted.
                CheckUnits(ArrayDescriptor(HorizontalIndex), value, "index");
                var operation = new EditOperation<LocalizedString>(this, nameof(HorizontalIndexUnits), _horizontalIndexUnits, value);
                _horizontalIndexUnits = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString VerticalIndexUnits
        {
            get { return _verticalIndexUnits; }
            set
            {
                // The vertical check also goes through VerticalIndex, so it looks at array 1 while
                // SwapIndices is set.
                CheckUnits(ArrayDescriptor(VerticalIndex), value, "index");
                var operation = new EditOperation<LocalizedString>(this, nameof(VerticalIndexUnits), _verticalIndexUnits, value);
                _verticalIndexUnits = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString OutputUnits
        {
            get { return _outputUnits; }
            set
            {
                // The output array does not depend on SwapIndices; the null-conditional lets the
                // check pass while no table is known.
                CheckUnits(_parameterDescriptor?.OutputArrayDescriptor, value, "output");
                var operation = new EditOperation<LocalizedString>(this, nameof(OutputUnits), _outputUnits, value);
                _outputUnits = value;
                SignalPropertyChanged(operation);
            }
        }

        public NumberFormat HorizontalIndexNumberFormat
        {
            get { return _horizontalIndexNumberFormat; }
            set
            {
                var operation = new EditOperation<NumberFormat>(this, nameof(HorizontalIndexNumberFormat), _horizontalIndexNumberFormat, value);
                _horizontalIndexNumberFormat = value;
                SignalPropertyChanged(operation);
            }
        }

        public NumberFormat VerticalIndexNumberFormat
        {
            get { return _verticalIndexNumberFormat; }
            set
            {
                var operation = new EditOperation<NumberFormat>(this, nameof(VerticalIndexNumberFormat), _verticalIndexNumberFormat, value);
                _verticalIndexNumberFormat = value;
                SignalPropertyChanged(operation);
            }
        }

        public NumberFormat OutputNumberFormat
        {
            get { return _outputNumberFormat; }
            set
            {
                var operation = new EditOperation<NumberFormat>(this, nameof(OutputNumberFormat), _outputNumberFormat, value);
                _outputNumberFormat = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool UpdateHorizontalIndexContinuously
        {
            get { return _updateHorizontalIndexContinuously; }
            set
            {
                var operation = new EditOperation<bool>(this, nameof(UpdateHorizontalIndexContinuously), _updateHorizontalIndexContinuously, value);
                _updateHorizontalIndexContinuously = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool UpdateVerticalIndexContinuously
        {
            get { return _updateVerticalIndexContinuously; }
            set
            {
                var operation = new EditOperation<bool>(this, nameof(UpdateVerticalIndexContinuously), _updateVerticalIndexContinuously, value);
                _updateVerticalIndexContinuously = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool UpdateOutputContinuously
        {
            get { return _updateOutputContinuously; }
            set
            {
                var operation = new EditOperation<bool>(this, nameof(UpdateOutputContinuously), _updateOutputContinuously, value);
                _updateOutputContinuously = value;
                SignalPropertyChanged(operation);
            }
        }

        public Priority UpdateHorizontalIndexPriority
        {
            get { return _updateHorizontalIndexPriority; }
            set
            {
                var operation = new EditOperation<Priority>(this, nameof(UpdateHorizontalIndexPriority), _updateHorizontalIndexPriority, value);
                _updateHorizontalIndexPriority = value;
                SignalPropertyChanged(operation);
            }
        }

        public Priority UpdateVerticalIndexPriority
        {
            get { return _updateVerticalIndexPriority; }
            set
            {
                var operation = new EditOperation<Priority>(this, nameof(UpdateVerticalIndexPriority), _updateVerticalIndexPriority, value);
                _updateVerticalIndexPriority = value;
                SignalPropertyChanged(operation);
            }
        }

        public Priority UpdateOutputPriority
        {
            get { return _updateOutputPriority; }
            set
            {
                var operation = new EditOperation<Priority>(this, nameof(UpdateOutputPriority), _updateOutputPriority, value);
                _updateOutputPriority = value;
                SignalPropertyChanged(operation);
            }
        }

        public Priority UpdateHorizontalInputParameterPriority
        {
            get { return _updateHorizontalInputParameterPriority; }
            set
            {
                var operation = new EditOperation<Priority>(this, nameof(UpdateHorizontalInputParameterPriority), _updateHorizontalInputParameterPriority, value);
                _updateHorizontalInputParameterPriority = value;
                SignalPropertyChanged(operation);
            }
        }

        public Priority UpdateVerticalInputParameterPriority
        {
            get { return _updateVerticalInputParameterPriority; }
            set
            {
                var operation = new EditOperation<Priority>(this, nameof(UpdateVerticalInputParameterPriority), _updateVerticalInputParameterPriority, value);
                _updateVerticalInputParameterPriority = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Read-only references: callers change the entry's own members, as the help search entries
        /// do with Description and HelpLink.
        /// </summary>
        public SidHelpInformationDescriptor HorizontalIndexHelpInformation => _horizontalIndexHelpInformation;

        public SidHelpInformationDescriptor VerticalIndexHelpInformation => _verticalIndexHelpInformation;

        public SidHelpInformationDescriptor OutputHelpInformation => _outputHelpInformation;

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation records the old bounds and new bounds with the size unchanged;
                // only the location is written.
                var operation = new EditBoundsOperation(this, nameof(Location), _bounds, new SerializableBounds(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>Only the width can change; the height follows the rows.</summary>
        public SerializableSize Size
        {
            get { return _bounds.Size; }
            set
            {
                // Only the width counts: a size with the same width is ignored whatever its
                // height, and otherwise the height is kept; for example, setting 500 by 300 on
                // bounds of 408 by 136 gives 500 by 136.
                if (_bounds.Size.Width == value.Width)
                {
                    return;
                }
                var size = new SerializableSize(value.Width, _bounds.Size.Height);
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, size));
                _bounds.Size = size;
                SignalPropertyChanged(operation);
            }
        }

        public object LayoutProperties
        {
            get { return _layoutProperties; }
            set
            {
                // Not examined here: the object is stored, saved by both serializers and returned
                // as given.
                var operation = new EditOperation<object>(this, nameof(LayoutProperties), _layoutProperties, value);
                _layoutProperties = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>Tables with two or more indices, indexed by point.</summary>
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter =>
            CompatibleParameterDescriptorsProvider.FilterOnLookupTableType(
                descriptor => ((LookupTableDescriptor)descriptor).IndexCount > 1 && !((LookupTableDescriptor)descriptor).IsRangeIndexing);

        /// <summary>Vertical index grid, horizontal index grid (a row above the output) and the labels.</summary>
        private SerializableSize DefaultLayoutSize =>
            new SerializableSize((Columns + 1) * DefaultColumnWidth, (Rows + 1) * DefaultRowHeight + 2 * DefaultLabelHeight);

        /// <summary>
        /// Without a swap the horizontal axis is array 1 and the vertical axis array 0; with a swap
        /// they are exchanged. Each per-axis lookup in this class goes through these two
        /// properties.
        /// </summary>
        private int HorizontalIndex => _swapIndices ? 0 : 1;

        private int VerticalIndex => _swapIndices ? 1 : 0;

        #endregion

        public void SynchronizeParameterName(IParameterNameSynchronizer parameterNameSynchronizer)
        {
            // When the synchronizer is another node, isSynchronizing is true: the name is applied
            // even if it is equal and no further request is raised. Passing this node itself acts
            // as an ordinary ParameterName set.
            SetParameterName(parameterNameSynchronizer.ParameterName, !parameterNameSynchronizer.Equals(this));
        }

        #region IExportable

        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            // The table is read by name from the parameter document, not from
            // _parameterDescriptor.
            var table = paramDoc.GetTableParameter(_toolParameterName.ParameterName);
            // Nothing is rendered for a missing table, one with fewer than two index arrays, or
            // one that cannot be read.
            if (table == null || table.IndexArrays.Length < 2 || table.IsReadRestricted)
            {
                return;
            }
            // Both axes follow SwapIndices, so the export matches the grid's orientation, and each
            // array is formatted with its own axis's number format and units.
            var verticalIndex = table.IndexArrays[VerticalIndex];
            var horizontalIndex = table.IndexArrays[HorizontalIndex];
            formatter.RenderLookupTable3DParameter(
                ExportName(hierarchicalName, VerticalIndexLabel, verticalIndex.Name), verticalIndex.FormattedValues(VerticalIndexNumberFormat.ToString(), cultureInfo), VerticalIndexUnits.ToString(),
                ExportName(hierarchicalName, HorizontalIndexLabel, horizontalIndex.Name), horizontalIndex.FormattedValues(HorizontalIndexNumberFormat.ToString(), cultureInfo), HorizontalIndexUnits.ToString(),
                ExportName(hierarchicalName, OutputLabel, table.OutputArray.Name), table.OutputArray.FormattedValues(OutputNumberFormat.ToString(), cultureInfo), OutputUnits.ToString());
        }

        /// <summary>The label names the column; an empty label falls back to the array's name.</summary>
        private static ParameterName ExportName(ParameterName hierarchicalName, LocalizedString label, ParameterName arrayName)
        {
            // Cloned so that the three names built from one hierarchicalName stay separate and the
            // caller's name is left unchanged.
            var name = hierarchicalName.Clone();
            name.AddSubordinate(!label.IsNullOrEmpty() ? label.ToString() : arrayName.DisplayName);
            return name;
        }

        #endregion

        #region ISpecificationChangeListener

        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
        {
            // Looks up the table again under the same name; a null or equal descriptor leaves
            // everything as it was.
            var updatedDescriptor = toolDeviceToSidSpecificationsMaps.LookupTableDescriptor(_toolParameterName);
            if (updatedDescriptor != null && !updatedDescriptor.Equals(_parameterDescriptor))
            {
                // Refreshes rows, columns, SID units and help targets; labels, number formats and
                // update settings are kept.
                SetDescriptor(updatedDescriptor);
            }
        }

        #endregion

        #region ISearchable

        public string ImageResourceKey => "Table3DTreeXAML";

        /// <summary>The output label, else the table's name.</summary>
        public string DisplayName => GetDisplayName(OutputLabel.ToString(), ParameterName.DisplayName);

        /// <summary>
        /// Thirteen entries: three labels, three units, the parameter name, and the help text and
        /// link for each array. Labels, units and name are written through this class's setters, so
        /// they are checked and signalled as direct edits are; help values go straight into the
        /// entries.
        /// </summary>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(HorizontalIndexLabel), () => HorizontalIndexLabel, value => HorizontalIndexLabel = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(VerticalIndexLabel), () => VerticalIndexLabel, value => VerticalIndexLabel = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(OutputLabel), () => OutputLabel, value => OutputLabel = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(HorizontalIndexUnits), () => HorizontalIndexUnits, value => HorizontalIndexUnits = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
                new LocaliazedStringSearchableProperty(this, nameof(VerticalIndexUnits), () => VerticalIndexUnits, value => VerticalIndexUnits = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
                new LocaliazedStringSearchableProperty(this, nameof(OutputUnits), () => OutputUnits, value => OutputUnits = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
                new ParameterNameSearchableProperty(this, nameof(ParameterName), () => ParameterName, value => ParameterName = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName),
                new LocaliazedStringSearchableProperty(this, "Horizontal Index Array Help Text", () => HorizontalIndexHelpInformation.Description, value => HorizontalIndexHelpInformation.Description = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
                new StringSearchableProperty(this, "Horizontal Index Array Help Link", () => HorizontalIndexHelpInformation.HelpLink, value => HorizontalIndexHelpInformation.HelpLink = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
                new LocaliazedStringSearchableProperty(this, "Vertical Index Array Help Text", () => VerticalIndexHelpInformation.Description, value => VerticalIndexHelpInformation.Description = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
                new StringSearchableProperty(this, "Vertical Index Array Help Link", () => VerticalIndexHelpInformation.HelpLink, value => VerticalIndexHelpInformation.HelpLink = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
                new LocaliazedStringSearchableProperty(this, "Output Array Help Text", () => OutputHelpInformation.Description, value => OutputHelpInformation.Description = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
                new StringSearchableProperty(this, "Output Array Help Link", () => OutputHelpInformation.HelpLink, value => OutputHelpInformation.HelpLink = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
            };
        }

        public override SearchableProperty HighlightedProperty
        {
            get { return _highlightedProperty; }
            set
            {
                // Signalled by name only, with no EditOperation.
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        #endregion

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // One index for each label and units string, in the same order
            // AssignLocalizationIndices uses.
            indices.Add(HorizontalIndexLabel.LocalizationIndex);
            indices.Add(VerticalIndexLabel.LocalizationIndex);
            indices.Add(OutputLabel.LocalizationIndex);
            indices.Add(HorizontalIndexUnits.LocalizationIndex);
            indices.Add(VerticalIndexUnits.LocalizationIndex);
            indices.Add(OutputUnits.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Each assignment goes through a setter, so it is signalled and the units values are
            // checked against the SID again.
            HorizontalIndexLabel = Localized(HorizontalIndexLabel);
            VerticalIndexLabel = Localized(VerticalIndexLabel);
            OutputLabel = Localized(OutputLabel);
            HorizontalIndexUnits = Localized(HorizontalIndexUnits);
            VerticalIndexUnits = Localized(VerticalIndexUnits);
            OutputUnits = Localized(OutputUnits);
        }

        public void ClearLocalizationIndices()
        {
            // Keeps only the default text, which drops any localization index.
            HorizontalIndexLabel = new LocalizedString(HorizontalIndexLabel.DefaultText);
            VerticalIndexLabel = new LocalizedString(VerticalIndexLabel.DefaultText);
            OutputLabel = new LocalizedString(OutputLabel.DefaultText);
            HorizontalIndexUnits = new LocalizedString(HorizontalIndexUnits.DefaultText);
            VerticalIndexUnits = new LocalizedString(VerticalIndexUnits.DefaultText);
            OutputUnits = new LocalizedString(OutputUnits.DefaultText);
        }

        private LocalizedString Localized(LocalizedString text)
        {
            // Asks LocalizationProvider for an index built from the table name's parts and the
            // text's default text.
            return new LocalizedString(text.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, text.DefaultText));
        }

        #endregion

        public override void Specify(IGraphRenderer formatter)
        {
            // Passes each axis's settings in horizontal, vertical and output order; range indexing
            // is reported as false while no table is known.
            formatter.RenderLookupTable3D(_toolParameterName,
                HorizontalIndexLabel, HorizontalIndexNumberFormat, HorizontalIndexUnits, UpdateHorizontalInputParameterPriority, UpdateHorizontalIndexContinuously, UpdateHorizontalIndexPriority,
                VerticalIndexLabel, VerticalIndexNumberFormat, VerticalIndexUnits, UpdateVerticalInputParameterPriority, UpdateVerticalIndexContinuously, UpdateVerticalIndexPriority,
                OutputLabel, OutputNumberFormat, OutputUnits, UpdateOutputContinuously, UpdateOutputPriority, HighlightColor,
                _parameterDescriptor != null && _parameterDescriptor.IsRangeIndexing, Location, Size, IsShared);
        }

        private void SetParameterName(ParameterName newParameterName, bool isSynchronizing)
        {
            // An equal name is skipped unless synchronizing, when it is reapplied.
            if (_toolParameterName.ParameterName.Equals(newParameterName) && !isSynchronizing)
            {
                return;
            }
            // The map from device to SID specifications comes from the node's services.
            var toolSidMap = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
            LookupTableDescriptor descriptor = toolSidMap.LookupTableDescriptor(new ToolParameterName(_toolParameterName.DeviceName, newParameterName));
            if (descriptor == null)
            {
                // Thrown before any field changes, so a name with no table leaves the node as it
                // was.
                throw new ArgumentException("Invalid ParameterName");
            }
            // The descriptor is applied before the name, so rows, columns, units and help entries
            // already follow the new table when the name change is signalled.
            SetDescriptor(descriptor);

            var operation = new EditOperation<ParameterName>(this, nameof(ParameterName), _toolParameterName.ParameterName, newParameterName);
            _toolParameterName.ParameterName = newParameterName;
            SignalPropertyChanged(operation);
            // Only a direct change asks other nodes to follow; a change that came from
            // synchronizing does not raise the request again.
            if (!isSynchronizing)
            {
                SynchronizationRequsted?.Invoke(this);
            }
        }

        /// <summary>
        /// Takes the shape, the SID's units and the help targets from the table.
        /// </summary>
        private void SetDescriptor(LookupTableDescriptor descriptor)
        {
            // Stored first because ArrayDescriptor and the units setters' CheckUnits read it.
            _parameterDescriptor = descriptor;
            // Row and column counts come from each index array's data type, cast to
            // IArrayDescriptor; the vertical array gives the rows.
            Rows = ((IArrayDescriptor)ArrayDescriptor(VerticalIndex).DataTypeDescriptor).Size;
            Columns = ((IArrayDescriptor)ArrayDescriptor(HorizontalIndex).DataTypeDescriptor).Size;

            // Units the SID gives replace the current units; where the SID gives none, the
            // existing units are kept.
            if (!string.IsNullOrEmpty(ArrayDescriptor(VerticalIndex).Units))
            {
                VerticalIndexUnits = new LocalizedString(ArrayDescriptor(VerticalIndex).Units);
            }
            if (!string.IsNullOrEmpty(ArrayDescriptor(HorizontalIndex).Units))
            {
                HorizontalIndexUnits = new LocalizedString(ArrayDescriptor(HorizontalIndex).Units);
            }
            if (!string.IsNullOrEmpty(_parameterDescriptor.OutputArrayDescriptor.Units))
            {
                OutputUnits = new LocalizedString(_parameterDescriptor.OutputArrayDescriptor.Units);
            }

            // Existing help entries keep the user's text and only follow the new array names.
            _horizontalIndexHelpInformation = RetargetHelpInformation(_horizontalIndexHelpInformation, HorizontalIndex);
            _verticalIndexHelpInformation = RetargetHelpInformation(_verticalIndexHelpInformation, VerticalIndex);
            _outputHelpInformation = RetargetHelpInformation(_outputHelpInformation, -1);
        }

        private SidHelpInformationDescriptor RetargetHelpInformation(SidHelpInformationDescriptor helpInformation, int arrayIndex)
        {
            // A missing entry is made as a new child with SidHelpInformationDescriptor's own
            // defaults, unlike AddDefaultHelpInformation, which turns UseSidDescription off.
            if (helpInformation == null)
            {
                helpInformation = new SidHelpInformationDescriptor(ArrayToolParameterName(arrayIndex));
                AddChild(helpInformation);
            }
            else
            {
                // An existing entry keeps its text and link; only the array it names changes.
                helpInformation.ToolParameterName = ArrayToolParameterName(arrayIndex);
            }
            return helpInformation;
        }

        private SidHelpInformationDescriptor AddDefaultHelpInformation(int arrayIndex)
        {
            // Entries made for loaded data that held no help entry get UseSidDescription set to
            // false.
            var helpInformation = new SidHelpInformationDescriptor(ArrayToolParameterName(arrayIndex)) { UseSidDescription = false };
            AddChild(helpInformation);
            return helpInformation;
        }

        /// <summary>Index array arrayIndex, or the output array for -1; null before the table is known.</summary>
        private ParameterDescriptor ArrayDescriptor(int arrayIndex)
        {
            // Null until SetDescriptor has run, which is the case during both kinds of loading.
            if (_parameterDescriptor == null)
            {
                return null;
            }
            // A negative index selects the output array; for example, with SwapIndices set,
            // VerticalIndex is 1 and this returns IndexArrayDescriptors[1].
            return arrayIndex < 0 ? _parameterDescriptor.OutputArrayDescriptor : _parameterDescriptor.IndexArrayDescriptors[arrayIndex];
        }

        private ToolParameterName ArrayToolParameterName(int arrayIndex)
        {
            // With no table known, the parameter name part is null.
            return new ToolParameterName(_toolParameterName.DeviceName, ArrayDescriptor(arrayIndex)?.Name);
        }

        private static void CheckUnits(ParameterDescriptor arrayDescriptor, LocalizedString value, string arrayKind)
        {
            // Passes when there is no array or the array has no units; otherwise value.DefaultText
            // must equal the SID units exactly, with case counting.
            if (arrayDescriptor != null && !string.IsNullOrEmpty(arrayDescriptor.Units) && !value.DefaultText.Equals(arrayDescriptor.Units))
            {
                throw new ArgumentException("The units for the " + arrayKind + " are assigned in the SID and cannot be changed.");
            }
        }
    }
}
