using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// An array setting as binary settings files (format versions 15 to 24) hold it: its value
    /// cache and its descriptor. Read back, it belongs to the document stored in the context
    /// under "IParameterDocument".
    /// </summary>
    [Serializable]
    public partial class ArrayParameter : ISerializable
    {
        protected ArrayParameter(SerializationInfo info, StreamingContext context)
            : this((IArrayParameterValueCache)info.GetValue("ValueCache", typeof(IArrayParameterValueCache)),
                (ParameterDescriptor)info.GetValue("Descriptor", typeof(ParameterDescriptor)),
                (context.Context as DocumentSerializationContext)?.GetTemporary<IParameterDocument>(null, "IParameterDocument"))
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ValueCache", _cache);
            info.AddValue("Descriptor", _descriptor);
        }
    }
}
