/*
 * Reads and writes single settings in a plain text file, where a setting is the first line that
 * begins with its key followed by the separator. A missing file or key makes ReadSetting return
 * Exist false with an empty Value. UpdateSetting rewrites the whole file and creates it when
 * absent. It replaces the first matching line in place or appends a new line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Rallaria.CardTerminalCommunicator.UpdateHelper
{
    public class ReadSettingReply
    {
        public bool Exist { get; set; }
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>
    /// Settings files hold one "key{separator}value" line per setting.
    /// </summary>
    public static class SettingsHelper
    {
        public static ReadSettingReply ReadSetting(string settingsFilePath, string key, string separator)
        {
            var reply = new ReadSettingReply();
            if (!File.Exists(settingsFilePath))
            {
                return reply;
            }

            // Matching is a case-sensitive prefix test on key+separator, so with "=" the key
            // "Port" matches "Port=3" but not "PortName=3" or "Port = 3".
            var line = File.ReadAllLines(settingsFilePath).FirstOrDefault(l => l.StartsWith(key + separator));
            if (line != null)
            {
                reply.Exist = true;
                // The value is the rest of the line, untrimmed: "Port=3" gives "3".
                reply.Value = line.Substring(key.Length + separator.Length);
            }
            return reply;
        }

        public static void UpdateSetting(string settingsFilePath, string key, string value, string separator)
        {
            var lines = File.Exists(settingsFilePath) ? File.ReadAllLines(settingsFilePath).ToList() : new List<string>();
            var newLine = key + separator + value;
            // Any later line with the same key is kept as it stands.
            var index = lines.FindIndex(l => l.StartsWith(key + separator));
            if (index < 0)
            {
                lines.Add(newLine);
            }
            else
            {
                lines[index] = newLine;
            }
            File.WriteAllLines(settingsFilePath, lines);
        }
    }
}
