using Microsoft.Win32;

namespace Rallaria.CardTerminalCommunicator.UpdateHelper
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Lets the current user's Local intranet zone take local names and UNC paths, so that pages
        /// and files served on this network (such as receipts) open as intranet content.
        /// </summary>
        public static void UpdateLocalIntranetZoneRegistry()
        {
            using (var zoneMap = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap"))
            {
                zoneMap.SetValue("AutoDetect", 0, RegistryValueKind.DWord);
                zoneMap.SetValue("IntranetName", 1, RegistryValueKind.DWord);
                zoneMap.SetValue("UNCAsIntranet", 1, RegistryValueKind.DWord);
            }
        }
    }
}
