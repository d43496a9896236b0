/*
 * Reads and writes tool documents as JSON, using one serializer setup shared by all three
 * operations: the tool document types binder, no indentation, the tool document contract resolver,
 * the DeviceNamesList converter and, when supplied, the serialization context. Writing sends
 * uncompressed JSON text to the caller's stream. Reading the full document expects a stream that
 * FormattedStream unwraps and GZip decompresses, while the properties alone are read as plain JSON
 * by scanning to the Properties object. Both readers wrap any failure in an Exception that keeps
 * the cause.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obtanix.DataSerialization;
using Obtanix.Utility;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Serialization;

namespace Obtanix.ToolKitCore.Tool.Serialization
{
	public class ToolDocumentJsonSerializer : JsonSerializationService
	{
		public void Serialize(ToolDocument toolDocument, ToolProperties toolProperties, Stream outStream)
		{
			JsonSerializer jsonSerializer = GetJsonSerializer(null);
			// leaveOpen is true, so disposing the writers flushes to outStream but leaves it open
			// for the caller; 1024 is the writer's buffer size.
			using (StreamWriter streamWriter = new StreamWriter(outStream, Encoding.UTF8, 1024, true))
			{
				using (JsonTextWriter jsonTextWriter = new JsonTextWriter(streamWriter))
				{
					jsonSerializer.Serialize(jsonTextWriter, new SerializableToolDocument(toolDocument, toolProperties));
					jsonTextWriter.Flush();
				}
			}
		}

		public ToolProperties DeserializeToolProperties(Stream inStream, ToolKitDocumentSerializationContext streamingContext)
		{
			try
			{
				// This StreamReader is created without leaveOpen, so inStream is closed once
				// reading ends.
				using (StreamReader streamReader = new StreamReader(inStream))
				{
					using (ToolKitJsonTextReader toolKitJsonTextReader = new ToolKitJsonTextReader(streamReader))
					{
						while (toolKitJsonTextReader.Read())
						{
							// Only an object at the exact path Properties, a top-level property of
							// that name, is loaded, and reading stops there without consuming the
							// rest.
							if (toolKitJsonTextReader.Path == "Properties" && toolKitJsonTextReader.TokenType == JsonToken.StartObject)
							{
								JsonSerializer jsonSerializer = GetJsonSerializer(streamingContext);
								return JObject.Load(toolKitJsonTextReader).ToObject<ToolProperties>(jsonSerializer);
							}
						}
					}
				}
				// Reached when the stream ends without such an object; the catch below wraps it
				// like any other failure.
				throw new InvalidDataException("Unable to deserialize tool properties.");
			}
			catch (Exception ex)
			{
				throw new Exception("Unable to deserialize tool properties : " + ex.Message, ex);
			}
		}

		public SerializableToolDocument DeserializeToolDocument(ToolKitDocumentSerializationContext streamingContext, Stream stream)
		{
			try
			{
				JsonSerializer jsonSerializer = GetJsonSerializer(streamingContext);
				using (FormattedStream formattedStream = new FormattedStream(stream))
				{
					using (GZipStream gZipStream = new GZipStream(formattedStream, CompressionMode.Decompress))
					{
						using (StreamReader streamReader = new StreamReader(gZipStream))
						{
							using (ToolKitJsonTextReader toolKitJsonTextReader = new ToolKitJsonTextReader(streamReader))
							{
								// The whole document is loaded into a JObject first, and the
								// reader built from it has MaxDepth cleared so no depth limit
								// applies to deeply nested graphs.
								using (JsonReader reader = JObject.Load(toolKitJsonTextReader).CreateReader())
								{
									reader.MaxDepth = null;
									return jsonSerializer.Deserialize<SerializableToolDocument>(reader);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Unable to deserialize tool document : " + ex.Message, ex);
			}
		}

		private JsonSerializer GetJsonSerializer(ToolKitDocumentSerializationContext serializationContext = null)
		{
			JsonSerializer jsonSerializer = base.GetJsonSerializer(new ToolDocumentTypesBinder());
			jsonSerializer.Formatting = Formatting.None;
			jsonSerializer.ContractResolver = new ToolDocumentContractResolver();
			// A new converter per serializer means the DeviceNamesList hash-code cache is shared
			// only within a single read.
			jsonSerializer.Converters.Add(new DeviceNamesListJsonConverter());
			if (serializationContext != null)
			{
				// The context travels in StreamingContext.Context, marked with the File state, for
				// converters and callbacks to read.
				jsonSerializer.Context = new StreamingContext(StreamingContextStates.File, serializationContext);
			}
			return jsonSerializer;
		}
	}
}
