/*
 * Handles each client session of the wss server. On open it copies the session into
 * SecureWebSocketSharpServer.WebSocketSessionDict, on close it removes it, and errors are logged.
 * Each incoming message becomes a telegram string. A non-empty telegram is queued, tagged with the
 * session ID, on the print queue of the IPrintWrapperService taken from PrintContainer. An empty
 * telegram gets an error text sent back. Exceptions in message handling are logged rather than
 * propagated.
 */
using Autofac;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Interfaces.Print;
using TELVOVIO.OpenCloudPrint.IOC;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;
using System;
using System.Reflection;
using System.Text;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace TELVOVIO.OpenCloudPrint.WebSocketSharp
{
    public class SecureWebSocketSharpService : WebSocketBehavior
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
        /// OnOpen
        /// </summary>
        protected override void OnOpen()
        {
            // The session is stored under this connection's ID and replaces any earlier entry with
            // the same key, so the server's Send can reach this client.
            Sessions.TryGetSession(ID, out IWebSocketSession session);
            SecureWebSocketSharpServer.WebSocketSessionDict.AddOrUpdate(ID, session, (oldKey, oldValue) => session);
            logger.Info(string.Format("{0} 客户端:{1}  => {2}:{3} 建立连接,{4}", "SecureWebSocketSharpService", ID, Context?.UserEndPoint.Address, Context?.UserEndPoint.Port, DateTime.Now));
        }

        /// <summary>
        /// OnClose
        /// </summary>
        /// <param name="e">CloseEventArgs</param>
        protected override void OnClose(CloseEventArgs e)
        {
            Sessions.TryGetSession(ID, out IWebSocketSession session);
            // After removal, replies addressed to this ID are skipped by the server's Send.
            SecureWebSocketSharpServer.WebSocketSessionDict.TryRemove(ID, out session);
            logger.Warn(string.Format("{0} 连接关闭,{1}", "SecureWebSocketSharpService", DateTime.Now));
        }

        /// <summary>
        /// OnError
        /// </summary>
        /// <param name="e">ErrorEventArgs</param>
        protected override void OnError(ErrorEventArgs e)
        {
            logger.Error(string.Format("{0} Message:{1},Exception:{2} {3}", "SecureWebSocketSharpService", e.Message, e.Exception, DateTime.Now.ToString()));
        }

        /// <summary>
        ///  OnMessage
        /// </summary>
        /// <param name="e">MessageEventArgs</param>
        protected override void OnMessage(MessageEventArgs e)
        {
            // Any exception while decoding, replying or resolving and queuing is caught below and
            // logged, so one bad message does not escape the handler.
            try
            {
                string telegram = string.Empty;
                // Binary payloads are decoded as UTF-8, matching how the clients in these files
                // send strings; text payloads are used as received.
                if (e.IsBinary)
                {
                    telegram = Encoding.UTF8.GetString(e.RawData);
                }

                if (e.IsText)
                {
                    telegram = e.Data;
                }

                logger.Info(string.Format("接收到报文,来自:{0} => {1}:{2} => {3} {4}", ID, Context?.UserEndPoint.Address, Context?.UserEndPoint.Port, telegram, DateTime.Now));

                // Empty payloads, and any message that is neither text nor binary, end here: the
                // error text goes back to this client and nothing is queued.
                if (string.IsNullOrEmpty(telegram))
                {
                    var msg = string.Format("Telegram Is Null Or Empty {0}", DateTime.Now);
                    logger.Error(msg);
                    Send(msg);
                    return;
                }

                Sessions.TryGetSession(ID, out IWebSocketSession webSocketSession);

                // The print service is resolved from the shared container on every message rather
                // than kept in a field.
                var printWrapperService = PrintContainer.Container.Resolve<IPrintWrapperService>();
                if (printWrapperService != null)
                {
                    // ClientId carries this session's ID, the key OnOpen stored the session under,
                    // so whoever drains the queue can route a reply through the server's Send.
                    printWrapperService.PrintQueue.Enqueue(new TelegramContext() { ClientId = ID, Telegram = telegram });
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
