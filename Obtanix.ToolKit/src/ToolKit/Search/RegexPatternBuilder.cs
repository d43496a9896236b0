using System.Text.RegularExpressions;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Builds the search regex for the three modes: literal text, wildcards, or raw regular
    /// expression. All of them can add word boundaries and ignore case.
    /// </summary>
    public static class RegexPatternBuilder
    {
        const string SingleCharWildcard = "?";
        const string Wildcard = "*";
        const string DigitWildcard = "#";
        const string WholeWordToken = "\\b";
        const string SingleCharToken = ".";
        const string AnyCharToken = ".*";
        /// <summary>
        /// The number form needs one or more digits, so "A#" matches "A12" but not "A".
        /// </summary>
        const string DigitCharToken = "\\d+"; //Matches a number

        private static string WholeWordExpression(bool matchWholeWord)
        {
            // The same token goes on both ends, so matches must start and end at word boundaries.
            return matchWholeWord ? WholeWordToken : string.Empty;
        }

        public static Regex GetEscapedPattern(string text, bool matchCase, bool matchWholeWord)
        {
            // Every character of the text is taken literally.
            return new Regex(WholeWordExpression(matchWholeWord) + Regex.Escape(text) + WholeWordExpression(matchWholeWord), matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
        }

        public static Regex GetWildcardPattern(string text, bool matchCase, bool matchWholeWord)
        {
            // Determine the regex pattern equivalent for a given wildcard pattern.
            //
            // The only tricky part is that a '*' corresponds to '.*', but the asterisks will be
            // automatically escaped becuase RegularExpression.Escape escapes and special
            // characters.
            //
            // So, first escape the text, then replace the escaped asterisk's and question marks
            // with the corresponding regex tokens.
            var wildCardRegex = Regex.Escape(text).Replace(Regex.Escape(SingleCharWildcard), SingleCharToken).Replace(Regex.Escape(Wildcard), AnyCharToken).Replace(Regex.Escape(DigitWildcard), DigitCharToken);
            // For "Kp?#" the result is "Kp.\d+", which matches "Kpx12".
            return new Regex(WholeWordExpression(matchWholeWord) + wildCardRegex + WholeWordExpression(matchWholeWord), matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
        }

        public static Regex GetRegexPattern(string text, bool matchCase, bool matchWholeWord)
        {
            // The text is used unescaped, so invalid syntax makes the Regex constructor throw
            // ArgumentException.
            return new Regex(WholeWordExpression(matchWholeWord) + text + WholeWordExpression(matchWholeWord), matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
        }
    }
}
