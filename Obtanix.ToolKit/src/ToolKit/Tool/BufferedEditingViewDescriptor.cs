/*
 * Describes a buffered editing panel in the tool graph: its title, its bounds and its children,
 * which are controls plus a help node that AddHelpInformationDescriptor adds. Setting Title,
 * Location or Size records an undo operation and raises property-changed signals, which
 * BufferedEditingViewModel follows. The panel is stored through two paths. ISerializable uses
 * GetObjectData and the serialization constructor, and Json.NET uses the opt-in members. The
 * OnDeserialized hook restores a missing title and, for JSON only, adds the help node. Search,
 * localization and rendering all read the same title and bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A titled panel of controls whose edits are held back until the user applies them (or
    /// cancels them) with the panel's buttons. It holds controls only, and has help information
    /// of its own.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class BufferedEditingViewDescriptor : Node, IContainerControlDescriptor, IVisualAttributesProvider, IImageResourceKeyProvider, ILocalizable
    {
        /// <summary>
        /// Default for new panels: placed at 0,0, 300 wide and 200 high. The field initializer
        /// below builds a new bounds object from its location and size.
        /// </summary>
        public static readonly SerializableBounds DefaultBounds = new SerializableBounds(0, 0, 300, 200);

        /// <summary>
        /// The JSON key is Title. The ISerializable path stores the same value under _title, so the
        /// two formats use different keys for it.
        /// </summary>
        [JsonProperty("Title")]
        private LocalizedString _title = new LocalizedString(string.Empty);

        /// <summary>
        /// Stored as one value. Location and Size each read and replace one part of it.
        /// </summary>
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(DefaultBounds.Location, DefaultBounds.Size);

        /// <summary>
        /// The search hit shown on this panel. It is runtime state only and is written by neither
        /// format.
        /// </summary>
        [NonSerialized]
        private SearchableProperty _highlightedProperty;

        public BufferedEditingViewDescriptor()
        {
            // A panel built in code gets its help node here. Deserialized panels get it in the
            // serialization constructor or, for JSON, in Deserialized.
            AddHelpInformationDescriptor();
        }

        protected BufferedEditingViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // If there is no ToolKitDocumentSerializationContext, or its version is 68 or later,
            // Bounds is read as a SerializableBounds. Documents with an older version stored it
            // differently and are read through LegacyUIDeserializer.
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            // Read under the _title key that GetObjectData writes. Renaming either key breaks
            // reading existing files.
            _title = info.Get<LocalizedString>("_title");
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            AddHelpInformationDescriptor();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data first, then the two keys that the serialization constructor reads back.
            base.GetObjectData(info, context);
            info.AddValue("_title", _title);
            info.AddValue("Bounds", _bounds);
        }

        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            // A stream without a title leaves _title null. Replacing it keeps the localization
            // methods, which use _title directly, working.
            if (_title == null)
            {
                _title = new LocalizedString(string.Empty);
            }
            // Only the JSON path adds the help node here. The ISerializable path already added it
            // in the serialization constructor.
            if (context.UsingJsonSerialization())
            {
                AddHelpInformationDescriptor();
            }
        }

        public string DefaultPropertyName => nameof(Title);

        /// <summary>
        /// The text shown at the top of the panel.
        /// </summary>
        public LocalizedString Title
        {
            get { return _title; }
            set
            {
                // The operation keeps the old and new title for undo. DisplayName is signalled as
                // well, because it is derived from the title.
                var operation = new EditOperation<LocalizedString>(this, nameof(Title), _title, value);
                _title = value;
                SignalPropertyChanged(operation);
                SignalPropertyChanged(nameof(DisplayName));
            }
        }

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The undo operation records the previous bounds and the new bounds, made of the
                // new location and the current size.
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
                // Same as Location: the new bounds are made of the current location and the new
                // size.
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// The first help node among the children, or null if there is none.
        /// </summary>
        public HelpInformationDescriptor HelpInformation => Children.OfType<HelpInformationDescriptor>().FirstOrDefault();

        /// <summary>
        /// The controls of the panel, in the order they are drawn.
        /// </summary>
        public IEnumerable<IControlDescriptor> Controls => Children.OfType<IControlDescriptor>();

        /// <summary>
        /// Empty when the title is null, so callers never get null.
        /// </summary>
        public string DisplayName => _title?.ToString() ?? string.Empty;

        public string ImageResourceKey => ResourceKeys.BufferedEditingPanel;

        /// <summary>
        /// The panel holds controls and its help information, but no other buffered panel: its
        /// edits would be applied twice.
        /// </summary>
        public override bool CanParent(IToolGraphNode child)
        {
            // A child is accepted if it is a help node, or a control that is not another buffered
            // panel. The base class must also allow it. For example, a
            // BufferedEditingViewDescriptor child is refused here even though it is a control.
            return (child is IControlDescriptor && !(child is BufferedEditingViewDescriptor) || child is HelpInformationDescriptor) && base.CanParent(child);
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // Three entries: the title as an identifier, and the help text and help link as help.
            // Each has a setter, so a replace goes through Title or the help node.
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(Title), () => Title, value => Title = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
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
                // The view model turns this into HighlightedTitleText, but only when the property
                // name is Title.
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Only the title is localizable on this panel.
            indices.Add(_title.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Goes through the Title setter, so the change is undoable and signalled. The provider
            // is given null and the default text to find the index.
            Title = new LocalizedString(_title.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _title.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the default text but drops the index, also through the setter.
            Title = new LocalizedString(_title.DefaultText);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderBufferedEditingPanel(Title, Location, Size, IsShared);
        }
    }
}
