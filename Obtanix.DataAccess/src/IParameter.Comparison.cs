using System.Linq;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Whether the values of two parameters (of two settings files) can be compared element by
    /// element: parameters of the same kind and shape.
    /// </summary>
    public static class ParameterComparison
    {
        /// <summary>
        /// True for two arrays of the same size, two lookup tables whose index and output arrays
        /// have the same sizes, two structures with as many members, and two other parameters of
        /// the same kind.
        /// </summary>
        public static bool IsComparableTo(this IParameter parameter, IParameter other)
        {
            if (parameter == null || other == null)
            {
                return false;
            }

            switch (parameter)
            {
                case LookupTableParameter lookupTable:
                    return other is LookupTableParameter otherLookupTable
                        && lookupTable.IndexArrays.Length == otherLookupTable.IndexArrays.Length
                        && lookupTable.IndexArrays.Zip(otherLookupTable.IndexArrays, (a, b) => a.Size == b.Size).All(same => same)
                        && lookupTable.OutputArray.Size == otherLookupTable.OutputArray.Size;
                case IArrayParameter array:
                    return other is IArrayParameter otherArray && array.Size == otherArray.Size;
                case StructureParameter structure:
                    return other is StructureParameter otherStructure
                        && structure.Descriptor.FieldParameterDescriptors.Length == otherStructure.Descriptor.FieldParameterDescriptors.Length;
                case ILogicManagerParameter _:
                    return other is ILogicManagerParameter;
                default:
                    return parameter.GetType() == other.GetType();
            }
        }
    }
}
