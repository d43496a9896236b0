using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// The options kept with a data log (<see cref="Services.JsonFileService.DataLogOptionsFileExtension"/>).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class DataLogOptions : IOptions
    {
        /// <summary>
        /// Files of versions 1 to 3 are read through <see cref="Converters.DataLogOptionsJsonConverter"/>.
        /// </summary>
        public const int LatestVersion = 4;

        public DataLogOptions()
        {
            Version = LatestVersion;
        }

        /// <summary>
        /// Reads the options of a file of an older version: the values that kept their names are
        /// taken over, and the options are saved in the latest layout.
        /// </summary>
        public DataLogOptions(JObject options, JsonSerializer serializer, int version)
        {
            using (var reader = options.CreateReader())
            {
                serializer.Populate(reader, this);
            }
        }

        [JsonProperty]
        public int Version { get; private set; }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            Version = LatestVersion;
        }
    }
}
