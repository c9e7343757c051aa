using System;
using System.Net;
using System.Reflection;
using System.Xml.Serialization;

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

        /// <summary>
        /// Reads the version file at the url; throws WebException when it cannot be had.
        /// </summary>
        public static ApplicationVersion GetApplicationVersionFromXml(Uri url)
        {
            using (var client = new WebClient())
            using (var stream = client.OpenRead(url))
            {
                return (ApplicationVersion)new XmlSerializer(typeof(ApplicationVersion)).Deserialize(stream);
            }
        }
    }
}
