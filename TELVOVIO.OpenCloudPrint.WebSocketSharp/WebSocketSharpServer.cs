/*
 * Hosts a websocket-sharp server on the configured or default address and serves the same
 * WebSocketSharpService behavior on both the lowercase and capitalised print paths. Constructors
 * only build and configure the server; StartAsync begins listening, while StopAsync stops it and
 * nulls the field, so a stopped instance can't be started again. Each connected session is
 * recorded in a static dictionary keyed by its session ID when it opens and removed when it
 * closes. Every non-empty incoming message, text or binary, is pushed with its session ID onto the
 * print queue of a print wrapper service resolved from the IOC container.
 */
using Autofac;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace TELVOVIO.OpenCloudPrint.WebSocketSharp
{
    public class WebSocketSharpServer : IWebSocketSharpServer
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory("Config\\log4net.config", AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private WebSocketServer WebSocketServer;

        /// <summary>
        /// Static and replaced by each constructor, so creating a second server discards the
        /// entries recorded through the first; keys are session IDs written by
        /// WebSocketSharpService.
        /// </summary>
        public static ConcurrentDictionary<string, IWebSocketSession> WebSocketSessionDict;

        public bool? IsListening => WebSocketServer?.IsListening;

        private string HostAddress = string.Empty;

        public WebSocketSharpServer()
        {
            WebSocketSessionDict = new ConcurrentDictionary<string, IWebSocketSession>();
            // The app setting is used whenever the key exists, even if its value is empty; the
            // other constructor also falls back to the default on an empty string.
            HostAddress = ConfigurationManager.AppSettings["InSecureWebsockSharpWebsocketServerHostAddress"] == null ? "ws://0.0.0.0:9113" : ConfigurationManager.AppSettings["InSecureWebsockSharpWebsocketServerHostAddress"];

            // Blocks until the server object is built and configured; it is not listening yet.
            InitializeAsync().GetAwaiter().GetResult();
        }

        public WebSocketSharpServer(string hostAddress)
        {
            WebSocketSessionDict = new ConcurrentDictionary<string, IWebSocketSession>();

            HostAddress = string.IsNullOrEmpty(hostAddress) ? "ws://0.0.0.0:9113" : hostAddress;

            InitializeAsync().GetAwaiter().GetResult();
        }

        private Task InitializeAsync()
        {
            return Task.Factory.StartNew(() =>
            {

                while (WebSocketServer != null)
                {

                    WebSocketServer.Stop();
                    WebSocketServer = null;
                }

                WebSocketServer = new WebSocketServer(HostAddress);
                WebSocketServer.KeepClean = false;//客户端断开链接情况 WebSocketSharp 不检查 KeepClean
                WebSocketServer.Log.Level = LogLevel.Info;
                // Both spellings are registered to the same behavior so a client may use either,
                // and each connection gets its own WebSocketSharpService instance.
                WebSocketServer.AddWebSocketService<WebSocketSharpService>("/print");
                WebSocketServer.AddWebSocketService<WebSocketSharpService>("/Print");
            });
        }

        public Task StartAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // The log line is reached only if Start returns without throwing; an exception
                // faults the returned task instead.
                WebSocketServer?.Start();

                logger.Warn($"{nameof(WebSocketSharpServer)} Listening: {HostAddress} {DateTime.Now}");
            });
        }

        public Task StopAsync()
        {
            return Task.Factory.StartNew(() =>
            {

                while (WebSocketServer != null)
                {
                    // Afterwards the field is null, so StartAsync does nothing until a new server
                    // object is constructed.
                    WebSocketServer?.Stop();
                    WebSocketServer = null;
                }
            });
        }

        public Task StartAsync(Action action)
        {
            return Task.Factory.StartNew(() =>
            {
                WebSocketServer?.Start();
                // action runs only after Start has returned, so the server is already listening
                // when it executes; a null action faults the task after the start.
                action.Invoke();
            });
        }

        public Task StopAsync(Action action)
        {
            return Task.Factory.StartNew(() =>
            {

                while (WebSocketServer != null)
                {
                    WebSocketServer?.Stop();
                    WebSocketServer = null;
                }
                // Invoked even when no server existed to stop.
                action.Invoke();
            });
        }
    }

    public class WebSocketSharpService : WebSocketBehavior
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory("Config\\log4net.config", AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        protected override void OnOpen()
        {
            // Looks up this connection's session in the service's session manager so it can be
            // stored for use outside the behavior.
            Sessions.TryGetSession(ID, out IWebSocketSession session);
            // AddOrUpdate lets a repeated ID replace the stored session instead of failing.
            WebSocketSharpServer.WebSocketSessionDict.AddOrUpdate(ID, session, (oldKey, oldValue) => session);

            logger.Info($"{nameof(WebSocketSharpService)} 客户端:{ID}  => {Context?.UserEndPoint.Address}:{Context?.UserEndPoint.Port} 建立连接,{DateTime.Now}");
        }

        protected override void OnClose(CloseEventArgs e)
        {
            Sessions.TryGetSession(ID, out IWebSocketSession session);
            // Removing by ID on close keeps the dictionary limited to currently open sessions.
            WebSocketSharpServer.WebSocketSessionDict.TryRemove(ID, out session);

            logger.Warn($"{nameof(WebSocketSharpService)} 连接关闭,{DateTime.Now}");
        }

        protected override void OnError(ErrorEventArgs e)
        {
            logger.Error($"{nameof(WebSocketSharpService)} Message:{e.Message},Exception:{e.Exception} {DateTime.Now.ToString()}");
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            string message = string.Empty;

            // Binary payloads are decoded as UTF-8, so a client may send its text either way;
            // frames that are neither leave message empty.
            if (e.IsBinary)
            {
                message = Encoding.UTF8.GetString(e.RawData);
            }

            if (e.IsText)
            {
                message = e.Data;
            }
            logger.Info($"接收到报文,来自:{ID} => {Context?.UserEndPoint.Address}:{Context?.UserEndPoint.Port} => {message} {DateTime.Now} ");

            // Empty payloads get an error reply on this connection and never reach the print
            // queue.
            if (string.IsNullOrEmpty(message))
            {
                var response = $"Telegram Is Null Or Empty {DateTime.Now}";
                logger.Error(response);
                Send(response);
            }
            else
            {
                Sessions.TryGetSession(ID, out IWebSocketSession session);

                // Resolved from the container for each message; ClientId is the same ID used as
                // the WebSocketSessionDict key.
                var printWrapperService = IOC.PrintContainer.Container.Resolve<Interfaces.Print.IPrintWrapperService>();

                if (printWrapperService != null)
                {
                    printWrapperService.PrintQueue.Enqueue(new Model.TelegramContext()
                    {
                        ClientId = ID,
                        Telegram = message
                    });
                }
            }
        }
    }
}
