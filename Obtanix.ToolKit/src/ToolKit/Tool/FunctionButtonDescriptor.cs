/*
 * Describes a tool-window button that invokes a device function, holding its bounds, text,
 * colours, font size, animation and optional confirmation message, and saving them through both
 * JSON and binary serialization. The binary constructor handles older document layouts by checking
 * the context version field by field, while JSON deserialization uses the field attributes plus
 * the OnDeserialized hook. Each public setter except HighlightedProperty records an edit operation
 * with the old and new values before assigning, then signals the change with it. A
 * help-information child node is attached at construction or after deserialization, and Specify
 * hands every visual setting to the renderer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.DataSerialization;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    using Obtanix.Utility;

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class FunctionButtonDescriptor : Node, IControlDescriptor
    {
        /// <summary>
        /// Starts at the origin with a 113 by 23 size; binary deserialization always overwrites it,
        /// while JSON keeps this value when the Bounds key is absent.
        /// </summary>
        [JsonProperty(PropertyName = "Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0F, 0F, 113F, 23F);

        [JsonProperty(PropertyName = "ButtonText")]
        private LocalizedString _buttonText;

        [JsonProperty(PropertyName = "ConfirmationMessage")]
        private LocalizedFunctionConfirmationMessage _confirmationMessage;

        [JsonProperty(PropertyName = "ToolFunctionName")]
        private ToolParameterName _toolFunctionName;

        [JsonProperty(PropertyName = "ButtonColor")]
        private SerializableColor _buttonColor;

        [JsonProperty(PropertyName = "TextColor")]
        private SerializableColor _textColor;

        /// <summary>
        /// This initializer value also survives a binary read of a version 22 to 57 document whose
        /// float FontSize entry cannot be read, because the empty catch below leaves the field
        /// untouched.
        /// </summary>
        [JsonProperty(PropertyName = "FontSize")]
        private SerializableFontSize _fontSize = RunButtonDescriptor.DefaultFontSize;

        [JsonProperty(PropertyName = "Animation")]
        private Animation _animation;

        /// <summary>
        /// Not serialized; the view model reads it to expose button-text matches for highlighting.
        /// </summary>
        private SearchableProperty _highlightedProperty;

        /// <summary>
        /// Copies the source descriptor, building new text, confirmation-message and function-name
        /// objects from it, and adds a help child made from the source's help information and the
        /// new function name.
        /// </summary>
        private FunctionButtonDescriptor(FunctionButtonDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _buttonText = new LocalizedString(descriptor._buttonText);
            _confirmationMessage = new LocalizedFunctionConfirmationMessage(descriptor._confirmationMessage);
            _textColor = descriptor._textColor;
            _buttonColor = descriptor._buttonColor;
            _fontSize = descriptor._fontSize;
            _toolFunctionName = new ToolParameterName(descriptor._toolFunctionName);
            _animation = descriptor._animation;

            AddChild(new SidHelpInformationDescriptor(descriptor.HelpInformation, _toolFunctionName));
        }

        /// <summary>
        /// Sets the function name and confirmation state first, because SetFunctionDescriptor reads
        /// _toolFunctionName and the still-null _confirmationMessage to derive the message and the
        /// help child.
        /// </summary>
        public FunctionButtonDescriptor(LocalizedString buttonText,
                                        ToolParameterName toolFunctionName,
                                        FunctionDescriptor functionDescriptor,
                                        SerializableColor textColor,
                                        SerializableColor buttonColor)
        {
            _textColor = textColor;
            _buttonColor = buttonColor;
            _toolFunctionName = toolFunctionName;
            _buttonText = buttonText;

            SetFunctionDescriptor(functionDescriptor);
        }

        /// <summary>
        /// Used by JSON deserialization; fields are then filled from their JsonProperty names, and
        /// Deserialized adds the help child.
        /// </summary>
        [JsonConstructor]
        public FunctionButtonDescriptor()
            : base()
        {

        }

        /// <summary>
        /// Binary deserialization: each field picks its source by the document version in the
        /// serialization context, and a null context takes the current-format branches. For
        /// example, a version 40 document reads font size as a GDI float, colours through the
        /// legacy deserializer, text as a LocalizedString, the animation from the legacy Image
        /// entry and bounds as legacy window bounds.
        /// </summary>
        protected FunctionButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ToolKitDocumentSerializationContext deserializationContext = context.Context as ToolKitDocumentSerializationContext;

            // Newer documents store a full ToolParameterName; otherwise the entry holds only a
            // ParameterName and the device name is left null.
            if (info.CanGetValue("_functionName", typeof(ToolParameterName)))
            {
                _toolFunctionName = info.Get<ToolParameterName>("_functionName");
            }
            else
            {
                _toolFunctionName = new ToolParameterName(null, info.Get<ParameterName>("_functionName"));
            }

            // Below version 22 no style data is read, so font size and both colours take defaults;
            // the colour block below assigns the same defaults again for these versions.
            if (deserializationContext != null && deserializationContext.Version < 22)
            {
                _fontSize = RunButtonDescriptor.DefaultFontSize;
                _textColor = deserializationContext.LegacyUIDeserializer.GetDefaultButtonTextColor();
                _buttonColor = deserializationContext.LegacyUIDeserializer.GetDefaultButtonColor();
            }
            else if (deserializationContext != null && deserializationContext.Version < 58)
            {
                try
                {
                    // Versions 22 to 57 store the size as a GDI float under the FontSize key,
                    // converted here into a SerializableFontSize with GDI units.
                    float fontSizeAsGdiFontSize = info.GetSingle(nameof(FontSize));
                    _fontSize = new SerializableFontSize(fontSizeAsGdiFontSize, SerializableFontSize.Units.GdiFontSize);
                }

                    #pragma warning disable S108 // Nested blocks of code should not be left empty
                catch
                {
                }
                #pragma warning restore S108 // Nested blocks of code should not be left empty
            }
            else
            {
                // From version 58, or with no context, the key holds a SerializableFontSize in the
                // form GetObjectData writes.
                _fontSize = info.Get<SerializableFontSize>(nameof(FontSize));
            }

            if (deserializationContext == null || deserializationContext.Version >= 43)
            {
                _textColor = info.Get<SerializableColor>("_textColor");
                _buttonColor = info.Get<SerializableColor>("_buttonColor");
            }
            else if (deserializationContext != null && deserializationContext.Version >= 22)
            {
                // Versions 22 to 42 store colours in a format that only the legacy deserializer
                // converts.
                _textColor = deserializationContext.LegacyUIDeserializer.DeserializeWindowsColor(info, "_textColor");
                _buttonColor = deserializationContext.LegacyUIDeserializer.DeserializePre43ButtonColor(info, "_buttonColor");
            }
            else if (deserializationContext != null)
            {
                _textColor = deserializationContext.LegacyUIDeserializer.GetDefaultButtonTextColor();
                _buttonColor = deserializationContext.LegacyUIDeserializer.GetDefaultButtonColor();
            }

            // The typed LocalizedString starts above version 30; versions 22 to 30 kept a plain
            // string under _buttonText, and older ones under ButtonText.
            if (deserializationContext == null || deserializationContext.Version > 30)
            {
                _buttonText = info.Get<LocalizedString>("_buttonText");
            }
            else if (deserializationContext.Version < 22)
            {
                _buttonText = new LocalizedString(info.GetString("ButtonText"));
            }
            else
            {
                _buttonText = new LocalizedString(info.GetString("_buttonText"));
            }

            // Animation sources by version: the _animation key from 67, a SerializableImage under
            // Image for 61 to 66, the legacy animated image for 22 to 60, and nothing below 22,
            // which leaves it null.
            if (deserializationContext == null || deserializationContext.Version >= 67)
            {
                _animation = info.Get<Animation>("_animation");
            }
            else if (deserializationContext.Version >= 22 && deserializationContext.Version < 61)
            {
                _animation = deserializationContext.LegacyUIDeserializer.DeserializeAnimatedImage("Image", info, deserializationContext);
            }
            else if (deserializationContext.Version >= 61)
            {
                SerializableImage image = info.Get<SerializableImage>("Image");

                // A missing image leaves no animation; otherwise the image's name becomes the
                // animation's name.
                if (image != null)
                {
                    _animation = new Animation(image, image.Name);
                }
            }

            // Optional entry; when it is absent the message stays null.
            if (info.Exists("_confirmationMessage"))
            {
                _confirmationMessage = info.Get<LocalizedFunctionConfirmationMessage>("_confirmationMessage");
            }

            // Versions from 68 store SerializableBounds; earlier documents hold legacy window
            // bounds under the same key.
            if (deserializationContext == null || deserializationContext.Version >= 68)
            {
                _bounds = info.Get<SerializableBounds>("Bounds");
            }
            else
            {
                _bounds = deserializationContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            }

            // The help child is added here because Deserialized acts only on JSON reads.
            AddSidHelpInformationDescriptor(_toolFunctionName, restoreLinks: false);
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // Limited to JSON because the binary constructor already calls
            // AddSidHelpInformationDescriptor itself.
            if (context.UsingJsonSerialization())
            {
                AddSidHelpInformationDescriptor(_toolFunctionName, restoreLinks: false);
            }
        }

        public override void DeserializationFinished()
        {
            base.DeserializationFinished();

            // Runs after the whole document is read; the field is replaced by whatever the
            // document's animation repository returns, so the descriptor holds the repository's
            // instance.
            if (_animation != null)
            {
                _animation = ToolDocument.AnimationRepository.Add(_animation);
            }
        }

        /// <summary>
        /// Writes only current-format entries, which the constructor reads back through its
        /// null-context or newest-version branches; font size is keyed FontSize to match those
        /// reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_functionName", _toolFunctionName);
            info.AddValue("_buttonText", _buttonText);
            info.AddValue("_confirmationMessage", _confirmationMessage);
            info.AddValue("_textColor", _textColor);
            info.AddValue("_buttonColor", _buttonColor);
            info.AddValue("Bounds", _bounds);
            info.AddValue(nameof(FontSize), _fontSize);
            info.AddValue("_animation", _animation);
        }

        public string DefaultPropertyName
        {
            get { return "ButtonText"; }
        }

        public ParameterName ParameterName
        {
            get { return _toolFunctionName.ParameterName; }

            set
            {
                // Assigning the current name does nothing, so no edit operation or change signal
                // is produced.
                if (Equals(_toolFunctionName.ParameterName, value))
                {
                    return;
                }

                ToolParameterName toolFunctionName = new ToolParameterName(_toolFunctionName.DeviceName, value);

                // Checks the name against the specification maps from the service provider,
                // keeping the current device; an unknown function throws before the field changes
                // or an edit operation is signalled.
                if (((ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps))).FunctionDescriptor(toolFunctionName) == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }

                // The operation captures the old name before ParameterName is changed in place;
                // the ToolParameterName object itself is kept.
                EditOperation<ParameterName> parameterNameOperation = new EditOperation<ParameterName>(this, "ParameterName", _toolFunctionName.ParameterName, value);
                this._toolFunctionName.ParameterName = value;
                SignalPropertyChanged(parameterNameOperation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolFunctionName.DeviceName; }

            set
            {
                // Unlike ParameterName, a device change is neither compared nor validated, so
                // every assignment records an edit operation.
                EditOperation<DeviceName> operation = new EditOperation<DeviceName>(this, "DeviceName", _toolFunctionName.DeviceName, value);
                this._toolFunctionName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString ButtonText
        {
            get { return _buttonText; }

            set
            {
                // The setters below share this order: capture old and new values in an edit
                // operation, assign, then signal with that operation.
                EditOperation<LocalizedString> operation = new EditOperation<LocalizedString>(this, "ButtonText", _buttonText, value);
                _buttonText = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedFunctionConfirmationMessage ConfirmationMessage
        {
            get { return _confirmationMessage; }

            set
            {
                EditOperation<LocalizedFunctionConfirmationMessage> operation = new EditOperation<LocalizedFunctionConfirmationMessage>(this, "ConfirmationMessage", _confirmationMessage, value);
                _confirmationMessage = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableColor TextColor
        {
            get { return _textColor; }

            set
            {
                EditOperation<SerializableColor> operation = new EditOperation<SerializableColor>(this, "TextColor", _textColor, value);
                _textColor = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableColor ButtonColor
        {
            get { return _buttonColor; }

            set
            {
                EditOperation<SerializableColor> operation = new EditOperation<SerializableColor>(this, "ButtonColor", _buttonColor, value);
                _buttonColor = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableFontSize FontSize
        {
            get { return _fontSize; }
            set
            {
                EditOperation<SerializableFontSize> operation = new EditOperation<SerializableFontSize>(this, "FontSize", _fontSize, value);
                _fontSize = value;
                SignalPropertyChanged(operation);
            }
        }

        private bool ShouldSerializeFontSize()
        {
            // Returns false only for the default size shared with RunButtonDescriptor.
            return !_fontSize.Equals(RunButtonDescriptor.DefaultFontSize);
        }

        public Animation Animation
        {
            get { return _animation; }
            set
            {
                EditOperation<Animation> operation = new EditAnimationOperation(this, "Animation", _animation, value);
                _animation = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation records whole bounds, pairing the new location with the current
                // size; moving to 10,20 at size 113 by 23 records new bounds 10,20,113,23.
                EditOperation<SerializableBounds> operation = new EditBoundsOperation(this, "Location", _bounds, new SerializableBounds(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableSize Size
        {
            get { return _bounds.Size; }
            set
            {
                // Mirrors Location: the new size is paired with the current location in the
                // recorded bounds.
                EditOperation<SerializableBounds> operation = new EditBoundsOperation(this, "Size", _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public SidHelpInformationDescriptor HelpInformation
        {
            get
            {
                // Returns the first help child, or null when none is attached yet;
                // SetFunctionDescriptor checks this before adding one.
                return Children.FirstOrDefault(child => child is SidHelpInformationDescriptor) as SidHelpInformationDescriptor;
            }
        }

        /// <summary>
        /// Limits compatible parameter descriptors to the FunctionDescriptor data type.
        /// </summary>
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter => CompatibleParameterDescriptorsProvider.FilterOnDataType(typeof(FunctionDescriptor));

        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps,
                                         IUserMessages specificationChangedReport)
        {
            // A name that no longer resolves to a FunctionDescriptor leaves the button unchanged;
            // otherwise the confirmation message is refreshed from the new specification.
            FunctionDescriptor functionDescriptor = toolDeviceToSidSpecificationsMaps.FunctionDescriptor(_toolFunctionName) as FunctionDescriptor;

            if (functionDescriptor != null)
            {
                SetFunctionDescriptor(functionDescriptor);
            }
        }

        private void SetFunctionDescriptor(FunctionDescriptor functionDescriptor)
        {
            // Derives the message from the current one and the function's definition; on a new
            // button the current one is still null.
            _confirmationMessage = LocalizedFunctionConfirmationMessage.Get(_confirmationMessage, functionDescriptor);

            // This check keeps repeated calls, such as from SpecificationChanged, from adding a
            // second help child.
            if (HelpInformation == null)
            {
                AddChild(new SidHelpInformationDescriptor(_toolFunctionName));
            }
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Adds exactly two indices, text first, then confirmation message; ConfirmationMessage
            // must be non-null here because it is dereferenced.
            indices.Add(ButtonText.LocalizationIndex);
            indices.Add(ConfirmationMessage.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Goes through the public setters, so assigning indices records edit operations and
            // signals changes; the text index comes from the function name and default text, the
            // message index from the message's own name and default text.
            ButtonText = new LocalizedString(ButtonText.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolFunctionName.ParameterName.AsArray, ButtonText.DefaultText));

            ConfirmationMessage = new LocalizedFunctionConfirmationMessage(_confirmationMessage,
                                                                           LocalizationProvider.GetLocalizationIndex(_confirmationMessage.Name.AsArray, _confirmationMessage.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Rebuilds both values from their default text with no index, again through the
            // setters that record edit operations.
            ButtonText = new LocalizedString(ButtonText.DefaultText);
            ConfirmationMessage = new LocalizedFunctionConfirmationMessage(_confirmationMessage);
        }

        public string ImageResourceKey => "GearWheelsTreeXAML";

        /// <summary>
        /// Combines the button text with the function parameter's display name.
        /// </summary>
        public string DisplayName => GetDisplayName(ButtonText.ToString(), ParameterName.DisplayName);

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // Builds four searchable properties whose getter and setter delegates run only when
            // called; the help text and link go through HelpInformation at that point, so they
            // need the help child attached.
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, "ButtonText", () => ButtonText, value => ButtonText = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new ParameterNameSearchableProperty(this, "ParameterName", () => ParameterName, value => ParameterName = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName),
                new LocaliazedStringSearchableProperty(this, "Help Text", () => HelpInformation.Description, value => HelpInformation.Description = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
                new StringSearchableProperty(this, "Help Link", () => HelpInformation.HelpLink, value => HelpInformation.HelpLink = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help)
            };
        }

        public override SearchableProperty HighlightedProperty
        {
            get => _highlightedProperty;
            set
            {
                // Signals by name only, with no edit operation; the view model watches for this
                // name.
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Passes every visual setting to the renderer, converting the font size to pixels.
            formatter.RenderFunctionButton(_toolFunctionName,
                                           ButtonText,
                                           ButtonColor,
                                           TextColor,
                                           Animation,
                                           FontSize.AsPixels,
                                           Location,
                                           Size,
                                           IsShared,
                                           ConfirmationMessage);
        }
    }
}
