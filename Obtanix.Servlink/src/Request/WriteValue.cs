using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>Writes the value of one parameter with its data type's type id.</summary>
    public class WriteValue : Request
    {
        private readonly byte[] _encodedValue;

        /// <exception cref="System.FormatException">The value is not valid for the data type.</exception>
        public WriteValue(uint handle, IDataTypeDescriptor dataType, TextValue value, FinishedDelegate finished)
            : base(Directives.WriteValue, finished)
        {
            Handle = handle;
            Value = value;
            // Encoded here, so an invalid value fails the caller's write at once.
            var stream = new MemoryDataStream(false, true);
            dataType.WriteServlinkTypeIdToStream(stream);
            dataType.WriteValueToStream(value, stream);
            _encodedValue = stream.EncodedData;
        }

        public uint Handle { get; }

        public TextValue Value { get; }

        protected override void WriteArguments(DataStream dataStream)
        {
            dataStream.WriteUInt32(Handle);
            dataStream.Write(_encodedValue);
        }
    }
}
