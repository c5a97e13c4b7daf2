/*
 * Asks a version-check URL from the app config for the newest version number and turns it into
 * clickable labels: the newest version, the two numbers just below it, and a Core package. Each
 * label keeps its version in AccessibleName. The click handler builds a download URL from the
 * label's text and that version and passes it to Process.Start. Hovering shows a hint in the
 * bottom label. If the request or the number parsing fails, the error is logged and a text box
 * with a network error note is shown instead.
 */
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TELVOVIO.OpenCloudPrint.PrintClient.UI
{

    public partial class DownloadForm : Form
    {
        /// <summary>
        /// One static log factory and logger, shared by every instance and configured from
        /// Config\log4net.config under the application base directory.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"));
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Raw version text as returned by the check URL. It is also stored on the Core label.
        /// </summary>
        private string version = "";
        /// <summary>
        /// Base of the installer URLs. The click handler appends ".exe", or a version followed by
        /// ".exe".
        /// </summary>
        private string downloadUrl = "https://print-update.example/OpenCloudPrint/setup";
        public DownloadForm()
        {
            InitializeComponent();
        }

        private void DownloadForm_Load(object sender, EventArgs e)
        {
            this.lbMessage.Text = "";
            this.lbMessage.BorderStyle = BorderStyle.None;
            int width = 0;
            try
            {
                // A null or empty answer skips all label building and leaves only the message
                // label on the form.
                version = HttpClient.GetInfoForUrl(ConfigurationManager.AppSettings["CheckVersionUrl"]);
                if (!string.IsNullOrEmpty(version))
                {
                    // The dots are removed and the rest is parsed as an integer, for example
                    // "1.2.3" becomes 123. Non-numeric text throws into the catch below.
                    int currentVer = int.Parse(version.Replace(".", ""));

                    for (int i = 0; i < 3; i++)
                    {
                        Label lbVersion = new Label();

                        // Counts down on the joined number, then puts a dot after every character
                        // and trims the last one. For example, 123 minus 2 is 121, which becomes
                        // "1.2.1". A carry crosses parts: 120 minus 1 is 119, which becomes
                        // "1.1.9".
                        string ver = System.Text.RegularExpressions.Regex.Replace((currentVer - i).ToString(), @"(\w{1})", "$1.").Trim('.');

                        if (i == 0)
                        {
                            // The width is read before any text is set, so it is the label's
                            // default width. It sizes the form further down.
                            width = lbVersion.Width;
                            lbVersion.Text = "最新版组件" + ver;
                        }
                        else
                        {
                            lbVersion.Text = "版本号:" + ver;
                        }
                        // The version labels sit 25 pixels apart starting at y=15, which gives 15,
                        // 40 and 65. The Core label follows at 90.
                        lbVersion.Location = new Point(20, 15 + i * 25);
                        lbVersion.Height = 20;
                        lbVersion.BorderStyle = BorderStyle.FixedSingle;
                        lbVersion.AccessibleName = ver;
                        lbVersion.TextAlign = ContentAlignment.MiddleCenter;
                        lbVersion.Click += new EventHandler(this.LbVersion_Click);
                        lbVersion.MouseHover += new EventHandler(this.LbVersion_Hover);
                        lbVersion.MouseLeave += new EventHandler(this.LbVersion_Leave);
                        Controls.Add(lbVersion);
                    }

                    Label lbCore = new Label();
                    lbCore.Text = "最新Core组件包";
                    lbCore.Location = new Point(20, 90);
                    lbCore.Height = 20;
                    lbCore.BorderStyle = BorderStyle.FixedSingle;
                    // The Core label's click is chosen by its text alone, so this value only shows
                    // up in its hover hint path, which it does not use either.
                    lbCore.AccessibleName = version;
                    lbCore.TextAlign = ContentAlignment.MiddleCenter;
                    lbCore.Click += new EventHandler(this.LbVersion_Click);
                    lbCore.MouseHover += new EventHandler(this.LbVersion_Hover);
                    lbCore.MouseLeave += new EventHandler(this.LbVersion_Leave);
                    Controls.Add(lbCore);

                    // The form is 60 pixels wider than the default label width read in the first
                    // loop pass.
                    this.Width = width + 50 + 10;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // The error box is sized from the form's current size, since no label-based width
                // was computed on this path.
                TextBox errorBox = new TextBox();
                errorBox.Text = "网络请求错误，请检查网络是否可以ping通【http://print-update.example】";
                errorBox.Location = new Point(20, 15);
                errorBox.Width = this.Width - 50;
                errorBox.AutoSize = false;       //关键属性, 用于改变控件的大小  
                errorBox.Height = this.Height -100;
                errorBox.BorderStyle = BorderStyle.FixedSingle;
                errorBox.Multiline = true;
                errorBox.TextAlign = HorizontalAlignment.Center;
                Controls.Add(errorBox);
            }

        }

        /// <summary>
        /// The URL is chosen by label text. The newest-version label gets the base URL plus ".exe".
        /// The Core label gets its own fixed URL. Any other label gets the base plus its dotted
        /// version, for example "1.2.2" gives a name ending in setup1.2.2.exe.
        /// </summary>
        private void LbVersion_Click(object sender, EventArgs e)
        {
            Label lb = (Label)sender;
            string url = "";
            if (lb.Text.Contains("最新版组件"))
            {
                url = downloadUrl + ".exe";
            }
            else if (lb.Text.Contains("最新Core组件包"))
            {
                url = "https://print-update.example/OpenCloudPrintNetCore/setup.exe";
            }
            else
            {
                url = downloadUrl + lb.AccessibleName + ".exe";
            }
            logger.Info("Download application " + url);
            Process.Start(url ?? "");
        }

        /// <summary>
        /// The Core label shows a fixed note. Every other label shows a download prompt with its
        /// AccessibleName version.
        /// </summary>
        private void LbVersion_Hover(object sender, EventArgs e)
        {
            Label lb = (Label)sender;
            if (lb.Text.Contains("最新Core组件包"))
            {
                lbMessage.Text = "集成netframework组件";
            }
            else
            {
                lbMessage.Text = "点击下载组件" + lb.AccessibleName;
            }
        }

        private void LbVersion_Leave(object sender, EventArgs e)
        {
            lbMessage.Text = "";
        }
    }
}
