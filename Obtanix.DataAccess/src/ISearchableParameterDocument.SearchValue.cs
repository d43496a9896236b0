using System.Text.RegularExpressions;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public partial interface ISearchableParameterDocument
    {
        /// <summary>
        /// The values of the named parameter (as text) that match the pattern; search lists
        /// them as parameter value results.
        /// </summary>
        string[] SearchValue(Regex regex, ParameterName parameterName);
    }
}
