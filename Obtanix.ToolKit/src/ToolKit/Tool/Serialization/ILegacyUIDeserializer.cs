using System.Runtime.Serialization;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool.Serialization
{
    /// <summary>
    /// Reads the UI values that binary tool files before version 68 stored as WinForms types
    /// (rectangles, sizes, colours). The application hands in the implementation when it opens a
    /// tool.
    /// </summary>
    public interface ILegacyUIDeserializer
    {
        SerializableBounds DeserializeWindowsBounds(SerializationInfo info, string name);

        SerializableSize DeserializeWindowsSize(SerializationInfo info, string name);

        SerializableColor DeserializeWindowsColor(SerializationInfo info, string name);

        SerializableColor DeserializePre43ButtonColor(SerializationInfo info, string name);

        SerializableColor GetDefaultButtonColor();

        SerializableColor GetDefaultButtonTextColor();

        /// <summary>
        /// The picture that files before version 61 stored under name as a WinForms image, as an
        /// animation of one frame; null when there was none.
        /// </summary>
        ImageRepresentations.Animation DeserializeAnimatedImage(string name, SerializationInfo info, ToolKitDocumentSerializationContext context);
    }
}
