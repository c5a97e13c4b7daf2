/*
 * Defines a Quartz job that resolves its worker from the Autofac container each time it fires and
 * runs one of two steps on it. The worker's IsAlive flag picks the step. When it is false, the job
 * calls ConnectAsync, which writes an info log entry. When it is true, the job calls
 * ReadFlagsAsync, which does nothing. Both steps return completed tasks, so the job's blocking
 * waits return at once.
 */
using System.Threading.Tasks;
using Autofac;
using TELVOVIO.OpenCloudPrint.IOC;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using Quartz;
using System;
using System.IO;
using System.Reflection;

namespace TELVOVIO.OpenCloudPrint.QuartzNet
{
    /// <summary>
    /// Contract for a job worker whose IsAlive flag decides whether the job connects or reads
    /// flags.
    /// </summary>
    public interface IBaseJobImpl
    {
        Task ConnectAsync();

        Task ReadFlagsAsync();

        bool IsAlive { get; set; }
    }

    public class ClearLogJobImpl: IClearLogJobImpl, IBaseJobImpl
    {
        #region 初始化日志
        private static ILogFactory log4NetFactory =
            new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"));
        /// <summary>
        /// Inside a static field initializer the current method is the type initializer, so
        /// DeclaringType is ClearLogJobImpl and the logger is named after it.
        /// </summary>
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// With the default of false, ClearLogJob calls ConnectAsync until some caller sets this to
        /// true.
        /// </summary>
        public bool IsAlive { get; set; } = false;

        public bool StartMonitor { get; set; } = true;

        public ClearLogJobImpl()
        {
        }

        public Task ConnectAsync()
        { 
            logger.Info($"NotificationRefresher.RefreshNotificationArea.");
            return Task.CompletedTask;
        }

        public Task ReadFlagsAsync()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Quartz will not start this job again for the same job detail while an earlier run is still
    /// executing.
    /// </summary>
    [DisallowConcurrentExecution]
    public class ClearLogJob : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            var clearLogJobImpl = CommonContainer.Container.Resolve<IClearLogJobImpl>();
            if (clearLogJobImpl == null)
            {
                await Task.FromResult(false);
            }
            //初始化，无监听
            if (clearLogJobImpl.IsAlive == false)
                clearLogJobImpl.ConnectAsync().GetAwaiter().GetResult();

            //重置：有监听
            else
                clearLogJobImpl.ReadFlagsAsync().GetAwaiter().GetResult();

            await Task.FromResult(true);
        }
    }
}
