using System;
using System.Globalization;

namespace Obtanix.DataAccess
{
    public partial class LogicManagerValue
    {
        /// <summary>Sets the on delay from the text the user typed; FormatException when it is no valid delay.</summary>
        public void SetDelayOn(string delay, CultureInfo culture)
        {
            DelayOn = ParseDelay(delay, culture);
        }

        public void SetDelayOff(string delay, CultureInfo culture)
        {
            DelayOff = ParseDelay(delay, culture);
        }

        private static uint ParseDelay(string delay, CultureInfo culture)
        {
            uint value;
            if (!LogicManagerDelay.TryParse(delay, culture, out value))
            {
                throw new FormatException("\"" + delay + "\" is not a valid delay.");
            }
            return value;
        }
    }
}
