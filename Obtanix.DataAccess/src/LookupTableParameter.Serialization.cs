using System;
using System.Runtime.Serialization;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A lookup table as binary settings files (before format version 25) hold it: its descriptor
    /// and its arrays. The arrays are taken up once the whole file is read, when each of them is.
    /// </summary>
    [Serializable]
    public partial class LookupTableParameter : ISerializable, IDeserializationCallback
    {
        private IArrayParameter[] _deserializedArrays;

        protected LookupTableParameter(SerializationInfo info, StreamingContext context)
            : base(null, null)
        {
            Descriptor = (LookupTableDescriptor)info.GetValue("Descriptor", typeof(LookupTableDescriptor));
            _deserializedArrays = (IArrayParameter[])info.GetValue("Arrays", typeof(IArrayParameter[]));
        }

        void IDeserializationCallback.OnDeserialization(object sender)
        {
            Value = new LookupTableValue(_deserializedArrays);
            _deserializedArrays = null;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Descriptor", Descriptor);
            info.AddValue("Arrays", _value.Arrays);
        }
    }
}
