/*
 * Downloads the client installer from AutoUpdate.InstallerDownloadUrl into an "update" folder
 * under the startup path, shows the progress, then starts the installer and ends this process.
 * Load localizes the form, clears the status label and shows AutoUpdate's version info. The
 * installer file name embeds the stored client version.
 */
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Check;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Win
{
    public partial class UpdateWin : Form
    {

        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Both paths are fixed when the form is constructed. For example, a stored version "2.1.0"
        /// gives the file name update2-1-0.exe.
        /// </summary>
        private String savePath = Path.Combine(Application.StartupPath, "update");
        private String fileName = "update" + GetVer() + ".exe";

        public UpdateWin()
        {
            InitializeComponent();
        }

        private void Update_Load(object sender, EventArgs e)
        {
            LanguageHelper.SetLang(this, typeof(UpdateWin));
            labelComplate.Text = string.Empty;
            this.textBoxInfo.Text = AutoUpdate.GetVersionInfo();
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            GetRemoteFile();
        }

        /// <summary>
        /// Static because the fileName field initializer calls it. Dots become dashes in the
        /// returned version.
        /// </summary>
        private static string GetVer()
        {
            string ver = SettingUtil.GetParam(CommonFileds.Version);
            ver = ver.Replace('.', '-');
            return ver;
        }

        /// <summary>
        /// Only synchronous failures, such as a bad URI or a directory error, reach this catch.
        /// Download errors arrive later in downCompleted through e.Error.
        /// </summary>
        public void GetRemoteFile()
        {
            try
            {
                logger.Info("update dir==>>" + savePath);
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }

                var webClient = new WebClient();
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(downCompleted);
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downProgress);


                // The call returns at once. Progress and completion come back through the two
                // handlers attached above.
                webClient.DownloadFileAsync(new Uri(AutoUpdate.InstallerDownloadUrl), System.IO.Path.Combine(savePath, fileName));
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("更新失败{0}", ex));
                MessageBox.Show(ex.Message, "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// On error only a message box is shown and the form stays open. On success the relative
        /// file name is started with savePath as its working directory, and Environment.Exit ends
        /// the whole process. Close is reached only if starting the file throws a Win32Exception.
        /// </summary>
        void downCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                labelComplate.Text = "下载完成";

                try
                {
                    var info = new ProcessStartInfo
                    {
                        FileName = fileName,
                        WorkingDirectory = savePath
                    };
                    Process.Start(info);

                    Environment.Exit(0);

                }
                catch (System.ComponentModel.Win32Exception we)
                {
                    logger.Error(string.Format("系统找不到指定的程序文件{0}", we));
                }

                Close();
            }
        }

        /// <summary>
        /// ProgressPercentage runs 0 to 100, which matches the progress bar's range as read back
        /// for the status text.
        /// </summary>
        void downProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBarUpdate.Value = e.ProgressPercentage;
            labelComplate.Text = string.Format("已完成：{0}%", progressBarUpdate.Value);
        }

        private void buttonUpdateCnacel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
