/*
 * Describes the home page panel that shows the tool's properties, as a node with a location and a
 * size. Json.NET reads and writes them through the properties, and binary serialization stores
 * them under the keys "Location" and "Size". The designer edits only Height. The width stays as
 * stored, 0 by default, and Specify passes the whole size to the renderer.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The panel of the home page that shows the tool's properties (name, version, description).
    /// It spans the page's width, so only its height is set.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ToolPropertiesPanelDescriptor : Node, IControlDescriptor
    {
        public const double DefaultHeight = 200.0;

        [JsonConstructor]
        public ToolPropertiesPanelDescriptor()
        {
            Location = new SerializablePoint(0, 0);
            // A width of 0 with a height of 200.
            Size = new SerializableSize(0, DefaultHeight);
        }

        protected ToolPropertiesPanelDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The keys come from nameof, so renaming either property changes the key looked up
            // here and written by GetObjectData.
            Location = info.Get<SerializablePoint>(nameof(Location));
            Size = info.Get<SerializableSize>(nameof(Size));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Location), Location);
            info.AddValue(nameof(Size), Size);
        }

        [JsonProperty(PropertyName = "Location")]
        public SerializablePoint Location { get; set; }

        [JsonProperty(PropertyName = "Size")]
        public SerializableSize Size { get; set; }

        public double Height
        {
            get { return Size.Height; }
            set
            {
                // Keeps the current width and replaces only the height. The change is signalled by
                // name and recorded with no undo operation.
                Size = new SerializableSize(Size.Width, value);
                SignalPropertyChanged(nameof(Height));
            }
        }

        /// <summary>
        /// The designer's default property for this panel is its height.
        /// </summary>
        public string DefaultPropertyName => nameof(Height);

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderToolPropertiesPanel(Location, Size, IsShared);
        }
    }
}
