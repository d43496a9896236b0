/*
 * Declares a hook that receives a Json.NET JsonProperty to adjust.
 */
using Newtonsoft.Json.Serialization;

namespace Obtanix.DataSerialization
{
    public interface IJsonContractResolver
    {
        void ResolveProperty(JsonProperty property);
    }
}
