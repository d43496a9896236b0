/*
 * Describes a run button in a tool document: its bounds, command and arguments, text, colours,
 * font size and an optional animation, plus a help-information child. Each property setter creates
 * an edit operation from the old and new value before signalling the change. Most go through the
 * shared Set helper; bounds and animation use operations of their own kind. State loads either
 * from binary serialization, where older documents' bounds go through the legacy converter, or
 * from Json. Each path calls AddHelpInformationDescriptor, and once the document is loaded the
 * animation is replaced with the repository's entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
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
    /// A button that runs a program or opens a document or web address, with arguments; a relative
    /// path is taken from the tool file's folder. It is bound to no device parameter.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class RunButtonDescriptor : Node, IControlDescriptor, IVisualAttributesProvider, ILocalizable
    {
        /// <summary>
        /// The text size of a new button, shared by the other buttons; a button keeping it does not
        /// save it.
        /// </summary>
        public static readonly SerializableFontSize DefaultFontSize = new SerializableFontSize(SerializableFontSize.DefaultFontSizeDIP(), SerializableFontSize.Units.PX);

        /// <summary>
        /// Only these schemes count as addresses in IsUrlValid. An absolute Windows path, which Uri
        /// parses with the file scheme, does not count.
        /// </summary>
        private static readonly string[] UrlSchemes = { Uri.UriSchemeHttp, Uri.UriSchemeHttps, Uri.UriSchemeFtp, Uri.UriSchemeMailto };

        /// <summary>
        /// A new button sits at 0,0 and is 100 by 30.
        /// </summary>
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 100, 30);

        [JsonProperty("Command")]
        private string _command = string.Empty;

        [JsonProperty("CommandArguments")]
        private string _commandArguments = string.Empty;

        [JsonProperty("ButtonText")]
        private LocalizedString _buttonText = new LocalizedString("Run");

        [JsonProperty("TextColor")]
        private SerializableColor _textColor = new SerializableColor(SerializableColor.KnownColor.Black);

        [JsonProperty("ButtonColor")]
        private SerializableColor _buttonColor = new SerializableColor(SerializableColor.KnownColor.LightSteelBlue);

        /// <summary>
        /// A new button holds the shared DefaultFontSize object itself.
        /// </summary>
        [JsonProperty("FontSize")]
        private SerializableFontSize _fontSize = DefaultFontSize;

        [JsonProperty("Animation")]
        private Animation _animation;

        public RunButtonDescriptor()
        {
            AddHelpInformationDescriptor();
        }

        protected RunButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Context is null when the stream does not come from a tool document load; bounds are
            // then read directly.
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            _command = info.GetString("_command");
            _commandArguments = info.GetString("_commandArguments");
            _buttonText = info.Get<LocalizedString>("_buttonText");
            _textColor = info.Get<SerializableColor>("_textColor");
            _buttonColor = info.Get<SerializableColor>("_buttonColor");
            // This key is "FontSize" rather than an underscore name like the others, and
            // GetObjectData writes the same key.
            _fontSize = info.Get<SerializableFontSize>("FontSize");
            _animation = info.Get<Animation>("_animation");
            // Bounds from documents of version 68 or later, or with no document context, are read
            // as they are. Earlier versions go through the legacy converter for Windows bounds.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            // The help child is not read from the stream; it is added here, as in the public
            // constructor.
            AddHelpInformationDescriptor();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_command", _command);
            info.AddValue("_commandArguments", _commandArguments);
            info.AddValue("_buttonText", _buttonText);
            info.AddValue("_textColor", _textColor);
            info.AddValue("_buttonColor", _buttonColor);
            info.AddValue("FontSize", _fontSize);
            info.AddValue("_animation", _animation);
            info.AddValue("Bounds", _bounds);
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // Only a Json load adds the help child here; a binary load already did so in its
            // constructor.
            if (context.UsingJsonSerialization())
            {
                AddHelpInformationDescriptor();
            }
        }

        public override void DeserializationFinished()
        {
            base.DeserializationFinished();
            if (_animation != null)
            {
                // The field then holds whatever the repository's Add returns, rather than the
                // loaded object.
                _animation = ToolDocument.AnimationRepository.Add(_animation);
            }
        }

        /// <summary>
        /// True for an absolute web or mail address, which is handed on as it is rather than
        /// resolved as a path.
        /// </summary>
        public static bool IsUrlValid(string command)
        {
            Uri uri;
            // The command is trimmed before parsing. An http address passes; "C:\Tools\run.exe"
            // parses with the file scheme and fails; a relative path is not absolute and fails.
            return !string.IsNullOrWhiteSpace(command) && Uri.TryCreate(command.Trim(), UriKind.Absolute, out uri) && UrlSchemes.Contains(uri.Scheme);
        }

        public string DefaultPropertyName => nameof(ButtonText);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation is built from the old bounds and from new bounds that pair the new
                // location with the current size, before the field changes.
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
                // Same as Location, pairing the current location with the new size.
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public string Command
        {
            get { return _command; }
            // Set records the old and new command as one edit before the field changes.
            set { Set(ref _command, value, nameof(Command)); }
        }

        public string CommandArguments
        {
            get { return _commandArguments; }
            set { Set(ref _commandArguments, value, nameof(CommandArguments)); }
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

        /// <summary>
        /// Returns false for any size that Equals DefaultFontSize, not only for the shared object.
        /// </summary>
        private bool ShouldSerializeFontSize()
        {
            return !_fontSize.Equals(DefaultFontSize);
        }

        public Animation Animation
        {
            get { return _animation; }
            set
            {
                var operation = new EditAnimationOperation(this, nameof(Animation), _animation, value);
                _animation = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// The first HelpInformationDescriptor child, or null when there is none.
        /// </summary>
        public HelpInformationDescriptor HelpInformation => Children.OfType<HelpInformationDescriptor>().FirstOrDefault();

        /// <summary>
        /// Null button text gives an empty name.
        /// </summary>
        public string DisplayName => _buttonText?.ToString() ?? string.Empty;

        public string ImageResourceKey => "RunButtonTreeXAML";

        public override bool CanParent(IToolGraphNode child)
        {
            // Only help-information children are accepted, and only when the base also allows
            // them.
            return child is HelpInformationDescriptor && base.CanParent(child);
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            var properties = new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(ButtonText), () => ButtonText, value => ButtonText = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new StringSearchableProperty(this, nameof(Command), () => Command, value => Command = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents)),
                new StringSearchableProperty(this, nameof(CommandArguments), () => CommandArguments, value => CommandArguments = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents))
            };
            // Help entries are searched only while a help child exists. Their getters and setters
            // look up HelpInformation again on each call.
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
            // The font size is converted to pixels for the renderer.
            formatter.RenderRunButton(Command, CommandArguments, ButtonText, ButtonColor, TextColor, Animation, FontSize.AsPixels, Location, Size, IsShared);
        }

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(_buttonText.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // The index is built from the default text alone, with null for the parameter part.
            // Going through the ButtonText setter records the edit.
            ButtonText = new LocalizedString(_buttonText.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _buttonText.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the default text and drops the index, again through the setter.
            ButtonText = new LocalizedString(_buttonText.DefaultText);
        }

        #endregion

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // The edit operation takes the old value before the assignment. Nothing compares old
            // and new, so setting an equal value still records an edit.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }
    }
}
