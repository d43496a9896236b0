using System;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>
    /// Writes consecutive array elements from BeginIndex on. The device answers with the count it
    /// wrote; Values then holds those elements.
    /// </summary>
    public class WriteArray : Request
    {
        /// <summary>Directive, handle, begin index, type id and count.</summary>
        private const int RequestHeaderByteCount = 1 + 4 + 4 + 1 + 2;

        private readonly IDataTypeDescriptor _elementType;
        private readonly TextValue[] _values;

        public WriteArray(uint handle, IDataTypeDescriptor elementType, uint beginIndex, TextValue[] values, FinishedDelegate finished)
            : base(Directives.WriteArray, finished)
        {
            Handle = handle;
            _elementType = elementType;
            BeginIndex = beginIndex;
            _values = values;
            Values = new TextValue[0];
        }

        public uint Handle { get; }

        public uint BeginIndex { get; }

        /// <summary>The elements the device wrote (empty until it answers).</summary>
        public TextValue[] Values { get; private set; }

        /// <summary>The bytes left for element values in a request within the limit.</summary>
        public static int ValuesByteCountLimit(int requestByteCountLimit)
        {
            return Math.Max(0, requestByteCountLimit - RequestHeaderByteCount);
        }

        protected override void WriteArguments(DataStream dataStream)
        {
            dataStream.WriteUInt32(Handle);
            dataStream.WriteUInt32(BeginIndex);
            _elementType.WriteServlinkTypeIdToStream(dataStream);
            dataStream.WriteUInt16((ushort)_values.Length);
            foreach (var value in _values)
            {
                _elementType.WriteValueToStream(value, dataStream);
            }
        }

        protected override void ReadReplyArguments(DataStream dataStream)
        {
            Values = _values.Take(Math.Min(dataStream.ReadUInt16(), _values.Length)).ToArray();
        }
    }
}
