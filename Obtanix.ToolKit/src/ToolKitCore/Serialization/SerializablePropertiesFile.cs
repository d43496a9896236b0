namespace Obtanix.ToolKitCore.Serialization
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Newtonsoft.Json;

	/// <summary>
	/// The JSON form of a properties file: its format version and its name/value pairs, sorted by
	/// name so that a saved file does not change with the hashtable's order.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	internal class SerializablePropertiesFile
	{
		[JsonConstructor]
		private SerializablePropertiesFile()
		{
			Properties = new List<SerializableProperty>();
		}

		internal SerializablePropertiesFile(Hashtable properties, int version)
		{
			Version = version;
			Properties = properties.Cast<DictionaryEntry>()
				.Select(entry => new SerializableProperty(entry.Key.ToString(), entry.Value))
				.OrderBy(property => property.Name, System.StringComparer.Ordinal)
				.ToList();
		}

		[JsonProperty]
		public int Version { get; private set; }

		[JsonProperty]
		public List<SerializableProperty> Properties { get; private set; }
	}
}
