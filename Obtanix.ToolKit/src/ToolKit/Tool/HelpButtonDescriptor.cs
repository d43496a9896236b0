/*
 * Describes a page control whose own stored state is its bounds (24 by 24 at the origin by
 * default) and a border flag. Its help text and link live in a HelpInformationDescriptor child,
 * which every construction path adds. The state is saved either by binary serialization (the
 * serialization constructor and GetObjectData) or by JSON (the opt-in fields, finished in
 * Deserialized). Each setter builds an undo operation from the current and new values before
 * changing the field, then signals it. Search offers the child's text and link, and Specify hands
 * the state to a renderer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataSerialization;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A button on a page that opens its help text (and link) in a popup; it shows no device value.
    /// The help is the HelpInformationDescriptor child.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class HelpButtonDescriptor : Node, IControlDescriptor
    {
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 24, 24);

        [JsonProperty("ShowBorder")]
        private bool _showBorder = true;

        public HelpButtonDescriptor()
        {
            AddHelpInformationDescriptor();
        }

        protected HelpButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These keys must match those written in GetObjectData, "_showBorder" and "Bounds".
            _showBorder = info.GetBoolean("_showBorder");
            _bounds = info.Get<SerializableBounds>("Bounds");
            AddHelpInformationDescriptor();
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // JSON fills the fields without the serialization constructor, so the child is added
            // here. The context check keeps this from running on the binary path, where the
            // constructor has already added it.
            if (context.UsingJsonSerialization())
            {
                AddHelpInformationDescriptor();
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_showBorder", _showBorder);
            info.AddValue("Bounds", _bounds);
        }

        public string DefaultPropertyName => nameof(ShowBorder);

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation is built before the field changes, pairing the new location with
                // the current size.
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
                // The new bounds pair the current location with the new size.
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool ShowBorder
        {
            get { return _showBorder; }
            set
            {
                var operation = new EditOperation<bool>(this, nameof(ShowBorder), _showBorder, value);
                _showBorder = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Null when there is no such child.
        /// </summary>
        public HelpInformationDescriptor HelpInformation => Children.OfType<HelpInformationDescriptor>().FirstOrDefault();

        public string DisplayName => "Help Button";

        public string ImageResourceKey => "HelpButtonTreeXAML";

        public override bool CanParent(IToolGraphNode child)
        {
            // Only a HelpInformationDescriptor can be a child, and then only if the base also
            // accepts it.
            return child is HelpInformationDescriptor && base.CanParent(child);
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            var properties = new List<SearchableProperty>();
            // With no help child, search finds nothing on this button.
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
            // Whether the node is shared is passed along with the border and bounds.
            formatter.RenderHelpButton(ShowBorder, Location, Size, IsShared);
        }
    }
}
