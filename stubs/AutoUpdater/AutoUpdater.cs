// Stand-in for AutoUpdater.NET (namespace AutoUpdaterDotNET), which the package registry does not
// serve. It implements only the members this project calls (TELVOVIO.OpenCloudPrint.FluentScheduler/
// HeartBeatScheduler.cs), written from that caller: the heartbeat's answer sets the version,
// the installer's address and the notes, and Start fetches the installer. Start downloads
// AppDownloadUrl into <program folder>/Update/<UpdateVersion>/ (and writes UpdateNotes beside it as
// UpdateNotes.txt); it runs nothing. A file already downloaded for that version is fetched again
// only when Start is given true (the heartbeat asks for that when the server reports that the
// download failed).
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        private static readonly object Gate = new object();

        /// <summary>The version the update brings.</summary>
        public static string UpdateVersion { get; set; }

        /// <summary>Where the installer is downloaded from.</summary>
        public static string AppDownloadUrl { get; set; }

        /// <summary>What the update brings, kept beside the downloaded installer.</summary>
        public static string UpdateNotes { get; set; }

        /// <summary>True shows a failed download to the user in a message box; false only traces it.</summary>
        public static bool ReportErrors { get; set; } = true;

        // The folder the installers are downloaded into, one folder per version.
        private static readonly string DownloadFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update");

        /// <summary>Downloads the installer of UpdateVersion from AppDownloadUrl. With downloadAgain
        /// false, an installer already downloaded for that version is kept; with true, it is
        /// downloaded again. Returns when the download has ended.</summary>
        public static void Start(bool downloadAgain)
        {
            lock (Gate)
            {
                try
                {
                    if (string.IsNullOrEmpty(AppDownloadUrl))
                        throw new InvalidOperationException("No download address for the update.");
                    var url = new Uri(AppDownloadUrl);
                    string name = Path.GetFileName(url.LocalPath);
                    if (string.IsNullOrEmpty(name)) name = "setup.exe";
                    string version = string.IsNullOrEmpty(UpdateVersion) ? "latest" : UpdateVersion;
                    foreach (char c in Path.GetInvalidFileNameChars()) version = version.Replace(c, '_');
                    string folder = Path.Combine(DownloadFolder, version);
                    string file = Path.Combine(folder, name);
                    Directory.CreateDirectory(folder);
                    if (!File.Exists(file) || downloadAgain)
                    {
                        // Downloaded beside the target first, so an interrupted download never
                        // stands as a finished installer.
                        string part = file + ".part";
                        using (var client = new WebClient())
                            client.DownloadFile(url, part);
                        if (File.Exists(file)) File.Delete(file);
                        File.Move(part, file);
                        Trace.TraceInformation("AutoUpdater: downloaded {0} to {1}", url, file);
                    }
                    if (!string.IsNullOrEmpty(UpdateNotes))
                        File.WriteAllText(Path.Combine(folder, "UpdateNotes.txt"), UpdateNotes, new UTF8Encoding(false));
                }
                catch (Exception ex)
                {
                    Trace.TraceError("AutoUpdater: update {0} from {1} failed: {2}", UpdateVersion, AppDownloadUrl, ex.Message);
                    if (ReportErrors)
                        MessageBox.Show("The update could not be downloaded: " + ex.Message, "Update",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
