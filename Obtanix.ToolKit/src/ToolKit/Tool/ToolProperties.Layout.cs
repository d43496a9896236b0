using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKit.Tool
{
    public partial class ToolProperties
    {
        /// <summary>
        /// The layout of tools made from here on. A tool read from an older binary file holds no
        /// layout version and keeps the legacy layout (0).
        /// </summary>
        public const int CurrentLayoutVersion = 1;

        [JsonProperty("ToolImage")]
        [OptionalField]
        private ISerializableImage _toolImage;

        [JsonProperty("LayoutVersion")]
        [OptionalField]
        private int _layoutVersion = CurrentLayoutVersion;

        /// <summary>
        /// The picture the tool is known by; null for none.
        /// </summary>
        public ISerializableImage ToolImage
        {
            get { return _toolImage; }
            set { _toolImage = value; Signal(nameof(ToolImage)); }
        }

        /// <summary>
        /// 0 for the legacy layout, 1 for the current one (default sizes and fonts of text).
        /// </summary>
        public int LayoutVersion
        {
            get { return _layoutVersion; }
            set { _layoutVersion = value; Signal(nameof(LayoutVersion)); }
        }
    }
}
