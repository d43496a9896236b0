using System;
using System.Runtime.Serialization;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A bit field setting as binary settings files (format versions 15 to 24) hold it (an
    /// Obtanix.DataAccess.BitParameter): its descriptor and the setting whose bits it is, which
    /// holds its value.
    /// </summary>
    [Serializable]
    public partial class BitFieldParameter : ISerializable
    {
        protected BitFieldParameter(SerializationInfo info, StreamingContext context)
            : this((ParameterDescriptor)info.GetValue("Descriptor", typeof(ParameterDescriptor)),
                (INumericParameter)info.GetValue("BaseParameter", typeof(INumericParameter)))
        {
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Descriptor", Descriptor);
            info.AddValue("BaseParameter", BaseParameter);
        }
    }
}
