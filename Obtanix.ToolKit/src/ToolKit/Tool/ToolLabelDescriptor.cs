/*
 * Describes a text label node in the tool graph. It holds the label's bounds, localized text,
 * colour, alignment, optional font, rotation, trimming and wrap mode. It can be saved by Json.NET
 * through its opted-in fields and by binary serialization through GetObjectData and the matching
 * constructor. Each property setter builds an undoable edit operation from the old and new values
 * before changing the field, then signals the change with that operation. The label may parent
 * only a help information node, which construction and JSON deserialization add through
 * AddHelpInformationDescriptor. Search exposes its text and help, and Specify hands its values to
 * a graph renderer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataSerialization;
using Newtonsoft.Json.Converters;
using Obtanix.Localize;
using Obtanix.ToolKit.Alignment;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A piece of text placed on a page, with its colour, font, alignment and rotation; it shows
    /// no device value.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ToolLabelDescriptor : Node, IControlDescriptor, IVisualAttributesProvider, ILocalizable
    {
        /// <summary>
        /// What happens to text that does not fit the label.
        /// </summary>
        public enum StringTrimming
        {
            None,
            Character,
            Word,
            EllipsisCharacter,
            EllipsisWord,
            EllipsisPath
        }

        /// <summary>
        /// Whether text wraps onto more lines or stays on one.
        /// </summary>
        public enum StringFormats
        {
            Wrap,
            NoWrap
        }

        /// <summary>
        /// The reading direction of the text: horizontal, turned to read from the bottom or from
        /// the top, or upside down.
        /// </summary>
        public enum TextDir
        {
            HORIZONTAL,
            VERTICAL_BOTTOM,
            VERTICAL_TOP,
            HORIZONTAL_INVERTED
        }

        /// <summary>
        /// A new label starts at the origin, 100 wide and 20 high.
        /// </summary>
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 100, 20);

        [JsonProperty("Text")]
        private LocalizedString _text = new LocalizedString("Label");

        [JsonProperty("TextColor")]
        private SerializableColor _textColor = new SerializableColor(SerializableColor.KnownColor.Black);

        [JsonProperty("TextAlign")]
        private SerializableContentAlignment _textAlign = new SerializableContentAlignment(SerializableContentAlignment.HorizontalAlignment.Left, SerializableContentAlignment.VerticalAlignment.Top);

        /// <summary>
        /// Left null by default; Font's own comment gives the meaning of null.
        /// </summary>
        [JsonProperty("Font")]
        private SerializableFont _font;

        /// <summary>
        /// Starts at 0, so the text is not rotated.
        /// </summary>
        [JsonProperty("RotationAngle")]
        private double _rotationAngle;

        /// <summary>
        /// StringEnumConverter writes the member's name rather than its number, so the JSON depends
        /// on the names of StringTrimming, not their order.
        /// </summary>
        [JsonProperty("TextTrimming")]
        [JsonConverter(typeof(StringEnumConverter))]
        private StringTrimming _textTrimming = StringTrimming.EllipsisCharacter;

        [JsonProperty("TextFormat")]
        [JsonConverter(typeof(StringEnumConverter))]
        private StringFormats _textFormat = StringFormats.Wrap;

        /// <summary>
        /// Fields keep their initializer values; only the help node is added.
        /// </summary>
        public ToolLabelDescriptor()
        {
            AddHelpInformationDescriptor();
        }

        /// <summary>
        /// Binary deserialization constructor: each key read here must match a key written in
        /// GetObjectData.
        /// </summary>
        protected ToolLabelDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Null when the stream was not read as part of a tool document.
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            _text = info.Get<LocalizedString>("_text");
            _textColor = info.Get<SerializableColor>("_textColor");
            _textAlign = info.Get<SerializableContentAlignment>("_textAlign");
            _font = info.Get<SerializableFont>("_font");
            _rotationAngle = info.GetDouble("_rotationAngle");
            _textTrimming = info.Get<StringTrimming>("_textTrimming");
            _textFormat = info.Get<StringFormats>("_textFormat");
            // Bounds outside a document context, or in documents of version 68 or later, are read
            // as stored. Older documents hold bounds in the legacy form, which
            // LegacyUIDeserializer converts; for example, a version 67 document takes the legacy
            // path.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            // The help node is added here for binary reading because Deserialized adds it only
            // when JSON is used.
            AddHelpInformationDescriptor();
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // Limited to JSON reading, since the binary constructor already calls
            // AddHelpInformationDescriptor.
            if (context.UsingJsonSerialization())
            {
                AddHelpInformationDescriptor();
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_text", _text);
            info.AddValue("_textColor", _textColor);
            info.AddValue("_textAlign", _textAlign);
            info.AddValue("_font", _font);
            info.AddValue("_rotationAngle", _rotationAngle);
            info.AddValue("_textTrimming", _textTrimming);
            info.AddValue("_textFormat", _textFormat);
            // Stored under "Bounds" without an underscore, the same key the constructor reads.
            info.AddValue("Bounds", _bounds);
        }

        /// <summary>
        /// The designer's default property for a label is its text.
        /// </summary>
        public string DefaultPropertyName => nameof(Text);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation captures the current bounds and the new ones, with the size
                // unchanged, before the location is written.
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
                // As for Location: the operation records the new bounds with the location kept,
                // before the size is written.
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString Text
        {
            get { return _text; }
            // Set records the undo step before storing the value; every other label property below
            // goes through it as well.
            set { Set(ref _text, value, nameof(Text)); }
        }

        public SerializableColor TextColor
        {
            get { return _textColor; }
            set { Set(ref _textColor, value, nameof(TextColor)); }
        }

        public SerializableContentAlignment TextAlign
        {
            get { return _textAlign; }
            set { Set(ref _textAlign, value, nameof(TextAlign)); }
        }

        /// <summary>
        /// Null when the label uses the page's font.
        /// </summary>
        public SerializableFont Font
        {
            get { return _font; }
            set { Set(ref _font, value, nameof(Font)); }
        }

        public double RotationAngle
        {
            get { return _rotationAngle; }
            set { Set(ref _rotationAngle, value, nameof(RotationAngle)); }
        }

        public StringTrimming TextTrimming
        {
            get { return _textTrimming; }
            set { Set(ref _textTrimming, value, nameof(TextTrimming)); }
        }

        public StringFormats TextFormat
        {
            get { return _textFormat; }
            set { Set(ref _textFormat, value, nameof(TextFormat)); }
        }

        /// <summary>
        /// The first help child, or null when the label has none.
        /// </summary>
        public HelpInformationDescriptor HelpInformation => Children.OfType<HelpInformationDescriptor>().FirstOrDefault();

        /// <summary>
        /// Empty rather than null when the label has no text.
        /// </summary>
        public string DisplayName => _text?.ToString() ?? string.Empty;

        public string ImageResourceKey => "LabelTreeXAML";

        /// <summary>
        /// Refuses every child that is not help information, even if the base class would accept
        /// it.
        /// </summary>
        public override bool CanParent(IToolGraphNode child)
        {
            return child is HelpInformationDescriptor && base.CanParent(child);
        }

        /// <summary>
        /// The label's text is searchable as an identifier. Help text and help link are added only
        /// when a help node exists.
        /// </summary>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            var properties = new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(Text), () => Text, value => Text = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier)
            };
            // The lambdas read HelpInformation again each time they run, so they see the help node
            // as it is when the search uses them.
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
            formatter.RenderToolLabel(Text, RotationAngle, TextTrimming, TextFormat, TextAlign, Font, Location, Size, IsShared);
        }

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Adds the index of the label's text to the caller's collection.
            indices.Add(_text.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Going through the Text setter makes the change undoable and signalled. The index is
            // looked up from the default text, with null as the first argument.
            Text = new LocalizedString(_text.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _text.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Drops the index and keeps only the default text, again through the undoable setter.
            Text = new LocalizedString(_text.DefaultText);
        }

        #endregion

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // The operation is built before the assignment so that it captures the old value.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }
    }
}
