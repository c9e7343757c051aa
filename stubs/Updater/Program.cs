// Stand-in for the maker's updater program, which the cashier window downloads in Updater.zip, starts
// and closes for. It does what the window expects of it and no more: it marks UpdateReport.xml in its
// working folder as executed and successful, and starts the cashier window again from that folder.
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace Updater
{
    public class UpdateReport
    {
        public bool TryAgain { get; set; }
        public int NumberOfAttempts { get; set; }
        public bool Executed { get; set; }
        public bool Success { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            const string reportPath = "UpdateReport.xml";
            var serializer = new XmlSerializer(typeof(UpdateReport));
            var report = new UpdateReport();
            if (File.Exists(reportPath))
            {
                using (var stream = File.OpenRead(reportPath))
                {
                    report = (UpdateReport)serializer.Deserialize(stream);
                }
            }

            report.NumberOfAttempts++;
            report.Executed = true;
            report.Success = true;
            report.TryAgain = false;
            using (var stream = File.Create(reportPath))
            {
                serializer.Serialize(stream, report);
            }

            Process.Start(Path.GetFullPath("Rallaria.CardTerminalCommunicator.WindowsFormsApplication.exe"));
        }
    }
}
