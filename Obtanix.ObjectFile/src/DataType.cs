namespace Obtanix.ObjectFile
{
    /// <summary>
    /// A basic (integer or floating point) type. <see cref="Size"/> is the storage in address
    /// units (bytes, or 16-bit words on TI C2000/C5000), which may hold more than
    /// <see cref="BitCount"/> bits.
    /// </summary>
    internal sealed class DataType : VariableType, IDataType
    {
        public DataType(DataTypeEncodings encoding, int bitCount, int size)
        {
            DataTypeEncoding = encoding;
            BitCount = bitCount;
            Size = size;
        }

        public DataTypeEncodings DataTypeEncoding { get; }

        public int BitCount { get; }

        public override int Size { get; }

        public uint CalculateArrayAddress(uint address, int[] indices, int[] dimensionSizes)
        {
            long offset = 0;
            for (int i = 0; i < dimensionSizes.Length; i++)
            {
                offset = offset * dimensionSizes[i] + indices[i];
            }
            return (uint)(address + offset * Size);
        }
    }
}
