namespace Obtanix.ToolKitCore.Serialization
{
	using System;
	using Newtonsoft.Json.Serialization;
	using Obtanix.DataAccess.Serialization;

	/// <summary>
	/// Names the types of the stored property values by full name and assembly, and finds them
	/// again by full name among the loaded assemblies, so a value still reads after its assembly's
	/// version has changed.
	/// </summary>
	internal class PropertiesFileTypesBinder : ISerializationBinder
	{
		private readonly LegacySerializationBinderBase _typeFinder = new LegacySerializationBinderBase();

		public Type BindToType(string assemblyName, string typeName)
		{
			var type = _typeFinder.BindToType(assemblyName ?? string.Empty, typeName);
			if (type == null)
			{
				throw new Newtonsoft.Json.JsonSerializationException($"Could not find type '{typeName}' of assembly '{assemblyName}'.");
			}
			return type;
		}

		public void BindToName(Type serializedType, out string assemblyName, out string typeName)
		{
			assemblyName = serializedType.Assembly.GetName().Name;
			typeName = serializedType.FullName;
		}
	}
}
