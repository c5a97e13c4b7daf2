/*
 * Records each print job notification both in storage and on screen. Handle starts a task that
 * copies the notification into a PrintJobEntity and passes it to PrintJobManager.Insert. It then
 * queues a new top row in the given DataGridView on that grid's UI thread, and logs the time taken
 * by both steps.
 */
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using MediatR;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TELVOVIO.OpenCloudPrint.Mediator
{
    public class PrintJobHandler : INotificationHandler<PrintJobNotification>
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"),
                AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Display labels indexed by the numeric status: 0 initial, 1 in progress, 2 done, 3
        /// failed, 4 partly failed.
        /// </summary>
        private static readonly string[] PRINT_STATUS = new string[] { "初始", "进行中", "完成", "失败", "部分失败" };

        private DataGridView _dataGridView;
        public PrintJobHandler(DataGridView dataGridView)
        {
            _dataGridView = dataGridView;
        }

        public Task Handle(PrintJobNotification notification, CancellationToken cancellationToken)
        {
            // The work runs on a separate task, so the returned task completes once the insert has
            // run and the grid update has been queued, not when the row appears.
            return Task.Factory.StartNew(() =>
            {
                SettingUtil.DebugLogRecord($"Handle printjob notification begin.");
                // 计时
                Stopwatch sw = new Stopwatch();
                sw.Start();
                PrintJobManager printJobManager = new PrintJobManager();
                PrintJobEntity printJob = new PrintJobEntity
                {
                    id = notification.ID,
                    job_id = notification.JobID.ToString(),
                    status = notification.Status,
                    print_name = notification.PrintName,
                    num = notification.Num,
                    version = notification.Version,
                    create_time = notification.CreateTime,
                    update_time = notification.UpdateTime,
                    note = notification.Note
                };
                // The grid row is queued only after this insert returns, so the screen never lists
                // a job before its Insert call has completed.
                printJobManager.Insert(printJob);

                _dataGridView?.BeginInvoke(new Action(() => {
                    // Index 0 puts the newest job at the top, and the Status value picks its
                    // label; for example, Status 2 shows 完成.
                    _dataGridView?.Rows.Insert(0, notification.ID, notification.JobID.ToString(),
                        PRINT_STATUS[notification.Status.Value], notification.PrintName, notification.Num.ToString(), notification.Version.ToString(),
                        notification.Note, notification.CreateTime.ToString(), notification.UpdateTime.ToString());
                }));
                sw.Stop();
                SettingUtil.DebugLogRecord($"Handle printjob notification end, Duration [{sw.ElapsedMilliseconds}] ");
            });
        }
    }
}
