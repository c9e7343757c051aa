/*
 * Turns a string into an enum value of type T.
 */
using System;

namespace Rallaria.CardTerminalCommunicator.Constants
{
    public static class EnumParser
    {
        public static T ParseEnum<T>(string val, string defaultValue = "0")
        {
            // Null, empty or whitespace input falls back to defaultValue. With the default "0",
            // Enum.Parse yields the zero member, for example HOST2T.
            var value = string.IsNullOrWhiteSpace(val) ? defaultValue : val;
            return (T)Enum.Parse(typeof(T), value);
        }
    }
}
