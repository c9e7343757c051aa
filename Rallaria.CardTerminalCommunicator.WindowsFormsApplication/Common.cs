/*
 * Checks whether the current user has Windows administrator rights, and starts a program with
 * them.
 */
using System.Diagnostics;
using System.Security.Principal;

namespace Rallaria.CardTerminalCommunicator.WindowsFormsApplication
{
    public static class Common
    {
        public static bool UserIsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void ExecuteAsAdmin(string fileName)
        {
            // The runas verb needs shell execution; it shows the elevation prompt, and
            // Process.Start throws if the user declines.
            Process.Start(new ProcessStartInfo(fileName) { Verb = "runas", UseShellExecute = true });
        }
    }
}
