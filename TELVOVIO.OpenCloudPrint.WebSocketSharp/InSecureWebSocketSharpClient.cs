/*
 * Wraps a websocket-sharp client socket that talks plain ws to a server's /Print path and logs
 * each of the four events it raises. A constructor picks the host address from app settings, an
 * argument or a built-in default, and builds the socket and its handlers before returning.
 * ConnectAsync then opens the socket, and the Send and SendAsync overloads write to it only while
 * it is alive. CloseAsync unhooks and discards it. Received data is only logged, never handed to
 * callers. Every member works through the single WebSocketClient field, which is null after
 * CloseAsync, and nothing public rebuilds it.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Threading.Tasks;
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using WebSocketSharp;

namespace TELVOVIO.OpenCloudPrint.WebSocketSharp
{
    public class InSecureWebSocketSharpClient : IInSecureWebSocketSharpClient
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
        /// WebSocketClient
        /// </summary>
        private WebSocket WebSocketClient;

        /// <summary>
        /// IsAlive
        /// </summary>
        public bool IsAlive
        {
            get
            {
                // Reports false rather than throwing when the socket was never built or was
                // discarded by CloseAsync; otherwise it passes on websocket-sharp's own liveness
                // check.
                if (WebSocketClient == null)
                {
                    return false;
                }
                return WebSocketClient.IsAlive;
            }
        }

        /// <summary>
        /// HostAddress
        /// </summary>
        string HostAddress = string.Empty;

        /// <summary>
        /// Constructors WebSocketServer Address From ConfigurationManager['WebsockSharpInSecureWebsocketServerAddress']
        /// </summary>
        public InSecureWebSocketSharpClient()
        {
            // Only a missing AppSettings key selects the default, so an empty configured value is
            // kept as is; the other constructor also treats an empty argument as missing.
            HostAddress = ConfigurationManager.AppSettings["WebsockSharpInSecureWebsocketServerAddress"] == null ? "ws://127.0.0.1:9115" : ConfigurationManager.AppSettings["WebsockSharpInSecureWebsocketServerAddress"];
            // Blocks until the socket exists with its handlers attached, so the instance is ready
            // for ConnectAsync when the constructor returns; an exception thrown while building it
            // surfaces here.
            InitializeAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Constructors Specified WebSocketServer Address
        /// </summary>
        /// <param name="hostAddress">hostAddress</param>
        public InSecureWebSocketSharpClient(string hostAddress)
        {
            // Null and empty both select the built-in default address.
            HostAddress = string.IsNullOrEmpty(hostAddress) ? "ws://127.0.0.1:9115" : hostAddress;
            InitializeAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// InitializeAsync
        /// </summary>
        /// <returns></returns>
        private Task InitializeAsync()
        {
            // Runs on a thread-pool task, but only the constructors call it and both wait for it,
            // so its steps finish before any other member can run.
            return Task.Factory.StartNew(() =>
            {
                // The body runs at most once, because it ends by setting the field to null; it
                // tears down any earlier socket before a new one replaces it.
                while (WebSocketClient != null)
                {
                    // Removing freshly created delegates works because delegate equality compares
                    // target and method, so these match the ones added below.
                    WebSocketClient.OnOpen -= new EventHandler(WebSocketClient_OnOpen);
                    WebSocketClient.OnClose -= new EventHandler<CloseEventArgs>(WebSocketClient_OnClose);
                    WebSocketClient.OnMessage -= new EventHandler<MessageEventArgs>(WebSocketClient_OnMessage);
                    WebSocketClient.OnError -= new EventHandler<ErrorEventArgs>(WebSocketClient_OnError);
                    WebSocketClient.Close();
                    WebSocketClient = null;
                }
                // The path is appended directly to the host address, so the address must not end
                // in a slash; an address made of scheme, host and port gains /Print as its path.
                WebSocketClient = new WebSocket(HostAddress + "/Print");
                // Limits websocket-sharp's own log output to Info and above.
                WebSocketClient.Log.Level = LogLevel.Info;
                // Handlers are attached before ConnectAsync can run, so the first open of the
                // connection is logged.
                WebSocketClient.OnOpen += new EventHandler(WebSocketClient_OnOpen);
                WebSocketClient.OnClose += new EventHandler<CloseEventArgs>(WebSocketClient_OnClose);
                WebSocketClient.OnMessage += new EventHandler<MessageEventArgs>(WebSocketClient_OnMessage);
                WebSocketClient.OnError += new EventHandler<ErrorEventArgs>(WebSocketClient_OnError);
            });
        }

        /// <summary>
        /// WebSocketClient_OnError
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebSocketClient_OnError(object sender, ErrorEventArgs e)
        {
            // Errors are only logged; the socket is neither reset nor reconnected here.
            logger.Error(string.Format("Message:{0},Exception:{1} {2}", e.Message, e.Exception, DateTime.Now.ToString()));
        }

        /// <summary>
        /// WebSocketClient_OnMessage
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebSocketClient_OnMessage(object sender, MessageEventArgs e)
        {
            // Text payloads are logged as received and binary payloads as hex through
            // DataConversion; a message that is neither logs nothing.
            if (e.IsText)
            {
                logger.Info("Received :" + e.Data + " " + DateTime.Now.ToString());

            }
            if (e.IsBinary)
            {
                logger.Info("Received :" + DataConversion.ByteArrayToHexString(e.RawData) + " " + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// WebSocketClient_OnClose
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WebSocketClient_OnClose(object sender, CloseEventArgs e)
        {
            // WasClean shows whether the closing handshake completed; the close is only logged and
            // nothing here starts a reconnect.
            logger.Warn(string.Format("Code:{0},Reason:{1},WasClean:{2},{3}", e.Code, e.Reason, e.WasClean, DateTime.Now.ToString()));
        }

        /// <summary>
        /// WebSocketClient_OnOpen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebSocketClient_OnOpen(object sender, EventArgs e)
        {
            logger.Info("WebSocketClient Connect WebSocketServer Successfully " + DateTime.Now.ToString());
        }

        /// <summary>
        /// ConnectAsync
        /// </summary>
        /// <returns></returns>
        public Task ConnectAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // Connect blocks this pool thread until the handshake ends; after CloseAsync the
                // field is null and the call does nothing.
                WebSocketClient?.Connect();
                // Written once Connect returns, so it does not confirm the connection; only the
                // OnOpen handler does.
                logger.Warn(string.Format("{0} Connect {1} {2}", "InSecureWebSocketSharpClient", HostAddress, DateTime.Now));

            });
        }

        /// <summary>
        /// Send
        /// </summary>
        /// <param name="message"></param>
        public void Send(byte[] message)
        {
            // A message is dropped without error when the socket is missing or not open, so
            // callers who need to know must check IsAlive first.
            if (WebSocketClient?.IsAlive == true)
            {
                WebSocketClient?.Send(message);
            }
        }

        /// <summary>
        /// Send
        /// </summary>
        /// <param name="message"></param>
        public void Send(string message)
        {
            if (WebSocketClient?.IsAlive == true)
            {
                // The string is encoded as UTF-8 and sent through the byte overload, so it travels
                // as a binary frame; the services in these files decode binary payloads as UTF-8
                // and read the same text.
                WebSocketClient?.Send(System.Text.Encoding.UTF8.GetBytes(message));
            }
        }

        /// <summary>
        /// SendAsync
        /// </summary>
        /// <param name="message"></param>
        /// <param name="action"></param>
        public void SendAsync(byte[] message, Action<bool> action)
        {
            if (WebSocketClient?.IsAlive == true)
            {
                // The callback receives websocket-sharp's success flag, but when the socket is not
                // alive it is never invoked, so callers cannot rely on it firing.
                WebSocketClient?.SendAsync(message, action);
            }
        }

        /// <summary>
        /// SendAsync
        /// </summary>
        /// <param name="message"></param>
        /// <param name="action"></param>
        public void SendAsync(string message, Action<bool> action)
        {
            if (WebSocketClient?.IsAlive == true)
            {
                // Same UTF-8 binary-frame encoding as Send(string), and the same silent skip of
                // the callback when the socket is not alive.
                WebSocketClient?.SendAsync(System.Text.Encoding.UTF8.GetBytes(message), action);
            }
        }

        /// <summary>
        /// SendAsync
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public Task SendAsync(byte[] message)
        {
            // Wraps the blocking Send in a task that completes normally even when the message was
            // dropped because the socket was not alive.
            return Task.Factory.StartNew(() =>
            {
                if (WebSocketClient?.IsAlive == true)
                {
                    WebSocketClient?.Send(message);
                }
            });
        }

        /// <summary>
        /// SendAsync
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public Task SendAsync(string message)
        {
            return Task.Factory.StartNew(() =>
            {
                if (WebSocketClient?.IsAlive == true)
                {
                    // Goes out as UTF-8 bytes in a binary frame, like Send(string).
                    WebSocketClient?.Send(System.Text.Encoding.UTF8.GetBytes(message));
                }
            });
        }

        /// <summary>
        /// CloseAsync
        /// </summary>
        /// <returns></returns>
        public Task CloseAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // Handlers are removed before Close, so the close raised by this call is not
                // logged by WebSocketClient_OnClose. The loop runs once and leaves the field null,
                // after which IsAlive is false and every send or connect does nothing.
                while (WebSocketClient != null)
                {
                    WebSocketClient.OnOpen -= new EventHandler(WebSocketClient_OnOpen);
                    WebSocketClient.OnClose -= new EventHandler<CloseEventArgs>(WebSocketClient_OnClose);
                    WebSocketClient.OnMessage -= new EventHandler<MessageEventArgs>(WebSocketClient_OnMessage);
                    WebSocketClient.OnError -= new EventHandler<ErrorEventArgs>(WebSocketClient_OnError);
                    WebSocketClient.Close();
                    WebSocketClient = null;
                }
            });
        }
    }
}
