/*
 * Describes a toggle button tied to one device parameter that is filtered to boolean descriptors.
 * It holds the button's bounds, the text and colours for each state, an optional animation per
 * state, the font size and the update options. The fields are saved both as opt-in JSON and
 * through GetObjectData, whose keys match the deserialization constructor. Almost every setter
 * records an EditOperation holding the old and new value before it signals the change. A
 * SidHelpInformationDescriptor child is added in the naming constructor, after either kind of
 * deserialization, and when a later specification change makes the parameter resolvable. Specify
 * passes all settings to the renderer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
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
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A button bound to a boolean parameter: it shows the text, colours and picture of the
    /// parameter's state and writes the other state when pressed; ReverseLogic swaps which state
    /// counts as pressed.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ToggleButtonDescriptor : Node, IControlDescriptor, IParameterAssociate, IDeviceAssociate, ICompatibleTypesFilterProvider,
        ISpecificationChangeListener, IVisualAttributesProvider, IUpdateOptionsProvider, ILocalizable
    {
        /// <summary>
        /// Location and Size each read and write one part of these bounds.
        /// </summary>
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 100, 30);

        /// <summary>
        /// Device name plus parameter name. The parameterless JSON constructor leaves it unset
        /// until the JSON values are filled in.
        /// </summary>
        [JsonProperty("ToolParameterName")]
        private ToolParameterName _toolParameterName;

        /// <summary>
        /// Swaps which parameter state the button treats as pressed.
        /// </summary>
        [JsonProperty("ReverseLogic")]
        private bool _reverseLogic;

        /// <summary>
        /// "Off" and "On" are only the starting texts of a new descriptor; deserialization
        /// overwrites them.
        /// </summary>
        [JsonProperty("FalseText")]
        private LocalizedString _falseText = new LocalizedString("Off");

        [JsonProperty("TrueText")]
        private LocalizedString _trueText = new LocalizedString("On");

        [JsonProperty("FalseTextColor")]
        private SerializableColor _falseTextColor = new SerializableColor(SerializableColor.KnownColor.Black);

        [JsonProperty("TrueTextColor")]
        private SerializableColor _trueTextColor = new SerializableColor(SerializableColor.KnownColor.Black);

        [JsonProperty("FalseButtonColor")]
        private SerializableColor _falseButtonColor = new SerializableColor(SerializableColor.KnownColor.LightSteelBlue);

        [JsonProperty("TrueButtonColor")]
        private SerializableColor _trueButtonColor = new SerializableColor(SerializableColor.KnownColor.LimeGreen);

        /// <summary>
        /// Null means no picture for that state; FalseImage then returns null.
        /// </summary>
        [JsonProperty("FalseAnimation")]
        private Animation _falseAnimation;

        [JsonProperty("TrueAnimation")]
        private Animation _trueAnimation;

        /// <summary>
        /// Starts from the run button's default size.
        /// </summary>
        [JsonProperty("FontSize")]
        private SerializableFontSize _fontSize = RunButtonDescriptor.DefaultFontSize;

        [JsonProperty("UpdateContinuously")]
        private bool _updateContinuously = true;

        [JsonProperty("UpdatePriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updatePriority = Priority.Normal;

        /// <summary>
        /// Help is attached at creation, so a new button carries it at once.
        /// </summary>
        public ToggleButtonDescriptor(ToolParameterName toolParameterName)
        {
            _toolParameterName = toolParameterName;
            AddSidHelpInformationDescriptor(_toolParameterName);
        }

        /// <summary>
        /// Used by JSON; the help child is added later in Deserialized.
        /// </summary>
        [JsonConstructor]
        public ToggleButtonDescriptor()
        {
        }

        /// <summary>
        /// Binary deserialization path. Every key read here must match one written in
        /// GetObjectData.
        /// </summary>
        protected ToggleButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Null when the stream was not read as a tool-kit document. The bounds choice below
            // depends on this.
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            _toolParameterName = info.Get<ToolParameterName>("_toolParameterName");
            _reverseLogic = info.GetBoolean("_reverseLogic");
            _falseText = info.Get<LocalizedString>("_falseText");
            _trueText = info.Get<LocalizedString>("_trueText");
            _falseTextColor = info.Get<SerializableColor>("_falseTextColor");
            _trueTextColor = info.Get<SerializableColor>("_trueTextColor");
            _falseButtonColor = info.Get<SerializableColor>("_falseButtonColor");
            _trueButtonColor = info.Get<SerializableColor>("_trueButtonColor");
            _falseAnimation = info.Get<Animation>("_falseAnimation");
            _trueAnimation = info.Get<Animation>("_trueAnimation");
            _fontSize = info.Get<SerializableFontSize>("_fontSize");
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _updatePriority = info.Get<Priority>("_updatePriority");
            // Without a document context, or at version 68 and above, bounds are read as written.
            // Older documents go through the legacy deserializer, so a version 67 document takes
            // the legacy branch.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            // Runs after _toolParameterName is read, since the help child is built from that name.
            AddSidHelpInformationDescriptor(_toolParameterName);
        }

        /// <summary>
        /// Writes the keys the deserialization constructor reads back. Renaming one here without
        /// the other breaks loading.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_toolParameterName", _toolParameterName);
            info.AddValue("_reverseLogic", _reverseLogic);
            info.AddValue("_falseText", _falseText);
            info.AddValue("_trueText", _trueText);
            info.AddValue("_falseTextColor", _falseTextColor);
            info.AddValue("_trueTextColor", _trueTextColor);
            info.AddValue("_falseButtonColor", _falseButtonColor);
            info.AddValue("_trueButtonColor", _trueButtonColor);
            info.AddValue("_falseAnimation", _falseAnimation);
            info.AddValue("_trueAnimation", _trueAnimation);
            info.AddValue("_fontSize", _fontSize);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_updatePriority", _updatePriority);
            // Stored under "Bounds", the same key the constructor reads at both branches.
            info.AddValue("Bounds", _bounds);
        }

        /// <summary>
        /// The loaded animations are swapped for the equal ones of the tool's repository.
        /// </summary>
        public override void DeserializationFinished()
        {
            // A null animation is skipped and stays null. Any other is replaced by the instance
            // the repository's Add returns.
            base.DeserializationFinished();
            if (_falseAnimation != null)
            {
                _falseAnimation = ToolDocument.AnimationRepository.Add(_falseAnimation);
            }
            if (_trueAnimation != null)
            {
                _trueAnimation = ToolDocument.AnimationRepository.Add(_trueAnimation);
            }
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // Only the JSON path adds help here; the binary path already added it in its
            // constructor.
            if (context.UsingJsonSerialization())
            {
                AddSidHelpInformationDescriptor(_toolParameterName);
            }
        }

        /// <summary>
        /// Names TrueText as this control's default property.
        /// </summary>
        public string DefaultPropertyName => nameof(TrueText);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The undo entry is built from the old bounds and the new location with the
                // current size before the field changes, so it still records the old value.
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
                // Same as Location, but pairs the current location with the new size.
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public ToolParameterName ToolParameterName => _toolParameterName;

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // An unchanged name returns early with no check and no undo entry.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }
                // Throws ArgumentException, leaving the name as it was, when the maps service is
                // missing or the current device with the new name resolves to no parameter
                // descriptor.
                var maps = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
                if (maps == null || maps.ParameterDescriptor(new ToolParameterName(_toolParameterName.DeviceName, value)) == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
                var operation = new EditOperation<ParameterName>(this, nameof(ParameterName), _toolParameterName.ParameterName, value);
                // Changes the name inside the existing ToolParameterName rather than replacing the
                // object.
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(operation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Any device name is accepted and recorded, with no lookup in the specification
                // maps.
                var operation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool ReverseLogic
        {
            get { return _reverseLogic; }
            // Goes through Set, which records an undo entry and signals the change.
            set { Set(ref _reverseLogic, value, nameof(ReverseLogic)); }
        }

        public LocalizedString FalseText
        {
            get { return _falseText; }
            set { Set(ref _falseText, value, nameof(FalseText)); }
        }

        public LocalizedString TrueText
        {
            get { return _trueText; }
            set { Set(ref _trueText, value, nameof(TrueText)); }
        }

        public SerializableColor FalseTextColor
        {
            get { return _falseTextColor; }
            set { Set(ref _falseTextColor, value, nameof(FalseTextColor)); }
        }

        public SerializableColor TrueTextColor
        {
            get { return _trueTextColor; }
            set { Set(ref _trueTextColor, value, nameof(TrueTextColor)); }
        }

        public SerializableColor FalseButtonColor
        {
            get { return _falseButtonColor; }
            set { Set(ref _falseButtonColor, value, nameof(FalseButtonColor)); }
        }

        public SerializableColor TrueButtonColor
        {
            get { return _trueButtonColor; }
            set { Set(ref _trueButtonColor, value, nameof(TrueButtonColor)); }
        }

        public Animation FalseAnimation
        {
            get { return _falseAnimation; }
            set
            {
                // Stored exactly as given; only DeserializationFinished swaps animations for
                // repository instances.
                var operation = new EditOperation<Animation>(this, nameof(FalseAnimation), _falseAnimation, value);
                _falseAnimation = value;
                SignalPropertyChanged(operation);
            }
        }

        public Animation TrueAnimation
        {
            get { return _trueAnimation; }
            set
            {
                var operation = new EditOperation<Animation>(this, nameof(TrueAnimation), _trueAnimation, value);
                _trueAnimation = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// The first picture of the state's animation, when it is a bitmap.
        /// </summary>
        public Image FalseImage => FirstBitmap(_falseAnimation);

        /// <summary>
        /// Same rule as FalseImage, applied to the true state's animation.
        /// </summary>
        public Image TrueImage => FirstBitmap(_trueAnimation);

        public SerializableFontSize FontSize
        {
            get { return _fontSize; }
            set { Set(ref _fontSize, value, nameof(FontSize)); }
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

        /// <summary>
        /// The first help child found, or null when none has been added.
        /// </summary>
        public SidHelpInformationDescriptor HelpInformation => Children.OfType<SidHelpInformationDescriptor>().FirstOrDefault();

        /// <summary>
        /// Only parameters with a boolean data type can be bound to this button.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter =>
            CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(BooleanDescriptor));

        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
        {
            // Adds help only when the parameter now resolves and no help child exists, so repeated
            // calls never add a second one.
            if (toolDeviceToSidSpecificationsMaps.ParameterDescriptor(_toolParameterName) != null && HelpInformation == null)
            {
                AddSidHelpInformationDescriptor(_toolParameterName);
            }
        }

        /// <summary>
        /// Built from the true-state text and the parameter's display name.
        /// </summary>
        public string DisplayName => GetDisplayName(_trueText?.ToString(), _toolParameterName?.ParameterName?.DisplayName);

        /// <summary>
        /// The same key marks every searchable property below.
        /// </summary>
        public string ImageResourceKey => "ToggleButtonTreeXAML";

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // The two texts and the parameter name are always searchable. Help text and help link
            // are added only while a help child exists.
            var properties = new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(FalseText), () => FalseText, value => FalseText = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(TrueText), () => TrueText, value => TrueText = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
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
            // The font size is passed in pixels, and the shared flag comes from the node.
            formatter.RenderToggleButton(_toolParameterName, ReverseLogic, FalseText, TrueText, FalseTextColor, TrueTextColor, FalseButtonColor, TrueButtonColor,
                FalseAnimation, TrueAnimation, FontSize.AsPixels, UpdateContinuously, UpdatePriority, Location, Size, IsShared);
        }

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Two indices are added, false text first, then true text.
            indices.Add(_falseText.LocalizationIndex);
            indices.Add(_trueText.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Both indices come from the parameter name and each text's default wording. The
            // setters record them as undoable edits.
            var name = _toolParameterName.ParameterName.AsArray;
            FalseText = new LocalizedString(_falseText.DefaultText, LocalizationProvider.GetLocalizationIndex(name, _falseText.DefaultText));
            TrueText = new LocalizedString(_trueText.DefaultText, LocalizationProvider.GetLocalizationIndex(name, _trueText.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps each default text and drops its localization index.
            FalseText = new LocalizedString(_falseText.DefaultText);
            TrueText = new LocalizedString(_trueText.DefaultText);
        }

        #endregion

        private static Image FirstBitmap(Animation animation)
        {
            // Returns null when there is no animation, no frames, or the first frame's image is
            // not a SerializableImage.
            return (animation?.Frames.FirstOrDefault()?.Image as SerializableImage)?.Image;
        }

        /// <summary>
        /// Builds the undo entry from the old and new value before writing the field, then signals
        /// it. The simple setters above all share this helper.
        /// </summary>
        private void Set<T>(ref T field, T value, string propertyName)
        {
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }
    }
}
