using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public partial interface IBasicParameter
    {
        /// <summary>True when the value is computed from, or is a bit field of, a base parameter.</summary>
        bool IsDerived { get; }

        /// <summary>True when the parameter's write constraint accepts the value.</summary>
        bool IsValidValue(TextValue value);
    }
}
