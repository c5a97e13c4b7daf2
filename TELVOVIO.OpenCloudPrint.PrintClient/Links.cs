using System;
using System.IO;
using System.Reflection;
using Autofac;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Interfaces.Print;
using TELVOVIO.OpenCloudPrint.Interfaces.WebSocket;
using TELVOVIO.OpenCloudPrint.IOC;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using TELVOVIO.OpenCloudPrint.WebSocketSharp;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// The links the start sets up: the print queues and the socket servers that feed them. Call
    /// Start once, after the mediator container and the settings cache are filled.
    /// </summary>
    public static class Links
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The plain ws server; no container holds it, so it is kept here.
        /// </summary>
        public static IInSecureWebSocketSharpServer InSecureServer { get; private set; }

        /// <summary>
        /// 1. the installed printers into the "printers" cache; 2. one print queue per printer,
        /// named by the printer, and the unnamed default queue, each started; 3. the Fleck server
        /// (cache "port", default 9113) and the secure server (WebsockSharpSecureWebsocketServerHostAddress,
        /// default wss on 9114, Config\localhost.pfx) into their containers; 4. the Fleck, secure
        /// and insecure (WebsockSharpInSecureWebsocketServerHostAddress, default ws on 9115)
        /// servers started. A server that fails is logged and the others go on.
        /// </summary>
        public static void Start()
        {
            var printers = PrintNames.GetLocalPrinter();
            CachUtile.Add(CommonFileds.PRINTERS, string.Join(",", printers));

            var printBuilder = new ContainerBuilder();
            foreach (var printer in printers)
            {
                if (printer != null)
                {
                    printBuilder.RegisterInstance(new PrintWrapperService(printer)).Named<IPrintWrapperService>(printer);
                }
            }
            printBuilder.RegisterInstance(new PrintWrapperService()).As<IPrintWrapperService>();
            PrintContainer.Container = printBuilder.Build();
            foreach (var printer in printers)
            {
                if (printer != null)
                {
                    PrintContainer.Container.ResolveNamed<IPrintWrapperService>(printer).StartAsync();
                }
            }
            PrintContainer.Container.Resolve<IPrintWrapperService>().StartAsync();
            logger.Info("Print queues started: " + string.Join(",", printers) + " and the default queue.");

            var fleckBuilder = new ContainerBuilder();
            fleckBuilder.Register(c => new FleckWebSocketService()).As<IFleckWebSocketService>().SingleInstance();
            FleckContainer.Container = fleckBuilder.Build();

            var secureBuilder = new ContainerBuilder();
            secureBuilder.Register(c => new SecureWebSocketSharpServer()).As<ISecureWebSocketSharpServer>().SingleInstance();
            WebSocketSharpSecureServerContainer.Container = secureBuilder.Build();

            try
            {
                FleckContainer.Container.Resolve<IFleckWebSocketService>().StartAsync(null).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                logger.Error("WS Service start error " + ex.Message);
            }

            try
            {
                WebSocketSharpSecureServerContainer.Container.Resolve<ISecureWebSocketSharpServer>().StartAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                logger.Error("SecureWebSocketSharpServer start error " + ex.Message);
            }

            try
            {
                InSecureServer = new InSecureWebSocketSharpServer();
                InSecureServer.StartAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                logger.Error("InSecureWebSocketSharpServer start error " + ex.Message);
            }
        }
    }
}
