/*
 * Carries copied tool graph nodes plus a multiple-descriptor flag. With opt-in serialization,
 * Json.NET writes only the two marked properties.
 */
using System;
using Obtanix.ToolKit.ToolGraph;
using Newtonsoft.Json;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ClipboardData
    {
        public ClipboardData(IToolGraphNode[] toolGraphNode, bool containsMultipleControlDescriptors)
        {
            ToolGraphNodes = toolGraphNode;
            ContainsMultipleControlDescriptors = containsMultipleControlDescriptors;
        }

        /// <summary>
        /// Json.NET uses this constructor when reading, then fills the private setters from the
        /// marked JSON properties.
        /// </summary>
        [JsonConstructor]
        public ClipboardData()
        {
        }

        [JsonProperty("ToolGraphNodes")]
        public IToolGraphNode[] ToolGraphNodes { get; private set; }

        [JsonProperty("ContainsMultipleControlDescriptors")]
        public bool ContainsMultipleControlDescriptors { get; private set; }
    }
}
