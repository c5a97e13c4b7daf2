/*
 * Handles a telegram posted over HTTP and dispatches it by OrderType to a
 * BasePrintServiceController created for the request. Query types (printers, version, UUID, CPU
 * serial, default printer) are answered directly. Preview, print and any other type go through
 * PrintTaskDistribute, which also fills the PrintLog passed by ref. When the dispatch throws, the
 * catch maps the type to an error code, completes the detail JSON, publishes a failed print-job
 * notification through MediatR and returns at once. On success, the response JSON is copied into
 * the log with any preview image masked, non-query types send that log through SmartlogService,
 * and the response text itself is deserialized into the SendDomain returned to the client.
 */
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing.Printing;
using System.Collections.Generic;
using TELVOVIO.OpenCloudPrint.IOC;
using Autofac;
using MediatR;
using TELVOVIO.OpenCloudPrint.Mediator;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;
using TELVOVIO.OpenCloudPrint.FluentScheduler;
using System.Data;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// 生产接口(os.print,os.prewview)
    /// </summary>
    [ExceptionHandling]
    public class PrintController : ApiController
    {
        /// <summary>
        /// Set in Post for each request that reaches dispatch; TryGetPrinterStatus depends on it,
        /// so it may only be called after that assignment. Web API creates a new controller per
        /// request, so this field is not shared between requests.
        /// </summary>
        BasePrintServiceController bpsc;
        /// <summary>
        /// 构造函数 默认初始化
        /// </summary>
        public PrintController()
        {
        }

        //默认的日志组件
        private static ILogFactory log4NetFactory = new Log4NetFactory(@"Config\log4net.config", AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 文档预览或打印方法
        /// </summary>
        /// <param name="telegramEntity">预览或打印的文档</param>
        public SendDomain Post(OpenCloudTelegramEntity telegramEntity)
        {
            string response_msg = "";
            // A new value for each request; it is passed to PrintTaskDistribute and stored in the
            // log.
            string SessionID = "http" + Guid.NewGuid().ToString("N");
            string responseKey;
            string printName;
            string telegramType;
            Stopwatch watch;
            //打印日志模型
            PrintLog log;
            //中介者
            IMediator mediator;
            //返回给客户端的响应对象
            SendDomain ssd;



            // A null body and a missing OrderType both produce the same "Telegram null" failure
            // reply.
            if (telegramEntity == null)
            {
                ssd = new SendDomain()
                {
                    code = "2",
                    key = telegramEntity?.Key,
                    success = "false",
                    message = "Telegram null",
                    status = "Failed",
                    content = string.Empty
                };
            }
            else
            {
                // Falls back to PrintNames.DefaultPrinter when the name is empty, or when it is
                // not among the local printers, so later steps always get a printer name known on
                // this machine. Parameters may be null; the ?. chain covers that.
                printName = (!string.IsNullOrEmpty(telegramEntity?.Parameters?.PrintName) ? telegramEntity?.Parameters?.PrintName : PrintNames.DefaultPrinter);
                if (!PrintNames.GetLocalPrinter().Contains(printName))
                {
                    printName = PrintNames.DefaultPrinter;
                }

                telegramType = telegramEntity?.OrderType;

                if (string.IsNullOrEmpty(telegramType))
                {
                    ssd = new SendDomain()
                    {
                        code = "2",
                        key = telegramEntity?.Key,
                        success = "false",
                        message = "Telegram null",
                        status = "Failed",
                        content = string.Empty
                    };
                }
                else
                {

                    /// 工单唯一编号（唯一）
                    responseKey = telegramEntity?.Key;
                    // Without a caller key, one is made from a GUID in "N" form (32 hex digits)
                    // followed by the current time digits. This key names the job in the response,
                    // the log and the print-job notifications.
                    if (string.IsNullOrEmpty(responseKey))
                    {
                        responseKey = Guid.NewGuid().ToString("N") + DateTime.Now.ToString("yyyyMMddHHmmssms");
                    }

                    // A new instance per request; its response_status, RequestDataCount, jDetails,
                    // jErrors and errorinfo are read after dispatch, in both the success path and
                    // the catch.
                    bpsc = new BasePrintServiceController();

                    watch = new Stopwatch();
                    watch.Start();

                    //日志对象
                    log = new PrintLog();
                    // ReceiveTime is stored as a long converted by DateTimeUtil.
                    log.ReceiveTime = DateTimeUtil.ConvertDateTimeToLong(DateTime.Now);
                    log.SessionID = SessionID;
                    log.Key = responseKey;


                    //中介者
                    mediator = IOC.MediatorContainer.MediatRContainer.Container.Resolve<IMediator>();

                    // Everything that can fail during dispatch runs inside this try, so the catch
                    // can turn any failure into a SendDomain with details instead of letting it
                    // reach the exception filter.
                    try
                    {
                        var telegramContent = JsonConvert.SerializeObject(telegramEntity);

                        // This check sets RETURN_ERROR_NOREQUESTMESSAGE before throwing, so the
                        // catch reports that status in the reply and the notification.
                        if (string.IsNullOrEmpty(telegramContent) || telegramContent.Equals("undefined"))
                        {
                            logger.Error(string.Format("Telegram is null {0}", DateTime.Now));

                            bpsc.response_status = PrintTypes.RETURN_ERROR_NOREQUESTMESSAGE;

                            throw new Exception("no request message.");
                        }
                        //记录日志文档内容
                        log.TelegramContent = telegramEntity.ToString();

                        //文档 JsonObject对象
                        JObject telegram = (JObject)JsonConvert.DeserializeObject(telegramContent);
                        //记录文档的版本号
                        int telegram_version = telegram.ContainsKey("version") ? Convert.ToInt32(telegram["version"]) : 0;
                        string key = responseKey;


                        //记录文档类型
                        log.TelegramType = telegramType;

                        #region 具体业务处理

                        // Each branch returns a JSON string; its "code" field is read again below
                        // to find preview images.
                        switch (telegramType)
                        {
                            case "GET_Printers":
                                response_msg = bpsc.GetPrinters(key);
                                break;
                            case "GET_Version":
                                response_msg = bpsc.GetVersions(key);
                                break;
                            case "GET_UUID":
                                response_msg = bpsc.GetUUID(key);
                                break;
                            case "SET_DefaultPrinter":
                                response_msg = bpsc.SetDefPrinter(key, printName);
                                break;
                            case "GET_CPUSerialNum":
                                response_msg = bpsc.GetUniqeSerialNum(key);
                                break;
                            // Both preview variants share one handler; they are told apart only in
                            // the catch, where they map to error codes 8 and 9.
                            case "PRE_View":
                            case "PRE_View:multi":
                                response_msg = bpsc.PrintTaskDistribute(key, SessionID, telegram, ref log);
                                break;
                            case "Print":
                                response_msg = bpsc.PrintTaskDistribute(key, SessionID, telegram, ref log);
                                // The printer status check uses log.PrinterName, which
                                // PrintTaskDistribute sets through the ref parameter, so it must
                                // run after that call.
                                if (CachUtile.GetValue("getPrinterStatus") == "1")
                                {
                                    TryGetPrinterStatus(log.PrinterName, responseKey, response_msg);
                                }
                                break;

                            // Unknown types are treated like "Print", including the optional
                            // printer status check.
                            default:
                                response_msg = bpsc.PrintTaskDistribute(key, SessionID, telegram, ref log);
                                if (CachUtile.GetValue("getPrinterStatus") == "1")
                                {
                                    TryGetPrinterStatus(log.PrinterName, responseKey, response_msg);
                                }
                                break;
                        }
                        #endregion
                        // Reached only without an exception, so Duration is not recorded for
                        // failed requests.
                        watch.Stop();
                        log.Duration = watch.ElapsedMilliseconds;
                    }
                    catch (Exception ex)
                    {
                        //异常记录日志
                        logger.Error(ex.Message ?? "");


                        // Maps the type to an error code. For example, a failing "PRE_View:multi"
                        // gives "9", while "Print", "GET_UUID" and "GET_CPUSerialNum" fall to "2".
                        string code = "2";
                        switch (telegramType)
                        {
                            case "GET_Printers":
                                code = "6";
                                break;
                            case "PRE_View":
                                code = "8";
                                break;
                            case "PRE_View:multi":
                                code = "9";
                                break;
                            case "GET_Version":
                                code = "10005";
                                break;
                            case "SET_DefaultPrinter":
                                code = "10004";
                                break;
                            default:
                                code = "2";
                                break;
                        }

                        // Each key is added only if dispatch has not set it already. "total" is
                        // written as the request count followed by "-0"; for example, 3 requested
                        // documents gives "3-0".
                        if (!bpsc.jDetails.ContainsKey("total"))
                        {
                            bpsc.jDetails.Add("total", bpsc.RequestDataCount.ToString() + "-0");
                        }
                        if (!bpsc.jDetails.ContainsKey("errors"))
                        {
                            bpsc.jDetails.Add("errors", bpsc.jErrors);
                        }

                        if (!bpsc.jDetails.ContainsKey("info"))
                        {
                            bpsc.jDetails.Add("info", ex.Message);
                        }

                        //查找执行任务时产生的任务
                        var printJob = new PrintJobManager().GetList().Where(s => s.job_id == responseKey).OrderByDescending(a => a.id).FirstOrDefault();
                        // An existing job is marked failed by an "update", except when the status
                        // is RETURN_TASKID_DUPLICATE. In that case, as when no job exists, an
                        // "insert" adds a new failed record under responseKey, so the existing job
                        // keeps its state.
                        if (printJob != null && bpsc.response_status != PrintTypes.RETURN_TASKID_DUPLICATE)
                        {
                            mediator?.Publish(new PrintJobNotification()
                            {
                                OperationType = "update",
                                JobID = printJob.job_id,
                                ID = printJob.id,
                                Status = (int)PrintJobStatus.Failure,
                                PrintName = printJob.print_name,
                                Num = printJob.num,
                                CreateTime = printJob.create_time,
                                UpdateTime = DateTime.Now,
                                Version = printJob.version,
                                Note = PrintTypes.ResponseMessageByCode(bpsc.response_status)
                            });
                        }
                        else
                        {
                            // The insert takes the printer name resolved above, the request count
                            // and version 0, with the note text looked up from the response
                            // status.
                            mediator?.Publish(new PrintJobNotification()
                            {
                                OperationType = "insert",
                                JobID = responseKey,
                                Status = (int)PrintJobStatus.Failure,
                                PrintName = printName,
                                Num = bpsc.RequestDataCount,
                                CreateTime = DateTime.Now,
                                Version = 0,
                                Note = PrintTypes.ResponseMessageByCode(bpsc.response_status)
                            });
                        }

                        // content joins the exception text with bpsc.errorinfo, and status carries
                        // the service's response status code.
                        ssd = new SendDomain()
                        {
                            code = code,
                            message = ex.Message,
                            content = ex.Message + bpsc.errorinfo,
                            key = responseKey,
                            status = bpsc.response_status,
                            success = "false",
                            detailinfo = bpsc.jDetails
                        };
                        // Returning here skips the log handling below, so failed requests are not
                        // sent to SmartlogService.
                        return ssd;

                    }

                    log.PrintStatus = bpsc.response_status;
                    log.TotalPrintCount = bpsc.RequestDataCount;
                    //对于图片 base64数据进行处理 文件过大
                    JObject jsonret;
                    // This code runs outside the try, so invalid JSON in response_msg throws to
                    // the ExceptionHandling filter instead of producing a SendDomain.
                    if (!string.IsNullOrEmpty(response_msg))
                    {
                        jsonret = JObject.Parse(response_msg);
                        // Codes 8 and 9 are the preview replies. They carry base64 image data in
                        // content and detailinfo.imgdata, which are replaced only in this parsed
                        // copy kept for the log. The response returned to the client is rebuilt
                        // from response_msg and keeps the image.
                        if (jsonret["code"]?.ToString() == "8"
                            || jsonret["code"]?.ToString() == "9")
                        {
                            jsonret["content"] = "base64 image data ...";
                            // Requires a "detailinfo" object in preview replies; without one, the
                            // indexer returns null and this line throws.
                            jsonret["detailinfo"]["imgdata"] = "base64 image data ...";
                        }
                        log.PrintMessage = jsonret;
                    }

                    // Only the version, printer list and default printer queries are left out of
                    // the remote log. GET_UUID and GET_CPUSerialNum fall to the default branch and
                    // are sent.
                    switch (telegramType)
                    {
                        case "GET_Version":
                        case "GET_Printers":
                        case "SET_DefaultPrinter":
                            //no thing todo
                            break;
                        default:
                            log.PrintStatus = bpsc.response_status;
                            log.TotalPrintCount = bpsc.RequestDataCount;
                            //对于图片 base64数据进行处理 文件过大
                            if (!string.IsNullOrEmpty(response_msg))
                            {
                                jsonret = JObject.Parse(response_msg);
                                if ((jsonret["code"])?.ToString() == "8"
                                    || jsonret["code"]?.ToString() == "9")
                                {
                                    jsonret["content"] = "base64 image data ...";
                                    jsonret["detailinfo"]["imgdata"] = "base64 image data ...";
                                }
                                log.PrintMessage = jsonret;
                            }
                            // A new SmartlogService is created for each logged request.
                            SmartlogService log_service = new SmartlogService();
                            log_service.SendLog(log);
                            break;
                    }

                    // The reply sent to the client is the service's own JSON, unmodified, so its
                    // field names must match SendDomain.
                    ssd = JsonConvert.DeserializeObject<SendDomain>(response_msg);

                }
            }
            return ssd;
        }

        /// <summary>
        /// Passes the request key as the document argument and returns the service's result string.
        /// </summary>
        private string TryGetPrinterStatus(string printerName, string document, string responseMsg)
        {
            return bpsc.TryGetPrinterStatus(printerName, document, responseMsg);
        }
        /// <summary>
        /// 设置为默认打印机
        /// </summary>
        /// <param name="oj"></param>
        /// <returns></returns>
        private SendDomain SetDefPrinter(JObject oj)
        {
            // Reads the printer name from CommonFileds.PRINT_NAME; a missing key is treated the
            // same as an empty name.
            string printName = oj.ContainsKey(CommonFileds.PRINT_NAME) ? oj[CommonFileds.PRINT_NAME].ToString() : string.Empty;
            // Replies with a failure before calling Externs, so an empty name never reaches
            // SetDefaultPrinter.
            if (string.IsNullOrEmpty(printName))
            {
                return GetReponseMsg("10004", "指定打印机为空", string.Empty, string.Empty, string.Empty, "false");
            }

            // Every outcome uses code "10004" and differs only in message and success; key and
            // status are left empty.
            var result = Externs.SetDefaultPrinter(printName);
            if (result)
            {
                return GetReponseMsg("10004", "设置为默认打印机成功！", string.Empty, string.Empty, string.Empty, "true");
            }
            else
            {
                return GetReponseMsg("10004", "设置为默认打印机失败！", string.Empty, string.Empty, string.Empty, "false");
            }
        }

        /// <summary>
        /// 获取打印机列表
        /// 打印机之间以“,”分割。
        /// </summary>
        /// <returns></returns>
        private string GetPrinters()
        {
            List<string> ps = PrintNames.GetLocalPrinter();

            // With no local printers, the joined result is an empty string.
            string msg = string.Join(",", ps.ToArray());

            return msg;
        }

        /// <summary>
        /// 响应结果
        /// </summary>
        /// <param name="code"></param>
        /// <param name="message"></param>
        /// <param name="content"></param>
        /// <param name="key"></param>
        /// <param name="status"></param>
        /// <param name="isSucess"></param>
        /// <param name="detail"></param>
        /// <returns></returns>
        private SendDomain GetReponseMsg(string code, string message, string content, string key, string status, string isSucess, JObject detail = null)
        {
            // Copies the arguments unchanged; detailinfo is null unless a detail object is passed.
            return new SendDomain()
            {
                code = code,
                message = message,
                content = content,
                key = key,
                status = status,
                success = isSucess,
                detailinfo = detail
            };
        }
    }
}
