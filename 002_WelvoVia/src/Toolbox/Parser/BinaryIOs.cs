using System.Collections;
using System.Text;

namespace Toolbox.Parser
{
    /// <summary>
    /// Digital IO states as text, one '0' or '1' per IO, the first IO first (as in the Telic
    /// payload, e.g. "0011").
    /// </summary>
    public static class BinaryIOs
    {
        /// <summary>
        /// Formats the states, padded with '0' to at least minLength digits; null gives only the
        /// padding.
        /// </summary>
        public static string Format(bool[] states, int minLength)
        {
            StringBuilder sb = new StringBuilder();
            if (states != null)
            {
                foreach (bool state in states)
                    sb.Append(state ? '1' : '0');
            }
            return sb.ToString().PadRight(minLength, '0');
        }

        public static string Format(BitArray states, int minLength)
        {
            bool[] bools = null;
            if (states != null)
            {
                bools = new bool[states.Count];
                states.CopyTo(bools, 0);
            }
            return Format(bools, minLength);
        }

        /// <summary>
        /// Every '1' is true, any other character false.
        /// </summary>
        public static bool[] ParseBools(string text)
        {
            if (text == null)
                return new bool[0];
            bool[] states = new bool[text.Length];
            for (int i = 0; i < text.Length; i++)
                states[i] = text[i] == '1';
            return states;
        }
    }
}
