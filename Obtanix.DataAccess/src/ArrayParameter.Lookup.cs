/*
 * Searches and compares the elements of an array parameter, reading each one from the value cache
 * and comparing it with the element type taken from the array descriptor.
 */
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public partial class ArrayParameter
    {
        /// <summary>
        /// Scans from index 0 for the first element greater than the value, or also equal to it
        /// when inclusive, and returns Size when none is found; e.g. elements 1,3,5 and value 3
        /// give 2, or 1 when inclusive.
        /// </summary>
        public int AscendingLookup(TextValue value, bool inclusive)
        {
            var elementType = ((IArrayDescriptor)_descriptor.DataTypeDescriptor).DataTypeDescriptor;
            for (uint i = 0; i < Size; i++)
            {
                int comparison = elementType.Compare(_cache.GetElementValue(i), value);
                if (comparison > 0 || (inclusive && comparison == 0))
                {
                    return (int)i;
                }
            }
            return (int)Size;
        }

        public int[] GetDifferenceIndexes(IArrayParameter other)
        {
            var elementType = ((IArrayDescriptor)_descriptor.DataTypeDescriptor).DataTypeDescriptor;
            var indexes = new List<int>();
            // Only indexes present in both arrays are compared, so extra elements of the longer
            // array are never reported.
            for (uint i = 0; i < Size && i < other.Size; i++)
            {
                if (!BasicParameter.SameValue(elementType, _cache.GetElementValue(i), other.GetElementValue(i)))
                {
                    indexes.Add((int)i);
                }
            }
            return indexes.ToArray();
        }
    }
}
