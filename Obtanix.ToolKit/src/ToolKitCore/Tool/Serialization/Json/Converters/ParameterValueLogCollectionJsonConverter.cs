/*
 * Serializes a ParameterValueLogCollection as a JSON object that holds its container node and an
 * array of its logs, and rebuilds the collection from that same shape. WriteJson copies the
 * collection into an array and wraps it, together with the container node, in the nested entry
 * class. ReadJson deserializes that entry class, constructs a new collection from the node, and
 * adds each log back in array order. The node and the individual logs are passed to the serializer
 * in both directions, so their own converters and settings apply.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.Tool.Serialization.Json.Converters
{
    internal class ParameterValueLogCollectionJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ParameterValueLogCollection);
        }

        /// <summary>
        /// A new collection is always built and returned, and existingValue is ignored.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            ParameterValueLogCollectionSerializableEntry serializableCollection = serializer.Deserialize<ParameterValueLogCollectionSerializableEntry>(reader);

            // The node goes to the constructor. The logs are added afterwards one at a time
            // through Add, in the order they appear in the JSON array.
            ParameterValueLogCollection pvlCollection = new ParameterValueLogCollection(serializableCollection.ContainerNode);

            foreach (ParameterValueLog parameterValueLog in serializableCollection.ParameterValueLogs)
            {
                pvlCollection.Add(parameterValueLog);
            }

            return pvlCollection;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            ParameterValueLogCollection pvlCollection = value as ParameterValueLogCollection;
            // The array is sized from Count so that CopyTo at index 0 fills it exactly; for
            // example, a collection of 3 logs yields a 3-element array.
            ParameterValueLog[] parameterValueLogs = new ParameterValueLog[pvlCollection.Count];

            pvlCollection.CopyTo(parameterValueLogs, 0);

            ParameterValueLogCollectionSerializableEntry serializableCollection = new ParameterValueLogCollectionSerializableEntry(pvlCollection.ContainerNode, parameterValueLogs);

            serializer.Serialize(writer, serializableCollection);
        }

        /// <summary>
        /// OptIn writes only members marked with JsonProperty, so the JSON object holds exactly the
        /// two keys ContainerNode and ParameterValueLogs.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        internal class ParameterValueLogCollectionSerializableEntry
        {
            /// <summary>
            /// The serializer uses this parameterless constructor when reading, then fills the two
            /// properties through their setters.
            /// </summary>
            [JsonConstructor]
            public ParameterValueLogCollectionSerializableEntry()
            {
            }

            public ParameterValueLogCollectionSerializableEntry(ToolKit.ToolGraph.Node containerNode, ParameterValueLog[] parameterValueLogs)
            {
                ContainerNode = containerNode;
                ParameterValueLogs = parameterValueLogs;
            }
            
            [JsonProperty(PropertyName = "ContainerNode")]
            public Node ContainerNode { get; set; }

            [JsonProperty(PropertyName = "ParameterValueLogs")]
            public ParameterValueLog[] ParameterValueLogs { get; set; }
        }
    }
}
