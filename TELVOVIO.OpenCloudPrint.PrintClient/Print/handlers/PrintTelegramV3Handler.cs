/*
 * Handles one version-3 JSON telegram from a websocket client: it reads cmd and requestId, runs
 * the matching command and sends a serialized PrintResultEntity back on the Fleck service and,
 * when one is resolved, on the secure server. Query commands fill detail from CommonServiceImpl.
 * "fileprint" and "print" run FilePrintHandler or PrintTaskHandler, turn their error counts into
 * reply codes, and afterwards send a log through SmartlogService. "print" also publishes
 * PrintJobNotification messages through MediatR. logEntity must be assigned before Run, and
 * exceptions inside the try become error codes from ErrorMessageProcess instead of propagating.
 */
using Autofac;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Interfaces.WebSocket;
using TELVOVIO.OpenCloudPrint.IOC;
using TELVOVIO.OpenCloudPrint.IOC.MediatorContainer;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.exception;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.impl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using TELVOVIO.OpenCloudPrint.Mediator;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.handlers
{
    public class PrintTelegramV3Handler
    {
        private JObject handleTelegram;
        private string _sessionId;

        public PrintResultEntity pre { get; }

        public PrintLog logEntity { get; set; }

        /// <summary>
        /// Outcome of a "print" command: 0 for success, -1 when every document failed, otherwise
        /// the number of failed documents.
        /// </summary>
        private int printStatus = 0;

        /// <summary>
        /// Static, so the log factory and logger are created once and shared by every handler
        /// instance.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory
            (Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config")), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Keeps the raw telegram and the session id that addresses the reply.
        /// </summary>
        public PrintTelegramV3Handler(JObject telegram, string sessionId)
        {
            handleTelegram = telegram;

            _sessionId = sessionId;
            pre = new PrintResultEntity();
        }

        /// <summary>
        /// 执行打印任务
        /// </summary>
        public void Run()
        {
            // Resolved before the try block, so a resolve failure leaves Run without sending a
            // reply.
            var fws = (IFleckWebSocketService)FleckContainer.Container.Resolve(typeof(IFleckWebSocketService));

            //开启安全wss服务
            ISecureWebSocketSharpServer wss = null;

            // The secure server is used only when the cached "disableWSS" value is exactly "1".
            if (CachUtile.GetValue("disableWSS") == "1")
            {
                wss = (ISecureWebSocketSharpServer)WebSocketSharpSecureServerContainer.Container.Resolve(typeof(ISecureWebSocketSharpServer));

            }

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            string cmd = string.Empty;
            string requestId = string.Empty;

            try
            {
                cmd = handleTelegram["cmd"]?.ToString();
                requestId = handleTelegram["requestId"]?.ToString();

                // Written before validation, so the log carries cmd and requestId even when they
                // are rejected.
                logEntity.Key = requestId;
                logEntity.TelegramType = cmd;
                logEntity.TelegramVersion = "3";

                // A missing cmd or requestId raises JDE0000002 with the field name; the outer
                // catch turns it into the reply.
                if (string.IsNullOrEmpty(cmd))
                {
                    throw new PrintException("JDE0000002", "cmd");
                }
                if (string.IsNullOrEmpty(requestId))
                {
                    throw new PrintException("JDE0000002", "requestId");
                }

                // Commands match case-insensitively; the lowered cmd is echoed in the reply and
                // decides whether a log is sent.
                cmd = cmd.ToLower();

                CommonServiceImpl commonSer = new CommonServiceImpl();

                pre.cmd = cmd;
                pre.requestId = requestId;

                // Success is the default; branches overwrite code and message only when their
                // outcome differs.
                pre.code = "1000";
                pre.message = "成功";

                switch (cmd)
                {
                  
                    case "get_printers":
                       
                        // Each query command expects its service call to return a JSON object
                        // string.
                        pre.detail = JObject.Parse(commonSer.GetPrinters());
                        break;

                    case "get_version":
                       
                        pre.detail = JObject.Parse(commonSer.GetAppVersion());
                        break;
                    case "get_uuid":
               
                        pre.detail = JObject.Parse(commonSer.GetUUID());
                        break;
                    case "get_cpuserialnum":
                  
                        pre.detail = JObject.Parse(commonSer.GetUniqeSerialNum());
                        break;
                    case "fileprint":
                        //直接文件打印
                        string entityStr = handleTelegram["task"]?.ToString();

                        PrintTaskEntity ptet = JsonConvert.DeserializeObject<PrintTaskEntity>(entityStr);

                        FilePrintHandler fph = new FilePrintHandler(ptet);
                        fph.logEntity = logEntity;
                        string dpResult = fph.FileTaskDispath();

                        // Example: 5 files with 0 errors gives 1000, and 5 files with 2 errors
                        // gives 1001. With 0 files, or with errors equal to the file count, the
                        // last branch maps LastErrorCode through ErrorMessageProcess.
                        if (fph.PdfPrintErrorCount == 0 && fph.PdfPrintCount > 0)
                        {
                            pre.code = "1000";
                            pre.message = "全部成功";
                        }
                        else if (fph.PdfPrintCount != fph.PdfPrintErrorCount && fph.PdfPrintErrorCount > 0)
                        {
                            pre.code = "1001";
                            pre.message = $"部分成功,失败{fph.PdfPrintErrorCount}条";
                        }
                        else
                        {
                            pre.code = fph.LastErrorCode;
                            var e = ErrorMessageProcess.ErrorForPrintStatus(pre.code);
                            pre.code = e.ReturnErrorCodeV3;
                            pre.message = e.PrintErrorMessage;
                        }

                        pre.detail = JObject.Parse(dpResult);
                        logEntity = fph.logEntity;

                        #region print detail for log  only
                        // Base64 file contents are replaced in the task copy written to the log;
                        // handleTelegram itself is rewritten, but only after printing has run.
                        if (ptet.documents.Count > 0)
                        {
                            foreach (var pd in ptet.documents)
                            {
                                if (pd.fileSrcMode == "base64")///base64数据过大，简化日志记录内容
                                    pd.fileSrcData = "……";
                            }
                            handleTelegram["task"] = JObject.Parse(JsonConvert.SerializeObject(ptet));
                            logEntity.TelegramContent = JsonConvert.SerializeObject(handleTelegram);
                        }
                        #endregion

                        break;
                    case "print":
                        //打印主任务
                        string printTaskStr = handleTelegram["task"]?.ToString();

                        PrintTaskEntity printTask = JsonConvert.DeserializeObject<PrintTaskEntity>(printTaskStr);
                        // callSystem and operater are required only for "print", not for
                        // "fileprint".
                        if (string.IsNullOrEmpty(printTask.callSystem))
                        {
                            throw new PrintException("JDE0000002", "callSystem");
                        }
                        if (string.IsNullOrEmpty(printTask.operater))
                        {
                            throw new PrintException("JDE0000002", "operater");
                        }
                        //打印文档数量限制
                        int maxDoucmentsCnt = 200;
                        try
                        {
                            // The limit is 200 when the setting is null or is not an integer; a
                            // task with more documents than the limit raises JDE0000004.
                            maxDoucmentsCnt = Convert.ToInt32(ConfigurationUtil.printDocumentsLimit ?? "200");
                        }
                        catch (Exception) { }
                        if (printTask.documents.Count > maxDoucmentsCnt)
                        {
                            throw new PrintException("JDE0000004");
                        }

                        // Created before the try so the finally block can publish its
                        // notifications even after a failure.
                        PrintTaskHandler printTaskHandler = new PrintTaskHandler(printTask, requestId);
                        MediatR.IMediator mediator = null;
                        try
                        {
                            // The PJN fields set here are copied into every published
                            // notification.
                            printTaskHandler.PJN.JobID = requestId;
                            printTaskHandler.PJN.Status = (int)PrintJobStatus.Ready;
                            printTaskHandler.PJN.Version = 3;
                            printTaskHandler.PJN.CreateTime = DateTime.Now;
                            printTaskHandler.logEntity = logEntity;
                            pre.detail = JObject.Parse(printTaskHandler.TaskDispatch());
                            // With 4 documents, an errorPrintCount of 4 gives -1 and Failure, 1
                            // gives 1, a note with the count and PartSuccess, and 0 gives Success.
                            if (printTaskHandler.errorPrintCount > 0 && printTaskHandler.errorPrintCount == printTask.documents.Count)
                            {
                                printStatus = -1;
                                printTaskHandler.PJN.Status = (int)PrintJobStatus.Failure;
                            }
                            else if (printTaskHandler.errorPrintCount > 0 && printTaskHandler.errorPrintCount != printTask.documents.Count)
                            {
                                printStatus = printTaskHandler.errorPrintCount;
                                printTaskHandler.PJN.Note = $"失败{printStatus}条";
                                printTaskHandler.PJN.Status = (int)PrintJobStatus.PartSuccess;
                            }
                            else
                            {
                                printTaskHandler.PJN.Status = (int)PrintJobStatus.Success;
                            }
                            logEntity = printTaskHandler.logEntity;
                        }
                        catch (Exception exp)
                        {
                            printTaskHandler.PJN.Status = (int)PrintJobStatus.Failure;
                            // Exceptions whose message starts with "JDE" are rethrown as they are;
                            // any other exception is wrapped as JDEx000000 for the outer catch to
                            // map.
                            if (exp.Message.StartsWith("JDE"))
                            {
                                throw exp;
                            }
                            throw new PrintException("JDEx000000", exp);
                        }
                        finally
                        {
                            // Publishes one notification per recorded output target, with the job
                            // fields copied and PrintName set; when no target was recorded, the
                            // handler's own PJN is published.
                            mediator = (MediatR.IMediator)MediatRContainer.Container.Resolve(typeof(MediatR.IMediator));
                            if (printTaskHandler.outputList.Count > 0)
                            {
                                foreach (string pn in printTaskHandler.outputList)
                                {
                                    var jb = new PrintJobNotification
                                    {
                                        JobID = printTaskHandler.PJN.JobID,
                                        Status = printTaskHandler.PJN.Status,
                                        PrintName = pn,
                                        Num = printTaskHandler.PJN.Num,

                                        Version = printTaskHandler.PJN.Version,
                                        Note = printTaskHandler.PJN.Note,
                                        CreateTime = printTaskHandler.PJN.CreateTime,
                                        UpdateTime = printTaskHandler.PJN.UpdateTime
                                    };
                                    mediator?.Publish(jb);
                                }
                            }
                            else
                            {
                                mediator?.Publish(printTaskHandler.PJN);
                            }
                        }

                        // Reached only when dispatch did not throw: -1 maps to 1002, 0 maps to
                        // 1000 and any positive count maps to 1001.
                        switch (printStatus)
                        {
                            case -1:
                                pre.code = "1002";
                                pre.message = "全部失败";
                                break;
                            case 0:
                                pre.code = "1000";
                                pre.message = "成功";
                                break;
                            default:
                                pre.code = "1001";
                                pre.message = $"部分失败，失败{printStatus}条";
                                break;
                        }


                        break;

                    default:
                        // An unknown command raises the same code that is used for too many
                        // documents.
                        throw new PrintException("JDE0000004");

                }

            }
            catch (Exception exp)
            {
                // The reply echoes cmd and requestId as far as they were read, so an early failure
                // can send empty or null values.
                var e = ErrorMessageProcess.ErrorForPrintStatus(exp.Message);
                pre.cmd = cmd;
                pre.requestId = requestId;
                pre.message = e.PrintErrorMessage;
                pre.code = e.ReturnErrorCodeV3;
                logEntity.ErrorMessage = exp.ToString();
            }

          
            // Serialized once; the same string is logged and sent on each channel.
            string result = JsonConvert.SerializeObject(pre);
            logEntity.PrintMessage = JObject.Parse(result);
            fws?.SendReponse(_sessionId, result);

            if (wss != null)
            {
                wss.Send(_sessionId, result);
            }

            stopWatch.Stop();
            logEntity.PrintStatus = pre.code;
            // The duration covers command handling and sending the reply.
            logEntity.Duration = stopWatch.ElapsedMilliseconds;
   
            // cmd is lowered only after the required-field checks, so a mixed-case print that
            // fails those checks sends no log.
            switch (cmd)
            {
                case "print":
                case "fileprint":
                    //发送打印日志
                    SmartlogService ls = new SmartlogService();
                    ls.SendLog(logEntity);
                    break;

                default:

                    break;
            }
        }
    }
}
