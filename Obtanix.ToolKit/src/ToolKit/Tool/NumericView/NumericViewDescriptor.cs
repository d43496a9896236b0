/*
 * Describes a numeric view on a tool screen bound to one parameter of a device, and holds its
 * settings: bounds, identifier, units, number format, enumeration, editing and update options, and
 * layout. Every setter except Enumeration and HighlightedProperty records an EditOperation or
 * EditBoundsOperation and signals it; NumericViewViewModel and NumericEditorViewModel read these
 * values and react to the signals. The settings are stored either as JSON through the marked
 * fields or through the ISerializable pair of GetObjectData and the protected constructor, whose
 * keys must match. The constructor, ParameterName and SpecificationChanged all pass through
 * SetParameterDescriptor, which refreshes the enumeration and adds a help child when none exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using ParameterDescriptor = Obtanix.Sid.Descriptors.ParameterDescriptor;

namespace Obtanix.ToolKit.Tool.NumericView
{
    /// <summary>
    /// A number on a tool screen bound to one numeric parameter of a device: its identifier,
    /// units, number format and the enumeration that names some values; read-only or editable,
    /// optionally with slow and fast spin buttons stepping by a percentage of the range.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class NumericViewDescriptor : Node, IControlDescriptor, INumericEditorDescriptor, IParameterAssociate, IDeviceAssociate, ICompatibleTypesFilterProvider,
        ISpecificationChangeListener, IExportable, IUpdateOptionsProvider, IVisualAttributesProvider, IImageResourceKeyProvider, IFormatable, ILocalizable
    {
        /// <summary>
        /// Holds both Location and Size. The JSON name is the same as the key GetObjectData writes
        /// for binary storage.
        /// </summary>
        [JsonProperty(PropertyName = "Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 0, 0);

        [JsonProperty(PropertyName = "Identifier")]
        private LocalizedString _identifier;

        [JsonProperty(PropertyName = "ToolParameterName")]
        private ToolParameterName _toolParameterName;

        /// <summary>
        /// Starts empty; the constructor replaces it only when the parameter has non-empty units.
        /// </summary>
        [JsonProperty(PropertyName = "Units")]
        private LocalizedString _units = new LocalizedString(string.Empty);

        [JsonProperty(PropertyName = "NumberFormat")]
        private NumberFormat _numberFormat;

        /// <summary>
        /// Kept non-null: the null object stands for no enumeration, and the setter, the binary
        /// constructor and Deserialized all fall back to it.
        /// </summary>
        [JsonProperty(PropertyName = "Enumeration")]
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;

        [JsonProperty(PropertyName = "IsReadOnly")]
        private bool _isReadOnly;

        [JsonProperty(PropertyName = "UpdateContinuously")]
        private bool _updateContinuously;

        /// <summary>
        /// Stored in JSON as the enum member's name rather than its number.
        /// </summary>
        [JsonProperty(PropertyName = "UpdatePriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updatePriority = Priority.BackgroundHumanInLoop;

        [JsonProperty(PropertyName = "AllowFastIncrement")]
        private bool _allowFastIncrement;

        [JsonProperty(PropertyName = "AllowSlowIncrement")]
        private bool _allowSlowIncrement;

        /// <summary>
        /// Percentages of the parameter's writable range that one spin step moves. In
        /// NumericEditorViewModel.Step, a range of 0 to 200 is moved 20 by the fast default of 10
        /// and 2 by the slow default of 1.
        /// </summary>
        [JsonProperty(PropertyName = "FastIncrementPercentage")]
        private uint _fastIncrementPercentage = 10;

        [JsonProperty(PropertyName = "SlowIncrementPercentage")]
        private uint _slowIncrementPercentage = 1;

        [JsonProperty(PropertyName = "IdentifierPosition")]
        [JsonConverter(typeof(StringEnumConverter))]
        private ToolControlViewModelBase.IdentifierPosition _identifierPosition = ToolControlViewModelBase.IdentifierPosition.Left;

        /// <summary>
        /// Stays 100 for stored data that has no value width.
        /// </summary>
        [JsonProperty(PropertyName = "ValueWidth")]
        private uint _valueWidth = 100;

        [JsonProperty(PropertyName = "TabIndex")]
        private int _tabIndex;

        /// <summary>
        /// Set when a search highlights one of this view's properties; not stored by either
        /// serializer.
        /// </summary>
        [NonSerialized]
        private SearchableProperty _highlightedProperty;

        /// <summary>
        /// A view named by the default identifier of the parameter.
        /// </summary>
        public NumericViewDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
            : this(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor, descriptorProvider)
        {
        }

        /// <summary>
        /// The units and the enumeration come from the parameter; the enumeration of a parameter
        /// computed from another is that other's, looked up through the provider.
        /// </summary>
        public NumericViewDescriptor(LocalizedString identifier, ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            _identifier = identifier;
            _toolParameterName = toolParameterName;
            // Empty or missing units keep the empty default, so a null parameterDescriptor is
            // accepted here and in SetParameterDescriptor.
            if (!string.IsNullOrEmpty(parameterDescriptor?.Units))
            {
                _units = new LocalizedString(parameterDescriptor.Units);
            }
            SetParameterDescriptor(parameterDescriptor, descriptorProvider);
        }

        /// <summary>
        /// Used by JSON deserialization: field initializers give the defaults, JSON overwrites the
        /// stored fields, and Deserialized completes the object.
        /// </summary>
        [JsonConstructor]
        public NumericViewDescriptor()
        {
        }

        /// <summary>
        /// Reads the binary form written by GetObjectData. Field initializers run first, so keys
        /// that are tested before reading keep their defaults when older data lacks them; keys read
        /// without a test must be present.
        /// </summary>
        protected NumericViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            // Without a ToolKit document context, or from document version 68 on, bounds are read
            // as SerializableBounds. Earlier documents store window bounds that the legacy
            // deserializer converts.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            _toolParameterName = info.Get<ToolParameterName>("_paramName");
            _identifier = info.Get<LocalizedString>("_identifier");
            _units = info.Get<LocalizedString>("_units");
            _numberFormat = info.Get<NumberFormat>("_numberFormat");
            // A stored null enumeration also falls back to the null object.
            if (info.Exists("_enumeration"))
            {
                _enumeration = info.Get<LocalizedEnumeration>("_enumeration") ?? LocalizedEnumeration.NullLocalizedEnumeration;
            }
            _isReadOnly = info.GetBoolean("_isReadOnly");
            _updateContinuously = info.GetBoolean("_updateContinuously");
            if (info.CanGetValue("_updatePriority", typeof(Priority)))
            {
                _updatePriority = info.Get<Priority>("_updatePriority");
            }
            _allowFastIncrement = info.GetBoolean("_allowFastIncrement");
            _allowSlowIncrement = info.GetBoolean("_allowSlowIncrement");
            _fastIncrementPercentage = info.GetUInt32("_fastIncrementPercentage");
            _slowIncrementPercentage = info.GetUInt32("_slowIncrementPercentage");
            if (info.CanGetValue("_identifierPosition", typeof(ToolControlViewModelBase.IdentifierPosition)))
            {
                _identifierPosition = info.Get<ToolControlViewModelBase.IdentifierPosition>("_identifierPosition");
            }
            if (info.Exists("_valueWidth"))
            {
                _valueWidth = info.GetUInt32("_valueWidth");
            }
            if (info.Exists("_tabIndex"))
            {
                _tabIndex = info.GetInt32("_tabIndex");
            }
            // The binary path calls AddSidHelpInformationDescriptor here; Deserialized calls it
            // only for JSON, so it runs once on either path.
            AddSidHelpInformationDescriptor(_toolParameterName, false);
        }

        /// <summary>
        /// Writes every field under the key the protected constructor reads it from. Changing a key
        /// on only one side stops saved data from loading.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("_identifier", _identifier);
            info.AddValue("_units", _units);
            info.AddValue("_numberFormat", _numberFormat);
            info.AddValue("_enumeration", _enumeration);
            info.AddValue("_isReadOnly", _isReadOnly);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_updatePriority", _updatePriority);
            info.AddValue("_allowFastIncrement", _allowFastIncrement);
            info.AddValue("_allowSlowIncrement", _allowSlowIncrement);
            info.AddValue("_fastIncrementPercentage", _fastIncrementPercentage);
            info.AddValue("_slowIncrementPercentage", _slowIncrementPercentage);
            info.AddValue("_identifierPosition", _identifierPosition);
            info.AddValue("_valueWidth", _valueWidth);
            info.AddValue("_tabIndex", _tabIndex);
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // JSON can carry an explicit null enumeration, which replaces the initializer's null
            // object.
            if (_enumeration == null)
            {
                _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
            }
            // The binary constructor has already made this call, so it is repeated only for JSON.
            if (context.UsingJsonSerialization())
            {
                AddSidHelpInformationDescriptor(_toolParameterName, false);
            }
        }

        public string DefaultPropertyName => nameof(Identifier);

        public LocalizedString Identifier
        {
            get { return _identifier; }
            set { Set(ref _identifier, value, nameof(Identifier)); }
        }

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation is built before the field changes, from the current bounds and new
                // bounds that pair the new location with the current Size.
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
                // Same as Location: the new bounds pair the current Location with the new size.
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public ToolParameterName ToolParameterName => _toolParameterName;

        /// <summary>
        /// The new name must name a parameter of the device, else nothing changes and this throws.
        /// </summary>
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Setting the same name returns without an operation or a change signal.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }
                // Without the maps service, maps is null, the lookup gives null, and the setter
                // throws as it does for an unknown name.
                var maps = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
                var parameterDescriptor = maps?.ParameterDescriptor(new ToolParameterName(_toolParameterName.DeviceName, value));
                if (parameterDescriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
                // The name changes only after the check, so a throw leaves the view untouched.
                // SetParameterDescriptor can signal an Enumeration change before this operation is
                // signalled.
                var operation = new EditOperation<ParameterName>(this, nameof(ParameterName), _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SetParameterDescriptor(parameterDescriptor, maps);
                SignalPropertyChanged(operation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Unlike ParameterName, the device name is not checked against the specification,
                // and an equal value still records an operation.
                var operation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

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

        /// <summary>
        /// The names the parameter gives some of its values; shown instead of the number.
        /// </summary>
        public LocalizedEnumeration Enumeration
        {
            get { return _enumeration; }
            set
            {
                // No undo operation is recorded here, unlike the setters that go through Set.
                _enumeration = value ?? LocalizedEnumeration.NullLocalizedEnumeration;
                SignalPropertyChanged(nameof(Enumeration));
            }
        }

        public bool ReadOnly
        {
            get { return _isReadOnly; }
            set { Set(ref _isReadOnly, value, nameof(ReadOnly)); }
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

        public bool AllowFastIncrement
        {
            get { return _allowFastIncrement; }
            set { Set(ref _allowFastIncrement, value, nameof(AllowFastIncrement)); }
        }

        public bool AllowSlowIncrement
        {
            get { return _allowSlowIncrement; }
            set { Set(ref _allowSlowIncrement, value, nameof(AllowSlowIncrement)); }
        }

        public uint FastIncrementPercentage
        {
            get { return _fastIncrementPercentage; }
            set { Set(ref _fastIncrementPercentage, value, nameof(FastIncrementPercentage)); }
        }

        public uint SlowIncrementPercentage
        {
            get { return _slowIncrementPercentage; }
            set { Set(ref _slowIncrementPercentage, value, nameof(SlowIncrementPercentage)); }
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get { return _identifierPosition; }
            set { Set(ref _identifierPosition, value, nameof(IdentifierPosition)); }
        }

        /// <summary>
        /// The width of the value box, apart from the control's size.
        /// </summary>
        public uint ValueWidth
        {
            get { return _valueWidth; }
            set { Set(ref _valueWidth, value, nameof(ValueWidth)); }
        }

        public int TabIndex
        {
            get { return _tabIndex; }
            set { Set(ref _tabIndex, value, nameof(TabIndex)); }
        }

        /// <summary>
        /// The first help child. SetParameterDescriptor adds one whenever none is found.
        /// </summary>
        public SidHelpInformationDescriptor HelpInformation => Children.OfType<SidHelpInformationDescriptor>().FirstOrDefault();

        /// <summary>
        /// Only float, integer and fixed-real parameters are offered for binding.
        /// </summary>
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
            => CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(FloatDescriptor), typeof(IntegerDescriptor), typeof(FixedRealDescriptor));

        public string ImageResourceKey => _isReadOnly ? "NumberTreeXAML" : "TextTreeXAML";

        public string DisplayName => GetDisplayName(Identifier?.ToString(), ParameterName?.DisplayName);

        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
        {
            // When the new specification no longer has the parameter, the enumeration is left as
            // it was.
            var parameterDescriptor = toolDeviceToSidSpecificationsMaps.ParameterDescriptor(_toolParameterName);
            if (parameterDescriptor != null)
            {
                SetParameterDescriptor(parameterDescriptor, toolDeviceToSidSpecificationsMaps);
            }
        }

        /// <summary>
        /// Writes the value as the parameter gives it in the view's format, under the identifier
        /// (the parameter's name when there is none); a parameter that cannot be read is left out.
        /// </summary>
        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            // Missing or read-restricted parameters produce no output. The caller's name is
            // cloned, so adding the subordinate does not change it. For example, a view with no
            // identifier on a parameter whose display name is Gain is exported under
            // hierarchicalName plus Gain. Its value is formatted with _numberFormat and then
            // passed through the enumeration's GetDisplayString.
            var parameter = paramDoc.Parameter(_toolParameterName.ParameterName);
            if (parameter != null && !parameter.IsReadRestricted)
            {
                var exportName = hierarchicalName.Clone();
                exportName.AddSubordinate(LocalizedString.IsNullOrEmpty(Identifier) ? _toolParameterName.ParameterName.DisplayName : Identifier.ToString());
                formatter.RenderBasicParameter(exportName, _enumeration.GetDisplayString(parameter.ValueAsString(_numberFormat.ToString(), cultureInfo)));
            }
        }

        /// <summary>
        /// Offers five properties to search. The first three write through the Identifier, Units
        /// and ParameterName setters, so changes made through them record undo operations. The help
        /// entries read HelpInformation only when they are read or written.
        /// </summary>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(Identifier), () => Identifier, value => Identifier = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(Units), () => Units, value => Units = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
                new ParameterNameSearchableProperty(this, nameof(ParameterName), () => ParameterName, value => ParameterName = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName),
                new LocaliazedStringSearchableProperty(this, "Help Text", () => HelpInformation.Description, value => HelpInformation.Description = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
                new StringSearchableProperty(this, "Help Link", () => HelpInformation.HelpLink, value => HelpInformation.HelpLink = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help)
            };
        }

        /// <summary>
        /// Not recorded for undo. The change signal makes NumericViewViewModel refresh its
        /// highlighted identifier and units text.
        /// </summary>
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
            // Identifier index first, then units.
            indices.Add(_identifier.LocalizationIndex);
            indices.Add(_units.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // The identifier's index is looked up with the parameter name as context, the units'
            // with none. Both go through the setters, so each change is recorded and signalled.
            Identifier = new LocalizedString(_identifier.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, _identifier.DefaultText));
            Units = new LocalizedString(_units.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _units.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the default texts and drops the localization indices.
            Identifier = new LocalizedString(_identifier.DefaultText);
            Units = new LocalizedString(_units.DefaultText);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Passes the view's settings to the renderer; the enumeration, identifier position and
            // help information are not among them.
            formatter.RenderNumericView(_toolParameterName, Identifier, NumberFormat, Units, AllowFastIncrement, AllowSlowIncrement, FastIncrementPercentage,
                SlowIncrementPercentage, ReadOnly, TabIndex, UpdateContinuously, UpdatePriority, Location, Size, IsShared, ValueWidth);
        }

        /// <summary>
        /// Takes the enumeration from the parameter (from the parameter it is computed from, when
        /// the provider has that one) and makes sure there is a help child.
        /// </summary>
        private void SetParameterDescriptor(ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            // A null descriptor leaves the enumeration as it is but still gets a help child below.
            if (parameterDescriptor != null)
            {
                var enumerationSource = parameterDescriptor;
                var expressionDescriptor = parameterDescriptor.ExpressionDescriptor;
                if (expressionDescriptor != null && descriptorProvider != null)
                {
                    // For a computed parameter, the enumeration comes from the parameter named in
                    // its expression on the same device. When the provider lacks that parameter,
                    // the parameter itself is used.
                    enumerationSource = descriptorProvider.ParameterDescriptor(new ToolParameterName(_toolParameterName.DeviceName, expressionDescriptor.ParameterName)) ?? parameterDescriptor;
                }
                // Goes through the Enumeration setter, so the change is signalled and a null
                // result becomes the null object.
                Enumeration = LocalizedEnumeration.Get(_enumeration, enumerationSource);
            }
            // Repeated calls from the constructor, ParameterName and SpecificationChanged add at
            // most one help child.
            if (HelpInformation == null)
            {
                AddChild(new SidHelpInformationDescriptor(_toolParameterName));
            }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // The operation is built from the old value before the assignment. Equal values are
            // not filtered, so setting a property to its current value still signals a change.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }
    }
}
