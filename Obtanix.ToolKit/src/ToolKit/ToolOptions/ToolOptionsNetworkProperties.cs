using Newtonsoft.Json;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// The properties a user chose for one network, kept under the network's name in the user
    /// options.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToolOptionsNetworkProperties
    {
        [JsonConstructor]
        public ToolOptionsNetworkProperties(string networkName, INetworkProperties properties)
        {
            NetworkName = networkName;
            Properties = properties;
        }

        [JsonProperty]
        public string NetworkName { get; private set; }

        [JsonProperty]
        public INetworkProperties Properties { get; set; }
    }
}
