using System.Globalization;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Delays of a logic manager as the user types them: a whole, non-negative number of delay
    /// units that fits the 32 bits the device stores, written in the user's culture ("5", "5.00").
    /// </summary>
    internal static class LogicManagerDelay
    {
        public static bool TryParse(string text, CultureInfo culture, out uint delay)
        {
            delay = 0;
            decimal value;
            if (string.IsNullOrWhiteSpace(text)
                || !decimal.TryParse(text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint, culture, out value)
                || value != decimal.Truncate(value) || value > uint.MaxValue)
            {
                return false;
            }
            delay = (uint)value;
            return true;
        }

        /// <summary>Empty text, or text that a valid delay starts with (digits, then a separator and zeros).</summary>
        public static bool IsValidPartial(string text, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }
            string separator = culture.NumberFormat.NumberDecimalSeparator;
            string completed = text.EndsWith(separator) ? text + "0" : text;
            uint delay;
            return TryParse(completed, culture, out delay);
        }
    }
}
