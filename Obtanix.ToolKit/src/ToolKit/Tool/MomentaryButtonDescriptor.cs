/*
 * Describes a button control bound to a device function: its text, colors, bounds, font size,
 * animation and the tool parameter name it invokes. Each setting is an editable property that
 * records an undo operation and signals a change. The descriptor is persisted two ways: Json.NET
 * uses the opted-in fields, and ISerializable uses GetObjectData plus a constructor that reads
 * older document versions through version checks. On both load paths a help-information child node
 * is attached. DeserializationFinished then swaps the animation for the repository's instance, and
 * Specify hands every setting to a renderer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
   [Serializable]
   [JsonObject(MemberSerialization.OptIn)]
   public class MomentaryButtonDescriptor : Node,
      IControlDescriptor,
      ICompatibleTypesFilterProvider,
      ILocalizable,
      IImageResourceKeyProvider,
      IVisualAttributesProvider
   {
      /// <summary>
      /// The JSON keys here differ from the ISerializable keys written by GetObjectData
      /// ("_buttonText", "_functionName" and so on), so the two formats never read each other's
      /// names.
      /// </summary>
      [JsonProperty(PropertyName = "ButtonText")]
      private LocalizedString _buttonText;

      [JsonProperty(PropertyName = "ToolFunctionName")]
      private ToolParameterName _toolFunctionName;

      [JsonProperty(PropertyName = "ButtonColor")]
      private SerializableColor _buttonColor;

      [JsonProperty(PropertyName = "TextColor")]
      private SerializableColor _textColor;

      /// <summary>
      /// Initializers run before every constructor body, so a descriptor built from arguments or
      /// from JSON without "Bounds" starts at the origin with a size of 113 by 23.
      /// </summary>
      [JsonProperty(PropertyName = "Bounds")]
      private SerializableBounds _bounds = new SerializableBounds(0, 0, 113, 23);

      /// <summary>
      /// Pre-58 documents keep this default when their stored font size cannot be read.
      /// </summary>
      [JsonProperty(PropertyName = "FontSize")]
      private SerializableFontSize _fontSize = RunButtonDescriptor.DefaultFontSize;

      [JsonProperty(PropertyName = "Animation")]
      private Animation _animation;

      /// <summary>
      /// Transient search highlight: it has no JsonProperty and GetObjectData never writes it, so
      /// it is not saved.
      /// </summary>
      private SearchableProperty _highlightedProperty;

      #region Descriptor editing features

      /// <summary>
      /// Name and text get fresh instances because the ParameterName and DeviceName setters mutate
      /// _toolFunctionName in place. Sharing the source's instance would let edits on the copy
      /// change the original. The help child is built from the source's help information but tied
      /// to the new name.
      /// </summary>
      private MomentaryButtonDescriptor(
         MomentaryButtonDescriptor descriptor)
      {
         _bounds = descriptor._bounds;
         _buttonText = new LocalizedString(descriptor._buttonText);
         _textColor = descriptor._textColor;
         _buttonColor = descriptor._buttonColor;
         _fontSize = descriptor._fontSize;
         _toolFunctionName = new ToolParameterName(descriptor._toolFunctionName);
         _animation = descriptor._animation;
         AddChild(new SidHelpInformationDescriptor(descriptor.HelpInformation, _toolFunctionName));
      }

      /// <summary>
      /// Keeps the passed ToolParameterName instance itself, so later ParameterName or DeviceName
      /// edits change that object. SetFunctionDescriptor supplies the help child, because none
      /// exists yet.
      /// </summary>
      public MomentaryButtonDescriptor(
         LocalizedString buttonText,
         ToolParameterName toolFunctionName,
         IFunctionDescriptor functionDescriptor,
         SerializableColor textColor,
         SerializableColor buttonColor)
      {
         _textColor = textColor;
         _buttonColor = buttonColor;
         _toolFunctionName = toolFunctionName;
         _buttonText = buttonText;
         SetFunctionDescriptor(functionDescriptor);
      }

      #endregion

      #region Constructors/Destructors

      /// <summary>
      /// Fields stay at their initializers until Json.NET fills the opted-in fields; Deserialized
      /// then adds the help child.
      /// </summary>
      [JsonConstructor]
      public MomentaryButtonDescriptor() { }

      /// <summary>
      /// context.Context may carry a ToolKitDocumentSerializationContext with the document version.
      /// A null context is treated as the newest format in every block below. Each setting picks
      /// its reader by version threshold, so the thresholds must stay in step with the format
      /// GetObjectData writes.
      /// </summary>
      protected MomentaryButtonDescriptor(SerializationInfo info, StreamingContext context):
         base(info, context)
      {
         ToolKitDocumentSerializationContext tkDocSerializationContext = context.Context as ToolKitDocumentSerializationContext;

         // Get the Tool parameter name.
         if(info.CanGetValue("_functionName", typeof(ToolParameterName)))
         {
            _toolFunctionName = info.Get<ToolParameterName>("_functionName");
         }
         else
         {
            // Older data stored a bare ParameterName under the same key; it is wrapped with a null
            // device name.
            _toolFunctionName = new ToolParameterName((DeviceName)null, info.Get<ParameterName>("_functionName"));
         }

         // Get the bounds.
         if((tkDocSerializationContext == null) || (tkDocSerializationContext.Version >= 68))
         {
            _bounds = info.Get<SerializableBounds>("Bounds");
         }
         else
         {
            // Documents older than version 68 hold bounds in a legacy form that only
            // LegacyUIDeserializer can convert.
            _bounds = tkDocSerializationContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
         }

         // Get the font.
         if((tkDocSerializationContext != null) && (tkDocSerializationContext.Version < 58))
         {
            try
            {
               // This can fail. That is fine - just leave the font at the default.
               float fontSize = info.GetSingle("FontSize");
               // The raw float is tagged as a GDI font size so Specify's AsPixels call works from
               // its units.
               _fontSize = new SerializableFontSize(fontSize, SerializableFontSize.Units.GdiFontSize);
            }
            catch
            {
            }
         }
         else
         {
            _fontSize = info.Get<SerializableFontSize>("FontSize");
         }

         // Get the display name.
         if((tkDocSerializationContext == null) || (tkDocSerializationContext.Version > 30))
         {
            _buttonText = info.Get<LocalizedString>("_buttonText");
         }
         else
         {
            // Versions 30 and below stored plain text; wrapping it without an index matches what
            // ClearLocalizationIndices produces.
            _buttonText = new LocalizedString(info.GetString("_buttonText"));
         }

         // Get the colors.
         if((tkDocSerializationContext == null) || (tkDocSerializationContext.Version >= 43))
         {
            _textColor = info.Get<SerializableColor>("_textColor");
            _buttonColor = info.Get<SerializableColor>("_buttonColor");
         }
         else
         {
            _textColor = tkDocSerializationContext.LegacyUIDeserializer.DeserializeWindowsColor(info, "_textColor");
            // Before version 43 the two colors need different legacy readers; the button color has
            // its own pre-43 conversion.
            _buttonColor = tkDocSerializationContext.LegacyUIDeserializer.DeserializePre43ButtonColor(info, "_buttonColor");
         }

         // Get the Animation
         // Need to use Get<SerializableImage>("Image") for older Apps
         if((tkDocSerializationContext == null) || (tkDocSerializationContext.Version >= 67))
         {
            // Three tiers: version 67 and up stores an Animation. Versions 61 to 66 store a
            // SerializableImage under "Image"; for example, version 64 takes the middle branch.
            // Anything older goes through the legacy animated-image reader.
            _animation = info.Get<Animation>("_animation");
         }
         else if(tkDocSerializationContext.Version >= 61)
         {
            SerializableImage serializableImage = info.Get<SerializableImage>("Image");
            // A missing image leaves _animation null, and DeserializationFinished then skips the
            // repository.
            if(serializableImage != null)
            {
               _animation = new Animation(serializableImage, serializableImage.Name);
            }
         }
         else
         {
            _animation = tkDocSerializationContext.LegacyUIDeserializer.DeserializeAnimatedImage("Image", info, tkDocSerializationContext);
         }

         // Runs after all fields are read so the help child is tied to the final function name.
         AddSidHelpInformationDescriptor(_toolFunctionName);
      }

      [OnDeserialized]
      public void Deserialized(StreamingContext context)
      {
         // OnDeserialized fires for both formatters. The ISerializable constructor already adds
         // the help child, so only the JSON path adds it here.
         if(context.UsingJsonSerialization())
         {
            AddSidHelpInformationDescriptor(_toolFunctionName);
         }
      }

      /// <summary>
      /// Must follow the base call. The descriptor then keeps whatever instance the repository's
      /// Add returns, not the one just deserialized.
      /// </summary>
      public override void DeserializationFinished()
      {
         base.DeserializationFinished();
         if(_animation != null)
         {
            _animation = ToolDocument.AnimationRepository.Add(_animation);
         }
      }

      /// <summary>
      /// Writes only the newest form of every value, which is what the constructor's newest
      /// branches read. The old "Image" key is never written back.
      /// </summary>
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         base.GetObjectData(info, context);
         info.AddValue("_functionName", _toolFunctionName);
         info.AddValue("_buttonText", _buttonText);
         info.AddValue("_textColor", _textColor);
         info.AddValue("_buttonColor", _buttonColor);
         info.AddValue("Bounds", _bounds);
         info.AddValue("FontSize", _fontSize);
         info.AddValue("_animation", _animation);
      }

      #endregion

      #region IControlDescriptor Members

      public string DefaultPropertyName
      {
         // Matches the ButtonText property that editors open by default.
         get { return "ButtonText"; }
      }

      public ParameterName ParameterName
      {
         get { return _toolFunctionName.ParameterName; }
         set
         {
            // Assigning the current name is a no-op: no undo entry and no change notification.
            if(_toolFunctionName.ParameterName.Equals(value))
            {
               return;
            }

            // The candidate keeps the current device. It is checked against the specification maps
            // before anything changes, so an unknown function throws and leaves the descriptor
            // untouched.
            ToolParameterName newToolParameterName = new ToolParameterName(_toolFunctionName.DeviceName, value);
            var toolDeviceToSidSpecificationsMaps = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
            if(toolDeviceToSidSpecificationsMaps.FunctionDescriptor(newToolParameterName) == null)
            {
               throw new ArgumentException("Invalid ParameterName");
            }

            // The operation captures the old name before the in-place mutation overwrites it.
            var operation = new UndoRedo.EditOperation<ParameterName>(this, "ParameterName", _toolFunctionName.ParameterName, value);
            _toolFunctionName.ParameterName = value;
            SignalPropertyChanged(operation);
         }
      }

      public DeviceName DeviceName
      {
         get { return _toolFunctionName.DeviceName; }
         set
         {
            // Unlike ParameterName, there is no equality check or validation, so every assignment
            // records an undo operation.
            var operation = new UndoRedo.EditOperation<DeviceName>(this, "DeviceName", _toolFunctionName.DeviceName, value);
            _toolFunctionName.DeviceName = value;
            SignalPropertyChanged(operation);
         }
      }

      public LocalizedString ButtonText
      {
         get { return _buttonText; }
         set
         {
            // Pattern shared by the property setters: capture old and new values in an edit
            // operation, assign, then pass the operation to SignalPropertyChanged.
            var operation = new UndoRedo.EditOperation<LocalizedString>(this, "ButtonText", _buttonText, value);
            _buttonText = value;
            SignalPropertyChanged(operation);
         }
      }

      public SerializableColor TextColor
      {
         get { return _textColor; }
         set
         {
            var operation = new UndoRedo.EditOperation<SerializableColor>(this, "TextColor", _textColor, value);
            _textColor = value;
            SignalPropertyChanged(operation);
         }
      }

      public SerializableColor ButtonColor
      {
         get { return _buttonColor; }
         set
         {
            var operation = new UndoRedo.EditOperation<SerializableColor>(this, "ButtonColor", _buttonColor, value);
            _buttonColor = value;
            SignalPropertyChanged(operation);
         }
      }

      public SerializableFontSize FontSize
      {
         get { return _fontSize; }
         set
         {
            var operation = new UndoRedo.EditOperation<SerializableFontSize>(this, "FontSize", _fontSize, value);
            _fontSize = value;
            SignalPropertyChanged(operation);
         }
      }

      public Animation Animation
      {
         get
         {
            return _animation;
         }
         set
         {
            var operation = new UndoRedo.EditAnimationOperation(this, "Animation", _animation, value);
            _animation = value;
            SignalPropertyChanged(operation);
         }
      }

      public SerializablePoint Location
      {
         get { return _bounds.Location; }
         set
         {
            // The undo operation records whole bounds: the new location combined with the current
            // size.
            var newValue = new SerializableBounds(value, Size);

            var operation = new UndoRedo.EditBoundsOperation(this, "Location", _bounds, newValue);
            _bounds.Location = value;
            SignalPropertyChanged(operation);
         }
      }

      public SerializableSize Size
      {
         get { return _bounds.Size; }
         set
         {
            // Same as Location: the recorded new bounds pair the current location with the new
            // size.
            var newValue = new SerializableBounds(Location, value);

            var operation = new UndoRedo.EditBoundsOperation(this, "Size", _bounds, newValue);
            _bounds.Size = value;
            SignalPropertyChanged(operation);
         }
      }

      public SidHelpInformationDescriptor HelpInformation
      {
         // First help child, or null when none is attached; SetFunctionDescriptor depends on that
         // null.
         get { return Children.FirstOrDefault(child => child is SidHelpInformationDescriptor) as SidHelpInformationDescriptor; }
      }

      #endregion

      #region ICompatibleTypesFilterProvider Members

      public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
      {
         // Restricts bindable parameters to those whose data type is MomentaryFunctionDescriptor.
         get { return CompatibleParameterDescriptorsProvider.FilterOnDataType(typeof(MomentaryFunctionDescriptor)); }
      }

      #endregion

      #region ISpecificationChangeListener Members

      public void SpecificationChanged(
         ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps,
         IUserMessages specificationChangedReport)
      {
         // Re-resolves the function for the current name. If it is missing or is not a
         // FunctionDescriptor, nothing changes.
         FunctionDescriptor newFunctionDescriptor = toolDeviceToSidSpecificationsMaps.FunctionDescriptor(_toolFunctionName) as FunctionDescriptor;
         if(newFunctionDescriptor != null)
         {
            SetFunctionDescriptor(newFunctionDescriptor);
         }
      }

      #endregion

      /// <summary>
      /// Adds a help child only when none exists, so repeated specification changes never stack
      /// several.
      /// </summary>
      private void SetFunctionDescriptor(IFunctionDescriptor functionDescriptor)
      {
         if (HelpInformation == null)
         {
            AddChild(new SidHelpInformationDescriptor(_toolFunctionName));
         }
      }

      #region ILocalizable Members

      public void AddLocalizationIndicesTo(ICollection<string> indices)
      {
         indices.Add(ButtonText.LocalizationIndex);
      }

      /// <summary>
      /// Derives an index from the parameter name's path and the default text. Going through the
      /// ButtonText setter makes the change undoable.
      /// </summary>
      public void AssignLocalizationIndices()
      {
         ButtonText = new LocalizedString(
            ButtonText.DefaultText,
            LocalizationProvider.GetLocalizationIndex(_toolFunctionName.ParameterName.AsArray, ButtonText.DefaultText));
      }

      public void ClearLocalizationIndices()
      {
         // Drops the index and keeps only the default text.
         ButtonText = new LocalizedString(ButtonText.DefaultText);
      }

      #endregion
      
      #region IImageResourceKeyProvider Members

      public string ImageResourceKey
      {
         get
         {
            // One icon key for the node, reused by every search entry below.
            return "GearWheelsTreeXAML";
         }
      }

      #endregion

      public string DisplayName
      {
         get { return GetDisplayName(ButtonText.ToString(), ParameterName.DisplayName); }
      }

      /// <summary>
      /// Four entries. ButtonText and ParameterName write through their setters, so
      /// search-and-replace edits are undoable, and an invalid parameter name throws. The help
      /// entries dereference HelpInformation whenever their getter or setter is invoked, and write
      /// straight onto the child.
      /// </summary>
      public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
      {
         return new List<SearchableProperty>
         {
            new LocaliazedStringSearchableProperty(
               this,
               "ButtonText",
               () => ButtonText,
               value => ButtonText = value,
               ImageResourceKey,
               new ToolGraphNodeSearchInfo(this, parents),
               SearchableProperty.PropertyCategory.Identifier),
            new ParameterNameSearchableProperty(
               this,
               "ParameterName",
               () => ParameterName,
               value => ParameterName = value,
               ImageResourceKey,
               new ToolGraphNodeSearchInfo(this, parents),
               SearchableProperty.PropertyCategory.ParameterName),
            new LocaliazedStringSearchableProperty(
               this,
               "Help Text",
               () => this.HelpInformation.Description,
               value => this.HelpInformation.Description = value,
               ImageResourceKey,
               new ToolGraphNodeSearchInfo(this, parents),
               SearchableProperty.PropertyCategory.Help),
            new StringSearchableProperty(
               this,
               "Help Link",
               () => this.HelpInformation.HelpLink,
               value => this.HelpInformation.HelpLink = value,
               ImageResourceKey,
               new ToolGraphNodeSearchInfo(this, parents),
               SearchableProperty.PropertyCategory.Help)
         };
      }

      public override SearchableProperty HighlightedProperty
      {
         get
         {
            return _highlightedProperty;
         }
         set
         {
            _highlightedProperty = value;
            // The view model listens for this name to refresh its highlighted button text.
            this.SignalPropertyChanged("HighlightedProperty");
         }
      }

      #region Formatting

      /// <summary>
      /// Hands every setting to the renderer, with the font size converted to pixels and the shared
      /// flag from the base node.
      /// </summary>
      public override void Specify(IGraphRenderer formatter)
      {
         formatter.RenderMomentaryButton(
            _toolFunctionName,
            ButtonText,
            ButtonColor,
            TextColor,
            Animation,
            FontSize.AsPixels,
            Location,
            Size,
            IsShared);
      }

      #endregion
   }
}
