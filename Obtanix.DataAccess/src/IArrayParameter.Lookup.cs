using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public partial interface IArrayParameter
    {
        /// <summary>
        /// Where a value falls in an ascending array: the index of the first element at or above
        /// it (inclusive), or above it (not inclusive); Size when no element is. The elements at
        /// the result - 1 and the result bracket the value.
        /// </summary>
        int AscendingLookup(TextValue value, bool inclusive);

        /// <summary>The indexes of the elements that differ from those of an array of the same size.</summary>
        int[] GetDifferenceIndexes(IArrayParameter other);
    }
}
