/*
 * Describes a picture element on a tool page and hands its animation, bounds, stretch, rotation
 * and flip settings to a graph renderer in Specify. Values load by one of two routes: the
 * SerializationInfo constructor for binary streams, or the opted-in JsonProperty fields for JSON.
 * Each route then attaches the help-information child. After loading, DeserializationFinished
 * replaces the animation with whatever the tool's animation repository returns from Add. Every
 * setter builds an undo/redo operation from the old and new values, assigns the field, and passes
 * the operation to SignalPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataSerialization;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A picture (an animation of the tool's repository) placed on a page, stretched to its
    /// bounds or shown at its own size, turned by an angle and flipped; bound to no parameter.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class StaticImageDescriptor : Node, IRotatableControlDescriptor, IVisualAttributesProvider
    {
        /// <summary>
        /// A freshly created image starts at the origin with a 100 by 100 size.
        /// </summary>
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 100, 100);

        [JsonProperty("Animation")]
        private Animation _animation;

        [JsonProperty("StretchToFit")]
        private bool _stretchToFit = true;

        [JsonProperty("RotationAngle")]
        private double _rotationAngle;

        [JsonProperty("Flip")]
        [JsonConverter(typeof(StringEnumConverter))]
        private FlipOrientation _flip = FlipOrientation.None;

        public StaticImageDescriptor()
        {
            // The help child added here is the only kind of child CanParent accepts for this node.
            AddHelpInformationDescriptor();
        }

        protected StaticImageDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This is null when the streaming context carries some other kind of object.
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            _animation = info.Get<Animation>("_animation");
            _stretchToFit = info.GetBoolean("_stretchToFit");
            // Rotation and flip are read only when present, so a stream without them leaves the
            // defaults of angle 0 and FlipOrientation.None.
            if (info.Exists("_rotationAngle"))
            {
                _rotationAngle = info.GetDouble("_rotationAngle");
            }
            if (info.Exists("_flip"))
            {
                _flip = info.Get<FlipOrientation>("_flip");
            }
            // A null context or a document version of 68 or more reads Bounds directly. A version
            // of 67, for example, goes through the legacy Windows-bounds deserializer instead.
            _bounds = documentContext == null || documentContext.Version >= 68
                ? info.Get<SerializableBounds>("Bounds")
                : documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            AddHelpInformationDescriptor();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key names written here must match those read by the deserialization constructor,
            // including "Bounds", which has no leading underscore.
            base.GetObjectData(info, context);
            info.AddValue("_animation", _animation);
            info.AddValue("_stretchToFit", _stretchToFit);
            info.AddValue("_rotationAngle", _rotationAngle);
            info.AddValue("_flip", _flip);
            info.AddValue("Bounds", _bounds);
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // JSON loading skips the SerializationInfo constructor, so the help child is added
            // here. The check keeps binary loads, which already added it, from running this step
            // again.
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
            // An image with no animation stays null and is not added to the repository.
            if (_animation != null)
            {
                _animation = ToolDocument.AnimationRepository.Add(_animation);
            }
        }

        public string DefaultPropertyName => nameof(Animation);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation is built from the current bounds before the field changes. Its
                // target pairs the new location with the unchanged Size.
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
                // The target bounds keep the current Location and take the new size.
                var operation = new EditRotatableControlDescriptorBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Undo and redo of a move or resize set both together.
        /// </summary>
        public void UndoRedoBoundsChange(SerializableBounds bounds)
        {
            // Both Location and Size are notified by name, and no new undo operation is built
            // here.
            _bounds = bounds;
            SignalPropertyChanged(nameof(Location));
            SignalPropertyChanged(nameof(Size));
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
        /// Returns the first help child, or null if none has been attached.
        /// </summary>
        public HelpInformationDescriptor HelpInformation => Children.OfType<HelpInformationDescriptor>().FirstOrDefault();

        /// <summary>
        /// Falls back to "Static Image" when there is no animation or its name is null.
        /// </summary>
        public string DisplayName => _animation?.Name ?? "Static Image";

        public string ImageResourceKey => "ImageTreeXAML";

        public override bool CanParent(IToolGraphNode child)
        {
            return child is HelpInformationDescriptor && base.CanParent(child);
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            var properties = new List<SearchableProperty>();
            // Without a help child the list comes back empty; otherwise it holds the help text and
            // the help link.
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
            // IsShared comes from the base Node and is passed along with the image settings.
            formatter.RenderStaticImage(Animation, Location, Size, IsShared, StretchToFit, RotationAngle, Flip);
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // The operation is recorded and signalled even when the new value equals the old one.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }
    }
}
