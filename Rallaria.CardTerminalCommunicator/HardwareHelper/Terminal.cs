/*
 * Reads the configured terminal type name from a settings file and turns it into a
 * CardTerminalType, throwing if it names no member.
 */
namespace Rallaria.CardTerminalCommunicator.HardwareHelper
{
    using Rallaria.CardTerminalCommunicator.Constants;
    using Rallaria.CardTerminalCommunicator.UpdateHelper;
    using System;
    using System.IO;

    public class Terminal
    {
        public static CardTerminalType GetTerminalProviderType(string directoryPath = "")
        {
            CardTerminalType type;
            string fileName = Path.Combine(directoryPath, WindowsServiceConstants.CardTerminalProviderTypeSettingFileName);

            // Without a directory the file name stays relative, so the process-wide working
            // directory is moved to the application base directory.
            if (String.IsNullOrEmpty(directoryPath))
                Directory.SetCurrentDirectory(System.AppDomain.CurrentDomain.BaseDirectory);

            var typeName = SettingsHelper.ReadSetting(
                fileName,
                "CardTerminalType",
                ConfigurationHost2tConstants.PopertyValueSeparator).Value.ToUpper();

            // The value is upper-cased first because IsDefined matches member names exactly, so
            // "baxi" passes; numeric text fails.
            if (Enum.IsDefined(typeof(CardTerminalType), typeName))
                type = (CardTerminalType)Enum.Parse(typeof(CardTerminalType), typeName, true);
            else
                throw new Exception("Terminal provider type setting not found or invalid.");

            return type;
        }
    }
}
