namespace Obtanix.ObjectFile
{
    /// <summary>
    /// The basic type of a data item or of the elements of an array, as found in the debug
    /// information of an object file.
    /// </summary>
    public interface IDataType
    {
        DataTypeEncodings DataTypeEncoding { get; }

        /// <summary>
        /// The number of significant bits (for example 32 for an int, 40 for a C6000 long).
        /// </summary>
        int BitCount { get; }

        /// <summary>
        /// The address of one element of an array of this type that starts at
        /// <paramref name="address"/>. Indices and sizes are given in declaration order, so
        /// indices {1, 2} of sizes {2, 3} is element [1][2] of "int a[2][3]"; the elements are laid
        /// out as the C language lays them out (the last index varies fastest).
        /// </summary>
        uint CalculateArrayAddress(uint address, int[] indices, int[] dimensionSizes);
    }
}
