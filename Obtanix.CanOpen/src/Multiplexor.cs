/*
 * Holds a CANopen object address as a 16-bit index and an 8-bit subindex. It is built from a
 * packed 24-bit value or read from a stream, and it is written back as the index followed by the
 * subindex.
 */
using System;
using Obtanix.Utility;

namespace Obtanix.CanOpen
{
    internal class Multiplexor
    {
        public Multiplexor(uint value)
        {
            if (value > 0xFFFFFF)
            {
                throw new ArgumentOutOfRangeException("Invalid multiplexor value");
            }

            // Example: 0x123456 gives index 0x1234 and subindex 0x56. Values above 0xFFFFFF are
            // rejected before this point.
            _index = (ushort)(value>>8);
            _subIndex = (byte)value;
        }

        public Multiplexor(DataStream dataStream)
        {
            _index = dataStream.ReadUInt16();
            _subIndex = dataStream.ReadUInt8();
        }

        public void WriteTo(DataStream dataStream)
        {
            dataStream.WriteUInt16(_index);
            dataStream.WriteUInt8(_subIndex);
        }

        public override string ToString()
        {
            return string.Format("Index: {0:X4}h; SubIndex: {1:X2}h", _index, _subIndex);
        }

        public override bool Equals(object obj)
        {
            Multiplexor other = obj as Multiplexor;
            return (other != null) && (_index == other._index) && (_subIndex == other._subIndex);
        }

        public override int GetHashCode()
        {
            // Repacks the 24-bit value, so equal multiplexors hash alike and different ones hash
            // differently.
            return (_index << 8) | _subIndex;
        }

        private ushort _index;
        private byte _subIndex;
    }
}
