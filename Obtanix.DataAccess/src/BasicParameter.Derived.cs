/*
 * Reports whether the parameter is derived and checks a candidate value against its write
 * constraint.
 */
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public partial class BasicParameter
    {
        public bool IsDerived => _descriptor.IsDerived;

        public bool IsValidValue(TextValue value)
        {
            return WriteConstraint.IsValid(value);
        }
    }
}
