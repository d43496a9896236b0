/*
 * Keeps the name and encoded bytes common to every image kind, and compares pictures by type and
 * content.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.ImageRepresentations
{
    /// <summary>
    /// Name and encoded data shared by the raster, vector and library images.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class SerializableImageBase : ISerializableImage
    {
        [JsonProperty("Name")]
        private string _name;

        [JsonProperty("Data")]
        private byte[] _data;

        /// <summary>
        /// Lets the subclasses' private JSON constructors build an empty image.
        /// </summary>
        protected SerializableImageBase()
        {
        }

        protected SerializableImageBase(byte[] data, string name)
        {
            _data = data;
            _name = name;
        }

        public string Name
        {
            get { return _name; }
            // Renaming raises no change notification.
            set { _name = value; }
        }

        public abstract ImageType ImageType { get; }

        public byte[] Data => _data;

        public bool ImageEquals(ISerializableImage other)
        {
            // Names are ignored. A raster and a vector image with equal bytes still differ, and
            // null data never matches, not even itself.
            return other != null && other.ImageType == ImageType && other.Data != null && _data != null
                   && other.Data.SequenceEqual(_data);
        }

        public abstract ISerializableImage Clone(string name);

        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Copies from the stream's current position to its end, and leaves the stream open for the
        /// caller to dispose.
        /// </summary>
        protected static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
