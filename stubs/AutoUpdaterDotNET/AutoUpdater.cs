// Stand-in for the AutoUpdater.NET package, which is not served: only the members MainWindow uses.
// Start reads the update XML (<item><version/><url/></item>) and raises CheckForUpdateEvent on the
// caller's thread; DownloadUpdate downloads the file the XML names and starts it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }

        /// <summary>The version the update XML offers.</summary>
        public string CurrentVersion { get; set; }

        public string DownloadURL { get; set; }

        public Exception Error { get; set; }
    }

    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public static class AutoUpdater
    {
        private static readonly HttpClient Http = new HttpClient();

        public static bool ShowRemindLaterButton { get; set; } = true;
        public static bool ShowSkipButton { get; set; } = true;
        public static bool OpenDownloadPage { get; set; }
        public static bool ReportErrors { get; set; }
        public static bool Mandatory { get; set; }

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// The await returns to the caller's synchronization context, so the event is raised on the
        /// caller's thread.
        /// </summary>
        public static async void Start(string appCast)
        {
            var args = new UpdateInfoEventArgs();
            try
            {
                var item = XDocument.Parse(await Http.GetStringAsync(appCast)).Root;
                args.CurrentVersion = (string)item.Element("version");
                args.DownloadURL = (string)item.Element("url");
                var installed = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
                args.IsUpdateAvailable = new Version(args.CurrentVersion) > installed;
            }
            catch (Exception ex)
            {
                args.Error = ex;
            }
            CheckForUpdateEvent?.Invoke(args);
        }

        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(args.DownloadURL).LocalPath));
            File.WriteAllBytes(file, Http.GetByteArrayAsync(args.DownloadURL).GetAwaiter().GetResult());
            return Process.Start(new ProcessStartInfo(file) { UseShellExecute = true }) != null;
        }
    }
}
