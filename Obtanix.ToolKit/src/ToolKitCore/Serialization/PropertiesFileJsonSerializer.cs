/*
 * Converts a Hashtable of properties plus a format version to indented JSON through a
 * SerializablePropertiesFile wrapper, and reads that wrapper back into a Hashtable.
 * GetFormatVersion scans a stream for the version alone. It leaves the stream open but advanced
 * past what its reader buffered, whereas Deserialize disposes the stream. Each call builds a fresh
 * serializer with a PropertiesFileTypesBinder that writes enums as names.
 */
namespace Obtanix.ToolKitCore.Serialization
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using Obtanix.DataSerialization;
	using System.Collections;
	using System.IO;
	using System.Text;

	internal class PropertiesFileJsonSerializer : JsonSerializationService
	{
		internal void Serialize(Hashtable properties, int version, Stream outStream)
		{
			var serializer = this.GetJsonSerializer();
			using (var writer = new StreamWriter(outStream, Encoding.UTF8, 1024, true))
			using (var jsonWriter = new JsonTextWriter(writer))
			{
				var PropertiesFile = new SerializablePropertiesFile(properties, version);

				serializer.Serialize(jsonWriter, PropertiesFile);
				jsonWriter.Flush();
			}
		}

		internal int GetFormatVersion(Stream stream)
		{
			//Find and read the version
			using (var jreader = new ToolKitJsonTextReader(new StreamReader(stream)))
			{
				// Prevents disposing the JSON reader from closing the StreamReader and, through
				// it, the caller's stream.
				jreader.CloseInput = false;
				while (jreader.Read())
				{
					if (jreader.TokenType == JsonToken.PropertyName)
					{
						// Takes the first property named Version at any depth whose next token is
						// an integer. A Version with a string or other value is passed over and
						// the scan continues.
						if ((jreader.Value?.ToString() == nameof(SerializablePropertiesFile.Version)) && jreader.Read() && jreader.TokenType == JsonToken.Integer)
						{
							return System.Convert.ToInt32(jreader.Value);
						}
					}
				}
			}

			//Version not found
			throw new System.Exception($"Property '{nameof(SerializablePropertiesFile.Version)}' not found in the input stream.");
		}

		internal Hashtable Deserialize(Stream stream)
		{
			try
			{
				var serializer = this.GetJsonSerializer();
				using (var reader = new StreamReader(stream))
				using (var jsonReader = new ToolKitJsonTextReader(reader))
				{
					//Deserialize and convert our HastTable
					var deserializedPropertiesFile = serializer.Deserialize<SerializablePropertiesFile>(jsonReader);
					var propertiesFile = new Hashtable();
					foreach (var property in deserializedPropertiesFile.Properties)
					{
						// Hashtable.Add throws on a repeated name, and a missing Properties list
						// throws on enumeration. The catch below rewraps both.
						propertiesFile.Add(property.Name, property.Value);
					}

					return propertiesFile;
				}
			}
			catch (System.Exception e)
			{
				// Every failure becomes one Exception whose message embeds the inner message, e.g.
				// "Unable to deserialize properties file : <cause>".
				throw new System.Exception($"Unable to deserialize properties file : {e.Message}", e);
			}
		}

		private JsonSerializer GetJsonSerializer()
		{
			// The binder is handed to the base overload; indentation and the enum-name converter
			// are then layered on top of what it returns.
			var serializer = this.GetJsonSerializer(new PropertiesFileTypesBinder());

            serializer.Formatting = Formatting.Indented;
			serializer.Converters.Add(new StringEnumConverter());

			return serializer;
		}
	}
}
