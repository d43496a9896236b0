using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// A value between the descriptor's minimum and maximum. A limit may be a constant or the current
    /// value of another parameter of the document; an exclusive limit excludes its own value, and a
    /// limit whose parameter has no value yet does not constrain.
    /// </summary>
    internal sealed class RangeWriteConstraint : IWriteConstraint
    {
        private readonly ParameterDescriptor _descriptor;
        private readonly IParameterDocument _paramDocument;

        public RangeWriteConstraint(ParameterDescriptor descriptor, IParameterDocument paramDocument)
        {
            _descriptor = descriptor;
            _paramDocument = paramDocument;
        }

        public TextValue Minimum => LimitValue(_descriptor.Minimum);

        public TextValue Maximum => LimitValue(_descriptor.Maximum);

        public bool IsValid(TextValue value)
        {
            var dataType = _descriptor.DataTypeDescriptor;
            if (value == null || !dataType.CanParse(value))
            {
                return false;
            }
            return WithinLimit(value, _descriptor.Minimum, 1) && WithinLimit(value, _descriptor.Maximum, -1);
        }

        public override string ToString()
        {
            return "Range: " + Minimum + " to " + Maximum;
        }

        /// <param name="side">1 when the value must lie above the limit, -1 below it.</param>
        private bool WithinLimit(TextValue value, RangeLimitDescriptor limit, int side)
        {
            var limitValue = LimitValue(limit);
            if (limitValue == null)
            {
                return true;
            }
            int comparison = _descriptor.DataTypeDescriptor.Compare(value, limitValue) * side;
            return limit.Inclusive ? comparison >= 0 : comparison > 0;
        }

        private TextValue LimitValue(RangeLimitDescriptor limit)
        {
            if (limit == null)
            {
                return null;
            }
            if (limit.IsConstant)
            {
                return limit.ConstantValue;
            }
            var parameter = _paramDocument?.Parameter(limit.ParameterName);
            return parameter != null && parameter.IsValued ? parameter.TextValue : null;
        }
    }
}
