/*
 * Provides a scheduler manager with synchronous Start, Stop, Pause and Resume, plus a factory that
 * builds it from a configured type name. QuartzServer's constructor may silence Quartz logging and
 * then blocks until the scheduler exists. Start and Stop log their outcome and swallow exceptions,
 * while Pause and Resume begin their call and discard the returned task. QuartzServerFactory
 * creates the configured type by reflection, which runs that constructor, so a created server
 * already holds its scheduler. IQuartzServer names the same lifecycle members.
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
    /// <summary>
    /// QuartzNet中的服务管理者，服务器管理者具有创建、中止、暂停、消除服务等能力
    /// </summary>
    public class QuartzServer
    {
        public QuartzServer()
        {
            // The EnableQuartzLog setting must be present, since ToUpper is called on it. A
            // case-insensitive "false" swaps in NullLogProvider for the whole process.
            if (ConfigurationManager.AppSettings["EnableQuartzLog"].ToUpper().Equals("FALSE"))
                LogProvider.SetCurrentLogProvider(new NullLogProvider());
            Initialize().GetAwaiter().GetResult();
        }

        #region 初始化日志
        private static ILogFactory log4NetFactory =
            new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"),
                AppDescriptor.AppName);
        /// <summary>
        /// In a static initializer DeclaringType resolves to QuartzServer, so the logger is named
        /// after this class.
        /// </summary>
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        private ISchedulerFactory schedulerFactory;
        private IScheduler scheduler;

        /// <summary>
        /// Gets the object that can manager, monitor, and operate the scheduler.
        /// </summary>
        public virtual async Task Initialize()
        {
            // Failures are logged and thrown on, so that no server is made without a scheduler.
            try
            {
                // CreateSchedulerFactory runs first, because GetScheduler reads the field it sets.
                schedulerFactory = CreateSchedulerFactory();
                // ConfigureAwait(false) keeps the continuation off the caller's synchronization
                // context, so the constructor's blocking wait cannot deadlock on it.
                scheduler = await GetScheduler().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.Error($"Server initialization failed:{ex.Message}", ex);
                throw;
            }
        }

        protected virtual Task<IScheduler> GetScheduler()
        {
            return schedulerFactory.GetScheduler();
        }
        public virtual IScheduler Scheduler
        {
            get
            {
                return scheduler;
            }
        }

        protected virtual ISchedulerFactory CreateSchedulerFactory()
        {
            return new StdSchedulerFactory();
        }

        /// <summary>
        /// Blocks on the metadata task every time it is read.
        /// </summary>
        public int NumberOfJobsExecuted { get => scheduler.GetMetaData().Result.NumberOfJobsExecuted; }

        public virtual void Start()
        {
            try
            {
                // Start errors are logged as fatal but not rethrown.
                scheduler.Start().GetAwaiter().GetResult();
                logger.Info("Scheduler started successfully");
            }
            catch (Exception ex)
            {
                logger.Fatal($"Scheduler start failed: {ex.Message}", ex);
            }
        }

        public virtual void Stop()
        {
            try
            {
                // Returns once the running jobs have completed.
                scheduler.Shutdown(waitForJobsToComplete: true).GetAwaiter().GetResult();
                logger.Info("Scheduler shutdown complete");
            }
            catch (Exception ex)
            {
                logger.Error($"Scheduler stop failed: {ex.Message}", ex);
            }
        }

        public virtual void Dispose()
        {
        }

        public virtual void Pause()
        {
            // The returned task is discarded, so Pause returns without waiting for the triggers to
            // be paused.
            scheduler.PauseAll();
        }

        public void Resume()
        {
            scheduler.ResumeAll();
        }
    }

    /// <summary>
    /// 工厂类，通过配置文件读取服务组件类，并创建。
    /// </summary>
    public class QuartzServerFactory
    {
        #region 初始化日志
        private static ILogFactory log4NetFactory =
            new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"),
                AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        public static QuartzServer CreateServer()
        {
            // Type.GetType needs an assembly-qualified name unless the type is in this assembly or
            // mscorlib. With throwOnError set to true, an unknown name throws instead of returning
            // null.
            String serverType = Configuration.ServerImplementationType;

            Type type = Type.GetType(serverType, true);
            logger.Debug($"Creating new instance of server type '{serverType}'");
            // Activator.CreateInstance calls the public parameterless constructor, which builds
            // the scheduler. The cast throws InvalidCastException unless the type is QuartzServer
            // or derives from it.
            QuartzServer server = (QuartzServer)Activator.CreateInstance(type);
            logger.Debug("Instance successfully created");
            return server;
        }
    }

    /// <summary>
    /// Lifecycle contract matching QuartzServer's members, though QuartzServer does not declare
    /// that it implements it.
    /// </summary>
    public interface IQuartzServer
    {
        Task Initialize();

        void Start();

        void Stop();

        void Pause();

        void Resume();
    }
}
