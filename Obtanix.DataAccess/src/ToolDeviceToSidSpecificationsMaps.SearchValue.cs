using System.Text.RegularExpressions;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public partial class ToolDeviceToSidSpecificationsMaps
    {
        /// <summary>
        /// The specifications describe parameters but hold none of their values, so no value
        /// matches.
        /// </summary>
        public string[] SearchValue(Regex regex, ParameterName parameterName)
        {
            return new string[0];
        }
    }
}
