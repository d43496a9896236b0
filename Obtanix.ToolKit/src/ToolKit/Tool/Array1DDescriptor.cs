/*
 * Holds the settings of a one-dimensional array grid in a tool document: bounds, label, device and
 * parameter, units, number format, update options, highlight color and orientation. Edits go
 * through setters that build an undo operation holding the old and new values, then raise a change
 * notice with it. The object serializes either through Json.NET opt-in fields or through
 * SerializationInfo; in the SerializationInfo path, documents older than version 68 have their
 * bounds converted by a legacy reader. The parameter descriptor is looked up in the device
 * specification maps on a ParameterName change and on SpecificationChanged, and setting it adds a
 * help child once. Specify hands the current settings to a graph renderer, and the search and
 * localization members expose the label, units and help texts.
 */
using System;
using System.Collections.Generic;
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

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A grid of the elements of one array parameter, laid out in a row or a column, each value in
    /// the descriptor's number format; cells the device is operating at can be highlighted.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class Array1DDescriptor : Node, IControlDescriptor, IFormatable, IParameterAssociate, IDeviceAssociate, ICompatibleTypesFilterProvider,
        ISpecificationChangeListener, IUpdateOptionsProvider, IVisualAttributesProvider, IImageResourceKeyProvider, ILocalizable
    {
        /// <summary>
        /// How the elements are laid out.
        /// </summary>
        public enum ArrayOrientation
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Bounds for a grid that is created in code; Location and Size edit this one value in
        /// place.
        /// </summary>
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 400, 80);

        [JsonProperty("Identifier")]
        private LocalizedString _identifier = new LocalizedString(string.Empty);

        /// <summary>
        /// Pairs the device with the parameter; the ParameterName and DeviceName setters change its
        /// parts in place rather than replacing it.
        /// </summary>
        [JsonProperty("ToolParameterName")]
        private ToolParameterName _toolParameterName;

        /// <summary>
        /// May be null, for example when the constructor is passed none; Elements then reports 0
        /// and the label keeps its empty units.
        /// </summary>
        [JsonProperty("ParameterDescriptor")]
        private ParameterDescriptor _parameterDescriptor;

        [JsonProperty("Units")]
        private LocalizedString _units = new LocalizedString(string.Empty);

        [JsonProperty("NumberFormat")]
        private NumberFormat _numberFormat;

        [JsonProperty("UpdateContinuously")]
        private bool _updateContinuously = true;

        [JsonProperty("UpdatePriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updatePriority = Priority.Normal;

        [JsonProperty("HighlightColor")]
        private SerializableColor _highlightColor = new SerializableColor(SerializableColor.KnownColor.LightSteelBlue);

        [JsonProperty("Orientation")]
        [JsonConverter(typeof(StringEnumConverter))]
        private ArrayOrientation _orientation = ArrayOrientation.Horizontal;

        /// <summary>
        /// Has neither a JsonProperty attribute nor a SerializationInfo entry, so a search
        /// highlight is never written to a document and is null after loading.
        /// </summary>
        [NonSerialized]
        private SearchableProperty _highlightedProperty;

        /// <summary>
        /// A grid named by the default identifier of the parameter.
        /// </summary>
        public Array1DDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : this(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor)
        {
        }

        /// <param name="identifier">The label shown above the grid; null for none.</param>
        public Array1DDescriptor(LocalizedString identifier, ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // A null label becomes an empty localized string, so the localization members that
            // read _identifier.LocalizationIndex and DefaultText can rely on it being set.
            _identifier = identifier ?? new LocalizedString(string.Empty);
            _toolParameterName = toolParameterName;
            // Units come from the parameter only when it defines some; a null descriptor or empty
            // units keeps the empty default.
            if (!string.IsNullOrEmpty(parameterDescriptor?.Units))
            {
                _units = new LocalizedString(parameterDescriptor.Units);
            }
            // Runs after _toolParameterName is assigned, because the help child added here is
            // built from it.
            SetParameterDescriptor(parameterDescriptor);
        }

        /// <summary>
        /// Json.NET creates the object here and fills the JsonProperty fields afterwards; the help
        /// child is added later, in Deserialized.
        /// </summary>
        [JsonConstructor]
        public Array1DDescriptor()
        {
        }

        protected Array1DDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            // A context that is not a document context is read as current. Otherwise a document of
            // version 67 or lower, for example, has its "Bounds" entry converted by the legacy
            // reader, and version 68 or higher reads SerializableBounds directly.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            _identifier = info.Get<LocalizedString>("_identifier");
            _toolParameterName = info.Get<ToolParameterName>("_toolParameterName");
            _parameterDescriptor = info.Get<ParameterDescriptor>("_parameterDescriptor");
            _units = info.Get<LocalizedString>("_units");
            _numberFormat = info.Get<NumberFormat>("_numberFormat");
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _updatePriority = info.Get<Priority>("_updatePriority");
            _highlightColor = info.Get<SerializableColor>("_highlightColor");
            _orientation = info.Get<ArrayOrientation>("_orientation");
            // Called last because it needs the _toolParameterName that was read just above.
            AddSidHelpInformationDescriptor(_toolParameterName, false);
        }

        /// <summary>
        /// The keys written here must match the ones the SerializationInfo constructor reads;
        /// "Bounds" is the only key that does not follow the field name.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_identifier", _identifier);
            info.AddValue("_toolParameterName", _toolParameterName);
            info.AddValue("_parameterDescriptor", _parameterDescriptor);
            info.AddValue("_units", _units);
            info.AddValue("_numberFormat", _numberFormat);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_updatePriority", _updatePriority);
            info.AddValue("_highlightColor", _highlightColor);
            info.AddValue("_orientation", _orientation);
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // The SerializationInfo constructor already makes this call, so only the Json.NET path
            // needs it here.
            if (context.UsingJsonSerialization())
            {
                AddSidHelpInformationDescriptor(_toolParameterName, false);
            }
        }

        public string DefaultPropertyName => nameof(Identifier);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation is built before the field changes so that it captures the current
                // bounds; the new bounds combine the new location with the current Size.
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
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString Identifier
        {
            get { return _identifier; }
            set { Set(ref _identifier, value, nameof(Identifier)); }
        }

        public ToolParameterName ToolParameterName => _toolParameterName;

        /// <summary>
        /// The new name must name an array parameter of the device, else nothing changes and this
        /// throws.
        /// </summary>
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Setting the same name returns at once, so no undo entry is recorded and no
                // notice is raised.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }
                // Resolves the new name on the same device. A missing maps service, or a name that
                // is not an array parameter, gives null and throws before any field is changed.
                var maps = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
                var parameterDescriptor = maps?.ArrayDescriptor(new ToolParameterName(_toolParameterName.DeviceName, value));
                if (parameterDescriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
                // The descriptor is replaced before the name changes and before listeners are
                // told, so a view that rebuilds on ParameterName reads the new element count.
                SetParameterDescriptor(parameterDescriptor);
                var operation = new EditOperation<ParameterName>(this, nameof(ParameterName), _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(operation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Unlike ParameterName, a device change does not resolve the descriptor again; it
                // only records the edit and notifies.
                var operation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        public ParameterDescriptor ParameterDescriptor => _parameterDescriptor;

        public LocalizedString Units
        {
            get { return _units; }
            set { Set(ref _units, value, nameof(Units)); }
        }

        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set { Set(ref _numberFormat, value, nameof(NumberFormat)); }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set { Set(ref _updateContinuously, value, nameof(UpdateContinuously)); }
        }

        public Priority UpdatePriority
        {
            get { return _updatePriority; }
            set { Set(ref _updatePriority, value, nameof(UpdatePriority)); }
        }

        public SerializableColor HighlightColor
        {
            get { return _highlightColor; }
            set { Set(ref _highlightColor, value, nameof(HighlightColor)); }
        }

        public ArrayOrientation Orientation
        {
            get { return _orientation; }
            set { Set(ref _orientation, value, nameof(Orientation)); }
        }

        /// <summary>
        /// The number of elements of the array; 0 while its descriptor is not known.
        /// </summary>
        public int Elements => (_parameterDescriptor?.DataTypeDescriptor as IArrayDescriptor)?.Size ?? 0;

        /// <summary>
        /// This is the first SidHelpInformationDescriptor child. It is null until
        /// SetParameterDescriptor or deserialization adds one.
        /// </summary>
        public SidHelpInformationDescriptor HelpInformation => Children.OfType<SidHelpInformationDescriptor>().FirstOrDefault();

        /// <summary>
        /// When the parameter is swapped, this limits the choices to parameters whose data type is
        /// an array.
        /// </summary>
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter =>
            CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(IArrayDescriptor));

        public string DisplayName => GetDisplayName(Identifier?.ToString(), ParameterName?.DisplayName);

        public string ImageResourceKey => "Array1DTreeXAML";

        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
        {
            var parameterDescriptor = toolDeviceToSidSpecificationsMaps.ArrayDescriptor(_toolParameterName);
            // A null lookup (the parameter is no longer in the specification) keeps the old
            // descriptor, and an equal descriptor changes nothing.
            if (parameterDescriptor != null && !parameterDescriptor.Equals(_parameterDescriptor))
            {
                SetParameterDescriptor(parameterDescriptor);
                // Elements is signalled because the array size may have changed; listeners rebuild
                // their grids on it. Only the string notice is used here, so the change is not
                // recorded as an undoable edit.
                SignalPropertyChanged(nameof(Elements));
            }
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // The setters go through the public properties, so a search-and-replace is recorded as
            // an undoable edit, and a replaced parameter name is checked like any other edit.
            var properties = new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(Identifier), () => Identifier, value => Identifier = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(Units), () => Units, value => Units = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
                new ParameterNameSearchableProperty(this, nameof(ParameterName), () => ParameterName, value => ParameterName = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName)
            };
            // The help text and help link can be searched only when a help child exists.
            if (HelpInformation != null)
            {
                properties.Add(new LocaliazedStringSearchableProperty(this, "Help Text", () => HelpInformation.Description, value => HelpInformation.Description = value,
                    ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help));
                properties.Add(new StringSearchableProperty(this, "Help Link", () => HelpInformation.HelpLink, value => HelpInformation.HelpLink = value,
                    ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help));
            }
            return properties;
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
            indices.Add(_identifier.LocalizationIndex);
            indices.Add(_units.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // The label's index is keyed by the parameter name as an array together with its text,
            // and the units by their text alone. Both go through the setters, so the change is
            // recorded as edits.
            Identifier = new LocalizedString(_identifier.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, _identifier.DefaultText));
            Units = new LocalizedString(_units.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _units.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Each string is rebuilt from its default text alone, which drops its localization
            // index.
            Identifier = new LocalizedString(_identifier.DefaultText);
            Units = new LocalizedString(_units.DefaultText);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // IsShared comes from the Node base class; every other value is this descriptor's
            // current setting.
            formatter.RenderArray1D(_toolParameterName, Identifier, NumberFormat, Units, UpdateContinuously, UpdatePriority, HighlightColor, Location, Size, IsShared);
        }

        private void SetParameterDescriptor(ParameterDescriptor parameterDescriptor)
        {
            _parameterDescriptor = parameterDescriptor;
            // The help child is added only once, so a later change of parameter keeps the existing
            // help text and link.
            if (HelpInformation == null)
            {
                AddChild(new SidHelpInformationDescriptor(_toolParameterName));
            }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // There is no equality check, so assigning an unchanged value still records an edit
            // and raises a notice.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }
    }
}
