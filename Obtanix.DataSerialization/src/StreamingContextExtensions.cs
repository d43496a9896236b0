/*
 * Reads the Context object carried by a StreamingContext. UsingJsonSerialization is true only when
 * Context implements ISerializationEngineTypeProvider and reports Json. GetAdditionalContext
 * returns Context as T, or default(T) (null for references, zero for values) when it is null or of
 * another type.
 */
using System.Runtime.Serialization;

namespace Obtanix.DataSerialization
{
    public static class StreamingContextExtensions
    {
        public static bool UsingJsonSerialization(this StreamingContext streamingContext)
        {
            var engineTypeContext = streamingContext.Context as ISerializationEngineTypeProvider;

            if (engineTypeContext != null)
                if (engineTypeContext.EngineType == SerializationEngineType.Json)
                    return true;
                else
                    return false;
            else
                return false;
        }

        public static T GetAdditionalContext<T>(this StreamingContext streamingContext)
        {
            if (streamingContext.Context != null)
                if (streamingContext.Context is T)
                    return (T)streamingContext.Context;
                else
                    return default(T);
            else
                return default(T);
        }
    }
}
