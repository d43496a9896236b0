using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The values a descriptor allows: those its data type parses, within its constant minimum
    /// and maximum (or the data type's own range where the descriptor sets none).
    /// </summary>
    internal sealed class DescriptorWriteConstraint : IWriteConstraint
    {
        private readonly ParameterDescriptor _descriptor;
        private readonly IDataTypeDescriptor _dataType;

        public DescriptorWriteConstraint(ParameterDescriptor descriptor)
            : this(descriptor, descriptor.DataTypeDescriptor)
        {
        }

        /// <summary>The values of one element of an array parameter: dataType is the element type.</summary>
        public DescriptorWriteConstraint(ParameterDescriptor descriptor, IDataTypeDescriptor dataType)
        {
            _descriptor = descriptor;
            _dataType = dataType;
        }

        public TextValue Minimum => Limit(_descriptor.Minimum ?? _dataType?.DefaultMinimumRangeLimit());

        public TextValue Maximum => Limit(_descriptor.Maximum ?? _dataType?.DefaultMaximumRangeLimit());

        public bool IsValid(TextValue value)
        {
            var dataType = _dataType;
            if (value == null || dataType == null || !dataType.CanParse(value))
            {
                return false;
            }
            var minimum = Minimum;
            var maximum = Maximum;
            return (minimum == null || dataType.Compare(value, minimum) >= 0)
                && (maximum == null || dataType.Compare(value, maximum) <= 0);
        }

        public override string ToString()
        {
            var minimum = Minimum;
            var maximum = Maximum;
            return minimum == null || maximum == null ? string.Empty : "Range: " + minimum + " to " + maximum;
        }

        private static TextValue Limit(RangeLimitDescriptor limit)
        {
            return limit != null && limit.IsConstant ? limit.ConstantValue : null;
        }
    }
}
