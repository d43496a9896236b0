/*
 * Top-level JSON object pairing a tool document with its tool properties; its Properties member is
 * what ToolDocumentJsonSerializer finds by path when reading only the properties.
 */
using Newtonsoft.Json;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitCore.Tool.Serialization
{
	[JsonObject]
	public class SerializableToolDocument
	{
		public ToolProperties Properties
		{
			get;
			set;
		}

		public ToolDocument Document
		{
			get;
			set;
		}

		[JsonConstructor]
		public SerializableToolDocument()
		{
		}

		public SerializableToolDocument(ToolDocument toolDocument, ToolProperties toolProperties)
		{
			Properties = toolProperties;
			Document = toolDocument;
		}
	}
}
