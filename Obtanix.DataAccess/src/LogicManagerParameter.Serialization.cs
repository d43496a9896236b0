using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A logic manager setting as binary settings files (format versions 15 to 24) hold it: its
    /// value cache and its descriptor. Read back, it writes through the write scheduler of the
    /// document stored in the context under "IParameterDocument".
    /// </summary>
    [Serializable]
    public partial class LogicManagerParameter : ISerializable
    {
        protected LogicManagerParameter(SerializationInfo info, StreamingContext context)
            : this((ILogicManagerParameterValueCache)info.GetValue("ValueCache", typeof(ILogicManagerParameterValueCache)),
                (LogicManagerDescriptor)info.GetValue("Descriptor", typeof(LogicManagerDescriptor)),
                (context.Context as DocumentSerializationContext)?.GetTemporary<IParameterDocument>(null, "IParameterDocument")?.ParameterWriteScheduler)
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ValueCache", _cache);
            info.AddValue("Descriptor", Descriptor);
        }
    }
}
