/*
 * Reads one parameter's value: the request sends the handle after the directive, and the reply's
 * value is decoded with the data type given at construction.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>Reads the value of one parameter, decoded with its data type.</summary>
    public class ReadValue : Request
    {
        private readonly IDataTypeDescriptor _dataType;

        public ReadValue(uint handle, IDataTypeDescriptor dataType, FinishedDelegate finished)
            : base(Directives.ReadValue, finished)
        {
            Handle = handle;
            _dataType = dataType;
        }

        public uint Handle { get; }

        public TextValue Value { get; private set; }

        protected override void WriteArguments(DataStream dataStream)
        {
            dataStream.WriteUInt32(Handle);
        }

        protected override void ReadReplyArguments(DataStream dataStream)
        {
            // Called only for a Success reply to this directive, so Value stays null after any
            // other result.
            Value = _dataType.ReadValueFromStream(dataStream);
        }
    }
}
