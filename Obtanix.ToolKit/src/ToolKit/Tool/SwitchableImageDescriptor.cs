/*
 * Describes an image control bound to one device parameter: each parameter value, as text, maps to
 * an animation, and an else animation serves the other values. The state also holds bounds,
 * rotation, flip, stretch and update options. It is built from a parameter descriptor, from JSON,
 * or by the SerializationInfo constructor paired with GetObjectData; after loading, Deserialized
 * replaces a null mapping and DeserializationFinished swaps loaded animations for the tool
 * repository's instances. Setters build an edit operation before changing a field and then signal
 * it, and a parameter change rebuilds the mappings inside one aggregated change. Specify passes
 * the state to a graph renderer, and GetAnimation is the lookup the view model calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A picture that follows the value of an enumerated or boolean parameter: each value (as
    /// text) has its animation, and the else animation stands for the values not listed.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SwitchableImageDescriptor : Node, IRotatableControlDescriptor, IParameterAssociate, IDeviceAssociate, ICompatibleTypesFilterProvider,
        ISpecificationChangeListener, IUpdateOptionsProvider, IVisualAttributesProvider
    {
        /// <summary>
        /// A new instance sits at the origin with a 100 by 100 size; both constructors that load a
        /// stream overwrite it.
        /// </summary>
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 100, 100);

        [JsonProperty("ToolParameterName")]
        private ToolParameterName _toolParameterName;

        /// <summary>
        /// Keys are parameter values as text. Initialising it here gives the JSON constructor an
        /// empty map, and Deserialized restores one if loading sets it to null.
        /// </summary>
        [JsonProperty("AnimationMappings")]
        private Dictionary<string, Animation> _animationMappings = new Dictionary<string, Animation>();

        /// <summary>
        /// Null until set, in which case GetAnimation returns null for every value without a
        /// mapping.
        /// </summary>
        [JsonProperty("ElseAnimation")]
        private Animation _elseAnimation;

        [JsonProperty("UpdateContinuously")]
        private bool _updateContinuously = true;

        /// <summary>
        /// StringEnumConverter writes the enum member name to JSON instead of its number; Flip
        /// below is stored the same way.
        /// </summary>
        [JsonProperty("UpdatePriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updatePriority = Priority.Normal;

        [JsonProperty("StretchToFit")]
        private bool _stretchToFit = true;

        /// <summary>
        /// Starts at zero, and streams without a stored angle keep zero because the serialization
        /// constructor reads it only when present.
        /// </summary>
        [JsonProperty("RotationAngle")]
        private double _rotationAngle;

        [JsonProperty("Flip")]
        [JsonConverter(typeof(StringEnumConverter))]
        private FlipOrientation _flip = FlipOrientation.None;

        /// <summary>
        /// A new image with one mapping, without animation, per value of the parameter.
        /// </summary>
        public SwitchableImageDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            _toolParameterName = toolParameterName;
            // Every value gets a key with a null animation, so the editor lists all values from
            // the start; for a boolean parameter the keys are "False" and "True", and other data
            // types give no keys.
            foreach (var value in GetValues(parameterDescriptor))
            {
                // The indexer is used instead of Add, so an element name that appears twice
                // overwrites its key instead of throwing.
                _animationMappings[value] = null;
            }
            // Adds the help child for the parameter. The serialization constructor does the same,
            // and the JSON path does it in Deserialized.
            AddSidHelpInformationDescriptor(_toolParameterName);
        }

        [JsonConstructor]
        public SwitchableImageDescriptor()
        {
        }

        protected SwitchableImageDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Null when the stream carries no toolkit document context, and bounds are then read
            // in the current form.
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            _toolParameterName = info.Get<ToolParameterName>("_toolParameterName");
            _animationMappings = info.Get<Dictionary<string, Animation>>("_animationMappings");
            _elseAnimation = info.Get<Animation>("_elseAnimation");
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _updatePriority = info.Get<Priority>("_updatePriority");
            _stretchToFit = info.GetBoolean("_stretchToFit");
            // Rotation and flip are optional in the stream; when they are missing, the field
            // defaults of 0 and FlipOrientation.None remain.
            if (info.Exists("_rotationAngle"))
            {
                _rotationAngle = info.GetDouble("_rotationAngle");
            }
            if (info.Exists("_flip"))
            {
                _flip = info.Get<FlipOrientation>("_flip");
            }
            // With no document context, or a document version of 68 or more, Bounds is read
            // directly as SerializableBounds; below that, the legacy deserializer converts the
            // stored window bounds.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            // The JSON path does not run this constructor, which is why Deserialized adds the help
            // descriptor only when JSON serialization is in use.
            AddSidHelpInformationDescriptor(_toolParameterName);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first. Each key must match the name the serialization
            // constructor reads, or saved streams stop loading.
            base.GetObjectData(info, context);
            info.AddValue("_toolParameterName", _toolParameterName);
            info.AddValue("_animationMappings", _animationMappings);
            info.AddValue("_elseAnimation", _elseAnimation);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_updatePriority", _updatePriority);
            info.AddValue("_stretchToFit", _stretchToFit);
            info.AddValue("_rotationAngle", _rotationAngle);
            // Rotation and flip are always written, even though the reader accepts streams without
            // them.
            info.AddValue("_flip", _flip);
            info.AddValue("Bounds", _bounds);
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // An explicit null in JSON leaves the field null, and DeserializationFinished and
            // GetAnimation use it without checks.
            if (_animationMappings == null)
            {
                _animationMappings = new Dictionary<string, Animation>();
            }
            // Only JSON loading needs this, since on the binary path the serialization constructor
            // has already added the help descriptor.
            if (context.UsingJsonSerialization())
            {
                AddSidHelpInformationDescriptor(_toolParameterName);
            }
        }

        /// <summary>
        /// The loaded animations are swapped for the equal ones of the tool's repository.
        /// </summary>
        public override void DeserializationFinished()
        {
            base.DeserializationFinished();
            // The loop runs over a copied key list so that values can be replaced while it
            // iterates.
            foreach (var key in _animationMappings.Keys.ToList())
            {
                if (_animationMappings[key] != null)
                {
                    // Add returns the repository's instance, which replaces the loaded copy so
                    // equal animations share one object; null mappings stay null.
                    _animationMappings[key] = ToolDocument.AnimationRepository.Add(_animationMappings[key]);
                }
            }
            if (_elseAnimation != null)
            {
                _elseAnimation = ToolDocument.AnimationRepository.Add(_elseAnimation);
            }
        }

        public string DefaultPropertyName => nameof(ParameterName);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation captures the old bounds and the new bounds (new location, current
                // size) before the field changes.
                var operation = new EditRotatableControlDescriptorBoundsOperation(this, nameof(Location), _bounds, new SerializableBounds(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableSize Size
        {
            get { return _bounds.Size; }
            set
            {
                // Same pattern as Location: the new bounds pair the current location with the new
                // size.
                var operation = new EditRotatableControlDescriptorBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public void UndoRedoBoundsChange(SerializableBounds bounds)
        {
            // Replaces location and size together without recording an edit operation, so both
            // property names are signalled.
            _bounds = bounds;
            SignalPropertyChanged(nameof(Location));
            SignalPropertyChanged(nameof(Size));
        }

        public ToolParameterName ToolParameterName => _toolParameterName;

        /// <summary>
        /// A new parameter must exist on the device; its values replace the mappings, keeping the
        /// animations of the values both parameters have.
        /// </summary>
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // The same name returns early, without a lookup and without touching the mappings.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }
                // A missing service leaves maps null, which makes the descriptor null and leads to
                // the ArgumentException below.
                var maps = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
                var parameterDescriptor = maps?.ParameterDescriptor(new ToolParameterName(_toolParameterName.DeviceName, value));
                if (parameterDescriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
                // The mapping replacement and the name edit are grouped into one "Change
                // parameter" change, and finally closes the group even when a step throws.
                BeginAggregatingChangeOperations("Change parameter");
                try
                {
                    // Builds keys from the new parameter's values and carries over animations
                    // whose key text matches. Example: old {Off: A, On: B, Fault: C} and new
                    // values Off, On, Idle give {Off: A, On: B, Idle: null}, and Fault is dropped.
                    AnimationMappings = GetValues(parameterDescriptor).ToDictionary(key => key, key => _animationMappings.TryGetValue(key, out var animation) ? animation : null);
                    var operation = new EditOperation<ParameterName>(this, nameof(ParameterName), _toolParameterName.ParameterName, value);
                    // The name changes after the mappings, inside the same aggregated change.
                    _toolParameterName.ParameterName = value;
                    SignalPropertyChanged(operation);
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
                // Unlike ParameterName, no lookup is made: the device changes without checking the
                // parameter and without touching the mappings.
                var operation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Parameter value (as text) to the animation shown for it; a null animation shows nothing.
        /// </summary>
        public Dictionary<string, Animation> AnimationMappings
        {
            get { return _animationMappings; }
            // A null value is stored as an empty dictionary, so the field does not become null
            // through this setter.
            set { Set(ref _animationMappings, value ?? new Dictionary<string, Animation>(), nameof(AnimationMappings)); }
        }

        public Animation ElseAnimation
        {
            get { return _elseAnimation; }
            set
            {
                // Captures the old and new animation before the field changes, like the other
                // setters.
                var operation = new EditAnimationOperation(this, nameof(ElseAnimation), _elseAnimation, value);
                _elseAnimation = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// The animation shown for a parameter value: its own mapping, else the else animation.
        /// </summary>
        public Animation GetAnimation(string value)
        {
            // A null value skips the lookup, because Dictionary throws on a null key, and returns
            // the else animation. A key mapped to null returns null, not the else animation.
            // Example with {False: null, True: A} and else E: "True" gives A, "False" gives null,
            // and "2" or null gives E.
            return value != null && _animationMappings.TryGetValue(value, out var animation) ? animation : _elseAnimation;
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

        public bool StretchToFit
        {
            get { return _stretchToFit; }
            set { Set(ref _stretchToFit, value, nameof(StretchToFit)); }
        }

        public double RotationAngle
        {
            get { return _rotationAngle; }
            set { Set(ref _rotationAngle, value, nameof(RotationAngle)); }
        }

        public FlipOrientation Flip
        {
            get { return _flip; }
            set { Set(ref _flip, value, nameof(Flip)); }
        }

        /// <summary>
        /// The first help child, or null if there is none.
        /// </summary>
        public SidHelpInformationDescriptor HelpInformation => Children.OfType<SidHelpInformationDescriptor>().FirstOrDefault();

        /// <summary>
        /// Offers only enumerated-integer and boolean parameters, the same two data types GetValues
        /// turns into mapping keys.
        /// </summary>
        public Func<Sid.IParameterDescriptor, bool> CompatibleDescriptorFilter
            => CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(EnumeratedIntegerDescriptor), typeof(BooleanDescriptor));

        /// <summary>
        /// An unset parameter name gives an empty string.
        /// </summary>
        public string DisplayName => ParameterName?.DisplayName ?? string.Empty;

        public string ImageResourceKey => "ImagesTreeXAML";

        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
        {
            // Only reports the missing parameter; the mappings and the parameter name are left as
            // they are, and a null report means nothing is reported.
            if (toolDeviceToSidSpecificationsMaps.ParameterDescriptor(_toolParameterName) == null)
            {
                specificationChangedReport?.AddMessage(string.Format("Parameter {0} of the switchable image is no longer in the specification.", _toolParameterName));
            }
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // The search setter goes through ParameterName, so a replacement found by search
            // rebuilds the mappings and throws if the name is unknown.
            var properties = new List<SearchableProperty>
            {
                new ParameterNameSearchableProperty(this, nameof(ParameterName), () => ParameterName, value => ParameterName = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName)
            };
            // Help text and help link are searchable only when a help child exists.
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
            // Location and Size come from the bounds, and IsShared comes from the base node.
            formatter.RenderSwitchableImage(_toolParameterName, AnimationMappings, ElseAnimation, UpdateContinuously, UpdatePriority, Location, Size, IsShared,
                StretchToFit, RotationAngle, Flip);
        }

        /// <summary>
        /// The values of an enumerated parameter by name, of a boolean one False and True.
        /// </summary>
        private static IEnumerable<string> GetValues(ParameterDescriptor parameterDescriptor)
        {
            // A null descriptor makes the switch value null, which falls to the default case and
            // yields no values.
            switch (parameterDescriptor?.DataTypeDescriptor)
            {
                case EnumeratedIntegerDescriptor enumerated:
                    // Element names come in the enumeration's order; Select is lazy, so they are
                    // read when enumerated.
                    return enumerated.Enumeration.Elements.Select(element => element.Name);
                case BooleanDescriptor _:
                    // bool.FalseString and bool.TrueString are the same texts bool.ToString()
                    // gives.
                    return new[] { bool.FalseString, bool.TrueString };
                default:
                    return Enumerable.Empty<string>();
            }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // Old and new values are captured before the assignment; every simple property setter
            // in this class goes through here.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }
    }
}
