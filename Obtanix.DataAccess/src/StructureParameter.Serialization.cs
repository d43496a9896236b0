using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A structure setting as binary settings files (format versions 15 to 24) hold it: its value
    /// cache and its descriptor. Read back, it writes through the write scheduler of the document
    /// stored in the context under "IParameterDocument".
    /// </summary>
    [Serializable]
    public partial class StructureParameter : ISerializable
    {
        protected StructureParameter(SerializationInfo info, StreamingContext context)
            : this((IStructureParameterValueCache)info.GetValue("ValueCache", typeof(IStructureParameterValueCache)),
                (StructureParameterDescriptor)info.GetValue("Descriptor", typeof(StructureParameterDescriptor)),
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
