using System;
using System.Collections.Generic;

namespace Rallaria.CardTerminalCommunicator.UpdateHelper
{
    /// <summary>
    /// The version file on the update server: the newest version, the date after which it is no longer
    /// optional, the lowest version each provider must run, and versions that must be left.
    /// </summary>
    public class ApplicationVersion
    {
        public string Version { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public List<ProviderVersion> MandatoryVersion { get; set; } = new List<ProviderVersion>();
        public List<VersionChange> ForcedVersionChanges { get; set; } = new List<VersionChange>();
    }

    public class ProviderVersion
    {
        public string ProviderName { get; set; }
        public string Version { get; set; }
    }

    public class VersionChange
    {
        public string From { get; set; }
    }
}
