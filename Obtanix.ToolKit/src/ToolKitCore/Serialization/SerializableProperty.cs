namespace Obtanix.ToolKitCore.Serialization
{
	using Newtonsoft.Json;

	/// <summary>
	/// One entry of a properties file. The value is declared as object, so the serializer writes
	/// its type name for anything but a JSON primitive and reads the same type back.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	internal class SerializableProperty
	{
		[JsonConstructor]
		internal SerializableProperty(string name, object value)
		{
			Name = name;
			Value = value;
		}

		[JsonProperty]
		public string Name { get; private set; }

		[JsonProperty]
		public object Value { get; private set; }
	}
}
