/*
 * Describes a grid splitter as a tool graph node with a Size and opaque layout properties.
 * GridLayoutDescriptor.AddChild can set those properties to GridLayoutProperties naming the
 * splitter's cell. Size and layout properties are saved in both JSON and binary form.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class GridSplitterDescriptor : Node, ISerializable, IControlDescriptor, ILayoutPropertyProvider
    {
        public const double DefaultSplitterThickness = 3.0;

        [JsonProperty(PropertyName = "LayoutProperties")]
        private object _layoutProperties;


        public GridSplitterDescriptor(SerializableSize size)
        {
            Size = size;
        }

        /// <inheritdoc />
        [JsonConstructor]
        public GridSplitterDescriptor() { }

        /// <inheritdoc />
        public GridSplitterDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Size = info.Get<SerializableSize>(nameof(Size));
            // Layout properties are typed as object, so the binary form keeps whatever type was
            // assigned, such as GridLayoutProperties.
            _layoutProperties = info.Get<object>(nameof(_layoutProperties));
        }

        /// <inheritdoc />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue(nameof(Size), Size);
            info.AddValue(nameof(_layoutProperties), _layoutProperties);
        }

        /// <summary>
        /// GridLayoutDescriptor.GetLayoutProperties reads this value and yields null if it is not a
        /// GridLayoutProperties.
        /// </summary>
        public object LayoutProperties
        {
            get { return _layoutProperties; }
            set { _layoutProperties = value; }
        }

        /// <inheritdoc />
        public SerializablePoint Location { get; set; }

        [JsonProperty(PropertyName = "Size")]
        public SerializableSize Size { get; set; }

        /// <inheritdoc />
        public string DefaultPropertyName => string.Empty;
    }
}
