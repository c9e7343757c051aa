using System.IO;
using System.Xml.Serialization;

namespace Rallaria.CardTerminalCommunicator.UpdateHelper
{
    /// <summary>
    /// What the updater leaves behind about the last update: whether it ran, whether it succeeded,
    /// and whether the application should try again.
    /// </summary>
    public class UpdateReport
    {
        public bool TryAgain { get; set; }
        public int NumberOfAttempts { get; set; }
        public bool Executed { get; set; }
        public bool Success { get; set; }
    }

    public static class ReportHelper
    {
        /// <summary>
        /// Throws FileNotFoundException or DirectoryNotFoundException when there is no report.
        /// </summary>
        public static T ReadXml<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void SaveXml<T>(T value, string path)
        {
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        /// <summary>
        /// Starts a new report before an update: not run, not successful, nothing to try again.
        /// </summary>
        public static void ResetReport(string path)
        {
            SaveXml(new UpdateReport(), path);
        }
    }
}
