/*
 * Describes a page-navigation button as a node of the tool graph: its bounds, text, colours, font
 * size, animation, navigation action, and a target page guid for each view. It supports two save
 * paths. Binary serialization goes through the SerializationInfo constructor and GetObjectData.
 * JSON uses the opt-in fields, with the view-to-guid dictionary flattened into a list in
 * OnSerializing and rebuilt in Deserialized. Property setters build an undo operation before
 * changing the field and pass it to SignalPropertyChanged. Specify hands the current state to an
 * IGraphRenderer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataSerialization;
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
    /// A button that goes to the next or previous page of the view shown, or to a chosen page.
    /// A page is chosen per view (a shared button stands in several views) by its guid, so the
    /// target survives renaming the page.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class NavigationButtonDescriptor : Node, IControlDescriptor, IVisualAttributesProvider, ILocalizable
    {
        /// <summary>
        /// A new button starts at the origin with a 100 by 30 size.
        /// </summary>
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 100, 30);

        [JsonProperty("ButtonText")]
        private LocalizedString _buttonText = new LocalizedString("Next Page");

        [JsonProperty("TextColor")]
        private SerializableColor _textColor = new SerializableColor(SerializableColor.KnownColor.Black);

        [JsonProperty("ButtonColor")]
        private SerializableColor _buttonColor = new SerializableColor(SerializableColor.KnownColor.LightSteelBlue);

        /// <summary>
        /// The default is shared with RunButtonDescriptor, and ShouldSerializeFontSize compares
        /// against the same value.
        /// </summary>
        [JsonProperty("FontSize")]
        private SerializableFontSize _fontSize = RunButtonDescriptor.DefaultFontSize;

        [JsonProperty("Animation")]
        private Animation _animation;

        /// <summary>
        /// The action is written to JSON by its enum name rather than its number.
        /// </summary>
        [JsonProperty("NavigationAction")]
        [JsonConverter(typeof(StringEnumConverter))]
        private PageNavigationAction _navigationAction = PageNavigationAction.Next;

        /// <summary>
        /// Held as the dictionary; written to JSON as a list of view and guid pairs, since a view
        /// cannot be a JSON property name.
        /// </summary>
        private Dictionary<BaseView, Guid> _viewToPageGuidMappings = new Dictionary<BaseView, Guid>();

        /// <summary>
        /// This list is non-null only while the object is being written (OnSerializing to
        /// OnSerialized), or after a JSON load until Deserialized rebuilds the dictionary.
        /// </summary>
        [JsonProperty("ViewToPageGuidMappings")]
        private List<ViewPageGuid> _serializedMappings;

        /// <summary>
        /// Marked NonSerialized and not a JsonProperty, so neither save path keeps it.
        /// </summary>
        [NonSerialized]
        private IServiceProvider _pagesServiceProvider;

        public NavigationButtonDescriptor()
        {
            // AddHelpInformationDescriptor is called here, in the binary constructor, and in
            // Deserialized when the JSON path is used.
            AddHelpInformationDescriptor();
        }

        protected NavigationButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The context may hold something other than a document context; a null result is
            // treated as the current format.
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            _buttonText = info.Get<LocalizedString>("_buttonText");
            _textColor = info.Get<SerializableColor>("_textColor");
            _buttonColor = info.Get<SerializableColor>("_buttonColor");
            _fontSize = info.Get<SerializableFontSize>("FontSize");
            _animation = info.Get<Animation>("_animation");
            _navigationAction = info.Get<PageNavigationAction>("_navigationAction");
            // The binary path stores and reads the dictionary whole, so it skips the list
            // conversion that JSON needs.
            _viewToPageGuidMappings = info.Get<Dictionary<BaseView, Guid>>("_viewToPageGuidMappings");
            // With no document context, or a document at version 68 or later, Bounds is read
            // directly; earlier documents go through the legacy deserializer.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            AddHelpInformationDescriptor();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_buttonText", _buttonText);
            info.AddValue("_textColor", _textColor);
            info.AddValue("_buttonColor", _buttonColor);
            info.AddValue("FontSize", _fontSize);
            info.AddValue("_animation", _animation);
            info.AddValue("_navigationAction", _navigationAction);
            // The key names here must match those read by the protected constructor, including
            // "FontSize" and "Bounds", which do not follow the underscore pattern.
            info.AddValue("_viewToPageGuidMappings", _viewToPageGuidMappings);
            info.AddValue("Bounds", _bounds);
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Each dictionary entry becomes one ViewPageGuid, so two mappings produce a list of
            // two pairs.
            _serializedMappings = _viewToPageGuidMappings.Select(mapping => new ViewPageGuid { View = mapping.Key, PageGuid = mapping.Value }).ToList();
        }

        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            // Dropping the list after writing keeps it from going stale as later edits change the
            // dictionary.
            _serializedMappings = null;
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            if (_serializedMappings != null)
            {
                _viewToPageGuidMappings = new Dictionary<BaseView, Guid>();
                // Pairs whose view came back null are skipped. If a view appears twice, the
                // indexer lets the later pair win.
                foreach (var mapping in _serializedMappings.Where(mapping => mapping.View != null))
                {
                    _viewToPageGuidMappings[mapping.View] = mapping.PageGuid;
                }
                // Clearing the list restores the rule that it is null outside a save or load.
                _serializedMappings = null;
            }
            // Ensures a dictionary exists after either load path, so later lookups and indexer
            // writes need no null check.
            if (_viewToPageGuidMappings == null)
            {
                _viewToPageGuidMappings = new Dictionary<BaseView, Guid>();
            }
            // Only JSON loads add the help descriptor here, since the binary constructor already
            // called AddHelpInformationDescriptor.
            if (context.UsingJsonSerialization())
            {
                AddHelpInformationDescriptor();
            }
        }

        /// <summary>
        /// The loaded animation is swapped for the equal one of the tool's repository.
        /// </summary>
        public override void DeserializationFinished()
        {
            base.DeserializationFinished();
            if (_animation != null)
            {
                // The repository's Add result replaces the loaded instance, so the button holds
                // whatever object the repository returns.
                _animation = ToolDocument.AnimationRepository.Add(_animation);
            }
        }

        public string DefaultPropertyName => nameof(ButtonText);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation is built before the field changes, so it is handed the bounds as
                // they stand plus new bounds made from the new location and the current size.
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
                // The same approach as Location: the new bounds pair the current location with the
                // new size.
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString ButtonText
        {
            get { return _buttonText; }
            set { Set(ref _buttonText, value, nameof(ButtonText)); }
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

        private bool ShouldSerializeFontSize()
        {
            // True only when the font size differs from the shared RunButtonDescriptor default.
            return !_fontSize.Equals(RunButtonDescriptor.DefaultFontSize);
        }

        public Animation Animation
        {
            get { return _animation; }
            set
            {
                // The undo operation captures the previous animation before the field is
                // overwritten.
                var operation = new EditAnimationOperation(this, nameof(Animation), _animation, value);
                _animation = value;
                SignalPropertyChanged(operation);
            }
        }

        public PageNavigationAction NavigationAction
        {
            get { return _navigationAction; }
            set { Set(ref _navigationAction, value, nameof(NavigationAction)); }
        }

        /// <summary>
        /// The page to go to per view, by guid; Guid.Empty or no entry means none.
        /// </summary>
        public Dictionary<BaseView, Guid> ViewToPageGuidMappings => _viewToPageGuidMappings;

        /// <summary>
        /// Gives the page shown from the view; undoable.
        /// </summary>
        public void SetPageGuid(BaseView view, Guid pageGuid)
        {
            // A view with no entry reports Guid.Empty as its old value, the same value that means
            // "no page".
            var oldValue = _viewToPageGuidMappings.TryGetValue(view, out var guid) ? guid : Guid.Empty;
            var operation = new EditPageGuidOperation(this, view, oldValue, pageGuid);
            _viewToPageGuidMappings[view] = pageGuid;
            // The undo step is registered through AddChangeOperation, and a plain property-changed
            // signal follows with the property name only.
            AddChangeOperation(operation);
            SignalPropertyChanged(nameof(ViewToPageGuidMappings));
        }

        /// <summary>
        /// Brings the mappings in line with a view the button now stands in (and the offline
        /// editors in it, which are views of their own): each gets an entry, and a target page
        /// that the view does not hold is dropped.
        /// </summary>
        public void FixViewToPageGuidMappings(BaseView view, IEnumerable<OfflineEditorButtonDescriptor> offlineEditors)
        {
            // OfflineEditorButtonDescriptor items are added to a BaseView list, so each offline
            // editor is checked the same way as the main view.
            var views = new List<BaseView> { view };
            if (offlineEditors != null)
            {
                views.AddRange(offlineEditors);
            }
            foreach (var each in views)
            {
                // An entry is reset to Guid.Empty when the view has none, or when its guid is
                // non-empty and GetPageContainer finds no such page. For example, guid G with no
                // container for G becomes Empty. Entries for other views stay as they are, and no
                // undo operation is recorded.
                if (!_viewToPageGuidMappings.TryGetValue(each, out var guid) || (guid != Guid.Empty && each.GetPageContainer(guid) == null))
                {
                    _viewToPageGuidMappings[each] = Guid.Empty;
                }
            }
            SignalPropertyChanged(nameof(ViewToPageGuidMappings));
        }

        /// <summary>
        /// The services a designer uses to list the pages of a view; not saved.
        /// </summary>
        public IServiceProvider PagesServiceProvider
        {
            get { return _pagesServiceProvider; }
            set { _pagesServiceProvider = value; }
        }

        /// <summary>
        /// Gives the first help child, or null when there is none.
        /// </summary>
        public HelpInformationDescriptor HelpInformation => Children.OfType<HelpInformationDescriptor>().FirstOrDefault();

        public string DisplayName => _buttonText?.ToString() ?? string.Empty;

        public string ImageResourceKey => "NavigationButtonTreeXAML";

        public override bool CanParent(IToolGraphNode child)
        {
            // Only help descriptors may be children, and only when the base class also accepts
            // them.
            return child is HelpInformationDescriptor && base.CanParent(child);
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            var properties = new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(ButtonText), () => ButtonText, value => ButtonText = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier)
            };
            // Help text and help link become searchable only while a help child exists; otherwise
            // just the button text is listed.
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
            // The font size is passed as pixels, and the per-view mapping dictionary is passed as
            // is.
            formatter.RenderNavigationButton(ButtonText, NavigationAction, ViewToPageGuidMappings, ButtonColor, TextColor, Animation, FontSize.AsPixels, Location, Size, IsShared);
        }

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // The button text is the only localizable string, so exactly one index is added.
            indices.Add(_buttonText.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Assigning through ButtonText records an undoable edit and raises the change signal.
            ButtonText = new LocalizedString(_buttonText.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _buttonText.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the default text and drops the localization index, again through the undoable
            // setter.
            ButtonText = new LocalizedString(_buttonText.DefaultText);
        }

        #endregion

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // No equality check is made, so an operation is built and the signal is raised even
            // when the value is unchanged.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }

        /// <summary>
        /// One mapping as it is written to JSON.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        private sealed class ViewPageGuid
        {
            /// <summary>
            /// The view is written as a JSON property value, which allows it to be an object where
            /// a dictionary key could not be.
            /// </summary>
            [JsonProperty("View")]
            public BaseView View { get; set; }

            [JsonProperty("PageGuid")]
            public Guid PageGuid { get; set; }
        }
    }
}
