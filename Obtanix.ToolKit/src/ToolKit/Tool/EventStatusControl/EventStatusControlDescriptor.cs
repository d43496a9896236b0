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
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitCore.Tool.Serialization.Json;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    /// <summary>
    /// The event list (alarms) of a device on a tool screen: one row per event the device
    /// reports, one column per attribute of the events (a bit-vector attribute gives one column
    /// per bit, a constant text attribute its localizable texts), the command buttons
    /// (acknowledge, clear, ...) with their localized texts, and help information per event.
    /// The columns and the help of the events are children of the control.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class EventStatusControlDescriptor : Node, IControlDescriptor, IParameterAssociate, IDeviceAssociate, ICompatibleTypesFilterProvider,
        ISpecificationChangeListener, IVisualAttributesProvider, IImageResourceKeyProvider, ILocalizable
    {
        public static readonly SerializableBounds DefaultBounds = new SerializableBounds(0, 0, 500, 200);

        [JsonProperty(PropertyName = "Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(DefaultBounds.Location, DefaultBounds.Size);

        [JsonProperty(PropertyName = "ToolParameterName")]
        private ToolParameterName _toolParameterName;

        [JsonProperty(PropertyName = "EventStatusDescriptor")]
        private EventStatusDescriptor _eventStatusDescriptor;

        [JsonProperty(PropertyName = "LockedColumnCount")]
        private uint _lockedColumnCount;

        [JsonProperty(PropertyName = "UpdatePriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updatePriority = Priority.BackgroundHumanInLoop;

        [JsonProperty(PropertyName = "LocalizedCommands")]
        [JsonConverter(typeof(EventStatusLocalizedCommandsJsonConverter))]
        private Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> _localizedCommands =
            new Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>();

        [NonSerialized]
        private SearchableProperty _highlightedProperty;

        /// <summary>
        /// A control with a column for each attribute of the events, the help of each event and
        /// the names of the commands as their button texts.
        /// </summary>
        public EventStatusControlDescriptor(ToolParameterName toolParameterName, EventStatusDescriptor eventStatusDescriptor)
        {
            _toolParameterName = toolParameterName ?? throw new ArgumentNullException(nameof(toolParameterName));
            SetEventStatusDescriptor(eventStatusDescriptor ?? throw new ArgumentNullException(nameof(eventStatusDescriptor)));
        }

        [JsonConstructor]
        public EventStatusControlDescriptor()
        {
        }

        /// <summary>
        /// Files up to version 47 kept the button texts in a format object of their own, read
        /// here through its converter.
        /// </summary>
        protected EventStatusControlDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            _toolParameterName = info.Get<ToolParameterName>("_paramName");
            _eventStatusDescriptor = info.Get<EventStatusDescriptor>("_descriptor");
            if (info.Exists("_lockedColumnCount"))
            {
                _lockedColumnCount = info.GetUInt32("_lockedColumnCount");
            }
            if (info.CanGetValue("_updatePriority", typeof(Priority)))
            {
                _updatePriority = info.Get<Priority>("_updatePriority");
            }
            if (info.Exists("_localizedCommands"))
            {
                _localizedCommands = info.Get<Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>>("_localizedCommands");
            }
            else if (info.Exists("_format"))
            {
                var format = info.Get<Version47FormatClassConverter>("_format");
                if (documentContext != null)
                {
                    documentContext.DeserializationFinished += ctx => _localizedCommands = format.Commands;
                }
                else
                {
                    _localizedCommands = format.Commands;
                }
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("_descriptor", _eventStatusDescriptor);
            info.AddValue("_lockedColumnCount", _lockedColumnCount);
            info.AddValue("_updatePriority", _updatePriority);
            info.AddValue("_localizedCommands", _localizedCommands);
        }

        /// <summary>
        /// A tool file leaves out the help of the events that has none; it is added back here.
        /// </summary>
        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            if (_localizedCommands == null)
            {
                _localizedCommands = new Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>();
            }
            if (context.UsingJsonSerialization() && _eventStatusDescriptor != null)
            {
                AddEventHelp(_eventStatusDescriptor);
            }
        }

        public string DefaultPropertyName => nameof(ParameterName);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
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
        /// The new name must name an event list of the device, else nothing changes and this
        /// throws; the columns, the help and the commands follow the new list.
        /// </summary>
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }
                var maps = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
                var eventStatusDescriptor = maps?.EventStatusDescriptor(new ToolParameterName(_toolParameterName.DeviceName, value));
                if (eventStatusDescriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
                BeginAggregatingChangeOperations("Change event list");
                try
                {
                    var operation = new EditOperation<ParameterName>(this, nameof(ParameterName), _toolParameterName.ParameterName, value);
                    _toolParameterName.ParameterName = value;
                    SignalPropertyChanged(operation);
                    SetEventStatusDescriptor(eventStatusDescriptor);
                }
                finally
                {
                    EndAggregatingChangeOperations();
                }
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                var operation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// The description of the event list the control shows.
        /// </summary>
        public EventStatusDescriptor EventStatusDescriptor => _eventStatusDescriptor;

        /// <summary>
        /// The number of leftmost columns that do not scroll.
        /// </summary>
        public uint LockedColumnCount
        {
            get { return _lockedColumnCount; }
            set
            {
                var operation = new EditOperation<uint>(this, nameof(LockedColumnCount), _lockedColumnCount, value);
                _lockedColumnCount = value;
                SignalPropertyChanged(operation);
            }
        }

        public Priority UpdatePriority
        {
            get { return _updatePriority; }
            set
            {
                var operation = new EditOperation<Priority>(this, nameof(UpdatePriority), _updatePriority, value);
                _updatePriority = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// The columns in the order they are shown.
        /// </summary>
        public IEnumerable<EventStatusColumn> Columns => Children.OfType<EventStatusColumn>();

        /// <summary>
        /// The help information of each event of the list.
        /// </summary>
        public IEnumerable<EventHelpInformationDescriptor> EventHelpDescriptors => Children.OfType<EventHelpInformationDescriptor>();

        /// <summary>
        /// The text of each command's button.
        /// </summary>
        public IReadOnlyDictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> LocalizedCommands => _localizedCommands;

        /// <summary>
        /// The button texts, in the order of the commands, for the localization of the tool.
        /// </summary>
        public LocalizedStringCollection CommandButtons
        {
            get
            {
                var buttons = new LocalizedStringCollection();
                buttons.AddRange(_localizedCommands.Values);
                return buttons;
            }
        }

        /// <summary>
        /// The text of a command's button: its localized text (that of the command of the same
        /// name, for a command of the device's own description), else the command's name.
        /// </summary>
        public LocalizedString GetCommandText(EventStatusDescriptor.CommandDescriptor command)
        {
            if (_localizedCommands.TryGetValue(command, out var text))
            {
                return text;
            }
            return _localizedCommands.FirstOrDefault(pair => pair.Key.Name == command.Name).Value ?? new LocalizedString(command.Name);
        }

        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter => descriptor => descriptor is EventStatusDescriptor;

        public string ImageResourceKey => "BellTreeXAML";

        public string DisplayName => ParameterName?.DisplayName ?? string.Empty;

        /// <summary>
        /// The control holds its columns and the help of its events.
        /// </summary>
        public override bool CanParent(IToolGraphNode child)
        {
            return (child is EventStatusColumn || child is EventHelpInformationDescriptor) && base.CanParent(child);
        }

        /// <summary>
        /// A column moves among the columns only.
        /// </summary>
        public override bool CanMoveChildUp(IToolGraphNode child)
        {
            return child is EventStatusColumn && base.CanMoveChildUp(child) && Children[IndexOf(child) - 1] is EventStatusColumn;
        }

        public override bool CanMoveChildDown(IToolGraphNode child)
        {
            return child is EventStatusColumn && base.CanMoveChildDown(child) && Children[IndexOf(child) + 1] is EventStatusColumn;
        }

        /// <summary>
        /// The columns, the help and the commands follow the device's new description of the
        /// list; columns and texts of attributes, events and commands that remain are kept.
        /// </summary>
        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
        {
            var eventStatusDescriptor = toolDeviceToSidSpecificationsMaps.EventStatusDescriptor(_toolParameterName);
            if (eventStatusDescriptor == null)
            {
                specificationChangedReport?.AddMessage(string.Format("The event list {0} is not in the device's specification.", _toolParameterName.ParameterName.DisplayName));
                return;
            }
            if (eventStatusDescriptor != _eventStatusDescriptor)
            {
                SetEventStatusDescriptor(eventStatusDescriptor);
            }
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return new List<SearchableProperty>
            {
                new ParameterNameSearchableProperty(this, nameof(ParameterName), () => ParameterName, value => ParameterName = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName)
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
            foreach (var text in _localizedCommands.Values)
            {
                indices.Add(text.LocalizationIndex);
            }
        }

        public void AssignLocalizationIndices()
        {
            foreach (var command in _localizedCommands.Keys.ToList())
            {
                var text = _localizedCommands[command];
                _localizedCommands[command] = new LocalizedString(text.DefaultText, LocalizationProvider.GetLocalizationIndex(null, text.DefaultText));
            }
            SignalPropertyChanged(nameof(CommandButtons));
        }

        public void ClearLocalizationIndices()
        {
            foreach (var command in _localizedCommands.Keys.ToList())
            {
                _localizedCommands[command] = new LocalizedString(_localizedCommands[command].DefaultText);
            }
            SignalPropertyChanged(nameof(CommandButtons));
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderEventStatus(_toolParameterName, Location, Size, IsShared);
        }

        /// <summary>
        /// Builds the columns (keeping those of the same name), the help of each event (keeping
        /// that of the events that remain) and the button texts (keeping those of the commands
        /// of the same name) for the description.
        /// </summary>
        private void SetEventStatusDescriptor(EventStatusDescriptor eventStatusDescriptor)
        {
            _eventStatusDescriptor = eventStatusDescriptor;

            var oldColumns = Columns.ToList();
            var columns = CreateColumns(eventStatusDescriptor)
                .Select(column => oldColumns.FirstOrDefault(old => old.Name == column.Name && old.GetType() == column.GetType()) ?? column)
                .ToList();
            foreach (var column in oldColumns.Except(columns))
            {
                RemoveChild(column);
            }
            for (int i = 0; i < columns.Count; i++)
            {
                if (IsParentOf(columns[i]))
                {
                    MoveChild(columns[i], i);
                }
                else
                {
                    InsertChild(columns[i], i);
                }
            }

            var eventIds = new HashSet<int>(eventStatusDescriptor.Events.Select(e => e.Identifier));
            foreach (var help in EventHelpDescriptors.Where(help => !eventIds.Contains(help.EventId)).ToList())
            {
                RemoveChild(help);
            }
            AddEventHelp(eventStatusDescriptor);

            var localizedCommands = new Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>();
            foreach (var command in eventStatusDescriptor.Commands ?? Enumerable.Empty<EventStatusDescriptor.CommandDescriptor>())
            {
                var kept = _localizedCommands.FirstOrDefault(pair => pair.Key.Name == command.Name).Value;
                localizedCommands[command] = kept ?? new LocalizedString(command.Name);
            }
            _localizedCommands = localizedCommands;
            SignalPropertyChanged(nameof(CommandButtons));
        }

        private void AddEventHelp(EventStatusDescriptor eventStatusDescriptor)
        {
            foreach (var eventDescriptor in eventStatusDescriptor.Events)
            {
                if (!EventHelpDescriptors.Any(help => help.EventId == eventDescriptor.Identifier))
                {
                    AddChild(new EventHelpInformationDescriptor(eventDescriptor.Identifier, _toolParameterName));
                }
            }
        }

        /// <summary>
        /// One column per attribute: a bit vector gives a column per bit, a constant text its
        /// localizable texts per event.
        /// </summary>
        private static IEnumerable<EventStatusColumn> CreateColumns(EventStatusDescriptor eventStatusDescriptor)
        {
            foreach (var attribute in eventStatusDescriptor.Attributes)
            {
                if (attribute.DataTypeDescriptor is BitVectorDescriptor bitVector)
                {
                    for (int bit = 0; bit < bitVector.BitNames.Length; bit++)
                    {
                        yield return new EventStatusBitVectorColumn(attribute, bit);
                    }
                }
                else if (attribute.IsConstant && attribute.DataTypeDescriptor is StringDescriptor)
                {
                    yield return new EventStatusConstantStringColumn(attribute, new LocalizedEventStatusConstantString(eventStatusDescriptor, attribute));
                }
                else
                {
                    yield return new EventStatusColumn(attribute);
                }
            }
        }
    }
}
