using System.Drawing;
using System.Runtime.Serialization;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Serialization;

namespace Obtanix.ToolKit.LegacyUISerialization
{
    /// <summary>
    /// Reads the WinForms values (rectangles, sizes, colours and images) that binary tool files
    /// older than version 68 stored, as the tool document opens them.
    /// </summary>
    public class LegacyUIDeserializer : ILegacyUIDeserializer
    {
        public SerializableBounds DeserializeWindowsBounds(SerializationInfo info, string name)
        {
            var bounds = (Rectangle)info.GetValue(name, typeof(Rectangle));
            return new SerializableBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

        public SerializableSize DeserializeWindowsSize(SerializationInfo info, string name)
        {
            var size = (Size)info.GetValue(name, typeof(Size));
            return new SerializableSize(size.Width, size.Height);
        }

        public SerializableColor DeserializeWindowsColor(SerializationInfo info, string name)
        {
            return new SerializableColor((Color)info.GetValue(name, typeof(Color)));
        }

        /// <summary>
        /// Before version 43 a button without a colour of its own stored an empty colour; it gets
        /// the default button colour.
        /// </summary>
        public SerializableColor DeserializePre43ButtonColor(SerializationInfo info, string name)
        {
            var color = (Color)info.GetValue(name, typeof(Color));
            return color.IsEmpty ? GetDefaultButtonColor() : new SerializableColor(color);
        }

        public SerializableColor GetDefaultButtonColor()
        {
            return new SerializableColor(SystemColors.Control);
        }

        public SerializableColor GetDefaultButtonTextColor()
        {
            return new SerializableColor(SystemColors.ControlText);
        }

        public Animation DeserializeAnimatedImage(string name, SerializationInfo info, ToolKitDocumentSerializationContext context)
        {
            var image = (Image)info.GetValue(name, typeof(Image));
            if (image == null)
            {
                return null;
            }

            var serializableImage = new SerializableImage(image);
            return new Animation(serializableImage, serializableImage.Name);
        }
    }
}
