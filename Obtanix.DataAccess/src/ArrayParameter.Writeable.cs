/*
 * Tells whether, and within which limits, an array parameter may be written. Writeability comes
 * from the descriptor's read-only flag, and the constraint and its text are built from the
 * descriptor and its element type.
 */
using System;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public partial class ArrayParameter
    {
        public bool IsWriteable => !_descriptor.IsReadOnly;

        /// <summary>The elements share the array's limits and element type, so every index has the same constraint.</summary>
        public IWriteConstraint GetWriteConstraint(uint index)
        {
            return new DescriptorWriteConstraint(_descriptor, ElementType);
        }

        public string GetWriteConstraintString(uint index, string numberFormat, IFormatProvider formatProvider)
        {
            return WriteConstraintText.Format(GetWriteConstraint(index), ElementType, numberFormat, formatProvider);
        }

        public string GetWriteConstraintString(string numberFormat, IFormatProvider formatProvider)
        {
            // Index 0 stands for any element, since GetWriteConstraint does not use the index.
            return GetWriteConstraintString(0, numberFormat, formatProvider);
        }

        private IDataTypeDescriptor ElementType => ((IArrayDescriptor)_descriptor.DataTypeDescriptor).DataTypeDescriptor;
    }
}
