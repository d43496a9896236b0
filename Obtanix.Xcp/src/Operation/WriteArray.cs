/*
 * Writes a sequence of text values as one contiguous block. It reuses the WriteValue download
 * sequence and replaces only how the value bytes are produced: each element is encoded in order by
 * the data type descriptor into a single stream. The base class receives a combined TextValue
 * built from the same values.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// Writes an array value to a single address on the device.
    /// Use this operation anytime the value being written will
    /// not fit in applicationProtocol.MaximumCommandTransferObjectSize.
    /// </summary>
    internal class WriteArray : WriteValue
    {
        private readonly IDataTypeDescriptor _dataTypeDescriptor;
        private int _valueStreamLength;

        public WriteArray(uint address, bool isLittleEndian, int maximumBlockSize, TimeSpan minimumBlockSeperationTime,
                           uint beginIndex, TextValue[] values, IDataTypeDescriptor dataTypeDescriptor,
                            Action<XcpOperation> finished)
            : base(address, isLittleEndian, maximumBlockSize, minimumBlockSeperationTime, new TextValue(values),
                dataTypeDescriptor, finished)
        {
            Values = values;
            BeginIndex = beginIndex;
            _dataTypeDescriptor = dataTypeDescriptor;
        }

        /// <summary>
        /// Called from the base's BeginExecute, after this constructor has set Values and the
        /// descriptor, so both are available here.
        /// </summary>
        protected override MemoryDataStream GetValueStream(bool isLittleEndian)
        {
            var stream = new MemoryDataStream(isLittleEndian, true);
            foreach (TextValue value in Values)
            {
                _dataTypeDescriptor.WriteValueToStream(value, stream);
            }
            stream.Position = 0;

            _valueStreamLength = stream.EncodedData.Length;
            return stream;
        }

        public uint BeginIndex { get; private set; }
        public TextValue[] Values { get; private set; }
    }
}
