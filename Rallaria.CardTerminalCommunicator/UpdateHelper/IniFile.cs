/*
 * Maps each terminal type to its provider's settings file, and reads or writes single keys in it
 * through SettingsHelper. The file name has no folder, so it resolves against the current working
 * directory.
 */
using System;
using Rallaria.CardTerminalCommunicator.Constants;

namespace Rallaria.CardTerminalCommunicator.UpdateHelper
{
    /// <summary>
    /// The providers' settings files in the current directory, one for each terminal type.
    /// </summary>
    public static class IniFile
    {
        public static ReadSettingReply GetValueRaw(string key, string separator, CardTerminalType type)
        {
            return SettingsHelper.ReadSetting(GetFileName(type), key, separator);
        }

        public static string GetValue(string key, string separator, CardTerminalType type)
        {
            // Everything in the reply except Value is dropped.
            return GetValueRaw(key, separator, type).Value;
        }

        public static void SetValue(string key, string value, string separator, CardTerminalType type)
        {
            SettingsHelper.UpdateSetting(GetFileName(type), key, value, separator);
        }

        private static string GetFileName(CardTerminalType type)
        {
            switch (type)
            {
                case CardTerminalType.HOST2T:
                    return "host2t.ini";
                case CardTerminalType.CONNECT2T:
                    return "connect2t.ini";
                default:
                    // Any terminal type other than HOST2T and CONNECT2T has no file and throws.
                    throw new ArgumentOutOfRangeException(nameof(type), type, "No settings file for this terminal type.");
            }
        }
    }
}
