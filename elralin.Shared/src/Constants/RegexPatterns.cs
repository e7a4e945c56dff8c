/*
 * Supplies one shared, source-generated regular expression that checks, case-insensitively,
 * whether a whole string has the shape of an email address.
 */
using System.Text.RegularExpressions;

namespace elralin.Shared.Constants
{
    public static partial class RegexPatterns
    {
        public static readonly Regex EmailRegexPattern = EmailRegexPatternAttr();

        [GeneratedRegex(@"^([0-9a-zA-Z]([\+\-_\.]?[0-9a-zA-Z])*)@(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]*\.)+[a-zA-Z0-9]{2,17})$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant)]
        private static partial Regex EmailRegexPatternAttr();
    }
}
