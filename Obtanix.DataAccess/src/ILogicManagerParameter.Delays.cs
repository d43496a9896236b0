using System.Globalization;

namespace Obtanix.DataAccess
{
    public partial interface ILogicManagerParameter
    {
        /// <summary>True when the text is a delay the logic manager takes: a whole number of delay units, 0 to uint.MaxValue.</summary>
        bool IsValidDelay(string delay, CultureInfo culture);

        /// <summary>True when the text, as typed so far, can still become a valid delay.</summary>
        bool IsValidPartialDelay(string delay, CultureInfo culture);
    }
}
