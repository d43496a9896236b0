/*
 * Tells whether the parameter may be written, going by the descriptor's read-only flag, and
 * describes its write constraint as text.
 */
using System;

namespace Obtanix.DataAccess
{
    public partial class BasicParameter
    {
        public bool IsWriteable => !_descriptor.IsReadOnly;

        public string GetWriteConstraintString(string numberFormat, IFormatProvider formatProvider)
        {
            return WriteConstraintText.Format(WriteConstraint, _descriptor.DataTypeDescriptor, numberFormat, formatProvider);
        }
    }
}
