/*
 * Connects to the program's own WebSocket server on the local machine. The constructor builds the
 * address from the cached port setting and creates the WebSocket4Net client. It passes each
 * incoming message on to DataReceived and logs each error. ConnectAsync and CloseAsync run Open
 * and Close on a pool task, and Send writes straight to the client, so the connection must be open
 * first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient;
using WebSocket4Net;

namespace TELVOVIO.OpenCloudPrint.SuperSocketWebSocket
{
    /// <summary>
    /// A WebSocket4Net client of the program's own socket (ws://127.0.0.1 on the "port" setting,
    /// 9113 when unset, as FleckWebSocketService listens). DataReceived hands on each text frame.
    /// </summary>
    public class WebSocket4NetClient
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private WebSocket WebSocketClient;

        private string HostAddress;

        public event Action<string> DataReceived;

        /// <summary>
        /// Returns the client's state rather than a bool; callers compare it with
        /// WebSocketState.Open.
        /// </summary>
        public WebSocketState IsAlive
        {
            get { return WebSocketClient.State; }
        }

        public WebSocket4NetClient()
        {
            // An unset or empty port setting falls back to 9113.
            string port = CachUtile.GetValue("port");
            if (string.IsNullOrEmpty(port))
            {
                port = "9113";
            }
            HostAddress = "ws://127.0.0.1:" + port;
            WebSocketClient = new WebSocket(HostAddress);
            // Only handlers already subscribed when a message arrives receive it.
            WebSocketClient.MessageReceived += (s, e) => DataReceived?.Invoke(e.Message);
            // Errors are only logged and never reach the caller.
            WebSocketClient.Error += (s, e) => logger.Error(string.Format("{0} {1}", HostAddress, e.Exception));
        }

        public Task ConnectAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                WebSocketClient.Open();
                logger.Info(string.Format("WebSocket4NetClient Connect {0} {1}", HostAddress, DateTime.Now));
            });
        }

        public Task CloseAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                WebSocketClient.Close();
            });
        }

        public void Send(string message)
        {
            WebSocketClient.Send(message);
        }
    }
}
