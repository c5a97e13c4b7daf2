/*
 * Wraps one websocket-sharp client connection whose URL is the configured or default host address
 * with "/Service" appended. Each constructor picks the address, then blocks until InitializeAsync
 * has created the socket and attached the four logging handlers, but no connection is made until
 * ConnectAsync runs. Every send overload checks IsAlive first and drops the message when the
 * socket is missing or not open. CloseAsync detaches the handlers, closes and nulls the socket,
 * after which sends do nothing and IsAlive is null.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using System;
using System.Configuration;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using WebSocketSharp;

namespace TELVOVIO.OpenCloudPrint.WebSocketSharp
{
    public class WebSocketSharpClient : IWebSocketSharpClient
    {
        /// <summary>
        /// Static, so every instance of this class writes through the same logger.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory("Config\\log4net.config", AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null before initialization finishes and after CloseAsync; members use null-conditional
        /// access so both states don't throw.
        /// </summary>
        private WebSocket WebSocketClient;

        /// <summary>
        /// Null when no socket exists; otherwise the library's liveness check of the current
        /// connection.
        /// </summary>
        public bool? IsAlive => WebSocketClient?.IsAlive;

        private string HostAddress = string.Empty;

        public WebSocketSharpClient()
        {
            // The app setting is used whenever the key exists, even if its value is empty, whereas
            // the other constructor also falls back to the default on an empty string.
            HostAddress = ConfigurationManager.AppSettings["WebsockSharpInSecureWebsocketServerHostAddress"] == null ? "ws://127.0.0.1:9115" : ConfigurationManager.AppSettings["WebsockSharpInSecureWebsocketServerHostAddress"];

            // Blocks the calling thread until a pool thread has built the socket; on return it
            // exists but is not connected.
            InitializeAsync().GetAwaiter().GetResult();
        }

        public WebSocketSharpClient(string hostAddress)
        {
            HostAddress = string.IsNullOrEmpty(hostAddress) ? "ws://127.0.0.1:9115" : hostAddress;

            InitializeAsync().GetAwaiter().GetResult();
        }

        private Task InitializeAsync()
        {
            return Task.Factory.StartNew(() =>
            {

                // Any earlier socket is torn down first, with handlers removed before Close so its
                // close event isn't logged through this instance.
                while (WebSocketClient != null)
                {
                    WebSocketClient.OnOpen -= WebSocketClient_OnOpen;
                    WebSocketClient.OnClose -= WebSocketClient_OnClose;
                    WebSocketClient.OnMessage -= WebSocketClient_OnMessage;
                    WebSocketClient.OnError -= WebSocketClient_OnError;
                    WebSocketClient.Close();

                    WebSocketClient = null;
                }

                // The service path is appended here, so the setting must hold only scheme, host
                // and port; a trailing slash in it would produce a double slash before Service.
                WebSocketClient = new WebSocket(HostAddress + "/Service");
                WebSocketClient.Log.Level = LogLevel.Info;

                WebSocketClient.OnOpen += WebSocketClient_OnOpen;
                WebSocketClient.OnClose += WebSocketClient_OnClose;
                WebSocketClient.OnMessage += WebSocketClient_OnMessage;
                WebSocketClient.OnError += WebSocketClient_OnError;
            });
        }

        private void WebSocketClient_OnError(object sender, ErrorEventArgs e)
        {
            logger.Error($"Message:{e.Message},Exception:{e.Exception} {DateTime.Now.ToString()}");
        }

        private void WebSocketClient_OnMessage(object sender, MessageEventArgs e)
        {
            // Every incoming frame is logged as a hex string of its raw bytes, whatever its frame
            // type.
            logger.Info($"Received RawData:{Common.DataConversion.ByteArrayToHexString(e.RawData)} {DateTime.Now.ToString()}");
            if (e.IsText)
            {


            }
            if (e.IsBinary)
            {

            }
            else if (e.IsPing)
            {

            }
        }

        private void WebSocketClient_OnClose(object sender, CloseEventArgs e)
        {
            logger.Warn($"Code:{e.Code},Reason:{e.Reason},WasClean:{e.WasClean},{DateTime.Now.ToString()}");
        }

        private void WebSocketClient_OnOpen(object sender, EventArgs e)
        {
            logger.Info($"WebSocketClient Connect WebSocketServer Successfully {DateTime.Now.ToString()}");
        }

        public Task ConnectAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // Connect blocks, so it runs on a pool thread; the warning below is written once
                // Connect returns, whether or not the connection opened.
                WebSocketClient?.Connect();

                logger.Warn($"{nameof(WebSocketSharpClient)} Connect {HostAddress} {DateTime.Now}");
            });
        }

        public void Send(byte[] message)
        {
            // Messages sent while the socket is not open are dropped, with no error and no
            // queueing.
            if (WebSocketClient?.IsAlive == true)
            {
                WebSocketClient?.Send(message);
            }
        }

        public void Send(string message)
        {
            if (WebSocketClient?.IsAlive == true)
            {
                // The string is converted to UTF-8 bytes, so it goes out as a binary frame rather
                // than a text frame.
                WebSocketClient?.Send(Encoding.UTF8.GetBytes(message));
            }
        }

        public void SendAsync(byte[] message, Action<bool> action)
        {
            if (WebSocketClient?.IsAlive == true)
            {
                // When the socket is not alive the message is dropped and action is not invoked.
                WebSocketClient?.SendAsync(message, action);
            }
        }

        public void SendAsync(string message, Action<bool> action)
        {
            if (WebSocketClient?.IsAlive == true)
            {
                WebSocketClient?.SendAsync(Encoding.UTF8.GetBytes(message), action);
            }
        }

        public Task SendAsync(byte[] message)
        {
            // Runs the blocking Send on a pool thread; the task completes when Send returns and
            // surfaces no send result.
            return Task.Factory.StartNew(() =>
            {
                if (WebSocketClient?.IsAlive == true)
                {
                    WebSocketClient?.Send(message);
                }
            });
        }

        public Task SendAsync(string message)
        {
            return Task.Factory.StartNew(() =>
            {
                if (WebSocketClient?.IsAlive == true)
                {
                    WebSocketClient?.Send(Encoding.UTF8.GetBytes(message));
                }
            });
        }

        /// <summary>
        /// Same teardown as in InitializeAsync without creating a new socket; a second call finds
        /// the field already null and does nothing.
        /// </summary>
        public Task CloseAsync()
        {
            return Task.Factory.StartNew(() =>
            {

                while (WebSocketClient != null)
                {
                    WebSocketClient.OnOpen -= WebSocketClient_OnOpen;
                    WebSocketClient.OnClose -= WebSocketClient_OnClose;
                    WebSocketClient.OnMessage -= WebSocketClient_OnMessage;
                    WebSocketClient.OnError -= WebSocketClient_OnError;
                    WebSocketClient.Close();

                    WebSocketClient = null;
                }
            });
        }
    }
}
