using System;

namespace Obtanix.DataAccess
{
    public partial interface IBasicOrArrayParameter
    {
        /// <summary>False for a parameter its descriptor makes read-only.</summary>
        bool IsWriteable { get; }

        /// <summary>
        /// The values that may be written, as shown to the user (for example "Range: 0 to 100",
        /// formatted with numberFormat); empty when nothing limits them.
        /// </summary>
        string GetWriteConstraintString(string numberFormat, IFormatProvider formatProvider);
    }
}
