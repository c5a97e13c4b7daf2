/*
 * Compares the installed client version with a version file on a storage server, and runs a
 * periodic update loop on a background task. The static constructor takes the three download URLs
 * from AppSettings. NeedUpdateVersion and GetVersionInfo fetch text with WebClient, log any error
 * and return a fallback value instead of throwing. Call Start before Stop, because Stop cancels
 * the token source that Start creates.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Check
{
    internal class AutoUpdate
    {
        static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"Config\log4net.config"), AppDescriptor.AppName);

        private static readonly ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string CheckVersionUrl = "http://test.storage.cloudprint.example/wms.cloudstore.example/openCloudPrint/version.txt?Expires=3756801732&AccessKey=YOUR_ACCESS_KEY&Signature=YOUR_SIGNATURE";
        public static string UpdateLogUrl = "http://test.storage.cloudprint.example/wms.cloudstore.example/openCloudPrint/update.txt?Expires=3756801709&AccessKey=YOUR_ACCESS_KEY&Signature=YOUR_SIGNATURE";
        public static string InstallerDownloadUrl = "http://test.storage.cloudprint.example/wms.cloudstore.example/openCloudPrint/setup.exe?Expires=3756801685&AccessKey=YOUR_ACCESS_KEY&Signature=YOUR_SIGNATURE";

        private CancellationTokenSource CancellationTokenSource;
        /// <summary>
        /// Marked volatile so the loop thread sees the write from Stop instead of a cached old
        /// value.
        /// </summary>
        public volatile bool IsCheckUpdate = true;

        static AutoUpdate()
        {
            // Replaces the static defaults before the first use, which UpdateWin makes without
            // an instance. A missing AppSettings key sets the value to null.
            CheckVersionUrl = System.Configuration.ConfigurationManager.AppSettings["CheckVersionUrl"];
            UpdateLogUrl = System.Configuration.ConfigurationManager.AppSettings["UpdateLogUrl"];
            InstallerDownloadUrl = System.Configuration.ConfigurationManager.AppSettings["InstallerDownloadUrl"];
        }

        /// <summary>
        /// Versions are compared part by part, so "1.2.10" is older than "1.3.0". Server text that
        /// is not a version of two to four numeric parts throws inside the try and returns
        /// Indefinite.
        /// </summary>
        public VersionEnum NeedUpdateVersion()
        {
            try
            {
                // When no local version is stored, the method returns without making a request.
                string localVisionStr = SettingUtil.GetParam(CommonFileds.Version);
                if (string.IsNullOrEmpty(localVisionStr))
                {
                    return VersionEnum.LocalVersionIndefinite;
                }
                WebClient httpClient = new WebClient();
                var data = httpClient.DownloadData(CheckVersionUrl);
                string serverVision = Encoding.UTF8.GetString(data);
                if (string.IsNullOrEmpty(serverVision))
                {
                    logger.Error("Can't get server version.");
                    return VersionEnum.ServerVisionIndefinite;
                }
                var localIntVision = new Version(localVisionStr);
                var serverIntVision = new Version(serverVision);
                // The three comparisons cover every order of two Version values, so the final
                // Indefinite is reached only through the catch, e.g. for server text "1.2.x" or a
                // failed download.
                if (localIntVision == serverIntVision)
                {
                    return VersionEnum.LocalVersionMatchedServerVision;
                }
                if (localIntVision > serverIntVision)
                {
                    return VersionEnum.LocalVersionGreaterThanServerVision;
                }
                if (localIntVision < serverIntVision)
                {
                    return VersionEnum.LocalVersionSmallerThanServerVision;
                }
            }
            catch (Exception e)
            {
                logger.Error("Version update error:" + e.Message);
            }

            return VersionEnum.Indefinite;
        }

        public static string GetVersionInfo()
        {
            try
            {
                WebClient httpClient = new WebClient();
                // Returns the update log text, or "" when the text is empty or the download fails;
                // callers cannot tell these two cases apart.
                var data = httpClient.DownloadData(UpdateLogUrl);
                string updateLog = Encoding.UTF8.GetString(data);
                if (!string.IsNullOrEmpty(updateLog))
                {
                    return updateLog;
                }
            }
            catch (Exception e)
            {
                logger.Error("Version update error:" + e.Message);
            }
            return "";
        }

        public void Start()
        {
            // The token goes only to StartNew, so it can stop the task before it begins. Once the
            // loop is running, only IsCheckUpdate ends it.
            CancellationTokenSource = new CancellationTokenSource();
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                while (IsCheckUpdate)
                {
                    ShowUpdateWin();
                    // 1000 * 60 * 60 * 10 ms is ten hours. The flag is read once per pass, so a
                    // Stop during the sleep takes effect only after the sleep ends.
                    Thread.Sleep(1000 * 60 * 60 * 10);
                }
            }, CancellationTokenSource.Token);
        }

        public void Stop()
        {
            IsCheckUpdate = false;
            CancellationTokenSource.Cancel();
            logger.Warn("Stop update service.");
        }

        public void ShowUpdateWin()
        {
        }
        }
}
