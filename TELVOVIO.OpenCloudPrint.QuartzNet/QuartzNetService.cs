/*
 * Wraps a single Quartz scheduler behind IQuartzNetService with Task-returning lifecycle calls.
 * The constructor may silence Quartz's own logging, then blocks until Initialize has built the
 * scheduler factory and the scheduler, so the other members find the scheduler already set.
 * Subclasses can replace the factory, or change how the scheduler is obtained, through the virtual
 * hooks.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using Quartz;
using Quartz.Impl;
using Quartz.Logging;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace TELVOVIO.OpenCloudPrint.QuartzNet
{
    public class QuartzNetService : IQuartzNetService
    {
        public QuartzNetService()
        {
            // The EnableQuartzLog setting must be present, since ToUpper is called on it. Only a
            // case-insensitive "false" installs NullLogProvider, and that provider applies
            // process-wide through Quartz's static LogProvider.
            if (ConfigurationManager.AppSettings["EnableQuartzLog"].ToUpper().Equals("FALSE"))
                LogProvider.SetCurrentLogProvider(new NullLogProvider());
            Initialize().GetAwaiter().GetResult();
        }

        #region 初始化日志
        private static ILogFactory log4NetFactory =
            new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"),
                AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        private ISchedulerFactory schedulerFactory;
        private IScheduler scheduler;
        public virtual async Task Initialize()
        {
            // The factory must be set first, because GetScheduler reads this field.
            schedulerFactory = CreateSchedulerFactory();
            scheduler = await GetScheduler().ConfigureAwait(true);
        }


        protected virtual ISchedulerFactory CreateSchedulerFactory()
        {
            return new StdSchedulerFactory();
        }

        protected virtual Task<IScheduler> GetScheduler()
        {
            return schedulerFactory.GetScheduler();
        }


        /// <summary>
        /// Exposed as object, so callers must cast it to IScheduler to use it.
        /// </summary>
        public object Scheduler
        {
            get
            {
                return scheduler;
            }
        }

        /// <summary>
        /// Blocks on the metadata task every time it is read.
        /// </summary>
        public int NumberOfJobsExecuted { get => scheduler.GetMetaData().Result.NumberOfJobsExecuted; }

        public virtual Task StartAsync()
        {
            return scheduler.Start();
        }

        public virtual Task StopAsync()
        {
            // Passing true makes the shutdown wait for running jobs to finish.
            return scheduler.Shutdown(true);
        }

        public virtual Task PauseAsync()
        {
            return scheduler.PauseAll();
        }

        public virtual Task ResumeAsync()
        {
            return scheduler.ResumeAll();
        }
    }

}
