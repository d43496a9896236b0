using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// The options a tool developer keeps with a tool, stored in its developer options file
    /// (<see cref="Services.JsonFileService.DeveloperOptionsFileExtension"/>).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class ToolDeveloperOptions : IToolOptions
    {
        public const int LatestVersion = 1;

        public ToolDeveloperOptions()
        {
            Version = LatestVersion;
        }

        [JsonProperty]
        public int Version { get; private set; }

        public bool HasChanges { get; private set; }

        public void NotifyChanges()
        {
            HasChanges = true;
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            Version = LatestVersion;
        }
    }
}
