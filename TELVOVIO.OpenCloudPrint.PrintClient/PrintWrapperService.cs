/*
 * Runs a background loop that takes queued telegram contexts off a concurrent queue, parses each
 * telegram as JSON and dispatches it to a BasePrintServiceController created fresh for that item.
 * Version "3" telegrams go to a dedicated handler. Telegrams without orderType take the
 * task/outputConfig path, and the rest are routed by orderType to query, preview or print
 * operations. Every reply is sent to the client id over the Fleck WebSocket service, and also over
 * the secure WebSocketSharp server when the cached "disableWSS" value is "1". A PrintLog is filled
 * in along the way and handed to SmartlogService for every order type except three queries.
 * StartAsync creates the cancellation source that StopAsync later cancels and disposes, so
 * StopAsync has no effect before StartAsync has run.
 */
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using Newtonsoft.Json.Linq;
#region ***************系统引入***************
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using TELVOVIO.OpenCloudPrint.Interfaces.WebSocket;
using Autofac;
using TELVOVIO.OpenCloudPrint.IOC;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Interfaces.Print;
using System.Diagnostics;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.handlers;
#endregion

#region ***************第三方引入***************
using Newtonsoft.Json;
using TELVOVIO.OpenCloudPrint.Model;
#endregion
namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// Consumes PrintQueue on one long-running task; the bpsc field is replaced for every dequeued
    /// item and is read by the private helpers below, so they are only meaningful while that item
    /// is being processed.
    /// </summary>
    public class PrintWrapperService : IPrintWrapperService
    {
        //打印执行基础类
        BasePrintServiceController bpsc;
        //写日志
        private static ILogFactory log4NetFactory = new TELVOVIO.OpenCloudPrint.Logging.Log4Net.Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config")), AppDescriptor.AppName);
        /// <summary>
        /// Inside a static field initializer, GetCurrentMethod is the type initializer, so
        /// DeclaringType is PrintWrapperService and log entries are named after this class.
        /// </summary>
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Producers enqueue here; the loop in StartAsync is the consumer, taking one item per
        /// iteration.
        /// </summary>
        public ConcurrentQueue<TelegramContext> PrintQueue { get; set; }
        /// <summary>
        /// Within this class the name only labels the warning logged when the loop is cancelled.
        /// </summary>
        public string PrinterName { get; set; } = PrintNames.DefaultPrinter;
        public PrintWrapperService()
        {
            // The queue must exist before StartAsync runs, because the loop reads Count on every
            // pass.
            PrintQueue = new ConcurrentQueue<TelegramContext>();
        }
        public PrintWrapperService(string printerName)
        {
            PrinterName = printerName;
            PrintQueue = new ConcurrentQueue<TelegramContext>();
        }
        /// <summary>
        /// Created by StartAsync and cancelled then disposed by StopAsync; null until StartAsync
        /// has been called.
        /// </summary>
        CancellationTokenSource CancellationTokenSource;
        public Task StartAsync()
        {
            CancellationTokenSource = new CancellationTokenSource();
            // The callback runs once when Cancel is called, so the stop warning is logged at
            // cancellation rather than when the loop actually exits.
            CancellationTokenSource.Token.Register(() =>
            {
                logger.Warn(PrinterName + " PrintWrapperService Stopped!");
            });

            // Passing the token means the task never starts if cancellation is already requested;
            // once running, the loop only notices cancellation at the top of each pass, so an item
            // in progress is always finished first.
            return Task.Factory.StartNew(() =>
            {
                while (!CancellationTokenSource.IsCancellationRequested)
                {
                    // These are reset on every pass so the error handler and the log below only
                    // see values from the current item; an empty orderType later falls into the
                    // default branches.
                    var sessionId = "";
                    var telegramID = "";
                    var key = "";
                    var orderType = "";
                    var reponseMsg = "";
                    PrintLog printLog = null;
                    // The Count check and TryDequeue are separate steps; if the queue is empty by
                    // the time of dequeue, the PrintException thrown below lands in the outer
                    // catch and the item is simply skipped.
                    if (PrintQueue.Count > 0)
                    {
                        try
                        {
                            //初始化打印命令服务器反馈具体错误接口实列
                            bpsc = new BasePrintServiceController();
                            // One log entity per item; later steps, and the controller through its
                            // ref parameter, keep adding fields to it until it is sent at the end.
                            printLog = new PrintLog();
                            // Exceptions thrown here, at the empty-telegram check and during JSON
                            // parsing all occur outside the inner try, so they reach only the
                            // outer catch: no reply is sent and no log is shipped.
                            if (!PrintQueue.TryDequeue(out TelegramContext info) || info == null)
                            {
                                logger.Error("Print queue dequeue error:" + info);
                                throw new Print.exception.PrintException("JDE0000001");
                            }
                            SettingUtil.DebugLogRecord("Task Dequeue...");
                            sessionId = info.ClientId;
                            // RequestTime is stored as a long so the log carries the time the
                            // request was received, not the time it was dequeued.
                            printLog.ReceiveTime = DateTimeUtil.ConvertDateTimeToLong(info.RequestTime);
                            printLog.SessionID = sessionId;
                            printLog.UUID = AppManagementInfo.GetUUID();

                            var telegram = info.Telegram;

                            telegramID = info.TelegramId;
                            printLog.TelegramContent = telegram;
                            // The literal string "undefined" is rejected the same way as an empty
                            // telegram.
                            if (string.IsNullOrEmpty(telegram) || telegram.Equals("undefined"))
                            {
                                logger.Error("Telegram is null." + telegram);
                                throw new Print.exception.PrintException("JDE0000003", telegram);
                            }
                            // The cast requires a JSON object at the top level; an array or a
                            // primitive fails the cast and ends processing of the item in the
                            // outer catch.
                            JObject J_telegram = (JObject)JsonConvert.DeserializeObject(telegram);

                            #region 解析判断请求格式
                            var version = J_telegram["version"]?.ToString();
                            // The continue skips the timing, the error reply and the log sending
                            // below, so for version "3" none of that runs in this method and the
                            // handler receives the log entity instead.
                            if (version == "3")
                            {
                                var v3Handler = new PrintTelegramV3Handler(J_telegram, sessionId)
                                {
                                    logEntity = printLog
                                };
                                v3Handler.Run();
                                continue;
                            }
                            #endregion

                            Stopwatch stopwatch = new Stopwatch();
                            #region 解析判断请求格式
                            try
                            {
                                // The stopwatch is recreated here so timing starts only once the
                                // routing work begins; Duration is set only when that work
                                // completes without throwing.
                                stopwatch = new Stopwatch();
                                stopwatch.Start();

                                key = J_telegram["key"]?.ToString();
                                // Without a key, one is generated as a 32-character hex GUID
                                // followed by a 17-digit local timestamp, 49 characters in all, so
                                // replies and logs still have an identifier.
                                key = !string.IsNullOrEmpty(key) ? key : Guid.NewGuid().ToString("N") + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                                logger.Info($"Task [{telegramID}=>{key}] begin init.");
                                printLog.Key = key;
                                orderType = J_telegram["orderType"]?.ToString();
                                // An empty orderType selects the version 2.0 format, which is
                                // identified by operator, appKey, taskID and outputConfig instead.
                                if (string.IsNullOrEmpty(orderType))
                                {
                                    #region Version=2.0
                                    string taskID = J_telegram["taskID"]?.ToString();
                                    string pin = J_telegram["pin"]?.ToString();
                                    string operators = J_telegram["operator"]?.ToString();
                                    string appkey = J_telegram["appKey"]?.ToString();
                                    string templateCode = J_telegram["templateCode"]?.ToString();
                                    JToken outputConfig = J_telegram["outputConfig"];
                                    JToken printData = J_telegram["printData"];
                                    // All four fields must be present; otherwise the else branch
                                    // throws, and the catch further down answers with the default
                                    // error type "2" because orderType is empty.
                                    if (!string.IsNullOrEmpty(operators) && !string.IsNullOrEmpty(appkey) && !string.IsNullOrEmpty(taskID) && outputConfig != null)
                                    {
                                        // Each missing name is appended with a leading comma, for
                                        // example ",templateCode,printData", and that text is
                                        // formatted into the WrongTelegram message.
                                        string missingFields = "";
                                        try
                                        {
                                            if (string.IsNullOrEmpty(templateCode))
                                                missingFields += ",templateCode";
                                            if (printData == null)
                                                missingFields += ",printData";
                                            if (outputConfig == null)
                                                missingFields += ",outputConfig";
                                            if (!string.IsNullOrEmpty(missingFields))
                                                throw new System.Exception("401");

                                            // outputConfig is expected to be an array of objects,
                                            // each carrying an outputType.
                                            foreach (var outputConfigType in outputConfig)
                                            {
                                                string outputType = outputConfigType["outputType"]?.ToString();
                                                string printerName = null;
                                                #region 输出类型处理
                                                // Only outputType "0" is printed, using that entry's
                                                // printerName; "1" and any other value skip the
                                                // entry.
                                                switch (outputType)
                                                {
                                                    case "0":
                                                        printerName = outputConfigType["printerName"]?.ToString();
                                                        break;
                                                    case "1":
                                                        continue;
                                                    default:
                                                        continue;
                                                }
                                                #endregion

                                                // The original telegram is parsed again for each
                                                // entry so every dispatch gets its own copy, whose
                                                // outputConfig is replaced by that single entry and
                                                // no longer holds the whole array.
                                                JObject outputTelegram = (JObject)JsonConvert.DeserializeObject(telegram);
                                                outputTelegram["outputConfig"] = outputConfigType;
                                                // taskID serves as the key here, and reponseMsg
                                                // keeps only the reply for the last printed entry.
                                                reponseMsg = PrintTaskDistribute(taskID, sessionId, outputTelegram, ref printLog);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // The exception is handled here, so the outer catch
                                            // never sees it; the reply uses taskID, code and msg
                                            // fields instead of the controller's response format.
                                            var ret_code = ReponseCodeV3Internal.UnknownError;
                                            var msg = ex.Message;
                                            switch (msg)
                                            {
                                                case "401":
                                                    ret_code = ReponseCodeV3Internal.WrongTelegram;
                                                    msg = string.Format(ReponseCodeV3Internal.ResponseMessageByCode(ReponseCodeV3Internal.WrongTelegram), missingFields);
                                                    break;
                                                default:
                                                    msg = ReponseCodeV3Internal.ResponseMessageByCode(ReponseCodeV3Internal.UnknownError);
                                                    break;
                                            }
                                            logger.Error("RCV3:" + ex.Message);
                                            var wsConn = FleckContainer.Container.Resolve<IFleckWebSocketService>();
                                            ISecureWebSocketSharpServer WSSConn = null;
                                            // The secure server is resolved only when the cached
                                            // value is exactly "1"; otherwise WSSConn stays null
                                            // and the null-conditional send below does nothing.
                                            if (CachUtile.GetValue("disableWSS") == "1")
                                            {
                                                WSSConn = WebSocketSharpSecureServerContainer.Container.Resolve<ISecureWebSocketSharpServer>();
                                            }
                                            JObject jobj = new JObject();
                                            jobj["taskID"] = taskID;
                                            jobj["code"] = ret_code;
                                            jobj["msg"] = msg;
                                            reponseMsg = jobj.ToString();
                                            wsConn?.SendReponse(sessionId, reponseMsg);
                                            WSSConn?.Send(sessionId, reponseMsg);
                                        }
                                    }
                                    else
                                    {
                                        logger.Error("Telegram is unrecognizable.");
                                        bpsc.response_status = PrintTypes.RETURN_ERROR_NOORDERTYPE;
                                        throw new Print.exception.PrintException("JDE0000002", "orderType");
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // Recorded before dispatch so the log has the type even if the
                                    // operation throws.
                                    printLog.TelegramType = orderType;
                                    #region 输出类型处理
                                    switch (orderType)
                                    {
                                        // Each query helper sends its reply to the client itself
                                        // and returns it only so it can be logged.
                                        case "GET_Printers":
                                            reponseMsg = GetPrinters(key, info.ClientId);
                                            break;
                                        case "GET_Version":
                                            reponseMsg = GetVersions(key, info.ClientId);
                                            break;
                                        case "GET_UUID":
                                            reponseMsg = GetUUID(key, info.ClientId);
                                            break;
                                        case "SET_DefaultPrinter":
                                            reponseMsg = SetDefPrinter(key, J_telegram, info.ClientId);
                                            break;
                                        case "GET_CPUSerialNum":
                                            reponseMsg = GetUniqeSerialNum(key, info.ClientId);
                                            break;
                                        // Previews go through the same distribution as printing
                                        // but never request a printer status follow-up.
                                        case "PRE_View":
                                        case "PRE_View:multi":
                                            reponseMsg = PrintTaskDistribute(key, sessionId, J_telegram, ref printLog);
                                            break;
                                        case "PDF":
                                        case "Print":
                                            reponseMsg = PrintTaskDistribute(key, sessionId, J_telegram, ref printLog);
                                            // When "getPrinterStatus" is "1", a background status
                                            // check follows, using the printer name that
                                            // PrintTaskDistribute wrote into printLog through the
                                            // ref parameter.
                                            if (CachUtile.GetValue("getPrinterStatus") == "1")
                                            {
                                                TryGetPrinterStatus(printLog.PrinterName, key, sessionId, reponseMsg);
                                            }
                                            break;
                                        // Any unrecognised orderType is handled exactly like
                                        // "Print".
                                        default:
                                            reponseMsg = PrintTaskDistribute(key, sessionId, J_telegram, ref printLog);
                                            if (CachUtile.GetValue("getPrinterStatus") == "1")
                                            {
                                                TryGetPrinterStatus(printLog.PrinterName, key, sessionId, reponseMsg);
                                            }
                                            break;
                                    }
                                    #endregion
                                }
                                stopwatch.Stop();
                                printLog.Duration = stopwatch.ElapsedMilliseconds;
                            }
                            catch (Exception e1)
                            {
                                // The exception message is mapped to an error entity; when one is
                                // found, its user-facing text replaces the raw message in the
                                // reply.
                                var returnErrorEntity = ErrorMessageProcess.ErrorForPrintStatus(e1.Message);
                                var tmp_messageinfo = e1.Message;
                                if (returnErrorEntity != null)
                                {
                                    tmp_messageinfo = returnErrorEntity.RspToUserMsg;
                                }
                                logger.Error(e1.Message ?? "");
                                var infotype = "2";
                                // The error reply type depends on the request, for example
                                // "PRE_View" gives "8" and "SET_DefaultPrinter" gives "10004";
                                // types without a case, including "Print", use "2".
                                switch (orderType)
                                {
                                    case "GET_Printers":
                                        infotype = "6";
                                        break;
                                    case "PRE_View":
                                        infotype = "8";
                                        break;
                                    case "PRE_View:multi":
                                        infotype = "9";
                                        break;
                                    case "GET_Version":
                                        infotype = "10005";
                                        break;
                                    case "SET_DefaultPrinter":
                                        infotype = "10004";
                                        break;
                                    default: infotype = "2"; break;
                                }
                                var wsConn = FleckContainer.Container.Resolve<IFleckWebSocketService>();
                                ISecureWebSocketSharpServer WSSConn = null;
                                if (CachUtile.GetValue("disableWSS") == "1")
                                {
                                    WSSConn = WebSocketSharpSecureServerContainer.Container.Resolve<ISecureWebSocketSharpServer>();
                                }
                                // Keys already set by the controller are kept, and only missing
                                // ones are filled in; with RequestDataCount 3, "total" becomes
                                // "3-0".
                                if (!bpsc.jDetails.ContainsKey("total"))
                                    bpsc.jDetails.Add("total", new JValue(bpsc.RequestDataCount.ToString() + "-0"));
                                if (!bpsc.jDetails.ContainsKey("errors"))
                                    bpsc.jDetails.Add("errors", bpsc.jErrors);
                                if (!bpsc.jDetails.ContainsKey("info"))
                                    bpsc.jDetails.Add("info", new JValue(tmp_messageinfo));
                                // The full exception text, including the stack trace, goes into
                                // the log, while the client only receives tmp_messageinfo.
                                printLog.ErrorMessage = e1.ToString();
                                reponseMsg = bpsc.GetReponseMsg(infotype, tmp_messageinfo, PrintTypes.ResponseMessageByCode(returnErrorEntity.ReturnErrorCode), key, returnErrorEntity.ReturnErrorCode, "false", bpsc.jDetails);

                                wsConn?.SendReponse(sessionId, reponseMsg);
                                WSSConn?.Send(sessionId, reponseMsg);

                                // A failure notification for the job is published through the
                                // mediator so other subscribers learn the job with this key
                                // failed.
                                var publisher = IOC.MediatorContainer.MediatRContainer.Container.Resolve<MediatR.IMediator>();

                                bpsc.PJN.JobID = key;
                                bpsc.PJN.Note = PrintTypes.ResponseMessageByCode(returnErrorEntity.ReturnErrorCode);
                                bpsc.PJN.Status = (int)PrintJobStatus.Failure;
                                bpsc.PJN.CreateTime = DateTime.Now;
                                bpsc.response_status = returnErrorEntity.ReturnErrorCode;
                                publisher?.Publish(bpsc.PJN);
                            }
                            // The version, printer list and default-printer queries are not
                            // shipped to the log service; every other type, including GET_UUID and
                            // GET_CPUSerialNum, is.
                            switch (orderType)
                            {
                                case "GET_Version":
                                case "GET_Printers":
                                case "SET_DefaultPrinter":
                                    break;
                                default:
                                    printLog.PrintStatus = bpsc.response_status;
                                    printLog.TotalPrintCount = bpsc.RequestDataCount;
                                    if (!string.IsNullOrEmpty(reponseMsg))
                                    {
                                        // The reply must be valid JSON; if parsing fails, the
                                        // outer catch ends the item and the log is not sent.
                                        var jo = JObject.Parse(reponseMsg);
                                        if (jo["code"]?.ToString() == "8" || jo["code"]?.ToString() == "9")
                                        {
                                            // Replies with code "8" or "9" get their base64
                                            // content and image data replaced by a placeholder
                                            // before the reply is stored in the log; this assumes
                                            // such replies carry a detailinfo object.
                                            jo["content"] = "base64 image data ...";
                                            jo["detailinfo"]["imgdata"] = "base64 image data ...";
                                        }
                                        printLog.PrintMessage = jo;

                                    }
                                    var smartlog = new SmartlogService();
                                    smartlog.SendLog(printLog);
                                    break;
                            }
                            #endregion
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // Polls every 100 ms while the queue is empty, which is the main delay
                        // between an enqueue and its processing.
                        Thread.Sleep(100);
                    }
                }
            }, CancellationTokenSource.Token);
        }
        /// <summary>
        /// Returns immediately when StartAsync has never run; otherwise it cancels the running loop
        /// and disposes the source on a separate task.
        /// </summary>
        public Task StopAsync()
        {

            return Task.Factory.StartNew(() =>
            {
                if(this.CancellationTokenSource == null)
                {
                    return;
                }
                this.CancellationTokenSource?.Cancel();
                this.CancellationTokenSource?.Dispose();
            });
        }
        /// <summary>
        /// Replaces the ref argument with the default printer when it is empty or not found, by
        /// exact, case-sensitive match, in the comma-separated list cached under PRINTERS; for a
        /// list "A,B", the printer "C" becomes the default.
        /// </summary>
        private void ValidPrinterName(ref string printer)
        {
            if (!string.IsNullOrEmpty(printer))
            {
                var supportedPrinters = CachUtile.GetDic(CommonFileds.PRINTERS).Split(',').ToList();

                if (!supportedPrinters.Contains(printer))
                {
                    var infoPrinter = $"Appoint [{printer}] not exist，use default printer [{PrintNames.DefaultPrinter}] ";
                    logger.Info(infoPrinter);
                    printer = PrintNames.DefaultPrinter;
                }
            }
            else
            {
                var infoPrinter = $"Appoint no printer，use default printer [{PrintNames.DefaultPrinter}] ";
                logger.Info(infoPrinter);
                printer = PrintNames.DefaultPrinter;
            }
        }
        //处理完毕刷新打印机状态
        public void TryGetPrinterStatus(string printer, string document, string clientId, string reponse)
        {
            Task.Factory.StartNew(() =>
            {
                // The lambda reads the bpsc field when the task runs, and passes along the earlier
                // reply text.
                var msg = bpsc.TryGetPrinterStatus(printer, document, reponse);
                //send response to webSocketserver
                var wsConn = FleckContainer.Container.Resolve<IFleckWebSocketService>();
                wsConn?.SendReponse(clientId, msg);
                if (CachUtile.GetValue("disableWSS") == "1")
                {
                    var wssConn = WebSocketSharpSecureServerContainer.Container.Resolve<ISecureWebSocketSharpServer>();
                    wssConn?.Send(clientId, msg);
                }
            });
        }

        private string SetDefPrinter(string key, JObject oj, string clientId)
        {
            // A missing parameters object or printName yields an empty string, which is what the
            // controller receives.
            var printName = oj["parameters"]?["printName"]?.ToString() == null ? "" : oj["parameters"]?["printName"]?.ToString();
            var reponseMsg = bpsc.SetDefPrinter(key, printName);
            //send response to webSocketserver
            var wsConn = FleckContainer.Container.Resolve<IFleckWebSocketService>();
            wsConn?.SendReponse(clientId, reponseMsg);
            if (CachUtile.GetValue("disableWSS") == "1")
            {
                var wssConn = WebSocketSharpSecureServerContainer.Container.Resolve<ISecureWebSocketSharpServer>();
                wssConn?.Send(clientId, reponseMsg);
            }
            return reponseMsg;
        }
        /// <summary>
        /// Same send pattern as the other query helpers: the controller builds the reply, the
        /// helper sends it to the client and returns it.
        /// </summary>
        private string GetVersions(string key, string clientId)
        {
            var reponseMsg = bpsc.GetVersions(key);
            //send response to webSocketserver
            var wsConn = FleckContainer.Container.Resolve<IFleckWebSocketService>();
            wsConn?.SendReponse(clientId, reponseMsg);
            if (CachUtile.GetValue("disableWSS") == "1")
            {
                var wssConn = WebSocketSharpSecureServerContainer.Container.Resolve<ISecureWebSocketSharpServer>();
                wssConn?.Send(clientId, reponseMsg);
            }
            return reponseMsg;
        }
        /// <summary>
        /// Builds the UUID reply through the controller, sends it to the client id and returns it
        /// for logging.
        /// </summary>
        private string GetUUID(string key, string clientId)
        {
            var reponseMsg = bpsc.GetUUID(key);
            //send response to webSocketserver
            var wsConn = FleckContainer.Container.Resolve<IFleckWebSocketService>();
            wsConn?.SendReponse(clientId, reponseMsg);
            if (CachUtile.GetValue("disableWSS") == "1")
            {
                var wssConn = WebSocketSharpSecureServerContainer.Container.Resolve<ISecureWebSocketSharpServer>();
                wssConn?.Send(clientId, reponseMsg);
            }
            return reponseMsg;
        }
        /// <summary>
        /// Same pattern for the serial number query; the reply text comes entirely from the
        /// controller.
        /// </summary>
        private string GetUniqeSerialNum(string key, string clientId)
        {
            var reponseMsg = bpsc.GetUniqeSerialNum(key);
            //send response to webSocketserver
            var wsConn = FleckContainer.Container.Resolve<IFleckWebSocketService>();
            wsConn?.SendReponse(clientId, reponseMsg);
            if (CachUtile.GetValue("disableWSS") == "1")
            {
                var wssConn = WebSocketSharpSecureServerContainer.Container.Resolve<ISecureWebSocketSharpServer>();
                wssConn?.Send(clientId, reponseMsg);
            }
            return reponseMsg;
        }
        /// <summary>
        /// Passes the raw data string to the controller for decoding and sends the result to the
        /// client.
        /// </summary>
        private string DecodePrintData(string key, string data, string clientId)
        {
            var reponseMsg = bpsc.DecodePrintdata(key, data);
            //send response to webSocketserver
            var wsConn = FleckContainer.Container.Resolve<IFleckWebSocketService>();
            wsConn?.SendReponse(clientId, reponseMsg);
            if (CachUtile.GetValue("disableWSS") == "1")
            {
                var wssConn = WebSocketSharpSecureServerContainer.Container.Resolve<ISecureWebSocketSharpServer>();
                wssConn?.Send(clientId, reponseMsg);
            }
            return reponseMsg;
        }
        /// <summary>
        /// Unlike the helpers above, the secure send here is not null-conditional, so it relies on
        /// the container resolving a server instance.
        /// </summary>
        private string GetPrinters(string key, string clientId)
        {
            var reponseMsg = bpsc.GetPrinters(key);
            //send response to webSocketserver
            var wsConn = FleckContainer.Container.Resolve<IFleckWebSocketService>();
            wsConn?.SendReponse(clientId, reponseMsg);
            if (CachUtile.GetValue("disableWSS") == "1")
            {
                var wssConn = WebSocketSharpSecureServerContainer.Container.Resolve<ISecureWebSocketSharpServer>();
                wssConn.Send(clientId, reponseMsg);
            }
            return reponseMsg;
        }

        /// <summary>
        /// The ref log entity lets the controller record details such as PrinterName, which the
        /// status follow-up in StartAsync then reads.
        /// </summary>
        private string PrintTaskDistribute(string key, string clientId, JObject jsonObject, ref PrintLog logEntity)
        {
            var reponseMsg = bpsc.PrintTaskDistribute(key, clientId, jsonObject, ref logEntity);
            //send response to webSocketserver
            var wsConn = FleckContainer.Container.Resolve<IFleckWebSocketService>();
            wsConn?.SendReponse(clientId, reponseMsg);
            if (CachUtile.GetValue("disableWSS") == "1")
            {
                var wssConn = WebSocketSharpSecureServerContainer.Container.Resolve<ISecureWebSocketSharpServer>();
                wssConn.Send(clientId, reponseMsg);
            }
            return reponseMsg;
        }
        /// <summary>
        /// Uses the SendReponse overload without a client id and sends only on the Fleck service,
        /// with fixed code "10002".
        /// </summary>
        private void SendPrintStatus(string key, string status)
        {
            var reponseMsg = GetReponseMsg("10002", "打印请求", string.Empty, key, status, "true");

            var wsConn = FleckContainer.Container.Resolve<IFleckWebSocketService>();
            wsConn?.SendReponse(reponseMsg);
        }
        /// <summary>
        /// The SendDomain constructor takes its arguments in a different order from this method's
        /// parameters (code, isSucess, message, key, status, content, detail), so mapping them by
        /// position would mix up fields.
        /// </summary>
        string GetReponseMsg(string code, string message, string content, string key, string status, string isSucess, JObject detail = null)
        {
            SendDomain send = new SendDomain(code, isSucess, message, key, status, content, detail);
            var reponseMsg = JsonConvert.SerializeObject(send);
            return reponseMsg;
        }
        private string HtmlEscapeCharacterReplace(string inputStr)
        {
            //   &nbsp;   // 空格
            //   &ensp;       // 空格
            //   &emsp;       // 空格
            //   &lt;         // <  小于
            //   &gt;         // >  大于
            //   &amp;       // &  和号
            // ＆quot;    //   "  引号
            //   &times;     // *  乘号
            //   &divide;     // /  除号
            var strOutput = inputStr;
            // Replacements run in array order, so "&amp;" is decoded after "&lt;" and "&gt;"; for
            // example "&amp;lt;" becomes "&lt;" rather than "<".
            var arrEscape = new[] { "&nbsp;", "&ensp;", "&emsp;", "&lt;", "&gt;", "&amp;", "&quot;", "&times;", "&divide;" };
            for (var i = 0; i < arrEscape.Length; i++)
            {
                switch (arrEscape[i])
                {
                    case "&nbsp;":
                    case "&ensp;":
                    case "&emsp;":
                        // All three space entities become a single ordinary space each, and any
                        // such spaces at the ends are then removed by the final Trim.
                        strOutput = strOutput.Replace(arrEscape[i], " ");
                        break;
                    case "&lt;":
                        strOutput = strOutput.Replace(arrEscape[i], "<");
                        break;
                    case "&gt;":
                        strOutput = strOutput.Replace(arrEscape[i], ">");
                        break;
                    case "&amp;":
                        strOutput = strOutput.Replace(arrEscape[i], "&");
                        break;
                    case "&quot;":
                        strOutput = strOutput.Replace(arrEscape[i], "\"");
                        break;
                    case "&times;":
                        strOutput = strOutput.Replace(arrEscape[i], "*");
                        break;
                    case "&divide;":
                        strOutput = strOutput.Replace(arrEscape[i], "/");
                        break;
                }
            }
            return strOutput.Trim();
        }
    }
}
