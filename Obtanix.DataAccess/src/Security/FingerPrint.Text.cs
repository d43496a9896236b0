using System;
using System.Globalization;
using System.Linq;

namespace Obtanix.DataAccess.Security
{
    public partial class FingerPrint
    {
        /// <summary>
        /// A fingerprint from its text (as ToString writes it: key name, key length and the key as
        /// colon-separated hex bytes), for the host named. FormatException when the text is none.
        /// </summary>
        public FingerPrint(string text, string hostName)
        {
            var parts = (text ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
            {
                throw new FormatException("A fingerprint is written as: key name, key length, key.");
            }
            KeyName = parts[0];
            KeyLength = int.Parse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture);
            Key = parts[2].Split(':').Select(b => byte.Parse(b, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
            HostName = hostName;
        }
    }
}
