/*
 * A device-bound button that is also a view: its children are page containers and one help
 * descriptor, and the offline editor shows those pages. Its state is saved two ways, as opt-in
 * JSON fields and through GetObjectData with the matching serialization constructor, and each
 * construction path adds the help descriptor. Every property setter goes through Set or builds an
 * EditBoundsOperation, so each change is recorded as an undoable operation before the change is
 * signalled. Rendering, search and localization expose the button text, the editor title and the
 * help information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataSerialization;
using Obtanix.DataAccess;
using Obtanix.Localize;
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
    /// A button on a page that opens an offline settings editor for one device: the button is a
    /// view of its own, whose pages are the editor's pages. The pages find the device's
    /// specifications through the view the button stands on.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class OfflineEditorButtonDescriptor : BaseView, IControlDescriptor, IDeviceAssociate, IVisualAttributesProvider, ILocalizable
    {
        /// <summary>
        /// A new button starts at the origin, 120 wide and 30 high.
        /// </summary>
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 120, 30);

        [JsonProperty("DeviceName")]
        private DeviceName _deviceName;

        [JsonProperty("ButtonText")]
        private LocalizedString _buttonText = new LocalizedString("Offline Editor");

        [JsonProperty("EditorTitle")]
        private LocalizedString _editorTitle = new LocalizedString(string.Empty);

        [JsonProperty("TextColor")]
        private SerializableColor _textColor = new SerializableColor(SerializableColor.KnownColor.Black);

        [JsonProperty("ButtonColor")]
        private SerializableColor _buttonColor = new SerializableColor(SerializableColor.KnownColor.LightSteelBlue);

        /// <summary>
        /// Uses the same default size as the run button.
        /// </summary>
        [JsonProperty("FontSize")]
        private SerializableFontSize _fontSize = RunButtonDescriptor.DefaultFontSize;

        /// <summary>
        /// May stay null. A loaded animation is swapped for the tool repository's instance in
        /// DeserializationFinished.
        /// </summary>
        [JsonProperty("Animation")]
        private Animation _animation;

        [JsonProperty("ExecuteLockIOAndReset")]
        private bool _executeLockIOAndReset;

        [JsonProperty("ExecuteSaveValues")]
        private bool _executeSaveValues;

        /// <summary>
        /// The backing delegate is not serialized, so subscribers are not saved with the button.
        /// </summary>
        [field: NonSerialized]
        public event Action ButtonTextChanging;

        [field: NonSerialized]
        public event Action ButtonTextChanged;

        /// <summary>
        /// The base view gets a default name and an empty set of maps of its own.
        /// </summary>
        public OfflineEditorButtonDescriptor(DeviceName deviceName)
            : base(new LocalizedString("Offline Editor"), new ToolDeviceToSidSpecificationsMaps())
        {
            _deviceName = deviceName;
            AddHelpInformationDescriptor();
        }

        /// <summary>
        /// Json.NET builds the button through this constructor and then fills the opt-in fields.
        /// The field initializers apply to any property missing from the JSON, and the help
        /// descriptor is added later in Deserialized.
        /// </summary>
        [JsonConstructor]
        protected OfflineEditorButtonDescriptor()
        {
        }

        /// <summary>
        /// Reads back the keys GetObjectData writes, so a key renamed in one place must be renamed
        /// in the other.
        /// </summary>
        protected OfflineEditorButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Null when the stream carries no tool document context, for example when a copy is
            // made outside a document load.
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            _deviceName = info.Get<DeviceName>("_deviceName");
            _buttonText = info.Get<LocalizedString>("_buttonText");
            _editorTitle = info.Get<LocalizedString>("_editorTitle");
            _textColor = info.Get<SerializableColor>("_textColor");
            _buttonColor = info.Get<SerializableColor>("_buttonColor");
            _fontSize = info.Get<SerializableFontSize>("_fontSize");
            _animation = info.Get<Animation>("_animation");
            _executeLockIOAndReset = info.GetBoolean("_executeLockIOAndReset");
            _executeSaveValues = info.GetBoolean("_executeSaveValues");
            // With no context, or a document at version 68 or later, the bounds are read directly.
            // An older document, such as version 67, has its Windows-style bounds converted by the
            // legacy UI deserializer.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            AddHelpInformationDescriptor();
        }

        /// <summary>
        /// The loaded animations are swapped for the equal ones of the tool's repository.
        /// </summary>
        public override void DeserializationFinished()
        {
            // The base finishes first, and ToolDocument is reached only after that.
            base.DeserializationFinished();
            if (_animation != null)
            {
                _animation = ToolDocument.AnimationRepository.Add(_animation);
            }
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // The serialization constructor already adds the help descriptor, so only the JSON
            // path adds it here. Adding it in both paths would give the button two help
            // descriptors.
            if (context.UsingJsonSerialization())
            {
                AddHelpInformationDescriptor();
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_deviceName", _deviceName);
            info.AddValue("_buttonText", _buttonText);
            info.AddValue("_editorTitle", _editorTitle);
            info.AddValue("_textColor", _textColor);
            info.AddValue("_buttonColor", _buttonColor);
            info.AddValue("_fontSize", _fontSize);
            info.AddValue("_animation", _animation);
            info.AddValue("_executeLockIOAndReset", _executeLockIOAndReset);
            info.AddValue("_executeSaveValues", _executeSaveValues);
            // Unlike the other keys, this one is stored as Bounds. The constructor reads it back
            // with the version check.
            info.AddValue("Bounds", _bounds);
        }

        public string DefaultPropertyName => nameof(ButtonText);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation captures the old bounds and the new ones, made from the value and
                // the current Size, before the field changes.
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
                // Same pattern as Location, with the current Location kept and the new size
                // applied.
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _deviceName; }
            set { Set(ref _deviceName, value, nameof(DeviceName)); }
        }

        public LocalizedString ButtonText
        {
            get { return _buttonText; }
            set
            {
                // Listeners get Changing before the text is replaced and Changed after it, so they
                // can compare the old and new text.
                ButtonTextChanging?.Invoke();
                Set(ref _buttonText, value, nameof(ButtonText));
                ButtonTextChanged?.Invoke();
            }
        }

        /// <summary>
        /// The title of the editor window; the button text when none is set.
        /// </summary>
        public LocalizedString EditorTitle
        {
            get { return _editorTitle; }
            set { Set(ref _editorTitle, value, nameof(EditorTitle)); }
        }

        public SerializableColor TextColor
        {
            get { return _textColor; }
            set { Set(ref _textColor, value, nameof(TextColor)); }
        }

        public SerializableColor ButtonColor
        {
            get { return _buttonColor; }
            set { Set(ref _buttonColor, value, nameof(ButtonColor)); }
        }

        public SerializableFontSize FontSize
        {
            get { return _fontSize; }
            set { Set(ref _fontSize, value, nameof(FontSize)); }
        }

        public Animation Animation
        {
            get { return _animation; }
            set { Set(ref _animation, value, nameof(Animation)); }
        }

        /// <summary>
        /// Whether loading the edited settings into the device locks its I/O and resets it.
        /// </summary>
        public bool ExecuteLockIOAndReset
        {
            get { return _executeLockIOAndReset; }
            set { Set(ref _executeLockIOAndReset, value, nameof(ExecuteLockIOAndReset)); }
        }

        /// <summary>
        /// Whether loading the edited settings into the device saves them there.
        /// </summary>
        public bool ExecuteSaveValues
        {
            get { return _executeSaveValues; }
            set { Set(ref _executeSaveValues, value, nameof(ExecuteSaveValues)); }
        }

        /// <summary>
        /// Null when no help descriptor is among the children. The first one found is used.
        /// </summary>
        public HelpInformationDescriptor HelpInformation => Children.OfType<HelpInformationDescriptor>().FirstOrDefault();

        /// <summary>
        /// Empty rather than null when the button has no text.
        /// </summary>
        public string DisplayName => _buttonText?.ToString() ?? string.Empty;

        public string ImageResourceKey => "OfflineEditorButtonTreeXAML";

        /// <summary>
        /// The editor's pages use the specifications of the view the button is on; the button's
        /// own maps are asked only when it stands on no view.
        /// </summary>
        public override object GetService(Type serviceType)
        {
            // Only the specifications maps are looked up on the parents. Every other service goes
            // straight to the base view.
            if (serviceType == typeof(ToolDeviceToSidSpecificationsMaps))
            {
                // Uses a snapshot of the parents. The first parent that returns maps wins, in the
                // order the parents are listed.
                foreach (var parent in Parents.ToArray())
                {
                    var maps = parent.GetService(serviceType);
                    if (maps != null)
                    {
                        return maps;
                    }
                }
            }
            return base.GetService(serviceType);
        }

        public override bool CanParent(IToolGraphNode child)
        {
            // Accepts only page containers and help descriptors. The button itself and any node
            // that already parents it at some level are refused, which keeps the graph free of
            // cycles.
            return (child is IPageContainer || child is HelpInformationDescriptor) && child != null && child != this && !IsParentedAtAnyLevelBy(child);
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // Both texts are identifiers, and each search property's setter goes back through the
            // property so that edits made from search are undoable.
            var properties = new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(ButtonText), () => ButtonText, value => ButtonText = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(EditorTitle), () => EditorTitle, value => EditorTitle = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier)
            };
            // The help entries are listed only while a help descriptor exists. Their accessors
            // look it up again on every call.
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
            // The font size is passed in pixels, and the shared flag lets the renderer mark a
            // shared button.
            formatter.RenderOfflineEditorButton(ButtonText, DeviceName, ButtonColor, TextColor, Animation, FontSize.AsPixels, Location, Size, IsShared, EditorTitle);
        }

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Both texts contribute an index, so the collection grows by two per button.
            indices.Add(_buttonText.LocalizationIndex);
            indices.Add(_editorTitle.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Each text keeps its default wording and gets an index from the provider for that
            // wording. Assigning through the properties records undo operations, and ButtonText
            // also raises its events.
            ButtonText = new LocalizedString(_buttonText.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _buttonText.DefaultText));
            EditorTitle = new LocalizedString(_editorTitle.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _editorTitle.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps only the default wording, dropping the index.
            ButtonText = new LocalizedString(_buttonText.DefaultText);
            EditorTitle = new LocalizedString(_editorTitle.DefaultText);
        }

        #endregion

        /// <summary>
        /// Values are not compared, so assigning an equal value still records an operation and
        /// signals a change.
        /// </summary>
        private void Set<T>(ref T field, T value, string propertyName)
        {
            // The operation is created while the field still holds the old value, so it records
            // both the old and the new value.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }
    }
}
