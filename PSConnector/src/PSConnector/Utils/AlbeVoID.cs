/*
 * Splits a task code into its topic code and integer version, and returns false when the code does
 * not fit that form.
 */
using System;
using System.Text.RegularExpressions;

namespace PSConnector.Utils
{
    /// <summary>
    /// An AlbeVo task code: the topic code, '#', then the version, e.g. "item#12".
    /// </summary>
    public static class AlbeVoID
    {
        /// <summary>
        /// The greedy first group splits at the last '#', so "a#b#7" gives topic "a#b" and 7, while
        /// "x#1-2" matches but fails int parsing.
        /// </summary>
        private static readonly Regex _pattern = new Regex(@"^(.+)\#([-\d]+)$", RegexOptions.Compiled);

        public static bool Parse(string taskCode, out string topicCode, out int version)
        {
            topicCode = String.Empty;
            version = 0;

            Match match = String.IsNullOrEmpty(taskCode) ? Match.Empty : _pattern.Match(taskCode);
            if (!match.Success || !Int32.TryParse(match.Groups[2].Value, out version))
                return false;

            topicCode = match.Groups[1].Value;
            return true;
        }
    }
}
