/*
 * Sends the array's Handle, BeginIndex and Count, then decodes the reply's element count and that
 * many values into Values with the element type. ValueCountLimit lets callers size Count so that
 * one reply fits.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>Reads Count elements of an array from BeginIndex on, decoded with the element type.</summary>
    public class ReadArray : Request
    {
        /// <summary>
        /// The 16-bit element count at the start of the reply's arguments.
        /// </summary>
        private const int ReplyArgumentsHeaderByteCount = 2;

        private readonly IDataTypeDescriptor _elementType;

        public ReadArray(uint handle, IDataTypeDescriptor elementType, uint beginIndex, ushort count, FinishedDelegate finished)
            : base(Directives.ReadArray, finished)
        {
            Handle = handle;
            _elementType = elementType;
            BeginIndex = beginIndex;
            Count = count;
            // Values is empty, not null, until a reply is read.
            Values = new TextValue[0];
        }

        public uint Handle { get; }

        public uint BeginIndex { get; }

        public ushort Count { get; }

        public TextValue[] Values { get; private set; }

        /// <summary>The most elements of this size that one reply within the limit holds.</summary>
        public static int ValueCountLimit(int replyByteCountLimit, int elementByteCount)
        {
            // Integer division drops a partial element; with 96 bytes left after both headers and
            // 4-byte elements, the result is 24.
            return (replyByteCountLimit - ReplyHeaderByteCount - ReplyArgumentsHeaderByteCount) / elementByteCount;
        }

        protected override void WriteArguments(DataStream dataStream)
        {
            dataStream.WriteUInt32(Handle);
            dataStream.WriteUInt32(BeginIndex);
            dataStream.WriteUInt16(Count);
        }

        protected override void ReadReplyArguments(DataStream dataStream)
        {
            // The count comes from the reply, so it may differ from the Count that was asked for.
            var values = new TextValue[dataStream.ReadUInt16()];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = _elementType.ReadValueFromStream(dataStream);
            }
            Values = values;
        }
    }
}
