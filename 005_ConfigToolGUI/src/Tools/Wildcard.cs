using System;
using System.Text;
using System.Text.RegularExpressions;

namespace ConfigToolGUI.Tools
{
    public class Wildcard : Regex
    {
        public Wildcard(string pattern)
            : base(HexWildcardToRegex(pattern))
        {
        }
        public Wildcard(string pattern, RegexOptions options)
            : base(HexWildcardToRegex(pattern), options)
        {
        }

        /// <summary>
        /// A valid filter is one to eight tokens, each two hex digits, a "*", or a "??".
        /// </summary>
        public static bool IsFilterValid(string filter)
        {
            var test = new Regex("^([0-9a-fA-F]{2}|\\*|\\?{2}){1,8}$"); 
            return test.IsMatch(filter);
        }

        /// <summary>
        /// Each hex byte pair is read as the character with that code, so "31" becomes "1". Pairs
        /// using A to F are read as hex too, and the character is escaped. "?" consumes two pattern
        /// characters and matches any single character.
        /// </summary>
        private static string HexWildcardToRegex(string pattern)
        {
            var result = new StringBuilder();
            for (int i = 0; i < pattern.Length; i++)
            {

                var temp = new StringBuilder();

                switch (pattern[i])
                {
                    case '*':
                        result.Append("[0-9a-fA-F]*");
                        break;

                    case '?':
                        result.Append(".");
                        i++;
                        break;

                    default:
                        temp.Append(pattern[i++]);
                        temp.Append(pattern[i]);
                        result.Append(Regex.Escape(((char)Convert.ToByte(temp.ToString(), 16)).ToString()));
                        break;
                }
            }


            // Only the end is anchored, so "*3233" rejects "1234" but any prefix before a literal
            // sequence still matches.
            return result.ToString() + '$';
        }
    }
}
