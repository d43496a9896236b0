using System;
using System.Linq;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>The arrays of a lookup table: its index arrays in order, then its output array.</summary>
    [Serializable]
    public partial class LookupTableValue
    {
        public LookupTableValue(IArrayParameter[] arrays)
        {
            if (arrays == null || arrays.Length < 2)
            {
                throw new ArgumentException("A lookup table needs at least one index array and an output array.");
            }
            Arrays = arrays;
        }

        public LookupTableValue(IArrayParameter[] indexArrays, IArrayParameter outputArray)
            : this(indexArrays.Concat(new[] { outputArray }).ToArray())
        {
        }

        public IArrayParameter[] Arrays { get; }

        public IArrayParameter[] IndexArrays => Arrays.Take(Arrays.Length - 1).ToArray();

        public IArrayParameter OutputArray => Arrays[Arrays.Length - 1];

        /// <summary>The array with the name, or null.</summary>
        public IArrayParameter GetArray(ParameterName arrayName)
        {
            return Arrays.FirstOrDefault(array => array.Name.Equals(arrayName));
        }
    }
}
