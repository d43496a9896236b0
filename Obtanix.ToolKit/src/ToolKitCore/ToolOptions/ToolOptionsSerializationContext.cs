/*
 * Serialization context for tool options that passes the format version to
 * DocumentSerializationContext and reports Json as its engine type.
 */
namespace Obtanix.ToolKitCore.ToolOptions
{
	using Obtanix.DataAccess.Serialization;
	using Obtanix.DataSerialization;

	internal class ToolOptionsSerializationContext : DocumentSerializationContext, ISerializationEngineTypeProvider
	{
		public ToolOptionsSerializationContext(int version) : base(version)
		{
		}

		public SerializationEngineType EngineType => SerializationEngineType.Json;
	}
}
