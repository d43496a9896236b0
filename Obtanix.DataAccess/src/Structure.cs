/*
 * Wraps an array of field values as one structure value and prints them joined with a comma and a
 * space.
 */
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public partial class Structure : IStructure
    {
        public Structure(TextValue[] value)
        {
            Value = value;
        }

        public TextValue[] Value { get; }

        public override string ToString()
        {
            return string.Join(", ", (object[])Value);
        }
    }
}
