namespace Obtanix.ToolKit.ImageRepresentations
{
    /// <summary>
    /// An image kept in a tool's image repository, known there by its unique name.
    /// </summary>
    public interface ISerializableImage
    {
        string Name { get; set; }

        ImageType ImageType { get; }

        /// <summary>
        /// The encoded picture (PNG for a raster image, SVG text for a vector image).
        /// </summary>
        byte[] Data { get; }

        /// <summary>
        /// True when both hold the same picture, whatever their names.
        /// </summary>
        bool ImageEquals(ISerializableImage other);

        /// <summary>
        /// A copy of the picture under another name.
        /// </summary>
        ISerializableImage Clone(string name);
    }
}
