/*
 * Describes a text row on a tool screen tied to one string parameter of a device, holding its
 * bounds, label, parameter name, descriptor, and read-only and update settings. The parameter
 * descriptor arrives through the full constructor, through the ParameterName setter via the
 * ToolDeviceToSidSpecificationsMaps service, or through SpecificationChanged. Each of these passes
 * through SetParameterDescriptor, which also makes sure a SidHelpInformationDescriptor child
 * exists. Binary loading pairs the SerializationInfo constructor with GetObjectData on shared
 * keys, while JSON loading uses the opted-in fields plus the OnDeserialized hook. Setters wrap
 * changes in undo/redo operations; Export writes the parameter's current value, Specify renders
 * the row, and the localization methods rebuild Identifier with or without an index.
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
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A text box on a tool screen bound to one string parameter of a device, with its
    /// identifier; read-only or editable. The value box holds at most the parameter's maximum
    /// number of characters and may be sized to it.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class StringViewDescriptor : Node, IControlDescriptor, IStringEditorDescriptor, IParameterAssociate, IDeviceAssociate, ICompatibleTypesFilterProvider,
        ISpecificationChangeListener, IExportable, IUpdateOptionsProvider, IVisualAttributesProvider, IImageResourceKeyProvider, ILocalizable
    {
        /// <summary>
        /// A new row starts with zero bounds.
        /// </summary>
        [JsonProperty(PropertyName = "Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 0, 0);

        [JsonProperty(PropertyName = "Identifier")]
        private LocalizedString _identifier;

        /// <summary>
        /// Holds the device and parameter name pair. The ParameterName and DeviceName setters
        /// change its parts in place instead of replacing it.
        /// </summary>
        [JsonProperty(PropertyName = "ToolParameterName")]
        private ToolParameterName _toolParameterName;

        /// <summary>
        /// MaxCharacterCount reads the string size from this descriptor, and the value is null
        /// until one is set.
        /// </summary>
        [JsonProperty(PropertyName = "ParameterDescriptor")]
        private ParameterDescriptor _parameterDescriptor;

        [JsonProperty(PropertyName = "IsReadOnly")]
        private bool _isReadOnly;

        [JsonProperty(PropertyName = "UpdateContinuously")]
        private bool _updateContinuously;

        /// <summary>
        /// The default is BackgroundHumanInLoop, and StringEnumConverter writes the enum name
        /// rather than its number to JSON.
        /// </summary>
        [JsonProperty(PropertyName = "UpdatePriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updatePriority = Priority.BackgroundHumanInLoop;

        [JsonProperty(PropertyName = "IdentifierPosition")]
        [JsonConverter(typeof(StringEnumConverter))]
        private ToolControlViewModelBase.IdentifierPosition _identifierPosition = ToolControlViewModelBase.IdentifierPosition.Left;

        [JsonProperty(PropertyName = "AutoSizeValue")]
        private bool _autoSizeValue;

        /// <summary>
        /// This holds search-highlight state only: it is marked NonSerialized and has no
        /// JsonProperty, so neither format saves it.
        /// </summary>
        [NonSerialized]
        private SearchableProperty _highlightedProperty;

        public StringViewDescriptor(LocalizedString identifier, ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            _identifier = identifier;
            // The name is stored before SetParameterDescriptor because that call builds the help
            // child from _toolParameterName.
            _toolParameterName = toolParameterName;
            SetParameterDescriptor(parameterDescriptor);
        }

        /// <summary>
        /// Json.NET fills the opted-in fields after this empty constructor, and Deserialized then
        /// adds the help child.
        /// </summary>
        [JsonConstructor]
        public StringViewDescriptor()
        {
        }

        protected StringViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            // The same version rule as for the image applies: a null context or version 68 or more
            // reads Bounds directly, and older documents use the legacy deserializer.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            // The stream key "_paramName" differs from the field name and must stay in step with
            // GetObjectData.
            _toolParameterName = info.Get<ToolParameterName>("_paramName");
            _identifier = info.Get<LocalizedString>("_identifier");
            _parameterDescriptor = info.Get<ParameterDescriptor>("_parameterDescriptor");
            _isReadOnly = info.GetBoolean("_isReadOnly");
            _updateContinuously = info.GetBoolean("_updateContinuously");
            // The three guarded reads leave their defaults (BackgroundHumanInLoop, Left and false)
            // in place when the stream holds no usable value.
            if (info.CanGetValue("_updatePriority", typeof(Priority)))
            {
                _updatePriority = info.Get<Priority>("_updatePriority");
            }
            if (info.CanGetValue("_identifierPosition", typeof(ToolControlViewModelBase.IdentifierPosition)))
            {
                _identifierPosition = info.Get<ToolControlViewModelBase.IdentifierPosition>("_identifierPosition");
            }
            if (info.Exists("_autoSizeValue"))
            {
                _autoSizeValue = info.GetBoolean("_autoSizeValue");
            }
            // Binary loads attach the help child here; JSON loads do it in Deserialized.
            AddSidHelpInformationDescriptor(_toolParameterName, false);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("_identifier", _identifier);
            info.AddValue("_parameterDescriptor", _parameterDescriptor);
            info.AddValue("_isReadOnly", _isReadOnly);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_updatePriority", _updatePriority);
            info.AddValue("_identifierPosition", _identifierPosition);
            info.AddValue("_autoSizeValue", _autoSizeValue);
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // The condition limits this to JSON loads, because the binary constructor has already
            // attached the help child.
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
                // The operation is built from the current bounds before the field changes, with a
                // target of the new location and the unchanged Size.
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

        public ToolParameterName ToolParameterName => _toolParameterName;

        /// <summary>
        /// The new name must name a parameter of the device, else nothing changes and this throws.
        /// </summary>
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Assigning the current name returns early, with no operation and no notification.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }
                // If the service is absent, maps is null, the lookup yields null, and the setter
                // throws the same ArgumentException as for a name the device lacks. Both name and
                // descriptor are then left as they were.
                var maps = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
                var parameterDescriptor = maps?.ParameterDescriptor(new ToolParameterName(_toolParameterName.DeviceName, value));
                if (parameterDescriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
                // The descriptor is stored first, so a thrown lookup can never leave a new name
                // paired with the old descriptor.
                SetParameterDescriptor(parameterDescriptor);
                // The operation captures the old parameter name before the shared
                // ToolParameterName is changed in place.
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
                // Unlike ParameterName, this setter does no lookup and leaves the stored
                // descriptor as it is; SpecificationChanged is the method that re-resolves the
                // descriptor for the current name.
                var operation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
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

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get { return _identifierPosition; }
            set { Set(ref _identifierPosition, value, nameof(IdentifierPosition)); }
        }

        public bool AutoSizeValue
        {
            get { return _autoSizeValue; }
            set { Set(ref _autoSizeValue, value, nameof(AutoSizeValue)); }
        }

        /// <summary>
        /// The longest text the parameter holds; 0 while its descriptor is not known.
        /// </summary>
        public int MaxCharacterCount => (_parameterDescriptor?.DataTypeDescriptor as StringDescriptor)?.MaxSize ?? 0;

        public SidHelpInformationDescriptor HelpInformation => Children.OfType<SidHelpInformationDescriptor>().FirstOrDefault();

        /// <summary>
        /// The filter accepts only parameter descriptors whose data type is a StringDescriptor.
        /// </summary>
        public Func<Sid.IParameterDescriptor, bool> CompatibleDescriptorFilter
            => CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(StringDescriptor));

        /// <summary>
        /// The tree icon follows the read-only flag.
        /// </summary>
        public string ImageResourceKey => _isReadOnly ? "ReadonlyStringTreeXAML" : "StringTreeXAML";

        /// <summary>
        /// Combines the identifier text and the parameter's display name through the base
        /// GetDisplayName; either may be null.
        /// </summary>
        public string DisplayName => GetDisplayName(Identifier?.ToString(), ParameterName?.DisplayName);

        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
        {
            // If the lookup finds nothing, the old descriptor stays. If it finds an equal
            // descriptor, nothing happens. Otherwise the descriptor is replaced and
            // MaxCharacterCount is notified, because its value comes from the descriptor; for
            // example, a MaxSize change from 16 to 32 reaches the view this way.
            var parameterDescriptor = toolDeviceToSidSpecificationsMaps.ParameterDescriptor(_toolParameterName);
            if (parameterDescriptor != null && !parameterDescriptor.Equals(_parameterDescriptor))
            {
                SetParameterDescriptor(parameterDescriptor);
                SignalPropertyChanged(nameof(MaxCharacterCount));
            }
        }

        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            var parameter = paramDoc.Parameter(_toolParameterName.ParameterName);
            // Parameters that are missing from the document or read-restricted are left out of the
            // export.
            if (parameter != null && !parameter.IsReadRestricted)
            {
                var exportName = hierarchicalName.Clone();
                // The exported name ends with the identifier text, or with the parameter's display
                // name when the identifier is null or empty.
                exportName.AddSubordinate(LocalizedString.IsNullOrEmpty(Identifier) ? _toolParameterName.ParameterName.DisplayName : Identifier.ToString());
                // The value is formatted with the culture passed in by the caller.
                formatter.RenderBasicParameter(exportName, parameter.ValueAsString(null, cultureInfo));
            }
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // The help entries read HelpInformation each time their getter or setter runs, not
            // when the list is built.
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(Identifier), () => Identifier, value => Identifier = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new ParameterNameSearchableProperty(this, nameof(ParameterName), () => ParameterName, value => ParameterName = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName),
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
                // A highlight change is notified by name and creates no undo operation.
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Adds the identifier's current localization index to the collection given by the
            // caller.
            indices.Add(Identifier.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // The index is derived from the parameter name path and the default text. It is
            // assigned through Identifier, so the change is undoable.
            Identifier = new LocalizedString(_identifier.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, _identifier.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the default text and drops the localization index, again through the undoable
            // Identifier setter.
            Identifier = new LocalizedString(_identifier.DefaultText);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Rendering passes the full tool parameter name together with the row's display and
            // update settings.
            formatter.RenderStringRow(_toolParameterName, Identifier, ReadOnly, UpdateContinuously, UpdatePriority, Location, Size, IsShared);
        }

        private void SetParameterDescriptor(ParameterDescriptor parameterDescriptor)
        {
            _parameterDescriptor = parameterDescriptor;
            // The help child is added only when none exists, so later descriptor changes do not
            // stack extra children.
            if (HelpInformation == null)
            {
                AddChild(new SidHelpInformationDescriptor(_toolParameterName));
            }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // The operation holds the previous value, so undo can restore it after the field is
            // overwritten.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }
    }
}
