/*
 * Holds a vector (SVG) image as the base class's data and name. ImageType always reports Vector,
 * and Clone keeps the data under a new name.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.ImageRepresentations
{
    /// <summary>
    /// A vector drawing (SVG) read from a file or stream.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SerializableVectorImage : SerializableImageBase
    {
        /// <summary>
        /// Json.NET uses this constructor when it reads a saved image.
        /// </summary>
        [JsonConstructor]
        private SerializableVectorImage()
        {
        }

        /// <summary>
        /// ReadAll turns the stream into bytes before the base receives them.
        /// </summary>
        public SerializableVectorImage(Stream stream, string name, ImageType imageType)
            : this(ReadAll(stream), name)
        {
        }

        private SerializableVectorImage(byte[] data, string name)
            : base(data, name)
        {
        }

        public override ImageType ImageType => ImageType.Vector;

        public override ISerializableImage Clone(string name)
        {
            return new SerializableVectorImage(Data, name);
        }
    }
}
