using System;
using System.Text;

namespace Obtanix.Utility
{
    /// <summary>
    /// Maps the encoding names used in SID files ("ASCII", "UTF-8", "UTF-16", "Unicode",
    /// "Latin1", code page names) to encodings, and back.
    /// </summary>
    public static class EncodingMap
    {
        /// <exception cref="ArgumentException">The name is not a known encoding.</exception>
        public static Encoding GetEncoding(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("No encoding name given.", nameof(name));
            switch (name.Trim().ToUpperInvariant())
            {
                case "ASCII":
                case "US-ASCII":
                    return Encoding.ASCII;
                case "UTF8":
                case "UTF-8":
                    return new UTF8Encoding(false);
                case "UTF16":
                case "UTF-16":
                case "UNICODE":
                case "UTF-16LE":
                    return new UnicodeEncoding(false, false);
                case "UTF-16BE":
                case "BIGENDIANUNICODE":
                    return new UnicodeEncoding(true, false);
                case "LATIN1":
                case "ISO-8859-1":
                    return Encoding.GetEncoding(28591);
                default:
                    return Encoding.GetEncoding(name.Trim());
            }
        }

        /// <summary>The name under which an encoding is written to a SID file.</summary>
        public static string GetName(Encoding encoding)
        {
            if (encoding is ASCIIEncoding) return "ASCII";
            if (encoding is UTF8Encoding) return "UTF-8";
            if (encoding is UnicodeEncoding) return encoding.WebName.Equals("unicodeFFFE", StringComparison.OrdinalIgnoreCase) ? "UTF-16BE" : "UTF-16";
            if (encoding.CodePage == 28591) return "Latin1";
            return encoding.WebName;
        }
    }
}
