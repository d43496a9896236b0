/*
 * JSON-serializable settings entry: a parameter name paired with an untyped value.
 */
using Newtonsoft.Json;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.Serialization
{

    [JsonObject]
    internal class SerializableSettingsEntry
    {
        public ParameterName ParameterName { get; set; }

        public object Value { get; set; }
    }

}
