/*
 * Runs a WebSocket server on a configurable port and turns each incoming JSON message into a
 * TelegramContext placed on the print queue of a print wrapper service resolved by printer name.
 * The constructor builds the server object synchronously, but listening only begins when
 * StartAsync is called. Open connections are kept in a dictionary keyed by connection Id, which
 * the send methods read to reply to one client or to all of them. Messages with sys "jwms" and a
 * printType are first rewritten into the cloud-print request shape by TransJWMSTelegram and
 * ProcessJwmsPrintData. StopAsync disposes the server.
 */
using Fleck;
using Autofac;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Interfaces.Print;
using TELVOVIO.OpenCloudPrint.Interfaces.WebSocket;
using TELVOVIO.OpenCloudPrint.IOC;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    public class FleckWebSocketService : IFleckWebSocketService
    {

        /// <summary>
        /// Static, so one logger configuration is shared by every instance; the config path is
        /// resolved against the application base directory.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private WebSocketServer webSocketServer;
        private List<IWebSocketConnection> AllSockets;
        /// <summary>
        /// Keyed by the connection Id as a string, the same text as TelegramContext.ClientId, so a
        /// reply can be routed back with SendReponse(clientId, ...).
        /// </summary>
        public ConcurrentDictionary<string, IWebSocketConnection> WebSocketConnDict;
        /// <summary>
        /// Default port, replaced in InitializeWebSocketServer by the cached "port" value when one
        /// exists.
        /// </summary>
        private string Port = "9113";
        public FleckWebSocketService()
        {
            AllSockets = new List<IWebSocketConnection>();
           WebSocketConnDict = new ConcurrentDictionary<string, IWebSocketConnection>();
            GraphicsElementLocator.LoadGraphicsElementAsync();
            // Blocks until the server object exists, so StartAsync can use webSocketServer
            // straight after construction.
            InitializeWebSocketServer().GetAwaiter().GetResult();
        }

        private Task InitializeWebSocketServer()
        {
            return Task.Factory.StartNew(() =>
            {
                // Disposes any previous server before a new one is built; the loop body runs at
                // most once because it sets the field to null.
                while (webSocketServer != null)
                {
                    webSocketServer.Dispose();
                    webSocketServer = null;
                }
                FleckLog.Level = LogLevel.Debug;

                Port = CachUtile.GetValue("port");
                if (string.IsNullOrEmpty(Port))
                {
                    Port = "9113";
                }
                string userUrl = @"ws://0.0.0.0:" + Port;

                // The true argument enables dual-stack listening, and RestartAfterListenError has
                // Fleck resume listening after a listen failure.
                webSocketServer = new WebSocketServer(userUrl, true) { RestartAfterListenError = true };
                logger.Info("WS Service Initialized:" + userUrl + "!");
            });
        }

        /// <summary>
        /// Needs the server built by the constructor, so it is not valid after StopAsync has
        /// disposed it; action runs only after Start has returned.
        /// </summary>
        public Task StartAsync(Action action)
        {
            return Task.Factory.StartNew(() =>
            {
                // Fleck calls this handler once for each new connection, so the callbacks below
                // are attached per socket.
                webSocketServer.Start(socket =>
                {
                    socket.OnError = e =>
                    {
                        logger.Info("WS Service Error " + e.Message);
                    };

                    socket.OnOpen = () =>
                    {
                        logger.Info(string.Format("Client【{0}】 => {1}:{2} connected", socket.ConnectionInfo.Id, socket.ConnectionInfo.ClientIpAddress, socket.ConnectionInfo.ClientPort));
                        AllSockets.Add(socket);
                        // AddOrUpdate replaces any existing entry with the same Id instead of
                        // failing on a duplicate key.
                        WebSocketConnDict.AddOrUpdate(string.Format("{0}", socket.ConnectionInfo.Id), socket, (oldKey, oldValue) => socket);
                    };

                    socket.OnClose = () =>
                    {
                        logger.Info(string.Format("Client【{0}】 => {1}:{2} closed", socket.ConnectionInfo.Id, socket.ConnectionInfo.ClientIpAddress, socket.ConnectionInfo.ClientPort));
                        AllSockets.Remove(socket);
                        // Removes the entry using the same string form of the Id that OnOpen used
                        // to add it.
                        WebSocketConnDict.TryRemove(string.Format("{0}", socket.ConnectionInfo.Id), out socket);
                    };

                    socket.OnMessage = message =>
                    {
                        try
                        {
                            //ignore empty message
                            if (string.IsNullOrEmpty(message) || message == "undefined")
                            {
                                // Empty text or the literal "undefined" gets a 503 reply and is
                                // never queued.
                                SendDomain objNull = new SendDomain("503", "false", "request telegram is null", "", "false", message, null, "");
                                socket.Send(JsonConvert.SerializeObject(objNull));
                                return;
                            }

                            // TelegramId is a new GUID in "N" format (32 hex digits, no hyphens)
                            // that ties the log lines for one request together.
                            TelegramContext MessageContext = new TelegramContext
                            {
                                ClientId = socket.ConnectionInfo.Id.ToString(),
                                Telegram = message,
                                TelegramId = Guid.NewGuid().ToString("N")
                            };
                            
                            //sys 参数判断是否为JWMS打印请求，转换打印请求协议
                            var jObject = JObject.Parse(message);
                            // A missing sys becomes "" and any other value is lower-cased, so
                            // "JWMS" and "jwms" both select the conversion below.
                            var sys = jObject["sys"]?.ToString() == null ? "" : jObject["sys"]?.ToString().ToLower();
                            string strJson = "";
                            // Encryption only affects what is logged; if it fails, the error is
                            // logged and the request is still processed.
                            try
                            {
                                RSAUtile rSAUtile = new RSAUtile("");
                                strJson = rSAUtile.Encrypt(message);
                                logger.Info("Received Telegram [" + MessageContext.TelegramId + "] => " + strJson + "");
                            }
                            catch (Exception ex)
                            {
                                logger.Error("Encrypt error " + ex.Message);
                            }
                            // Both a non-empty printType and sys "jwms" are required; any other
                            // message is deserialized as it arrived.
                            if (!string.IsNullOrEmpty(jObject["printType"]?.ToString()) && sys == "jwms")
                            {
                                message = TransJWMSTelegram(jObject);
                                MessageContext.Telegram = message;
                            }
                           
                            //Get the printclient after format this message
                            OpenCloudTelegramEntity openCloudTelegram = JsonConvert.DeserializeObject<OpenCloudTelegramEntity>(message);
                            string printerName;
                            // A request without parameters or without a printer name uses the
                            // default printer.
                            if (!string.IsNullOrEmpty(openCloudTelegram?.Parameters?.PrintName))
                                printerName = openCloudTelegram?.Parameters?.PrintName;
                            else printerName = PrintNames.DefaultPrinter;

                            // A requested printer that is not installed locally also falls back to
                            // the default printer.
                            if (!PrintNames.GetLocalPrinter().Contains(printerName))
                            {
                                printerName = PrintNames.DefaultPrinter;
                            }
                            // With Autofac, ResolveNamed throws when no service is registered
                            // under this name, and the catch below then answers with a 503.
                            var printWrapperService = PrintContainer.Container.ResolveNamed<IPrintWrapperService>(printerName);
                            if (printWrapperService != null)
                            {
                                // The request is only queued here; no reply is sent from this
                                // handler when it succeeds.
                                printWrapperService.PrintQueue.Enqueue(MessageContext);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Also reached when the text is not a JSON object, because
                            // JObject.Parse throws on it.
                            logger.Error("WS Service OnMessage! " + ex.Message);
                            SendDomain objNull = new SendDomain("503", "false", "Request data error", "", "false", message, null, "");
                            socket.Send(JsonConvert.SerializeObject(objNull));
                        }
                    };

                    // Runs once per accepted connection, not once when the server starts.
                    logger.Info(string.Format("WS Service Started! {0} ", socket.ConnectionInfo.Id));
                });

                //Start Register Schedule ...
                action?.Invoke();
            });
        }

        //转换JWMS打印请求为云打印请求
        private string TransJWMSTelegram(JObject jmsg)
        {
            // Only key and sys are copied from the incoming message; a printType outside 2 and 4
            // through 9 returns an object holding just those two fields.
            string printType = jmsg["printType"]?.ToString();
            string key = jmsg["key"]?.ToString();
            JObject NewMsg = new JObject();
            NewMsg["key"] = key;
            NewMsg["sys"] = jmsg["sys"];

            switch (printType)
            {
                // Types 2 and 4 build the same print request, while 5 differs only by its preview
                // orderType.
                case "2":
                    NewMsg["dataType"] = "app";
                    NewMsg["orderType"] = "Print";
                    //Process Print Data
                    NewMsg = ProcessJwmsPrintData(jmsg, NewMsg);
                    break;
                case "4":
                    NewMsg["dataType"] = "app";
                    NewMsg["orderType"] = "Print";
                    //Process Print Data
                    NewMsg = ProcessJwmsPrintData(jmsg, NewMsg);
                    break;
                case "5":
                    NewMsg["dataType"] = "app";
                    NewMsg["orderType"] = "PRE_View:multi";
                    //Process Print Data
                    NewMsg = ProcessJwmsPrintData(jmsg, NewMsg);
                    break;
                case "6":
                    NewMsg["orderType"] = "GET_Printers";
                    break;
                case "7":
                    NewMsg["orderType"] = "SET_DefaultPrinter";
                    string printName = jmsg["printName"]?.ToString();
                    JObject parameters = new JObject();
                    parameters["printName"] = printName;
                    // Add throws if "parameters" already exists, but NewMsg is freshly built here,
                    // so it cannot.
                    NewMsg.Add("parameters", parameters);
                    break;
                case "8":
                    NewMsg["orderType"] = "GET_CPUSerialNum";
                    break;
                case "9":
                    NewMsg["orderType"] = "GET_Version";
                    break;
            }
            return NewMsg.ToString();
        }

        //Process Jwms Print Data
        private JObject ProcessJwmsPrintData(JObject jmsg,JObject newMsg)
        {
            // printData must hold a JSON array; a missing value or a non-array throws, and
            // OnMessage turns that into a 503 reply.
            JArray printData = JArray.Parse(jmsg["printData"]?.ToString());
            string printName = jmsg["printName"]?.ToString();
            string tempUrl = jmsg["tempUrl"]?.ToString();

            JObject parameters = new JObject();
            parameters["printData"] = printData;
            // Version is chosen from tempUrl: empty gives "7", a value HttpClient.IsUrl accepts
            // gives "9", and any other text gives "8".
            if (string.IsNullOrEmpty(tempUrl))
            {
                     newMsg["version"] = "7";
            }                 
            else
            {                
                if (HttpClient.IsUrl(tempUrl))
                {
                    newMsg["version"] = "9";
                }                    
                else
                {
                    newMsg["version"] = "8";
                }
                    
            }
            parameters["tempUrl"] = tempUrl;
            parameters["printName"] = printName;

            //convert to new json array,fix the duplicate data exception
            JArray jArray = new JArray();
            // Json.NET copies a token that already has a parent when it is added, so jArray holds
            // new tokens rather than the nodes parsed from the request.
            foreach (JToken jToken in printData)
            {
                jArray.Add(jToken);
            }
            parameters["printData"] = jArray;
            // This must run after version is set, because the caller gets back the same newMsg
            // object with parameters added.
            newMsg.Add("parameters", parameters);
            return newMsg;
        }

        public Task StopAsync(Action action)
        {
            return Task.Factory.StartNew(() =>
            {
                while (webSocketServer != null)
                {
                    webSocketServer.Dispose();
                    webSocketServer = null;
                }
                // action runs after the server has been disposed.
                action?.Invoke();
                logger.Info("WS Service Stopped!");
            });
        }

        /// <summary>
        /// Sends to every connection in WebSocketConnDict, with the same body as the SendReponse
        /// overload that takes no clientId.
        /// </summary>
        public Task SendBroadcastReponse(string reponse, Action action)
        {
            return Task.Factory.StartNew(() =>
            {
              
                foreach (var socket in WebSocketConnDict.Values)
                {
                    socket.Send(reponse);
                    logger.Info("SendReponse To [" + socket.ConnectionInfo.ClientIpAddress + "] : " + reponse + "");
                }

                action?.Invoke();
            });
        }

        public Task SendReponse(string reponse, Action action)
        {
            return Task.Factory.StartNew(() =>
            {
                foreach (var socket in WebSocketConnDict.Values)
                {
                    socket.Send(reponse);
                    logger.Info("SendReponse To [" + socket.ConnectionInfo.ClientIpAddress + "] : " + reponse + "");
                }

                action?.Invoke();
            });
        }

        public Task SendReponse(string clientId, string reponse, Action action)
        {
            return Task.Factory.StartNew(() =>
            {
                // An unknown or already closed clientId is skipped without an error, and action is
                // still invoked.
                if (WebSocketConnDict.Keys.Contains(clientId))
                {
                    WebSocketConnDict[clientId].Send(reponse);
                    logger.Info("SendReponse To [" + clientId + "] : " + reponse + " ");
                }

                action?.Invoke();
            });
        }

    }
}
