using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    internal static class DataTypeExtensions
    {
        /// <summary>The bits a value of the type takes: the integer size where known, else its bytes times eight.</summary>
        public static int BitCount(this IDataTypeDescriptor dataType)
        {
            var integer = dataType as IntegerDescriptor;
            if (integer != null)
            {
                return integer.Size;
            }
            return dataType.ByteCount * 8;
        }
    }
}
