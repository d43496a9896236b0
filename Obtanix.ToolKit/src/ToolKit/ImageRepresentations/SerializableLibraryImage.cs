using System;
using System.IO;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.ImageRepresentations
{
    /// <summary>
    /// A vector image taken from an installed image library; it remembers the library file and
    /// the entry, so a tool can pick up the library's current drawing when it is opened.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SerializableLibraryImage : SerializableImageBase
    {
        [JsonProperty("LibraryName")]
        private string _libraryName;

        [JsonProperty("LibraryImageName")]
        private string _libraryImageName;

        [JsonConstructor]
        private SerializableLibraryImage()
        {
        }

        public SerializableLibraryImage(Stream svgStream, string libraryName, string libraryImageName)
            : this(ReadAll(svgStream), Path.GetFileNameWithoutExtension(libraryImageName), libraryName, libraryImageName)
        {
        }

        private SerializableLibraryImage(byte[] data, string name, string libraryName, string libraryImageName)
            : base(data, name)
        {
            _libraryName = libraryName;
            _libraryImageName = libraryImageName;
        }

        public override ImageType ImageType => ImageType.Vector;

        public string LibraryName => _libraryName;

        public string LibraryImageName => _libraryImageName;

        public override ISerializableImage Clone(string name)
        {
            return new SerializableLibraryImage(Data, name, _libraryName, _libraryImageName);
        }
    }
}
