/*
 * Describes a view control bound to one enumerated or boolean device parameter that owns
 * SwitchablePanel children and picks one of them per parameter value. GetPanel looks up the
 * value's own mapping, then the "Else" key, then DefaultPanel, which itself falls back to the
 * first child panel. Removing a panel child also takes it out of the mapping, the default and the
 * active panel. The state is saved through JSON or the SerializationInfo pair and reaches the
 * renderer through Specify, and setters record edit operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A control that shows one of its panels depending on the value of an enumerated (or
    /// boolean) device parameter: PanelMapping maps a value to a panel, the "Else" key covers the
    /// values not mapped, and the default panel is shown when neither applies.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SwitchablePanelViewDescriptor : Node, IControlDescriptor, IParameterAssociate, IDeviceAssociate,
        ICompatibleTypesFilterProvider, ISpecificationChangeListener, IVisualAttributesProvider, ISwitchablePanelsProvider,
        IUpdateOptionsProvider
    {
        /// <summary>
        /// The PanelMapping key whose panel is shown for the values that have no mapping of their
        /// own.
        /// </summary>
        public const string ElsePanelKey = "Else";

        /// <summary>
        /// A new instance sits at the origin with a 200 by 100 size.
        /// </summary>
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 200, 100);

        [JsonProperty("ToolParameterName")]
        private ToolParameterName _toolParameterName;

        [JsonProperty("UpdateContinuously")]
        private bool _updateContinuously = true;

        [JsonProperty("UpdatePriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updatePriority = Priority.Normal;

        [JsonProperty("PanelMapping")]
        private Dictionary<string, SwitchablePanel> _panelMapping = new Dictionary<string, SwitchablePanel>();

        /// <summary>
        /// May be null; the DefaultPanel getter then falls back to the first child panel.
        /// </summary>
        [JsonProperty("DefaultPanel")]
        private SwitchablePanel _defaultPanel;

        /// <summary>
        /// Neither binary-serialized nor marked for JSON, so it is null after loading and
        /// ActivePanel starts at the default panel.
        /// </summary>
        [NonSerialized]
        private SwitchablePanel _activePanel;

        /// <summary>
        /// A new view with one panel, which is the default and the active one.
        /// </summary>
        public SwitchablePanelViewDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            _toolParameterName = toolParameterName;
            // The single new panel is both a child and the default. The mapping stays empty, so
            // GetPanel returns this panel for every value until mappings are added.
            _defaultPanel = new SwitchablePanel("Panel 1");
            AddChild(_defaultPanel);
            AddSidHelpInformationDescriptor(_toolParameterName);
        }

        [JsonConstructor]
        public SwitchablePanelViewDescriptor()
        {
        }

        protected SwitchablePanelViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Null when the stream carries no toolkit document context, and bounds are then read
            // in the current form.
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            _toolParameterName = info.Get<ToolParameterName>("_toolParameterName");
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _updatePriority = info.Get<Priority>("_updatePriority");
            // May come back null; Deserialized replaces a null mapping with an empty one.
            _panelMapping = info.Get<Dictionary<string, SwitchablePanel>>("_panelMapping");
            _defaultPanel = info.Get<SwitchablePanel>("_defaultPanel");
            // With no context, or a version of 68 or more, Bounds is read directly; older
            // documents go through the legacy window-bounds conversion.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            // The binary path adds help here, and JSON loading adds it in Deserialized instead.
            AddSidHelpInformationDescriptor(_toolParameterName);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_toolParameterName", _toolParameterName);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_updatePriority", _updatePriority);
            // The active panel is not written, matching its NonSerialized field.
            info.AddValue("_panelMapping", _panelMapping);
            info.AddValue("_defaultPanel", _defaultPanel);
            info.AddValue("Bounds", _bounds);
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // GetPanel and RemoveChild use the mapping without null checks, so a null from loading
            // is replaced here.
            if (_panelMapping == null)
            {
                _panelMapping = new Dictionary<string, SwitchablePanel>();
            }
            if (context.UsingJsonSerialization())
            {
                AddSidHelpInformationDescriptor(_toolParameterName);
            }
        }

        #region IControlDescriptor

        public string DefaultPropertyName => nameof(ParameterName);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation captures the old bounds and the new bounds before the field
                // changes.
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

        #endregion

        public ToolParameterName ToolParameterName => _toolParameterName;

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
                // A missing service or a parameter the device lacks throws. Unlike the switchable
                // image, the mapping keys are kept as they are.
                if (maps == null || maps.ParameterDescriptor(new ToolParameterName(_toolParameterName.DeviceName, value)) == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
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
                // The device changes without checking that the parameter exists there.
                var operation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                var operation = new EditOperation<bool>(this, nameof(UpdateContinuously), _updateContinuously, value);
                _updateContinuously = value;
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
        /// Child panels in child order; DefaultPanel falls back to the first of them.
        /// </summary>
        public IEnumerable<SwitchablePanel> Panels => Children.OfType<SwitchablePanel>();

        /// <summary>
        /// Parameter value (as text) to the panel shown for it; the key "Else" covers the values
        /// not listed.
        /// </summary>
        public Dictionary<string, SwitchablePanel> PanelMapping
        {
            get { return _panelMapping; }
            set
            {
                // The operation records the value as given, possibly null, while the field stores
                // an empty dictionary in place of null.
                var operation = new EditOperation<Dictionary<string, SwitchablePanel>>(this, nameof(PanelMapping), _panelMapping, value);
                _panelMapping = value ?? new Dictionary<string, SwitchablePanel>();
                SignalPropertyChanged(operation);
            }
        }

        public SwitchablePanel DefaultPanel
        {
            // When the field is null (never set, cleared by RemoveChild, or not loaded), the first
            // child panel is returned, or null if there are none.
            get { return _defaultPanel ?? Panels.FirstOrDefault(); }
            set
            {
                var operation = new EditOperation<SwitchablePanel>(this, nameof(DefaultPanel), _defaultPanel, value);
                _defaultPanel = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// The panel being designed; not saved, it starts as the default panel.
        /// </summary>
        public SwitchablePanel ActivePanel
        {
            // The setter only signals the change and records no edit operation, since this panel
            // is not saved.
            get { return _activePanel ?? DefaultPanel; }
            set
            {
                _activePanel = value;
                SignalPropertyChanged(nameof(ActivePanel));
            }
        }

        /// <summary>
        /// The panel for a parameter value: its mapping, else the "Else" mapping, else the default
        /// panel.
        /// </summary>
        public SwitchablePanel GetPanel(string value)
        {
            SwitchablePanel panel;
            // A null value skips the direct lookup, and a key mapped to null falls through.
            // Example with {"On": P2, "Else": P3} and default P1: "On" gives P2, "Off" or null
            // gives P3, and without the "Else" key "Off" gives P1.
            if (value != null && _panelMapping.TryGetValue(value, out panel) && panel != null)
            {
                return panel;
            }
            if (_panelMapping.TryGetValue(ElsePanelKey, out panel) && panel != null)
            {
                return panel;
            }
            // Null when no panel was ever made the default and the view has no panel children.
            return DefaultPanel;
        }

        public SidHelpInformationDescriptor HelpInformation => Children.OfType<SidHelpInformationDescriptor>().FirstOrDefault();

        public override bool CanParent(IToolGraphNode child)
        {
            // Accepts panels and help descriptors only, and the base rules must also agree.
            return (child is SwitchablePanel || child is HelpInformationDescriptor) && base.CanParent(child);
        }

        /// <summary>
        /// A panel removed from the view leaves the mapping and the default too.
        /// </summary>
        public override void RemoveChild(IToolGraphNode child)
        {
            if (child is SwitchablePanel panel)
            {
                // Keys are collected into a list first, because removing entries while enumerating
                // the dictionary throws. Every key pointing at the panel is removed, "Else"
                // included.
                foreach (var key in _panelMapping.Where(pair => pair.Value == panel).Select(pair => pair.Key).ToList())
                {
                    _panelMapping.Remove(key);
                }
                if (_defaultPanel == panel)
                {
                    // The field is cleared directly, with no separate edit operation, and
                    // DefaultPanel then falls back to the first remaining panel.
                    _defaultPanel = null;
                }
                if (_activePanel == panel)
                {
                    _activePanel = null;
                }
            }
            // References are cleared before the base removes the child.
            base.RemoveChild(child);
        }

        [System.ComponentModel.Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter =>
            CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(EnumeratedIntegerDescriptor), typeof(BooleanDescriptor));

        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
        {
            // Restores a missing help child when the parameter still exists; unlike the switchable
            // image, nothing is reported when the parameter is gone.
            if (toolDeviceToSidSpecificationsMaps.ParameterDescriptor(_toolParameterName) != null && HelpInformation == null)
            {
                AddSidHelpInformationDescriptor(_toolParameterName);
            }
        }

        /// <summary>
        /// The null-conditional chain gives a null name to GetDisplayName when the tool parameter
        /// name or its parameter is null.
        /// </summary>
        public string DisplayName => GetDisplayName(null, _toolParameterName?.ParameterName?.DisplayName);

        public string ImageResourceKey => "PanelsTreeXAML";

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            var properties = new List<SearchableProperty>
            {
                new ParameterNameSearchableProperty(this, nameof(ParameterName), () => ParameterName, value => ParameterName = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName)
            };
            if (HelpInformation != null)
            {
                properties.Add(new LocaliazedStringSearchableProperty(this, "Help Text", () => HelpInformation.Description, value => HelpInformation.Description = value,
                    ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help));
                properties.Add(new StringSearchableProperty(this, "Help Link", () => HelpInformation.HelpLink, value => HelpInformation.HelpLink = value,
                    ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help));
            }
            return properties;
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Passes the name of DefaultPanel after its fallback, not the raw field, together with
            // the "Else" key so the renderer can recognise that mapping.
            formatter.RenderSwitchablePanelView(_toolParameterName, _panelMapping, DefaultPanel?.Name, ElsePanelKey, UpdateContinuously, UpdatePriority,
                Location, Size, IsShared);
        }
    }
}
