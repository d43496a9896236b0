/*
 * Writes a SortedNodeCollection leaving out every node that implements IConditionalSerializable
 * with IncludeInSerialization false; reading hands straight back to the serializer's own
 * deserialization.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.Tool.Serialization
{
	public class SortedNodesConditionalJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(SortedNodeCollection);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return serializer.Deserialize<SortedNodeCollection>(reader);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			SortedNodeCollection sortedNodeCollection = value as SortedNodeCollection;
			// Filtered nodes go into a new collection, so writing never changes the collection
			// being serialized.
			SortedNodeCollection filteredNodeCollection = new SortedNodeCollection();
			// The loop walks an array snapshot of the nodes, and nodes that do not implement
			// IConditionalSerializable are always kept.
			foreach (IToolGraphNode toolGraphNode in sortedNodeCollection.ToArray())
			{
				IConditionalSerializable conditionalSerializable = toolGraphNode as IConditionalSerializable;
				if (conditionalSerializable == null || conditionalSerializable.IncludeInSerialization)
				{
					filteredNodeCollection.Add(toolGraphNode);
				}
			}
			serializer.Serialize(writer, filteredNodeCollection);
		}
	}
}
