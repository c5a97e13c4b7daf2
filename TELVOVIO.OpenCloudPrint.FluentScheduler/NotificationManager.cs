/*
 * Shows a notification page as a small topmost window at the bottom right of the primary screen,
 * and records it in the notification status file. Start downloads the page, writes its status,
 * then runs Show on its own STA background thread, where the page's title and text become the
 * caption and label. The showing set is shared by both threads under a lock. Start claims the id
 * before any work and releases it on failure. Show releases it when its window closes, so one id
 * is never on screen twice.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.FluentScheduler;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;

namespace TELVOVIO.OpenCloudPrint.NotificationPush
{
    /// <summary>
    /// 通知推送：心跳下发的通知（notificationPluginVos）在桌面右下角以置顶小窗显示 duration 秒，
    /// 并记入通知文件（AppManagementInfo.GetNotificationStatusFile），下次心跳上报其状态。
    /// </summary>
    public static class NotificationManager
    {
        private readonly static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private readonly static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //正在显示的通知id，同一通知不叠加显示
        private static readonly HashSet<string> showing = new HashSet<string>();

        /// <summary>
        /// 显示通知并记录其状态
        /// </summary>
        /// <param name="id">通知id</param>
        /// <param name="link">通知的链接，点击后用浏览器打开</param>
        /// <param name="path">通知页面的地址</param>
        /// <param name="duration">显示的秒数，不是正数时一直显示到用户关闭</param>
        /// <param name="isRepeat">"1"：以后还可再显示；其他：显示一次后不再显示（noDisplay="1"）</param>
        public static void Start(string id, string link, string path, string duration, string isRepeat)
        {
            lock (showing)
            {
                // Add returns false for an id already present, so a repeat call for a visible
                // notification returns without downloading or writing.
                if (!showing.Add(id))
                    return;
            }
            try
            {
                string page;
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    // A failed download throws to the catch below, which releases the id so a
                    // later call can try again. No status is recorded in that case.
                    page = client.DownloadString(path);
                }
                RecordStatus(id, isRepeat);
                // A missing or non-numeric duration leaves seconds at 0, so Show starts no timer
                // and the window stays until closed.
                int.TryParse(duration, out int seconds);
                // The lambda runs PageTitle and PageText itself, so the page is parsed on the new
                // thread.
                var thread = new Thread(() => Show(id, PageTitle(page), PageText(page), link, seconds));
                // A Windows Forms window and its message loop need a single-threaded apartment.
                thread.SetApartmentState(ApartmentState.STA);
                // As a background thread, an open notification does not keep the process running
                // when it exits.
                thread.IsBackground = true;
                thread.Start();
                logger.Info("Notification " + id + " shown for " + seconds + "s");
            }
            catch (Exception ex)
            {
                lock (showing) showing.Remove(id);
                logger.Error("Notification " + id + " error:" + ex.Message);
            }
        }

        /// <summary>
        /// 通知文件是 NotificationEntity 列表：显示过的通知把自己的id记入 status（心跳上报），
        /// 不重复的通知记 noDisplay="1"（心跳不再显示它）
        /// </summary>
        private static void RecordStatus(string id, string isRepeat)
        {
            var content = AppManagementInfo.GetNotificationInfo();
            // A missing or empty file, or one holding JSON null, gives an empty list, so the first
            // notification starts the file.
            var notifications = (string.IsNullOrEmpty(content) ? null : JsonConvert.DeserializeObject<List<NotificationEntity>>(content)) ?? new List<NotificationEntity>();
            var notification = notifications.FirstOrDefault(n => n.id == id);
            if (notification == null)
            {
                notification = new NotificationEntity { id = id, status = new List<string>() };
                notifications.Add(notification);
            }
            if (notification.status == null)
                notification.status = new List<string>();
            // Contains keeps a repeated showing from adding the id twice.
            if (!notification.status.Contains(id))
                notification.status.Add(id);
            // isRepeat "1" gives noDisplay "0"; any other value, null included, gives "1".
            notification.noDisplay = isRepeat == "1" ? "0" : "1";
            FileHelper.ReWriteFileContent(AppManagementInfo.GetNotificationStatusFile, JsonConvert.SerializeObject(notifications));
        }

        private static string PageTitle(string page)
        {
            // The lazy .*? with Singleline takes the first title, even across line breaks. A page
            // with no title gets a fixed caption.
            var title = Regex.Match(page, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : "通知";
        }

        private static string PageText(string page)
        {
            // Head, script and style blocks are removed with their contents. \1 makes the closing
            // tag match the opening one, as in <style>...</style>.
            var text = Regex.Replace(page, "<(head|script|style)[^>]*>.*?</\\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Breaks and the ends of block elements become newlines, so the text keeps its lines
            // once tags are stripped.
            text = Regex.Replace(text, "<br\\s*/?>|</(p|div|h\\d|li|tr)>", "\n", RegexOptions.IgnoreCase);
            // Tags are dropped before entities are decoded, so an encoded &lt;b&gt; survives as
            // the literal text <b>.
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            // Whitespace runs collapse to one space and blank lines are dropped; for example "  a
            // \t b " becomes "a b".
            var lines = text.Split('\n').Select(l => Regex.Replace(l, "\\s+", " ").Trim()).Where(l => l.Length > 0);
            return string.Join(Environment.NewLine, lines);
        }

        private static void Show(string id, string title, string text, string link, int seconds)
        {
            try
            {
                var form = new Form
                {
                    Text = title,
                    TopMost = true,
                    ShowInTaskbar = false,
                    FormBorderStyle = FormBorderStyle.FixedToolWindow,
                    StartPosition = FormStartPosition.Manual,
                    ClientSize = new Size(320, 160),
                };
                var area = Screen.PrimaryScreen.WorkingArea;
                // Form.Width includes the frame, so the whole window sits 8 pixels inside the
                // working area's bottom-right corner, clear of the taskbar.
                form.Location = new Point(area.Right - form.Width - 8, area.Bottom - form.Height - 8);
                form.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(8) });
                if (!string.IsNullOrEmpty(link))
                {
                    var linkLabel = new LinkLabel { Text = link, Dock = DockStyle.Bottom, Height = 24, AutoEllipsis = true };
                    linkLabel.LinkClicked += (s, e) => Process.Start(link);
                    form.Controls.Add(linkLabel);
                }
                if (seconds > 0)
                {
                    // Interval is in milliseconds, so a duration of "5" gives 5000.
                    var timer = new System.Windows.Forms.Timer { Interval = seconds * 1000 };
                    // Stopping first keeps the timer from ticking again. Closing the form ends
                    // Application.Run.
                    timer.Tick += (s, e) => { timer.Stop(); form.Close(); };
                    timer.Start();
                }
                // Blocks this thread in a message loop until the form closes, so the finally block
                // runs only then.
                Application.Run(form);
            }
            catch (Exception ex)
            {
                logger.Error("Notification " + id + " window error:" + ex.Message);
            }
            finally
            {
                // Runs after the window closes or fails, so the same id can be shown again.
                lock (showing) showing.Remove(id);
            }
        }
    }
}
