/*
 * Drops a Node's Children property from the JSON when no child would be written; a child counts
 * unless it implements IConditionalSerializable with IncludeInSerialization false.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Serialization;
using Obtanix.DataSerialization;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.Tool.Serialization
{
	internal class NodeContractResolver : IJsonContractResolver
	{
		public void ResolveProperty(JsonProperty property)
		{
			if (property.PropertyName.Equals("Children"))
			{
				property.ShouldSerialize = new Predicate<object>(ShouldSerializeChildren);
			}
		}

		private bool ShouldSerializeChildren(object objectInstance)
		{
			Node node = (Node)objectInstance;
			// An empty Children collection also gives false, so the property is omitted.
			return node.Children.Where(delegate(IToolGraphNode c)
			{
				IConditionalSerializable conditionalSerializable = c as IConditionalSerializable;
				return conditionalSerializable == null || conditionalSerializable.IncludeInSerialization;
			}).Count() > 0;
		}
	}
}
