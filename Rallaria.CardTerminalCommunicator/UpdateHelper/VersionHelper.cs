using System;
using System.Reflection;

namespace Rallaria.CardTerminalCommunicator.UpdateHelper
{
    public static class VersionHelper
    {
        /// <summary>
        /// A process with no entry assembly (a hosted AppDomain) gets this application's own version.
        /// </summary>
        public static Version GetInstalledVersionNumber(Assembly assembly)
        {
            return (assembly ?? typeof(VersionHelper).Assembly).GetName().Version;
        }
    }
}
