/*
 * Reports which serialization engine, Binary or Json, the implementer uses.
 */
namespace Obtanix.DataSerialization
{
    public interface ISerializationEngineTypeProvider
    {
        SerializationEngineType EngineType { get;}
    }
}
