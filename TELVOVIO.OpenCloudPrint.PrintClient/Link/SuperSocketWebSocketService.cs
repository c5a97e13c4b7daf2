/*
 * Hosts a local SuperSocket WebSocket server that takes JSON print requests and dispatches each
 * one by its printType value. StartAsync builds and starts the server on a background task and
 * attaches the message handler. Every message then runs through PrintAsync, and the handler sends
 * a 10001 acknowledgement once that task finishes without throwing. GetReponseMsg builds every
 * reply as JSON in which each field is a string. State shared across requests lives outside the
 * instance: the chosen printer, the token and the pending key go to the CachUtile cache, and the
 * pending key is also written to the SQLite dict table so a later "end" request can read it back.
 */
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.impl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase;
using SuperSocket.WebSocket;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Link
{
    internal class SuperSocketWebSocketService
    {
        /// <summary>
        /// The logger and the database helper are static, so all instances share one log
        /// configuration, read from Config\log4net.config under the application base directory, and
        /// one SQLite helper on CommonFileds.DB_PATH.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), PrintClient.AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static SqLiteHelper sqLiteHelper = new SqLiteHelper(CommonFileds.DB_PATH);


        public SuperSocketWebSocketService(int port)
        {
            Port = port;
        }
        private WebSocketServer webSocketServer;
        /// <summary>
        /// The constructor always assigns the caller's port, so this 9118 initializer is replaced
        /// whenever an instance is created.
        /// </summary>
        private int Port = 9118;
        /// <summary>
        /// Counts received messages and only numbers the log lines. It is raised with Interlocked
        /// so that concurrent increments are not lost.
        /// </summary>
        private long PrintCount = 0;

        public async Task StartAsync()
        {
            await Task.Factory.StartNew(() =>
            {
                var serverConfig = new ServerConfig()
                {
                    Port = Port,
                    MaxRequestLength = 1024000,
                    ReceiveBufferSize = 4096000
                };

                webSocketServer = new WebSocketServer();
                webSocketServer.Setup(serverConfig, null, null);
                webSocketServer.Start();

                // The handler awaits PrintAsync and only then sends 10001. The reply therefore
                // goes out even when PrintAsync returned early (unknown printer, missing
                // printType) or matched no case. An exception from parsing or printing is logged
                // instead, and no acknowledgement is sent.
                webSocketServer.NewMessageReceived += async (session, value) =>
                {
                    Interlocked.Increment(ref PrintCount);
                    logger.Info($"{PrintCount} 接收的信息=={value}");
                    try
                    {
                        await PrintAsync(session, value);

                        session.Send(GetReponseMsg("10001", "发送成功！", "", "", "", "true"));
                    }
                    catch (Exception e)
                    {
                        logger.Error($"{e} {DateTime.Now.ToString()}");
                    }
                };
            }).ContinueWith(task =>
            {
                // The continuation observes and logs a fault from the setup task, so StartAsync
                // completes normally even if Setup or Start threw.
                if (task.IsFaulted)
                {
                    logger.Error($"{task.Exception} {DateTime.Now.ToString()}");
                }
            });
        }


        public async Task StopAsync()
        {
            await Task.Factory.StartNew(() =>
            {
                // The loop body runs at most once because it sets the field to null. A call before
                // StartAsync or a second call does nothing.
                while (webSocketServer != null)
                {
                    webSocketServer.Stop();
                    webSocketServer.Dispose();
                    webSocketServer = null;
                }

            });
        }

        /// <summary>
        /// Each value goes through JsonConvert.ToString, so it is quoted and escaped, and success
        /// becomes a string rather than a boolean. For example, ("10001","ok","","","","true")
        /// gives
        /// {"code":"10001","success":"true","message":"ok","key":"","status":"","content":""}.
        /// </summary>
        static string GetReponseMsg(string code, string message, string content, string key, string status, string isSucess)
        {
            string templete = "{\"code\":" + JsonConvert.ToString(code) + ",\"success\":" + JsonConvert.ToString(isSucess) + ",\"message\":" + JsonConvert.ToString(message) + ",\"key\":" + JsonConvert.ToString(key) + ",\"status\":" + JsonConvert.ToString(status) + ",\"content\":" + JsonConvert.ToString(content) + "}";

            return templete;
        }

        public async Task PrintAsync(WebSocketSession webSocketSession, object printData)
        {
            await Task.Factory.StartNew(() =>
            {
                // The cast requires the message to be a JSON object. An array or invalid JSON
                // throws here, and the handler's catch logs it.
                JObject requestData = (JObject)JsonConvert.DeserializeObject(printData.ToString());
                if (requestData.ContainsKey("key"))
                {
                    logger.Info($"==接收打印数据KEY【{requestData["key"].ToString()}】成功==");
                }

                //保存COOKIE信息
                if (requestData.ContainsKey("token"))
                {
                    // The token from the request is kept in the shared cache for later use outside
                    // this method.
                    CachUtile.Add("token", requestData["token"].ToString());
                }
                string printName = string.Empty;
                if (requestData.ContainsKey(CommonFileds.PRINT_NAME))
                {
                    printName = requestData[CommonFileds.PRINT_NAME].ToString();
                    // A non-empty name that passes the local check becomes the cached printer for
                    // later prints. An empty name leaves the cached one unchanged.
                    if (!string.IsNullOrEmpty(printName))
                    {
                        //判断本地是否存在
                        string localPrints = CachUtile.GetDic(CommonFileds.PRINTERS);
                        // The cached printer list is one comma-separated string, and the match is
                        // exact and case-sensitive: "A,B" accepts "B" but not "b" or " B".
                        if (!localPrints.Split(',').Contains(printName))
                        {
                            // The message box is modal and holds this worker until it is
                            // dismissed. The return ends only this request, and the handler still
                            // sends its 10001 reply.
                            MessageBox.Show("打印机【" + printName + "】在本地不存", "提示");
                            return;
                        }

                        //直接打印判断指定打印机
                        CachUtile.Add(CommonFileds.PRINT_NAME, printName);
                    }
                }

                // Without a printType nothing is printed. A value that matches no case falls
                // through the switch and also does nothing.
                string printType = "-1";
                if (requestData.ContainsKey(CommonFileds.PRINT_TYPE))
                {
                    printType = requestData[CommonFileds.PRINT_TYPE].ToString();
                }
                else
                {
                    logger.Info($"未指定打印方式[printType]");
                    return;
                }
                switch (printType)
                {
                    case "1001":
                        // Only the first element of the printData array is printed, and an empty
                        // array throws.
                        JArray printData1001 = (JArray)requestData[CommonFileds.PRINT_DATA];
                        JObject printModel1001 = (JObject)printData1001[0];

                        RfPrint.doPrintRF(printModel1001);
                        break;
                    case "0":
                        // Both pull modes, 0 and 1, refuse to start without a non-empty cookies
                        // value; they log the refusal and break.
                        if (!requestData.ContainsKey(CommonFileds.COOKIES) || string.IsNullOrEmpty(requestData[CommonFileds.COOKIES].ToString()))
                        {
                            logger.Info($"拉取数据模式，cookies不能为空");
                            break;
                        }
                        // The indexer returns null for a missing key, which leaves the data thread
                        // off. Only the exact string "1" turns it on, before StartPrint.
                        string useCach = requestData[CommonFileds.IS_USE_CATCH]?.ToString();
                        // The raw message text is passed on rather than the parsed object, and
                        // mode 0 carries no template type.
                        var handler = new PrintHandler(printData.ToString(), 0, "");
                        if ("1" == useCach)
                        {
                            handler.OpenThreadGetData();
                        }
                        handler.StartPrint();
                        break;
                    case "1":
                        if (!requestData.ContainsKey(CommonFileds.COOKIES) || string.IsNullOrEmpty(requestData[CommonFileds.COOKIES].ToString()))
                        {
                            logger.Info($"拉取数据模式，cookies不能为空");
                            break;
                        }
                        useCach = requestData[CommonFileds.IS_USE_CATCH]?.ToString();
                        var templetType = "1";
                        // A missing or empty tempType keeps the default "1".
                        if (string.IsNullOrEmpty(requestData["tempType"]?.ToString()))
                        {
                            logger.Info($"拉取数据模式，模版类型为空，默认为运单拉取（1）");
                        }
                        else
                        {
                            templetType = requestData["tempType"].ToString();
                        }
                        var handler2 = new PrintHandler(printData.ToString(), 1, templetType);
                        if ("1" == useCach)
	                    {
	                        handler2.OpenThreadGetData();
	                    }
                        handler2.StartPrint();
                        break;
                    case "2":
                        JArray printDatas2 = (JArray)requestData[CommonFileds.PRINT_DATA];
                        printName = requestData.ContainsKey(CommonFileds.PRINT_NAME) ? requestData[CommonFileds.PRINT_NAME].ToString() : "";
                        string key = requestData.ContainsKey("key") ? requestData["key"].ToString() : "";

                        #region 动态设置打印机
                        // Any non-empty printName was already checked against the local list and
                        // cached above, so this stores the same value again before printing.
                        if (requestData[CommonFileds.PRINT_NAME] != null && "" != printName)
                        {
                            CachUtile.Add(CommonFileds.PRINT_NAME, printName);
                        }
                        #endregion

                        // Cases 2, 3 and 4 differ only in which service receives the key and the
                        // printData array.
                        var printService2 = new MultiPrintServiceNew();
                        printService2.StartPrint(key, printDatas2);
                        break;
                    case "3":
                        JArray printDatas3 = (JArray)requestData[CommonFileds.PRINT_DATA];
                        printName = requestData.ContainsKey(CommonFileds.PRINT_NAME) ? requestData[CommonFileds.PRINT_NAME].ToString() : "";

                        #region 动态设置打印机
                        if (requestData[CommonFileds.PRINT_NAME] != null && "" != printName)
                        {
                            CachUtile.Add(CommonFileds.PRINT_NAME, printName);
                        }
                        #endregion

                        string key3 = requestData.ContainsKey("key") ? requestData["key"].ToString() : "";
                        var printService3 = new SinglePrintTableImageNew();
                        printService3.StartPrint(key3, printDatas3);
                        break;
                    case "4":
                        JArray printDatas4 = (JArray)requestData[CommonFileds.PRINT_DATA];
                        printName = requestData.ContainsKey(CommonFileds.PRINT_NAME) ? requestData[CommonFileds.PRINT_NAME].ToString() : "";

                        #region 动态设置打印机
                        if (requestData[CommonFileds.PRINT_NAME] != null && "" != printName)
                        {
                            CachUtile.Add(CommonFileds.PRINT_NAME, printName);
                        }
                        #endregion
                        string key4 = requestData.ContainsKey("key") ? requestData["key"].ToString() : "";
                        var printService4 = new SinglePrintServiceNew();
                        printService4.StartPrint(key4, printDatas4);
                        break;

                    case "5":
                        JArray printDatas = (JArray)requestData[CommonFileds.PRINT_DATA];
                        var printPreview = new PrintPreView();
                        printPreview.StartView(printDatas);
                        break;
                    case "6":
                        // The client receives this 10003 reply with the comma-joined printer names
                        // first, then the handler's 10001 after PrintAsync returns.
                        List<string> prints = PrintNames.GetLocalPrinter();
                        string printsString = string.Join(",", prints.ToArray());
                        string msg = GetReponseMsg("10003", "请求打印列表返回！", printsString, "", "", "true");
                        webSocketSession.Send(msg);
                        break;
                    case "7":
                        printName = requestData.ContainsKey(CommonFileds.PRINT_NAME) ? requestData[CommonFileds.PRINT_NAME].ToString() : "";
                        string reseponseMsg = "";
                        // The empty-name, success and failure outcomes all reply with code 10004;
                        // only the success field and the message differ.
                        if (string.IsNullOrEmpty(printName))
                        {
                            reseponseMsg = GetReponseMsg("10004", "指定打印机为空", "", "", "", "false");
                        }
                        else if (Externs.SetDefaultPrinter(printName))
                        {
                            //是否设置为默认打印机
                            reseponseMsg = GetReponseMsg("10004", "设置为默认打印机成功！", "", "", "", "true");
                        }
                        else
                        {
                            reseponseMsg = GetReponseMsg("10004", "设置为默认打印机失败！", "", "", "", "false");
                        }
                        webSocketSession.Send(reseponseMsg);
                        break;
                    case "8":
                        string key1 = requestData.ContainsKey("key") ? requestData["key"].ToString() : "";
                        // Case 8 tracks one pending key. Each key other than "end" replaces the
                        // previous one in both the cache and the startKeys row, and "end" reports
                        // the key back and clears both.
                        if (key1 == "end")
                        {
                            string keys = CachUtile.GetValue("keys");
                            // When the cache has no keys entry, the note stored in the dict row is
                            // used instead. If no row is found, keys stays null.
                            if (keys == null)
                            {
                                string sql = "select note from dict where name='startKeys'";
                                SQLiteDataReader dataRead = sqLiteHelper.ExecuteQuery(sql);
                                if (dataRead.Read())
                                {
                                    keys = dataRead.GetString(dataRead.GetOrdinal("note"));
                                }
                            }
                            // The key text goes in content with status "8". The row is then reset
                            // to '-1' and the cache entry removed, so a second "end" with no new
                            // key in between finds the cache empty and reads '-1' from the
                            // database.
                            string msgs = GetReponseMsg("10008", "未打印key", keys, "", "8", "true");
                            webSocketSession.Send(msgs);
                            string updSql = "update dict SET note='-1' where name='startKeys'";
                            sqLiteHelper.ExecuteQuery(updSql);
                            CachUtile.Delete("keys");
                        }
                        else
                        {
                            CachUtile.Add("keys", key1);
                            // Single quotes are doubled, so a key such as a'b is stored as a'b
                            // inside the SQL string literal.
                            string sql = "update dict SET note='" + key1.Replace("'", "''") + "' where name='startKeys'";
                            sqLiteHelper.ExecuteQuery(sql);
                        }
                        break;
                }
            });
        }
    }
}
