/*
 * Starts and stops the background work in a fixed order: first the FluentScheduler jobs, then the
 * Quartz scheduler with its CrystalQuartz dashboard, then the self-hosted Web API. Start fills
 * CommonContainer before Quartz starts, so a job that fires at once can resolve its
 * implementation. Stop shuts the parts down in the reverse order and blocks on each one.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using Autofac;
using TELVOVIO.OpenCloudPrint.FluentScheduler;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.IOC;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.QuartzNet;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// 后台作业与HTTP服务的启停：FluentScheduler 的刷新缓存、模板、心跳作业，Quartz 调度器及其看板（CrystalQuartz），
    /// 以及 WebAPI 寄宿（http，默认 http://localhost:9112/）
    /// </summary>
    public static class BackgroundJobs
    {
        /// <summary>
        /// Static initialisers run before the class is first used, so the log configuration is
        /// loaded before Start logs anything.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static IQuartzNetService quartzNetService;
        private static ICrystalQuartzService crystalQuartzService;
        private static IWebApiOwinHost webApiOwinHost;

        /// <summary>
        /// 启动
        /// </summary>
        public static void Start()
        {
            //FluentScheduler 作业
            SchedulerManager.Initialize();
            SchedulerManager.StartRefreshCacheScheduler();
            SchedulerManager.StartTemplateScheduler();
            // A missing heartbeatInterval gives null, which Convert.ToInt32 turns into 0. A
            // non-numeric value throws here, before Quartz or the Web API start.
            SchedulerManager.StartHeartbeatScheduler(Convert.ToInt32(ConfigurationManager.AppSettings["heartbeatInterval"]));

            //Quartz：ClearLogJob 所用的实现
            var builder = new ContainerBuilder();
            builder.RegisterType<ClearLogJobImpl>().As<IClearLogJobImpl>().SingleInstance();
            CommonContainer.Container = builder.Build();
            try
            {
                quartzNetService = new QuartzNetService();
                quartzNetService.StartAsync().GetAwaiter().GetResult();
                // The dashboard takes the running scheduler, so it is built only after StartAsync
                // has returned. The interface types Scheduler as object, hence the cast.
                crystalQuartzService = new CrystalQuartzService((Quartz.IScheduler)quartzNetService.Scheduler);
                // Not awaited: if the dashboard fails, the continuation only logs it, and start-up
                // goes on.
                crystalQuartzService.StartCrystalQuartzAsync().ContinueWith(task => logger.Error(task.Exception), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the Web API still starts.
                logger.Error("Quartz start error:" + ex.Message);
            }

            //WebAPI 寄宿
            webApiOwinHost = new WebApiOwinHost();
            // Not awaited, and the bool result is dropped, so a hosting failure does not reach
            // Start.
            webApiOwinHost.StartOwinHostAsync();
        }

        /// <summary>
        /// 停止
        /// </summary>
        public static void Stop()
        {
            // The null checks cover a Stop call before Start has created that service.
            webApiOwinHost?.StopOwinHostAsync().Wait();
            crystalQuartzService?.StopCrystalQuartzAsync().Wait();
            quartzNetService?.StopAsync().Wait();
            SchedulerManager.Stop();
        }
    }
}
