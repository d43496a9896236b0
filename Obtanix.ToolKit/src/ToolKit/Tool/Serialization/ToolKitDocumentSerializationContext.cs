using Obtanix.DataAccess.Serialization;
using Obtanix.DataSerialization;

namespace Obtanix.ToolKit.Tool.Serialization
{
    /// <summary>
    /// The streaming context of a tool being read: the file's format version, which engine reads
    /// it, and the reader of legacy UI values.
    /// </summary>
    public class ToolKitDocumentSerializationContext : DocumentSerializationContext, ISerializationEngineTypeProvider
    {
        public ToolKitDocumentSerializationContext(int version, ILegacyUIDeserializer legacyUIDeserializer, SerializationEngineType engineType)
            : base(version)
        {
            LegacyUIDeserializer = legacyUIDeserializer;
            EngineType = engineType;
        }

        public ILegacyUIDeserializer LegacyUIDeserializer { get; }

        public SerializationEngineType EngineType { get; }
    }
}
