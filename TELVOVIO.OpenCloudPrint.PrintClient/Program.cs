using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autofac;
using MediatR;
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.FluentScheduler;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Interfaces.Logging;
using TELVOVIO.OpenCloudPrint.IOC.MediatorContainer;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Mediator;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using TELVOVIO.OpenCloudPrint.PrintClient.UI;
using TELVOVIO.OpenCloudPrint.PrintClient.Win;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// The start: the data file, the settings cache, the main window and the mediator bound to it,
    /// the print queues and sockets, the print log, the background jobs and the Web API host.
    /// </summary>
    public static class Program
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var mainForm = Start();
            Application.Run(mainForm);
            BackgroundJobs.Stop();
            logger.Info("Print client stopped.");
        }

        /// <summary>
        /// Sets everything going and hands back the main window.
        /// </summary>
        public static MainForm Start()
        {
            logger.Info("Print client starting.");
            DbSchema.CreateMissingTables();
            // The dict settings are read from the cache from here on.
            new RefreshCacheScheduler().Execute();
            new TemplateProcess().InitialCacheList();

            var mainForm = new MainForm();
            mainForm.AddWindow("Telegram test tool", () => new TextViewerWin());
            mainForm.AddWindow("Settings", () => new Settings());
            mainForm.AddWindow("Update", () => new UpdateWin());
            mainForm.AddWindow("Component download", () => new DownloadForm());
            RegisterMediator(mainForm);

            Links.Start();
            ISmartlog smartlog = new SmartlogService();
            // Its loop keeps the calling thread.
            Task.Factory.StartNew(() => smartlog.StartAsync(), TaskCreationOptions.LongRunning);
            BackgroundJobs.Start();
            return mainForm;
        }

        /// <summary>
        /// The mediator whose job and message notifications land in the main window.
        /// </summary>
        public static void RegisterMediator(MainForm mainForm)
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<MediatR.Mediator>().As<IMediator>().SingleInstance();
            builder.Register<ServiceFactory>(context =>
            {
                var componentContext = context.Resolve<IComponentContext>();
                return type => componentContext.Resolve(type);
            });
            builder.RegisterInstance(new PrintJobHandler(mainForm.PrintJobGrid)).As<INotificationHandler<PrintJobNotification>>();
            builder.RegisterInstance(new MessageNotificationHandler(mainForm.StatusLabel)).As<INotificationHandler<MessageNotification>>();
            MediatRContainer.Container = builder.Build();
        }
    }
}
