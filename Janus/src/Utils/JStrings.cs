using System;
using System.Text.RegularExpressions;

namespace Janus.Utils
{
    class JStrings
    {
        /// <summary>
        /// Take a string and upper case all the initial letters in words.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Capitalise(string value)
        {
            if (value == null)
            {
                return null;
            }
            // Only letters at the start or after whitespace are upper-cased; the rest of each word
            // keeps its case.
            return Regex.Replace(value, @"(^\w)|(\s\w)", m => m.Value.ToUpper());
        }

        /// <summary>
        /// Take a number of seconds and convert it to a HMMSS representation.
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>

        public static string FormatSecondsAsHMMSS(long seconds)
        {
            var t = TimeSpan.FromSeconds(seconds);
            string response;

            // Hours are the whole hours of the duration. For example 90000 s gives "25:00:00",
            // and 59 s gives "0:59".
            if (seconds < 3600)
            { //less than 1 hour
                response = string.Format("{0:D}:{1:D2}",
                        t.Minutes,
                        t.Seconds);
            }
            else
            {
                response = string.Format("{0:D}:{1:D2}:{2:D2}",
                        (int)t.TotalHours,
                        t.Minutes,
                        t.Seconds);
            }


            return response;
        }

        public static string EscapeForHTML(string text)
        {
            // The ampersand must be replaced first, or the entities added next would be escaped
            // twice. Quotes are not escaped.
            return text.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");
        }
    }
}
