/*
 * Holds the Windows service name and the name of the file that stores the card terminal provider
 * type.
 */
namespace Rallaria.CardTerminalCommunicator.Constants
{
    public static class WindowsServiceConstants
    {
        public static string WindowsServiceName => "Rallaria.CardTerminalCommunicator";

        public static string CardTerminalProviderTypeSettingFileName => "CardTerminalProviderType.ini";
    }
}
