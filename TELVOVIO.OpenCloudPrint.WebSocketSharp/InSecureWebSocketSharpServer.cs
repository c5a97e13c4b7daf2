/*
 * Hosts a plain ws websocket-sharp server that serves InsecureWebSocketSharpService on both /Print
 * and /print and can push text replies to connected clients. A constructor fixes the listen
 * address and builds the server before returning. StartAsync starts it, and StopAsync stops and
 * discards it; each has an overload that runs a callback afterwards. Each service instance records
 * its open session in the static WebSocketSessionDict under its session ID and removes it on
 * close, and Send looks that ID up to reply. The dictionary is static and is replaced whenever any
 * instance is constructed.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Reflection;
using System.Threading.Tasks;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace TELVOVIO.OpenCloudPrint.WebSocketSharp
{
    public class InSecureWebSocketSharpServer : IInSecureWebSocketSharpServer
    {
        /// <summary>
        /// log4NetFactory
        /// </summary>
        static ILogFactory log4NetFactory = new Log4NetFactory("Config\\log4net.config", AppDescriptor.AppName);

        /// <summary>
        /// logger
        /// </summary>
        static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// WebSocketServer
        /// </summary>
        private WebSocketServer WebSocketServer;

        /// <summary>
        /// IsListening
        /// </summary>
        public bool? IsListening => WebSocketServer?.IsListening;

        /// <summary>
        /// WebSocketSessionDict
        /// </summary>
        public static ConcurrentDictionary<string, IWebSocketSession> WebSocketSessionDict;

        /// <summary>
        /// HostAddress
        /// </summary>
        string HostAddress = string.Empty;

        /// <summary>
        /// Constructors WebSocketServer Address From ConfigurationManager['WebsockSharpInSecureWebsocketServerHostAddress']
        /// </summary>
        public InSecureWebSocketSharpServer()
        {
            // Each construction replaces the static dictionary, so sessions recorded before
            // another instance is built can no longer be reached through Send.
            WebSocketSessionDict = new ConcurrentDictionary<string, IWebSocketSession>();
            // Only a missing key selects the default listen address; an empty configured value is
            // used as is.
            HostAddress = ConfigurationManager.AppSettings["WebsockSharpInSecureWebsocketServerHostAddress"] == null ? "ws://0.0.0.0:9115" : ConfigurationManager.AppSettings["WebsockSharpInSecureWebsocketServerHostAddress"];
            // Blocks until the server exists with its services registered; it does not start
            // listening.
            InitializeAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Constructors WebSocketServer Specified Address
        /// </summary>
        /// <param name="hostAddress"></param>
        public InSecureWebSocketSharpServer(string hostAddress)
        {
            WebSocketSessionDict = new ConcurrentDictionary<string, IWebSocketSession>();
            // Null or empty selects the default listen address.
            HostAddress = string.IsNullOrEmpty(hostAddress) ? "ws://0.0.0.0:9115" : hostAddress;
            InitializeAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// InitializeAsync
        /// </summary>
        /// <returns></returns>
        private Task InitializeAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // The body runs at most once: any earlier server is stopped and dropped before a
                // new one is built.
                while (WebSocketServer != null)
                {
                    WebSocketServer.Stop();
                    WebSocketServer = null;
                }

                // With KeepClean false, websocket-sharp does not periodically sweep inactive
                // sessions, so an entry stays registered until its connection closes.
                WebSocketServer = new WebSocketServer(HostAddress) { KeepClean = false };
                WebSocketServer.Log.Level = LogLevel.Info;
                // Registering both spellings lets clients connect with either casing of the path;
                // sessions from both paths go into the same static dictionary.
                WebSocketServer.AddWebSocketService<InsecureWebSocketSharpService>("/Print");
                WebSocketServer.AddWebSocketService<InsecureWebSocketSharpService>("/print");
            });
        }

        /// <summary>
        /// StartAsync
        /// </summary>
        /// <returns></returns>
        public Task StartAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // After StopAsync the field is null, so this does nothing, because nothing public
                // rebuilds the server.
                WebSocketServer?.Start();
                // IsListening is logged so the line shows whether Start took effect; it is null
                // when the server was already discarded.
                logger.Warn(string.Format("{0} Listening: {1} {2} {3}", "InSecureWebSocketSharpServer", HostAddress, System.DateTime.Now, IsListening));
            });
        }

        /// <summary>
        /// StopAsync
        /// </summary>
        /// <returns></returns>
        public Task StopAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // Stops once and clears the field, after which IsListening returns null and
                // StartAsync does nothing.
                while (WebSocketServer != null)
                {
                    WebSocketServer?.Stop();
                    WebSocketServer = null;
                }
            });
        }

        /// <summary>
        /// StartAsync
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public Task StartAsync(Action action)
        {
            return Task.Factory.StartNew(() =>
            {
                WebSocketServer?.Start();
                // The callback runs after Start returns; a null action throws inside the task and
                // faults it, unlike Send, which accepts null.
                action.Invoke();
            });
        }

        /// <summary>
        /// StopAsync
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public Task StopAsync(Action action)
        {
            return Task.Factory.StartNew(() =>
            {
                while (WebSocketServer != null)
                {
                    WebSocketServer?.Stop();
                    WebSocketServer = null;
                }
                // The callback runs after teardown, even when the server was already gone.
                action.Invoke();
            });
        }

        /// <summary>
        /// Send text data
        /// </summary>
        /// <param name="sessionId">sessionId</param>
        /// <param name="reponse">reponse</param>
        /// <param name="action">action</param>
        /// <returns></returns>
        public async Task Send(string sessionId, string reponse, Action action)
        {
            await Task.Factory.StartNew(() =>
            {
                // An unknown or already closed session ID skips the send without error, yet the
                // callback still runs, so the caller cannot tell whether the reply went out.
                if (WebSocketSessionDict.Keys.Contains(sessionId))
                {
                    // The string overload sends a text frame on that session's own socket.
                    WebSocketSessionDict[sessionId].Context.WebSocket.Send(reponse);
                    logger.Info(string.Format("Send Reponse to {0} : {1} {2}", sessionId, reponse, DateTime.Now));
                }
                action?.Invoke();
            });
        }
    }
}
