/*
 * Writes a string-to-string binding cache to a stream as JSON and reads it back, both through one
 * serializer built once per instance by the base class's CreateJsonSerializer. Serialize leaves
 * the caller's stream open. Deserialize disposes the stream through its StreamReader and wraps any
 * failure.
 */
namespace Obtanix.ToolKitCore.Serialization
{
	using Newtonsoft.Json;
	using Obtanix.DataSerialization;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;

	internal class BindingCacheJsonSerializer : JsonSerializationService
	{
		private readonly JsonSerializer _serializer = CreateJsonSerializer(null);

		internal void Serialize(IDictionary<string, string> bindingCache, Stream outStream)
		{
			// The final true keeps outStream open after this writer is disposed, so the caller
			// still owns it.
			using (var writer = new StreamWriter(outStream, Encoding.UTF8, 1024, true))
			using (var jsonWriter = new JsonTextWriter(writer))
			{
				_serializer.Serialize(jsonWriter, bindingCache);
				jsonWriter.Flush();
			}
		}

		public IDictionary<string, string> Deserialize(Stream inStream)
		{
			try
			{
				using (var reader = new StreamReader(inStream))
				using (var jsonReader = new ToolKitJsonTextReader(reader))
				{
					// Input that is invalid or of the wrong shape surfaces as the
					// InvalidOperationException below, with the cause as its inner exception.
					return _serializer.Deserialize<Dictionary<string, string>>(jsonReader);
				}
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("Unable to deserialize binding cache file.", e);
			}
		}
	}
}
