using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Autofac;
using MediatR;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.IOC.MediatorContainer;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Mediator;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// The start: the data file, the settings cache, the mediator bound to the main window, then
    /// the main window.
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
            logger.Info("Print client starting.");
            DbSchema.CreateMissingTables();

            var mainForm = new MainForm();
            RegisterMediator(mainForm);
            Application.Run(mainForm);
            logger.Info("Print client stopped.");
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
