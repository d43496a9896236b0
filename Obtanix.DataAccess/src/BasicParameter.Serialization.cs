using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A basic setting as binary settings files (format versions 15 to 24) hold it: its value
    /// cache and its descriptor. Read back, it belongs to the document stored in the context
    /// under "IParameterDocument".
    /// </summary>
    [Serializable]
    public partial class BasicParameter : ISerializable
    {
        protected BasicParameter(SerializationInfo info, StreamingContext context)
            : this((IBasicParameterValueCache)info.GetValue("ValueCache", typeof(IBasicParameterValueCache)),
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
