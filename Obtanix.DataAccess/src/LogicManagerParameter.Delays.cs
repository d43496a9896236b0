/*
 * Checks delay text that a user types for a logic manager parameter, either complete or still
 * being typed, by passing it to LogicManagerDelay. Neither check reads the parameter's own value.
 */
using System.Globalization;

namespace Obtanix.DataAccess
{
    public partial class LogicManagerParameter
    {
        public bool IsValidDelay(string delay, CultureInfo culture)
        {
            uint value;
            return LogicManagerDelay.TryParse(delay, culture, out value);
        }

        public bool IsValidPartialDelay(string delay, CultureInfo culture)
        {
            return LogicManagerDelay.IsValidPartial(delay, culture);
        }
    }
}
