using System;

namespace Toolbox.Parser
{
    public static class EnumUtils
    {
        /// <summary>
        /// Parses the name (or number) of a defined member of T; value is changed only on success.
        /// </summary>
        public static bool TryParse<T>(string text, ref T value) where T : struct
        {
            T parsed;
            if (text == null || !Enum.TryParse<T>(text, out parsed) || !Enum.IsDefined(typeof(T), parsed))
                return false;
            value = parsed;
            return true;
        }
    }
}
