/*
 * Downloads each listed file into one folder, in list order, using a single WebClient, and unpacks
 * the files marked Extract into that same folder, keeping the zip. Any failure throws and stops
 * the files that remain.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using Common.Logging;

namespace Rallaria.CardTerminalCommunicator.UpdateHelper
{
    public class DownloadFile
    {
        /// <summary>Unpack the downloaded zip file into the folder.</summary>
        public bool Extract { get; set; }
        public string Url { get; set; }
        public string Name { get; set; }
    }

    public static class DownloadHelper
    {
        public static void Download(List<DownloadFile> files, string folder, ILog log)
        {
            using (var client = new WebClient())
            {
                foreach (var file in files)
                {
                    // Name is joined to the folder as given, and a rooted Name replaces the
                    // folder.
                    var path = Path.Combine(folder, file.Name);
                    log.InfoFormat("Downloading {0} to {1}.", file.Url, path);
                    // A file with the same name already in the folder is overwritten.
                    client.DownloadFile(file.Url, path);
                    if (file.Extract)
                    {
                        // This throws if any entry of the zip already exists in the folder.
                        ZipFile.ExtractToDirectory(path, folder);
                    }
                }
            }
        }
    }
}
