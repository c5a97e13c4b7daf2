/*
 * Hosts the CrystalQuartz web dashboard for a Quartz scheduler in a self-hosted OWIN web app.
 * Starting disposes any host held in the CrystalQuartz field and then opens a new one at the
 * configured URL, so a restart replaces the old host rather than adding a second one. Stopping
 * disposes the held host. Both operations run on a thread-pool task, so callers must await the
 * returned task to know the host is up or down.
 */
using CrystalQuartz.Owin;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace TELVOVIO.OpenCloudPrint.QuartzNet
{
    public class CrystalQuartzService : ICrystalQuartzService
    {
        private readonly string CrystalQuartzUrl =
            string.IsNullOrEmpty(ConfigurationManager.AppSettings["CrystalQuartzUrl"])
                ? "http://localhost:9000/"
                : ConfigurationManager.AppSettings["CrystalQuartzUrl"];

        public CrystalQuartzService(Quartz.IScheduler scheduler)
        {
            Scheduler = scheduler;
        }

        public IDisposable CrystalQuartz;

        public Quartz.IScheduler Scheduler { get; set; }

        public Task StartCrystalQuartzAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                while (CrystalQuartz != null)
                {
                    CrystalQuartz.Dispose();
                    CrystalQuartz = null;
                }
                CrystalQuartz = Microsoft.Owin.Hosting.WebApp.Start(CrystalQuartzUrl, appBuilder =>
                {
                    // The dashboard gets a function, so it receives whatever the Scheduler
                    // property holds when that function is called.
                    appBuilder.UseCrystalQuartz(() => Scheduler);
                    // A missing setting converts to false. Text other than true or false throws
                    // FormatException inside the startup callback.
                    if (Convert.ToBoolean(ConfigurationManager.AppSettings["StartCrystalQuartz"]))
                    {
                        Process.Start($"{CrystalQuartzUrl.Replace("*", "localhost")}quartz");
                    }
                });
            });
        }

        public Task StopCrystalQuartzAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                while (CrystalQuartz != null)
                {
                    CrystalQuartz.Dispose();
                    CrystalQuartz = null;
                }
            });
        }

        private static ILogFactory log4NetFactory =
            new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"),
                AppDescriptor.AppName);

        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
