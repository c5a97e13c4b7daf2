/*
 * Serves as the controller the print client calls for each request. It answers small queries:
 * local printers, version, component ID, hardware serial, default printer and decryption of print
 * data. Through PrintTaskDistribute it turns an incoming JSON print task into rendered page JSON
 * and dispatches it to printing, image rendering or preview. The print path runs
 * PrintTaskDistribute, then ProcessPrintdataAndTempalte (which gets a template and merges each
 * order into it), then TaskDispatch, then one of the Do* methods, each reply built by
 * GetReponseMsg or GetResponseV3InternalMsg. Instance fields such as jDetails, jErrors,
 * RequestDataCount, response_status, errorlist and the order-number arrays collect one task's
 * results, and CallErrorBox reads them afterwards. Template text is kept in the CachUtile cache,
 * in files under the resource template directory, and in a mappings file that the constructor
 * loads.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Forms;
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using System.Reflection;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;
using MediatR;
using TELVOVIO.OpenCloudPrint.IOC.MediatorContainer;
using Autofac;
using TELVOVIO.OpenCloudPrint.Mediator;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.IOC;
using TELVOVIO.OpenCloudPrint.Interfaces.Print;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd;
using System.Collections.Concurrent;
using System.Linq;
using System.Printing;
using TELVOVIO.OpenCloudPrint.Model;
using TELVOVIO.OpenCloudPrint.Interfaces;
using System.Resources;
using System.Net;
using System.Xml.Linq;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.exception;
using System.Management;
using TELVOVIO.OpenCloudPrint.PrintClient.UI;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    public class BasePrintServiceController  
    {
        /// <summary>
        /// Shared log4net factory reading Config\log4net.config under the application base
        /// directory; because the inner Path.Combine already yields a rooted path, the outer
        /// Path.Combine returns that path unchanged.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\log4net.config")), AppDescriptor.AppName);

        /// <summary>
        /// One static logger for every instance, named after the declaring type found by
        /// reflection.
        /// </summary>
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Job notification for the current task: PrintTaskDistribute fills ID, printer, version
        /// and times, TaskDispatch moves its status from PROCESSING to FINISHED, and
        /// PrintTaskDistribute publishes it through the mediator at the end.
        /// </summary>
        public PrintJobNotification PJN;

        /// <summary>
        /// Maps a template key (standard template URL, that URL plus "_custom", or a custom
        /// template URL) to the file name under AppManagementInfo.GetResourceTemplate holding its
        /// content; loaded once by the constructor and written back to the mappings file after new
        /// entries.
        /// </summary>
        private Dictionary<string, string> maplist;
        /// <summary>
        /// Merge engine for orders and templates; its useNewPrintData flag is set by the template
        /// methods and read back both for the log entry and for the first character of every
        /// response's extendCode.
        /// </summary>
        private ProcessData ProcessData = new ProcessData();
        
        private string Sug = AsciiChangerUtile.AsciiToStr(CachUtile.GetValue("sug"));
        /// <summary>
        /// Accumulates "|seq-message|" entries for orders whose merge failed; DoPrint and
        /// DoPDFPrint append it to the partial-failure content, and the legacy processing branches
        /// reset it before their loops.
        /// </summary>
        public string errorlist = string.Empty;
        /// <summary>
        /// Same failures as errorlist, kept as "|message|" without the sequence number.
        /// </summary>
        public string errorinfo = string.Empty;
        /// <summary>
        /// Number of orders in the request; DoPrint compares it with the count of merged pages, so
        /// 5 orders with 4 pages gives "5-4" and a partial-failure reply.
        /// </summary>
        public int RequestDataCount = 0;  //请求打印数据量
        /// <summary>
        /// Status code set on failure paths and by DoPrint/DoPDFPrint; CallErrorBox shows its
        /// dialog only when this is non-empty, and processing sets a default only when nothing
        /// earlier set it.
        /// </summary>
        public string response_status = "";
        /// <summary>
        /// Detail object shared by every response this instance builds; methods add keys to it
        /// rather than creating a new one, so one instance serves one task.
        /// </summary>
        public JObject jDetails = new JObject();
        /// <summary>
        /// One entry per failed order with "seq" (1-based position) and "msg"; read by CallErrorBox
        /// to list failed pages.
        /// </summary>
        public JArray jErrors = new JArray();

        /// <summary>
        /// Filled only by the version "4" branch; the same JArray instances are put into the
        /// dispatch payload and into GetResponseV3InternalMsg's result, so later additions show up
        /// in both.
        /// </summary>
        public JArray successfulOrderNumber = new JArray();//打印成功订单号数组
        public JArray failedOrderNumber = new JArray();//打印失败订单号数组

        /// <summary>
        /// When empty, the version "2" branch reads printData from each content entry;
        /// GetTemplateContentByCode clears it again after a successful fetch.
        /// </summary>
        private string pulldataflag = "";
        /// <summary>
        /// Two characters describing how the template and the custom template were obtained
        /// (TemplateProcess.GetTemplateContentMode, or "0" when there was no custom template);
        /// becomes the middle part of extendCode.
        /// </summary>
        private string templateContentRequestMode = "";
        /// <summary>
        /// "1" when the last DoPrint's print service reported reTry &gt; 0, otherwise "0"; the last
        /// character of extendCode.
        /// </summary>
        private string win32RetryFlag = "0";//win32接口重试情况

        public BasePrintServiceController()
        {
            PJN = new PrintJobNotification();
            // Loading the mapping also creates the resource template directory if it is missing,
            // so later file writes have a folder.
            maplist = GetTemplateFilesMapping();
        }

        /// <summary>
        /// 检查打印机状态
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public string TryGetPrinterStatus(string printer,string document,string reponse)
        {
            // The reponse argument must be JSON with a "key" member; its "code" and "key" are
            // echoed into the returned message.
            Newtonsoft.Json.Linq.JObject reponsejo = Newtonsoft.Json.Linq.JObject.Parse(reponse);
            string msg = "";
            JObject details = new JObject();
            // Opens the named queue on the local print server; Refresh pulls the current state
            // before QueueStatus is read.
            PrintServer printServer = new PrintServer();
            PrintQueue myQueue = new PrintQueue(printServer, printer);
            myQueue.Refresh();
            // timeOutTimer doubles as a fault flag: fault states set it to 100 so polling is
            // skipped and the result is false, while values up to 10 mean the queue is usable.
            int timeOutTimer = 1;
            int pageCounter = 0;
            bool result = false;
            // The switch compares the whole flags value, so a status combining several flags
            // matches no case and, like the first group, leaves the timer at 1.
            switch (myQueue.QueueStatus)
            {
                case PrintQueueStatus.Busy:
                case PrintQueueStatus.IOActive:
                case PrintQueueStatus.Printing:
                case PrintQueueStatus.Processing:
                case PrintQueueStatus.OutputBinFull:
                case PrintQueueStatus.Waiting:
                case PrintQueueStatus.Initializing:
                case PrintQueueStatus.WarmingUp:
                case PrintQueueStatus.TonerLow:
                case PrintQueueStatus.UserIntervention:
                case PrintQueueStatus.PowerSave:
                case PrintQueueStatus.None:
                case PrintQueueStatus.ManualFeed:
                case PrintQueueStatus.Paused:
                case PrintQueueStatus.PendingDeletion:
                    break;

                // Fault states record a snapshot of the queue into details for the caller.
                case PrintQueueStatus.Error:
                case PrintQueueStatus.PaperJam:
                case PrintQueueStatus.PaperOut:
                case PrintQueueStatus.PaperProblem:
                case PrintQueueStatus.Offline:
                case PrintQueueStatus.NotAvailable:
                case PrintQueueStatus.NoToner:
                case PrintQueueStatus.PagePunt:
                case PrintQueueStatus.OutOfMemory:
                case PrintQueueStatus.DoorOpen:
                case PrintQueueStatus.ServerUnknown:
                    msg = String.Format("Printer in 【{0}】,please check【{1}】.", myQueue.QueueStatus, printer);
                    details.Add("msg", msg);
                    details.Add("printer name", myQueue.Name);
                    details.Add("number of jobs", myQueue.NumberOfJobs);
                    details.Add("queue status", myQueue.QueueStatus.ToString());
                    details.Add("pagepunt", myQueue.PagePunt);
                    details.Add("printer in error", myQueue.IsInError);
                    
                    timeOutTimer = 100;
                    break;
            }
            if (timeOutTimer <= 10)
            {
                // With jobs queued, polls until the job whose Name equals the document argument
                // has left the queue, which counts as printed.
                if (myQueue.NumberOfJobs > 0)
                {
                    do
                    {
                        PrintJobInfoCollection jobInfos = myQueue.GetPrintJobInfoCollection();
                        PrintSystemJobInfo job = jobInfos.Where(r => r.Name == document).FirstOrDefault();
                        if (job != null)
                        {
                            // Page progress resets the stall counter to 1 and no progress raises
                            // it; a job whose printed page count never changes goes 2, 3 … 11 and
                            // then stops.
                            if (pageCounter != job.NumberOfPagesPrinted)
                            {
                                pageCounter = job.NumberOfPagesPrinted;
                                timeOutTimer = 1;
                            }
                            else
                            {
                                timeOutTimer += 1;
                            }
                        }
                        else
                        {
                            msg = "printer print success.";
                            break;
                        }

                        // Giving up after the counter passes 10 leaves timeOutTimer above 10,
                        // which turns the final result into false.
                        if (timeOutTimer > 10)
                        {
                            msg = "No response in 11 secords,please check【" + printer + "】.";
                            details.Add("msg", msg);
                            details.Add("printer name", myQueue.Name);
                            details.Add("number of jobs", myQueue.NumberOfJobs);
                            details.Add("queue status", myQueue.QueueStatus.ToString());
                            details.Add("pagepunt", myQueue.PagePunt);
                            details.Add("printer in error", myQueue.IsInError);
                            details.Add("job name", job.Name);
                            details.Add("job status", job.JobStatus.ToString());
                            details.Add("number of pages", job.NumberOfPages);
                            details.Add("pages of printed", job.NumberOfPagesPrinted);
                            details.Add("location in queue", job.PositionInPrintQueue);
                            details.Add("job create time",job.TimeJobSubmitted.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
                            break;
                        }
                        // The wait grows with the stall count: 400 ms at 2 up to 2000 ms at 10,
                        // about 10.8 s in total for a job that never progresses, which the "11
                        // secords" message rounds.
                        Thread.Sleep(timeOutTimer * 200);
                        myQueue.Refresh();
                    } while (myQueue.NumberOfJobs > 0);
                }
                else
                {
                    msg = "printer print success.";
                    // This case writes into the shared jDetails, not the local details that is
                    // returned.
                    jDetails.Add("msg", msg);
                }
            }
            // The outcome depends only on the timer, so a fault state or a stall gives false and
            // every other path gives true.
            result = false;
            if (timeOutTimer <= 10)
            {
                msg = "printer print success.";
                result = true;
            }   
            string statusCode = result ? PrintTypes.PRINTER_PROCESS_OK : PrintTypes.PRINTER_PROCESS_ERROR;
            // The key member is read with ToString directly, so it must be present in the response
            // JSON, while a missing code just yields null.
            return GetReponseMsg(reponsejo["code"]?.ToString(), "printer process", PrintTypes.ResponseMessageByCode(statusCode), reponsejo["key"].ToString(), statusCode, result.ToString().ToLower(), details);
        }

        /// <summary>
        /// 设置默认打印机
        /// </summary>
        /// <param name="printName"></param>
        /// <returns></returns>
        public string SetDefPrinter(string key,string printName)
        {
            // All three replies use code "10004" and differ only in message and success flag; the
            // actual change is done by Externs.SetDefaultPrinter.
            string returnStr = "";
            if (string.IsNullOrEmpty(printName))
            {
                returnStr = GetReponseMsg("10004", "指定打印机为空", "", key, "", "false");
            }
            else
            {
                if (Externs.SetDefaultPrinter(printName))
                {
                    returnStr = GetReponseMsg("10004", "设置为默认打印机成功！", "", key, "", "true");
                }
                else
                {
                    returnStr = GetReponseMsg("10004", "设置为默认打印机失败！", "", key, "", "false");
                }
            }
            return returnStr;
        }

        public string GetVersions(string key)
        {
            // Reads the "version" app setting and returns it as content under code "10005", with
            // "false" when it is empty.
            string Versions = System.Configuration.ConfigurationManager.AppSettings["version"].ToString();
            string returnStr = string.Empty;
            if (string.IsNullOrEmpty(Versions))
            {
                returnStr = GetReponseMsg("10005", "获取版本号失败", "", key, "", "false");
            }
            else
            {
                returnStr = GetReponseMsg("10005", "获取版本号成功", Versions, key, "", "true");
            }
            return returnStr;
        }

        public string GetUUID(string key)
        {
            // Returns AppManagementInfo's UUID as content under code "3", with "false" when it is
            // empty.
            string uuid = AppManagementInfo.GetUUID();
            string returnStr = string.Empty;
            if (string.IsNullOrEmpty(uuid))
            {
                returnStr = GetReponseMsg("3", "获取组件ID失败", "", key, "", "false");
            }
            else
            {
                returnStr = GetReponseMsg("3", "获组件ID成功", uuid, key, "", "true");
            }
            return returnStr;
        }

        public string GetUniqeSerialNum(string key)
        {
            // Builds an identifier of the form "cpu-mac-board" from the WMI processor ID, the MAC
            // from MachineInfoUtile and the baseboard serial; any exception is logged and leaves
            // the remaining parts empty.
            string cpuSerialNumber = string.Empty;
            string phyMACAddress = string.Empty;
            string phyBaseSerialNumber = string.Empty;
            string SerialNumber = string.Empty;
            try
            {
                ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("Select ProcessorId From Win32_processor");

                ManagementObjectCollection moCollection = moSearcher.Get();
                // Only the first processor instance is used; no instance leaves the CPU part
                // empty.
                ManagementObject mo = moCollection?.OfType<ManagementObject>().FirstOrDefault();
                
                cpuSerialNumber = mo == null ? string.Empty : mo["ProcessorId"].ToString();

                moSearcher.Dispose();

                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_BaseBoard");//Win32_BaseBoard  
                // With several baseboard instances the last serial number read wins.
                foreach (ManagementObject wmi in searcher.Get())
                {
                    phyBaseSerialNumber = wmi["SerialNumber"].ToString();
                }

                searcher.Dispose();

                phyMACAddress = MachineInfoUtile.GetMacAddress();
                // Parts are joined with "-", e.g. CPU "A", MAC "B", board "C" gives "A-B-C".
                SerialNumber = cpuSerialNumber + "-" + phyMACAddress + "-" + phyBaseSerialNumber;
            }
            catch (Exception ex)
            {
                logger.Error("Win32_Processor Error" + ex.Message);
            }

            string returnStr = string.Empty;

            // Success is judged only by the CPU part, so a reply can be "false" while still
            // carrying whatever SerialNumber was built.
            if (string.IsNullOrEmpty(cpuSerialNumber))
            {
                returnStr = GetReponseMsg("10006", "获取CPU序列号失败", SerialNumber, key, "", "false");
            }
            else
            {
                returnStr = GetReponseMsg("10006", "获取CPU序列号成功", SerialNumber, key, "", "true");
            }
            return returnStr;
        }

        /// <summary>
        /// 获取物理网卡MAC地址   
        /// </summary>
        /// <returns></returns>
        public List<string> GetMacByWMI()
        {
            // Collects the MacAddress of every adapter configuration with IPEnabled true; any
            // exception ends the scan silently and returns what was gathered so far.
            List<string> rlist = new List<string>();
            try
            {
                string MoAddress = "";
                ManagementClass managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = managementClass.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    if ((bool)mo["IPEnabled"] == true)
                    {
                        MoAddress = mo["MacAddress"].ToString();
                        rlist.Add(MoAddress);
                    }
                }

                moc = null;
                managementClass = null;
            }
            catch
            { }

            return rlist;
        }

        public string GetPrinters(string key)
        {
            // Printer names are joined with commas for the content and split back into a JArray
            // for details; an empty list yields a one-element array holding an empty string.
            List<string> printers = PrintNames.GetLocalPrinter();
            string printerStr = string.Join(",", printers.ToArray());
            JArray j = new JArray(printerStr.Split(','));
            jDetails.Add("printers", j);
            // Resets the shared CommonFileds.print_flag to 0 as part of listing printers.
            CommonFileds.print_flag = 0;
            string returnStr = GetReponseMsg(PrintTypes.GET_PRINTERS, "get printers success", printerStr, key, PrintTypes.RETURN_OK, "true",jDetails);
            return returnStr;
        }

        public string DecodePrintdata(string key, string data)
        {
            string returnStr = string.Empty;
            try
            {
                // Decrypts through SecurityControl; an empty result or an exception both give
                // "false" under code "1007", the exception message going into content.
                string printData = SecurityControl.DecryptPrintData(data);
                if (string.IsNullOrEmpty(printData))
                {
                    returnStr = GetReponseMsg("1007", "数据解密失败", "", key, "", "false");
                }
                else
                {
                    returnStr = GetReponseMsg("1007", "数据解密成功", printData, key, "", "true");
                }
            }
            catch (Exception e)
            {
                returnStr = GetReponseMsg("1007", "数据解密失败", e.Message, key, "", "false");
            }
            return returnStr;
        }

        /// <summary>
        /// 打印任务分发
        /// </summary>
        /// <param name="key"></param>
        /// <param name="jsonObject"></param>
        /// <returns></returns>
        public string PrintTaskDistribute(string key,string clientId, JObject jsonObject, ref PrintLog logEntity)
        {
            // Accepts two request shapes: a newer one with operator, appKey, taskID and
            // outputConfig, and a legacy one with parameters.printName, version, sys and
            // orderType.
            SettingUtil.DebugLogRecord("Key [" + key + "] distribute begin ...");
            Stopwatch watch = new Stopwatch();
            // Payload handed to TaskDispatch: merged pages, printer name, a numeric printType and
            // type-specific options.
            JObject jo = new JObject();// 返回结果集

            string dataReturn = string.Empty;
            int version = -1;
            string orderType = "";
            string printer = "";
            try
            {
                string taskId = jsonObject["taskID"]?.ToString();
                string pin = jsonObject["pin"]?.ToString();
                string operatorName = jsonObject["operator"]?.ToString();

                string appKey = jsonObject["appKey"]?.ToString();

                JToken context = jsonObject["outputConfig"];
                JToken printData = jsonObject["printData"];

                // All four fields must be present for the newer shape; missing any one sends the
                // request down the legacy branch.
                if (!string.IsNullOrEmpty(operatorName) && !string.IsNullOrEmpty(appKey) && !string.IsNullOrEmpty(taskId) && context != null)
                {
                    // outputType "1" means rendering to an image file; "0", a missing value or any
                    // other value means printing through the PrintV3Internal path with a resolved
                    // printer name.
                    var outputType = context["outputType"]?.ToString();

                    switch (outputType)
                    {
                        case "1":
                            orderType = "File";
                            break;
                        case "0":
                        default:
                            printer = context["printerName"]?.ToString();
                            CheckPrinterName(ref printer);
                            orderType = "PrintV3Internal";
                            break;
                    }

                    // Writing version "4" into the request makes ProcessPrintdataAndTempalte take
                    // its template-code branch for this task.
                    jsonObject["version"] = "4";
                    logEntity.TelegramVersion = "4";
                    logEntity.Sys = appKey;

                    // The task ID is written here but replaced by key a few lines below; the log
                    // entry keeps the task ID.
                    PJN.JobID = taskId;
                    logEntity.Key = taskId;
                }
                else
                {
                    // Legacy requests name the printer under parameters.printName.
                    printer = jsonObject["parameters"]?["printName"]?.ToString();
                    //检查指定打印机名是否在本机已经安装的打印机列表中，
                    //如果不在则置为默认打印机。
                    CheckPrinterName(ref printer);

                    //务必确保传入的任务数据的POST中带有版本信息，否则不能正确处理。
                    //如果POST没有版本信息，则默认版本号为1
                    string v = (jsonObject["version"]?.ToString()) ?? "1";
                    try
                    {
                        // A non-numeric version falls back to 1; in the newer shape version stays
                        // -1 and that is what PJN.Version receives.
                        version = Convert.ToInt32(v);
                    }
                    catch (Exception)
                    {
                        version = 1;
                    }
                    string sys = jsonObject["sys"]?.ToString();

                    logEntity.TelegramVersion = version.ToString();
                    logEntity.Sys = sys;

                    PJN.JobID = key;
                    //打印任务GUID，主键
                    orderType = jsonObject["orderType"]?.ToString();
                }

                // Whatever branch ran, the notification's job ID ends up as key.
                PJN.JobID = key;
                PJN.PrintName = printer;
                PJN.Status = (int)PrintJobStatus.CREATED;
                PJN.Version = version;
                PJN.CreateTime = DateTime.Now;

                #region 重复打印
                // When the cached "noReplicateTaskID" value is "1", a non-preview, non-PDF task
                // already FINISHED for the same key and printer is refused with PrintException
                // "JDE0010000"; the same key sent to another printer is still processed.
                if (CachUtile.GetValue("noReplicateTaskID") == "1" && !"PRE_View".Equals(orderType) && !"PRE_View:multi".Equals(orderType) && !"PDF".Equals(orderType))
                {
                    // Loads the whole job list and filters it in memory; the newest match by id
                    // decides.
                    var finishedJobs = new PrintJobManager().GetList().Where(s => s.job_id == key && s.print_name == printer && s.status == (int)PrintJobStatus.FINISHED).ToList();
                    var lastFinishedJob = finishedJobs.OrderByDescending(a => a.id).FirstOrDefault();
                    if (lastFinishedJob != null)
                    {
                        logger.Error("[" + key + "] has proccess successfully use printer " + printer + "，task don't proccess for setting repeated task don't print.");
                        throw new PrintException("JDE0010000");
                    }
                }
                #endregion

                watch.Start();
                // Produces the JSON array text of merged pages; its duration is logged as
                // DurationProcessData.
                var disPrintData = ProcessPrintdataAndTempalte(key, jsonObject, printer);
                // "3.0" is logged only when the template in use was tagged TemplatePlatform "3.0".
                logEntity.TemplatePlatform = ProcessData.useNewPrintData ? "3.0" : "";
                watch.Stop();
                logEntity.DurationProcessData = watch.ElapsedMilliseconds;

                // The page text is parsed back to a JArray so it travels inside the payload as
                // JSON rather than as a string.
                jo["printData"] = (JArray)JsonConvert.DeserializeObject(disPrintData);
                jo["printName"] = printer;

                logEntity.PrinterName = printer;
                // Maps orderType to the numeric printType that TaskDispatch compares, as strings,
                // against the PrintTypes constants: 8 first-page preview, 9 multi-page preview, 4
                // internal print, 5 file, 3 PDF, 2 normal print.
                switch (orderType)
                {
                    case "PRE_View":
                        jo["printType"] = 8; //预览第一页
                        PJN.Note = "预览";
                        break;
                    case "PRE_View:multi":
                        jo["printType"] = 9; //预览多页
                        PJN.Note = "预览(多图)";
                        break;
                    case "PrintV3Internal":
                        jo["printType"] = 4;  //文件打印
                        jo["successfulOrderNumber"] = successfulOrderNumber;
                        jo["failedOrderNumber"] = failedOrderNumber;
                        break;
                    // File output copies format, data format and resolution from outputConfig for
                    // DoFileRender.
                    case "File":
                        jo["printType"] = 5;
                        jo["fileformat"] = context["fileformat"];
                        jo["dataformat"] = context["dataformat"];
                        jo["resolution"] = context["resolution"];
                        jo["successfulOrderNumber"] = successfulOrderNumber;
                        jo["failedOrderNumber"] = failedOrderNumber;
                        break;
                    default:
                        // PDF printing needs both orderType "PDF" and the EnablePDFPrint app
                        // setting equal to exactly "true"; otherwise the task is a normal print.
                        if ("true" == ConfigurationManager.AppSettings["EnablePDFPrint"] && orderType == "PDF")
                        {

                            jo["printType"] = 3;//pdf打印
                            PJN.Note = "PDF打印";
                        }
                        else
                        {
                            jo["printType"] = 2; //正常打印
                        }
                        break;
                }

                // The stopwatch restarts so that the dispatch time is logged separately as
                // DurationRender.
                watch.Restart();
                logEntity.PrintTime = DateTimeUtil.ConvertDateTimeToLong(DateTime.Now);
            }
            catch (Exception ex)
            {
                // Failures before dispatch are logged and rethrown; dispatch itself runs outside
                // this try, so its errors skip this log.
                logger.Error("Pre-dispatch error:" + ex.Message);
                throw ex;
            }
            dataReturn = TaskDispatch(clientId, key, jo);
            watch.Stop();
            logEntity.DurationRender = watch.ElapsedMilliseconds;
            // The job notification is published unless the cached "noGridView" value is "1"; the
            // task returned by Publish is not awaited here.
            if (CachUtile.GetValue("noGridView") != "1")
            {
                var mediator = MediatRContainer.Container.Resolve<IMediator>();
                mediator?.Publish(PJN);
            }
            return dataReturn;
        }

        /// <summary>
        /// 调用打印接口进行打印
        /// </summary>
        /// <param name="key"></param>
        /// <param name="jsonObject"></param>
        /// <returns></returns>
        private string TaskDispatch(string clientId, string key, JObject jsonObject)
        {
            logger.Info("Key [" + key + "] begin dispatch ...");
            Stopwatch watch = new Stopwatch();
            watch.Start();
            
            string statusJson = string.Empty;
            // printType is read as a string, so the numbers set by PrintTaskDistribute are matched
            // against the string constants in PrintTypes.
            string printType = jsonObject[CommonFileds.PRINT_TYPE]?.ToString();

            try
            {
                // Page count for the notification, null when printData is absent.
                PJN.Num = ((JArray)jsonObject[CommonFileds.PRINT_DATA])?.Count;
                PJN.Status = (int)PrintJobStatus.PROCESSING;
                PJN.UpdateTime = DateTime.Now;

                // With no pages nothing is dispatched, yet the job is still marked FINISHED and an
                // empty status string is returned.
                JArray dataArray = jsonObject.ContainsKey(CommonFileds.PRINT_DATA) ? (JArray)jsonObject[CommonFileds.PRINT_DATA] : new JArray();
                if (dataArray.Count > 0)
                {
                    string fileFormat;
                    switch (printType)
                    {
                        case PrintTypes.POWERED_PRINT_DATA: //打印
                            statusJson = DoPrint(key, dataArray);
                            break;
                        // The PDF type produces no dispatch and an empty status string.
                        case PrintTypes.POWERED_PRINT_PDF: //pdf
                            break;
                        case PrintTypes.POWERED_PRINT_DataInternal: //文件打印
                            statusJson = DoV3InteralPrint(key, dataArray);
                            break;

                        case PrintTypes.POWERED_SAVE_DATA: //保存图片
                            fileFormat = jsonObject["fileformat"]?.ToString();
                            string dataFormat = jsonObject["dataformat"]?.ToString();
                            string resolution = jsonObject["resolution"]?.ToString();

                            // Image output is driven entirely by the options PrintTaskDistribute
                            // copied from outputConfig.
                            statusJson = DoFileRender(key, dataArray, fileFormat, dataFormat, resolution);
                            break;
                        case PrintTypes.POWERED_PREVIEW_DATA:  //预览
                        case PrintTypes.POWERED_PREVIEW_DATA_MULTI:  //预览多图
                            statusJson = DoPreview(key, dataArray, printType);
                            break;
                        default:
                            break;
                    }
                }
                PJN.Status = (int)PrintJobStatus.FINISHED;
                watch.Stop();
                logger.InfoFormat("Key [{0}] dispath finish, Duration [{1}]ms ", key, watch.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                logger.Error("Task dispath error:" + e.Message);
                // Messages starting with "JDE" propagate unchanged; any other exception is wrapped
                // in PrintException "JDE0020000" so callers always see a JDE code.
                if (!e.Message.StartsWith("JDE"))
                {
                    throw new PrintException("JDE0020000", e);
                }
                else
                {
                    throw e;
                }
            }

            return statusJson;
        }
        

        private string DoV3InteralPrint(string key, JArray dataArray)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            SettingUtil.DebugLogRecord("DoPrint ...");
            string responseJson = "";
            // Hands every merged page to MultiPrintServiceNew and then reports code 200 with
            // output type 0, the printer the service used and the order-number arrays filled
            // during processing.
            MultiPrintServiceNew multiPrintService = new MultiPrintServiceNew();
            multiPrintService.StartPrint(key, dataArray);
            
            responseJson = GetResponseV3InternalMsg(key, 200, 0, multiPrintService.printer);
            watch.Stop();
            SettingUtil.DebugLogRecord($"DoPrint end, Duration[{watch.ElapsedMilliseconds}]ms");
            return responseJson;
        }

        private string DoFileRender(string key, JArray dataArray, string fileFormat, string dataFormat, string resolution)
        {
            SettingUtil.DebugLogRecord("File Render process begin.");
            Stopwatch watch = new Stopwatch();

            watch.Start();

            List<string> imglist = new List<string>();
            string responseJson = string.Empty;
            string responseInfo = string.Empty;
            float totalWidth = 0;
            float totalHeight = 0;
            int totalImageCount = 0;
            // Resolution scales the output image; missing resolution means 1.
            int highres = string.IsNullOrEmpty(resolution) ? 1 : Convert.ToInt32(resolution); ;

            // A null fileformat converts to 0 and takes the image path; "1" (PDF) renders nothing
            // and only the "total" detail is added.
            int fformat = Convert.ToInt32(fileFormat);

            //插入生成静态文件的方法
            switch (fformat)
            {
                case 1:  //pdf
                    break;
                case 2:  //图片 .jpg
                default: 
                    // For each page the width and height strings are converted to inches; the
                    // composite is as wide as the widest page and as tall as all pages together.
                    foreach (JObject page in dataArray)
                    {
                        string width = string.IsNullOrEmpty(page["width"]?.ToString()) ? "0" : page["width"].ToString();
                        string height = string.IsNullOrEmpty(page["height"]?.ToString()) ? "0" : page["height"].ToString();
                        float widthInInch = UnitTransform.StrDataTransToInch(width, "");
                        float heightInInch = UnitTransform.StrDataTransToInch(height, "");
                        totalWidth = widthInInch > totalWidth ? widthInInch : totalWidth;

                        // PreView renders the single page at its size and returns it as a base64
                        // image string.
                        string base64Str = new PreView().getPreViewImage(key, page, UnitTransform.TransInchToDOCPrintInch(widthInInch), UnitTransform.TransInchToDOCPrintInch(heightInInch));
                        Bitmap bitmap = ImageChangeUtile.Base64StringToImage(base64Str);
                        // Each page adds its pixel height / 100 / resolution plus a 0.05 gap, e.g.
                        // a 400-pixel page at resolution 1 adds 4.05.
                        totalHeight += (Convert.ToSingle(bitmap.Height) / 100f / highres ) + 0.05f;
                        imglist.Add(base64Str);
                        totalImageCount++;
                    }

                    // Canvas size is the converted totals multiplied by the resolution, cleared to
                    // white before drawing.
                    Bitmap output = new Bitmap((int)UnitTransform.TransInchToDOCPrintInch(totalWidth) * highres, (int)UnitTransform.TransInchToDOCPrintInch(totalHeight) * highres);
                    Graphics g = Graphics.FromImage(output);
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.Clear(Color.White);
                    Pen blackPen = new Pen(Color.FromArgb(0, 0, 0), 1);
                    blackPen.DashStyle = DashStyle.Solid;
                    int imageTop = 0;
                    // Pages are stacked top to bottom at x = 0 with a 5-pixel gap between them.
                    foreach (string base64str in imglist)
                    {
                        Image image = ImageChangeUtile.Base64StringToImage(base64str);
                        g.DrawImage(image, new Point(0, imageTop));
                        imageTop += (image.Height + 5);
                    }
                    // dataFormat "1" returns no image; "2" returns the composite as base64 in
                    // details plus the per-page images comma-joined in content; anything else
                    // saves a JPEG file.
                    switch (dataFormat)
                    {
                        case "1":
                            break;
                        case "2":
                            string imgStr = ImageChangeUtile.ImgToBase64String(output);
                            jDetails.Add("imgdata", imgStr);
                            responseInfo = string.Join(",", imglist.ToArray());
                            break;
                        case "3":
                        default:
                            var filefolder = Application.StartupPath + @"\Preview";
                            if (!Directory.Exists(filefolder))
                            {
                                Directory.CreateDirectory(filefolder);
                            }

                            // File name is the key with ':', '/', '\' and '?' removed, followed by
                            // a yyyyMMddhhmmssfff stamp; hh is the 12-hour clock, so only the
                            // milliseconds and date tell morning and afternoon apart.
                            string fd = filefolder + "\\" + key.Replace(":", "").Replace("/", "").Replace(@"\", "").Replace("?", "") + DateTime.Now.ToString("yyyyMMddhhmmssfff") + ".jpg";
                            ImageCodecInfo myImageCodecInfo = ImageChangeUtile.GetEncoderInfo("image/jpeg");
                            System.Drawing.Imaging.Encoder myEncoder =System.Drawing.Imaging.Encoder.Quality;
                            // JPEG quality is set to 100 through a single encoder parameter.
                            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, (long)100);
                            EncoderParameters myEncoderParameters = new EncoderParameters(1);
                            myEncoderParameters.Param[0] = myEncoderParameter;
                            output.Save(fd, myImageCodecInfo, myEncoderParameters);
                            jDetails.Add("imgpath", fd);
                            break;
                    }
                    break;
            }
            // "total" is "requested-rendered", e.g. "3-3" when all three pages rendered.
            jDetails.Add("total", $"{dataArray.Count}-{totalImageCount}");
            watch.Stop();
            SettingUtil.DebugLogRecord($"File Render finish, Duration[{watch.ElapsedMilliseconds}]");
            // The reply code is the dataFormat value itself, and success is always "true" once
            // rendering got this far.
            return GetReponseMsg(dataFormat, "preview success", responseInfo, key, PrintTypes.RETURN_OK, "true",jDetails);
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dataArray"></param>
        /// <returns></returns>
        private string DoPrint(string key, JArray dataArray)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            SettingUtil.DebugLogRecord("DoPrint ...");
            string responseJson = "";
            MultiPrintServiceNew multiPrintService = new MultiPrintServiceNew();
            // Prints every merged page through MultiPrintServiceNew; pages that failed merging
            // never reach this point.
            multiPrintService.StartPrint(key, dataArray);

            // Records whether the print service had to retry, which ends up in extendCode.
            if (multiPrintService.reTry > 0)
                win32RetryFlag = "1";
            else
                win32RetryFlag = "0";

            // "total" compares requested orders with merged pages; errors lists the per-order
            // failures gathered during processing.
            jDetails.Add("total", $"{RequestDataCount}-{dataArray.Count}");
            jDetails.Add("errors", jErrors);
            // A partial failure is still reported as success "true" but with RETURN_MERG_ERROR;
            // e.g. 5 orders with the second failing gives content "5-4;error-info|2-msg|".
            if (RequestDataCount != dataArray.Count)
            {
                var builder = new StringBuilder();
                builder.Append($"{RequestDataCount}-{dataArray.Count};error-info");
                builder.Append(errorlist);
                response_status = PrintTypes.RETURN_MERG_ERROR;


                responseJson = GetReponseMsg(PrintTypes.BATCH_PULL, "print success, partly wrong.", builder.ToString(), key, response_status, "true", jDetails);
            }
            else
            {
                response_status = PrintTypes.RETURN_OK;
                responseJson = GetReponseMsg(PrintTypes.BATCH_PULL, "print success all", $"{RequestDataCount}-{dataArray.Count}.", key, response_status, "true", jDetails);
            }
            watch.Stop();
            SettingUtil.DebugLogRecord($"DoPrint end, Duration[{watch.ElapsedMilliseconds}]ms");
            return responseJson;
        }

        /// <summary>
        /// 打印PDF
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dataArray"></param>
        /// <returns></returns>
        private string DoPDFPrint(string key, JArray dataArray)
        {
            string responseJson = "";
            MultiPrintServiceNew multiPrintService = new MultiPrintServiceNew();
            // The PDF is named key plus a hyphen-free GUID, so repeated runs for one key produce
            // different files.
            string pdfNamePrevie = key + Guid.NewGuid().ToString("N");
            multiPrintService.StartPrint(pdfNamePrevie, dataArray);

            jDetails.Add("total", $"{RequestDataCount}-{dataArray.Count}");
            jDetails.Add("errors", jErrors);
            // pdfloc is the PdfServer app setting followed by the PDF file name and ".pdf".
            jDetails.Add("pdfloc", ConfigurationManager.AppSettings["PdfServer"] + pdfNamePrevie + ".pdf");

            if (RequestDataCount != dataArray.Count)
            {
                var builder = new StringBuilder();
                builder.Append($"{RequestDataCount}-{dataArray.Count};error-info");
                builder.Append(errorlist);
                response_status = PrintTypes.RETURN_MERG_ERROR;
                responseJson = GetReponseMsg(PrintTypes.PDF_Print, "print success, partly wrong.", builder.ToString(), key, response_status, "true", jDetails);
            }
            else
            {
                response_status = PrintTypes.RETURN_OK;
                responseJson = GetReponseMsg(PrintTypes.PDF_Print, "print success all", $"{RequestDataCount}-{dataArray.Count}.", key, response_status, "true", jDetails);
            }
            return responseJson;
        }

        /// <summary>
        /// 预览
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dataArray"></param>
        /// <param name="previewType"></param>
        /// <returns></returns>
        private string DoPreview(string key, JArray dataArray, string previewType)
        {
            SettingUtil.DebugLogRecord("Preview process begin.");
            Stopwatch watch = new Stopwatch();

            watch.Start();

            List<string> imglist = new List<string>();
            string responseJson = string.Empty;
            string responseInfo = string.Empty;
            float totalWidth = 0;
            float totalHeight = 0;
            int totalImageCount = 0;
            // The cached picData value selects output: containing "local" saves a JPEG, containing
            // "base64" or being empty returns base64; a value containing both does both.
            string picData = CachUtile.GetDic("picData");
            string picRatio = CachUtile.GetValue("picRatio");
            // The cached picRatio value scales the composite image; missing means 1.
            int highres = string.IsNullOrEmpty(picRatio) ? 1 : Convert.ToInt32(picRatio);

            foreach (JObject page in dataArray)
            {
                string width = string.IsNullOrEmpty(page["width"]?.ToString()) ? "0" : page["width"].ToString();
                string height = string.IsNullOrEmpty(page["height"]?.ToString()) ? "0" : page["height"].ToString();
                float widthInInch = UnitTransform.StrDataTransToInch(width, "");
                float heightInInch = UnitTransform.StrDataTransToInch(height, "");
                totalWidth = widthInInch > totalWidth ? widthInInch : totalWidth;

                string base64Str = new PreView().getPreViewImage(key, page, UnitTransform.TransInchToDOCPrintInch(widthInInch), UnitTransform.TransInchToDOCPrintInch(heightInInch));
                Bitmap bitmap = ImageChangeUtile.Base64StringToImage(base64Str);
                totalHeight += (Convert.ToSingle(bitmap.Height) / 100f / highres) + 0.05f;
                imglist.Add(base64Str);
                totalImageCount++;

                // Preview type "8" stops after the first page; "9" renders every page.
                if (previewType == "8")  //首页
                {
                    break;
                }
            }

            // Same composite construction as DoFileRender: width of the widest page, summed
            // heights, scaled by the ratio.
            Bitmap output = new Bitmap((int)UnitTransform.TransInchToDOCPrintInch(totalWidth) * highres, (int)UnitTransform.TransInchToDOCPrintInch(totalHeight) * highres);
            Graphics g = Graphics.FromImage(output);
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.Clear(Color.White);
            Pen blackPen = new Pen(Color.FromArgb(0, 0, 0), 1);
            blackPen.DashStyle = DashStyle.Solid;
            int imageTop = 0;
            foreach (string base64str in imglist)
            {
                Image image = ImageChangeUtile.Base64StringToImage(base64str);
                g.DrawImage(image, new Point(0, imageTop));
                imageTop += (image.Height + 5);
            }

            if (picData.Contains("local"))
            {
                var filefolder = Application.StartupPath + @"\Preview";
                if (!Directory.Exists(filefolder))
                {
                    Directory.CreateDirectory(filefolder);
                }

                // Same file naming as DoFileRender: the key without ':', '/', '\' or '?', plus a
                // 12-hour timestamp with milliseconds.
                string fd = filefolder + "\\" + key.Replace(":", "").Replace("/", "").Replace(@"\", "").Replace("?", "") + DateTime.Now.ToString("yyyyMMddhhmmssfff") + ".jpg";
                ImageCodecInfo myImageCodecInfo = ImageChangeUtile.GetEncoderInfo("image/jpeg");
                System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
                EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, (long)100);
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                myEncoderParameters.Param[0] = myEncoderParameter;
                output.Save(fd, myImageCodecInfo, myEncoderParameters);
                jDetails.Add("imgpath", fd);
            }

            if (picData.Contains("base64") || string.IsNullOrEmpty(picData))
            {
                string imgStr = ImageChangeUtile.ImgToBase64String(output);
                jDetails.Add("imgdata", imgStr);
                responseInfo = string.Join(",", imglist.ToArray());
            }

            // "total" is "requested-rendered", so a first-page preview of 4 pages reports "4-1".
            jDetails.Add("total", $"{dataArray.Count}-{totalImageCount}");
            watch.Stop();
            SettingUtil.DebugLogRecord($"Preview process end, Duration[{watch.ElapsedMilliseconds}]");
            // The reply code is the preview type ("8" or "9").
            return GetReponseMsg(previewType, "preview success", responseInfo, key, PrintTypes.RETURN_OK, "true",jDetails);
        }

        /// <summary>
        /// 获取返回信息
        /// </summary>
        /// <param name="code"></param>
        /// <param name="message"></param>
        /// <param name="content"></param>
        /// <param name="key"></param>
        /// <param name="status"></param>
        /// <param name="isSucess"></param>
        /// <returns></returns>
        public string GetReponseMsg(string code, string message, string content, string key, string status, string isSucess, JObject detail = null)
        {

            // extendCode concatenates useNewPrintData as 0 or 1, templateContentRequestMode and
            // win32RetryFlag; e.g. a 3.0 template with mode "00" and no retry gives "1000".
            SendDomain sd = new SendDomain(code: code, success: isSucess, info: message, key: key, status: status, content: content, detail: detail, extendCode: String.Format("{0}{1}{2}", Convert.ToInt32(ProcessData.useNewPrintData), templateContentRequestMode, win32RetryFlag));
            // The reply is the JSON serialisation of SendDomain produced by Newtonsoft.
            string returnStr = JsonConvert.SerializeObject(sd);
            return returnStr;
        }

        public string GetResponseV3InternalMsg(string key, int code, int outputType, string printer = "")
        {
            // Builds the internal V3 reply: taskID, the numeric code, its message from
            // ReponseCodeV3Internal, and a one-element result array with printer, output type and
            // the order-number arrays.
            var jsonResultBody = new JObject();
            jsonResultBody["taskID"] = key;
            jsonResultBody["code"] = code;
            jsonResultBody["msg"] = ReponseCodeV3Internal.ResponseMessageByCode(code);

            var result = new JObject();
            result["printerName"] = printer;
            result["outputType"] = outputType;
            result["successfulOrderNumber"] = successfulOrderNumber;
            result["failedOrderNumber"] = failedOrderNumber;

            var ja = new JArray();
            ja.Add(result);

            jsonResultBody["result"] = ja;
            return jsonResultBody.ToString();
        }

        /// <summary>
        /// 检查打印机名
        /// </summary>
        /// <param name="printer"></param>
        /// <returns></returns>
        private void CheckPrinterName(ref string printer)
        {
            try
            {
                // The known printers come from the cached comma-separated CommonFileds.PRINTERS
                // list and must match exactly; an unknown or empty name is replaced by
                // PrintNames.DefaultPrinter.
                if (!string.IsNullOrEmpty(printer))
                {
                    // 获取当前机器上所有能够使用的打印机
                    string[] printers = CachUtile.GetDic(CommonFileds.PRINTERS).Split(',');
                    //检查输入的打印机名称在机器上是否存在
                    if (!printers.Contains(printer))
                    {
                        logger.Info("[" + printer + "] not exist，use default printer [" + PrintNames.DefaultPrinter + "] ");
                        //如果输入的打印机名不存在，则使用本机默认打印机名称打印
                        printer = PrintNames.DefaultPrinter;
                    }
                }
                else
                {
                    logger.Info("No printer param, use default printer [" + PrintNames.DefaultPrinter + "] ");
                    printer = PrintNames.DefaultPrinter;
                }
            }
            catch (Exception e)
            {
                // Any exception is only logged, leaving the printer name as it was passed in.
                logger.Error("Check printer error " + e.Message);
            }
        }

        /// <summary>
        /// 获取日志上传标识
        /// </summary>
        /// <returns></returns>
        public bool GetSendLogFlag()
        {
            bool sendflag = false;

            try
            {
                // Log upload is enabled only when the EnableSmartlog app setting is exactly "1".
                if (ConfigurationManager.AppSettings["EnableSmartlog"] == "1")
                {
                    sendflag = true;
                }
            }
            catch (Exception e)
            {
                logger.Error("Get flag error " + e.Message);
            }

            return sendflag;
        }

        private string ProcessPrintdataAndTempalte(string key, JObject jsonObject, string printName)
        {
            // Returns the merged pages as JSON array text; version "4" uses one template by code,
            // versions other than "2" read parameters (7, 8, 9 or default), and version "2" reads
            // parameters.contents with a template per entry.
            SettingUtil.DebugLogRecord("Key [" + key + "] begin to process data ...");
            Stopwatch watch = new Stopwatch();
            watch.Start();
            string json = string.Empty;
            try
            {
                #region 版本区分
                // A request without a version is treated as "0" and takes the default parameters
                // branch.
                string version = jsonObject.ContainsKey("version") ? jsonObject["version"].ToString() : "0";
                string sysflag = jsonObject["sys"]?.ToString();

                if (version == "4")
                {
                    string templateContent = string.Empty;
                    string customTemplateContent = string.Empty;
                    // In version 4, printData holds orders with customizedPrintData and orderNum;
                    // every order is merged with the single template resolved by code below.
                    JToken orders = jsonObject["printData"];   //printdata是不会为空的。
                    JToken tempcode = jsonObject["templateCode"];
                    JToken tempversion = jsonObject["templateVersion"];

                    string pagesJson = "[";

                    // The template is fetched once by templateCode and templateVersion for all
                    // orders; printName is written into it.
                    GetTemplateContent(tempcode?.ToString(), tempversion?.ToString(), out templateContent, out customTemplateContent, printName);
                    
                    // If printData is not an array the result stays an empty string and no
                    // exception is raised here.
                    if (orders.Type.Equals(JTokenType.Array))
                    {
                        int i = 0;
                        RequestDataCount = orders.Count();  //请求打印数据量
                        foreach (var order in orders)
                        {
                            var printdata = order["customizedPrintData"]?.ToString();
                            var ordernum = order["orderNum"]?.ToString();

                            try
                            {
                                // customizedPrintData is passed both as the print data and as the
                                // per-order custom template argument.
                                var singlejson = ProcessData.MergeOrderAndTemplateData(templateContent, printdata, customTemplateContent, printdata) + ",";
                                // ${CurrentPage} follows the order's position including failed
                                // orders, so with 3 orders and the second failing the two pages
                                // show 1 of 3 and 3 of 3.
                                singlejson = singlejson.Replace("${PageCount}", RequestDataCount.ToString()).Replace("${CurrentPage}", (i + 1).ToString());
                                pagesJson += singlejson;
                                // Order numbers are sorted into the success and failure arrays
                                // that the V3 reply returns.
                                successfulOrderNumber.Add(ordernum);
                            }
                            catch (Exception ex)
                            {
                                logger.Error("OrderNum [" + ordernum + "] process data error:" + ex.Message + ".");
                                // A failing order is logged and skipped; the others still merge.
                                failedOrderNumber.Add(ordernum);
                                i++;
                                continue;
                            }
                            i++;
                        }
                        pagesJson += "]";
                        json = pagesJson;
                        // "[" plus "]" is only 2 characters, so length below 3 means no order
                        // merged and the task fails.
                        if (pagesJson.Length < 3)
                        {
                            response_status = PrintTypes.RETURN_ERROR_WRONGPRINTDATA;
                            throw new Exception("print data process error.");
                        }
                    }
                }
                else if (!version.Equals("2"))
                {
                    // Non-4, non-2 versions keep their payload under parameters.
                    JObject jobj = (JObject)jsonObject["parameters"];
                    var templateContent = string.Empty;
                    var customTemplateContent = string.Empty;
                    
                    string dataType = jsonObject["dataType"]?.ToString(); //该类型为自定义元素类型字段（cpcode，app之类）

                    var pagesJson = "[";
                    
                    #region 版本区分
                    switch (version)
                    {
                        case "7":
                            #region  版本判断
                            // Version 7 skips templates: each printData item gets printerName and
                            // jwms "1", has HTML entities replaced, and is used as a page
                            // directly.
                            JArray pdatas = JArray.Parse(jobj["printData"]?.ToString());
                            RequestDataCount = pdatas.Count();  //请求打印数据量
                            foreach (JObject printDataItem in pdatas)
                            {
                                printDataItem["printerName"] = printName;
                                printDataItem["jwms"] = "1";
                                pagesJson += HtmlEscapeCharacterReplace(printDataItem.ToString()) + ",";
                            }
                            // The trailing comma is trimmed here, unlike in the version 4 branch.
                            pagesJson = pagesJson.TrimEnd(',');
                            #endregion
                            break;
                        case "8":
                            #region 版本判断
                            // Version 8 takes the template from a JSON string in
                            // parameters.tempUrl, sets printerName and jwms on it, and merges
                            // every item with it.
                            JArray pda = JArray.Parse(jobj["printData"]?.ToString());
                            JObject tempJo = JObject.Parse(jobj["tempUrl"]?.ToString());
                            tempJo["printerName"] = printName;
                            tempJo["jwms"] = 1;
                            templateContent = tempJo.ToString();
                            int i = 0;
                            RequestDataCount = pda.Count();  //请求打印数据量
                            foreach (JObject printDataItem in pda)
                            {
                                var singlejson = ProcessData.MergeOrderAndTemplateData(templateContent, printDataItem.ToString(), "", "") + ",";

                                singlejson = singlejson.Replace("${PageCount}", RequestDataCount.ToString()).Replace("${CurrentPage}", (i + 1).ToString());

                                pagesJson += singlejson;
                                i++;
                            }
                            pagesJson = pagesJson.TrimEnd(',');
                            #endregion
                            break;
                        // Version 9 adds no pages, so the length check below rejects it with
                        // JDE0009000.
                        case "9":
                            break;
                        default:

                            #region 版本判断
                            JArray pdatasa = null;
                            JArray cdatasa = null;
                            JObject adObj = null;

                            // The default branch requires parameters.printData to be an array;
                            // anything else fails with JDE0001000 and the wrong-print-data status.
                            if ((jobj["printData"] != null)&& (jobj["printData"].Type == JTokenType.Array))
                            {
                                pdatasa = (JArray)jobj["printData"];
                                RequestDataCount = pdatasa.Count();  //请求打印数据量
                            }
                            else
                            {
                                response_status = PrintTypes.RETURN_ERROR_WRONGPRINTDATA;
                                throw new PrintException("JDE0001000", "printData数据类型错误");
                            }

                            // customData, when an array, supplies a custom template string per
                            // order by position.
                            if ((jobj["customData"] != null) && (jobj["customData"].Type == JTokenType.Array))
                            {
                                cdatasa = (JArray)jobj["customData"];
                            }
                            
                            // addData, when present, applies to every order.
                            if (!string.IsNullOrEmpty(jobj["addData"]?.ToString()))
                            {
                                adObj = (JObject)jobj["addData"];
                            }
                            
                            string splitpageType = jobj["splitPageType"]?.ToString();
                            // splitPageType "1" treats the data as "app", so orders are used
                            // without decryption.
                            if (splitpageType == "1")
                            {
                                dataType = "app";
                            }
                            #endregion
                            var dataIndex = 0;
                            // Error accumulators are reset so they describe only this request.
                            errorlist = "";
                            errorinfo = "";
                            foreach (JToken singlePrintData in pdatasa)
                            {
                                #region 受邮单据代码块
                                try
                                {
                                    #region 获取打印数据
                                    string decodedPrintdata = string.Empty;
                                    if(String.Equals("app",dataType))
                                    {
                                        // "app" data is taken as it stands; other data is
                                        // decrypted through SecurityControl.
                                        decodedPrintdata = pdatasa[dataIndex]?.ToString();
                                    }
                                    else
                                    {
                                        decodedPrintdata = SecurityControl.DecryptPrintData(singlePrintData.ToString());
                                    }
                                    #endregion

                                    //第一个打印数据用于获取模板，
                                    if (dataIndex == 0)
                                    {
                                        /*解析第一个打印数据，获取cpCode用于获取模板*/
                                        var pin = string.Empty;
                                        var appKey = string.Empty;
                                        var cpCode = string.Empty;
                                        // Only the first order is parsed for pin, appKey and
                                        // cpCode; they shape the template URL, and the template
                                        // fetched for the first order is reused for every later
                                        // order.
                                        if (!string.IsNullOrEmpty(decodedPrintdata))
                                        {
                                            try
                                            {
                                                JObject decodedJson = Newtonsoft.Json.Linq.JObject.Parse(decodedPrintdata);

                                                pin = decodedJson["pin"]?.ToString();
                                                appKey = decodedJson["appKey"]?.ToString();
                                                cpCode = decodedJson["cpCode"]?.ToString();
                                                if (!string.IsNullOrEmpty(appKey) && !string.IsNullOrEmpty(pin))
                                                {
                                                    // A pin and appKey found together are recorded as a
                                                    // pair through AppManagementInfo.
                                                    AppManagementInfo.UpdateRelationsAppkeyAndPin($"{pin},{appKey}");
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A parse failure is only logged; the template is
                                                // still requested with empty values.
                                                logger.Error("Json parse printdata error:" + ex.Message);
                                            }
                                        }
                                        /*获取模板*/
                                        GetTemplateContentByTemplateProcess(jobj, out templateContent, pin, appKey, cpCode, out customTemplateContent, printName, sysflag);
                                        /*防止模板中不带offset属性,需要在生成此值。此操作是为了兼容3.1.5及以下版本打印机的pdf打印接口*/
                                        if (jobj["offsetTop"] != null || jobj["offsetLeft"] != null)
                                        {
                                            // Either offsetTop or offsetLeft in parameters copies
                                            // both into the template, a missing one as a null
                                            // token.
                                            JObject temp = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(templateContent);
                                            temp["offsetTop"] = jobj["offsetTop"];
                                            temp["offsetLeft"] = jobj["offsetLeft"];
                                            templateContent = temp.ToString();
                                        }
                                    }
                                    string customTemplateContentS = string.Empty;
                                    //获取执行此订单过程中使用的自定义模板
                                    if (cdatasa != null && (cdatasa.Count - dataIndex) > 0)
                                    {
                                        // An order beyond the end of customData gets no custom
                                        // template string.
                                        customTemplateContentS = cdatasa[dataIndex]?.ToString();
                                    }

                                    // Request-level addData takes precedence; otherwise addData
                                    // inside the order's custom template string is used.
                                    if (adObj != null)
                                    {
                                        decodedPrintdata = ProcessData.ProcessAddDataJObject(decodedPrintdata, adObj);
                                    }
                                    else if (!string.IsNullOrEmpty(customTemplateContentS) && customTemplateContentS.Contains("addData"))
                                    {
                                        JObject adObja = (JObject)((JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(customTemplateContentS))["addData"];

                                        decodedPrintdata = ProcessData.ProcessAddDataJObject(decodedPrintdata, adObja);
                                    }

                                    // Template, decoded order, the fetched custom template and the
                                    // order's custom string are merged into one page.
                                    var singlejson = ProcessData.MergeOrderAndTemplateData(templateContent, decodedPrintdata, customTemplateContent, customTemplateContentS) + ",";
                                    singlejson = singlejson.Replace("${PageCount}", RequestDataCount.ToString()).Replace("${CurrentPage}", (dataIndex + 1).ToString());

                                    pagesJson += singlejson;
                                }
                                catch (Exception ex)
                                {
                                    string message = ex.Message;
                                    // ErrorMessageProcess may map the raw message to a user-facing
                                    // one; the failure is then recorded in errorinfo, errorlist
                                    // and jErrors.
                                    ErrorMessageEntity computedEntity = ErrorMessageProcess.ErrorForPrintStatus(ex.Message);
                                    if (computedEntity != null)
                                    {
                                        logger.Error(computedEntity.PrintErrorMessage??"");
                                        message = computedEntity.RspToUserMsg;
                                    }
                                    errorinfo = errorinfo + "|" + message + "|";
                                    errorlist += string.Format("|{0}-{1}|", dataIndex + 1, message);

                                    JObject jerr = new JObject();
                                    jerr.Add("seq", (dataIndex + 1).ToString());
                                    jerr.Add("msg", message);
                                    jErrors.Add(jerr);

                                    dataIndex++;
                                    // A single-order request rethrows so the whole task fails;
                                    // with several orders the failing one is skipped.
                                    if (pdatasa.Count == 1)
                                    {
                                        throw ex;
                                    }
                                    continue;
                                }
                                #endregion
                                dataIndex++;
                            }
                            break;
                    }
                    #endregion
                    pagesJson += "]";
                    json = pagesJson;
                    // If no order merged the task fails with JDE0009000, keeping any status
                    // already set by a template failure.
                    if (pagesJson.Length < 3)
                    {
                        if (string.IsNullOrEmpty(response_status))
                        {
                            response_status = PrintTypes.RETURN_ERROR_WRONGPRINTDATA;
                        }
                        throw new PrintException("JDE0009000");
                    }
                }
                else
                {
                    #region 4.26 lifecycle test
                    // Version 2: each parameters.contents entry carries its own data and template,
                    // so templates are resolved per entry.
                    JArray dataArray = (JArray)jsonObject["parameters"]["contents"];
                    int i = 0;
                    errorlist = "";
                    errorinfo = "";

                    string pagesJson = "[";
                    RequestDataCount = dataArray.Count();  //请求打印数据量
                    if (RequestDataCount > 0)
                    {
                        foreach (JToken token in dataArray)
                        {
                            string dataType = token["dataType"]?.ToString();
                            string printData = "";
                            string cpCode = "";
                            string pin = "";
                            string appKey = "";
                            string customTemplateString = "";
                            JObject adObj = null;

                            //如果没有传递此值则直接拉取打印数据
                            if (string.IsNullOrEmpty(pulldataflag))
                            {
                                // printData is read only while pulldataflag is empty; otherwise it
                                // stays empty before decryption.
                                printData = token["printData"]?.ToString();
                            }
                            //如果不是自定义权限的打印数据，则进行打印数据需要解密
                            if (dataType != "app")
                            {
                                // Data whose dataType is not "app" is decrypted, including entries
                                // with no dataType.
                                printData = SecurityControl.DecryptPrintData(printData);
                            }

                            
                            if (!string.IsNullOrEmpty(printData))
                            {
                                try
                                {
                                    // The decoded data is parsed only for pin, appKey and cpCode;
                                    // a parse failure is logged and processing continues.
                                    JObject jo = (JObject)JsonConvert.DeserializeObject(printData);

                                    pin = jo["pin"]?.ToString();
                                    appKey = jo["appKey"]?.ToString();
                                    cpCode = jo["cpCode"]?.ToString();
                                    if (!string.IsNullOrEmpty(pin) && !string.IsNullOrEmpty(appKey))
                                    {
                                        AppManagementInfo.UpdateRelationsAppkeyAndPin($"{pin},{appKey}");
                                    }
                                    
                                }
                                catch (Exception je)
                                {
                                    logger.Error("Json parse printdata error:" + je.Message);
                                }
                            }

                            string templateContent = string.Empty;
                            string customTemplateContent = string.Empty;
                            // The entry itself supplies tempUrl, customTempUrl and splitPageType
                            // to the template lookup.
                            GetTemplateContentByTemplateProcess((JObject)token, out templateContent, pin, appKey, cpCode, out customTemplateContent, printName, sysflag);
                            
                            customTemplateString = token["customData"]?.ToString();

                            if (!string.IsNullOrEmpty(token["addData"]?.ToString()))
                            {
                                // Each entry's addData is parsed from its string form.
                                adObj = JObject.Parse(token["addData"]?.ToString());
                            }

                            try
                            {
                                if (adObj != null)
                                {
                                    printData = ProcessData.ProcessAddDataJObject(printData, adObj);
                                }

                                var singlejson = ProcessData.MergeOrderAndTemplateData(templateContent, printData, customTemplateContent, customTemplateString) + ",";
                                singlejson = singlejson.Replace("${PageCount}", RequestDataCount.ToString()).Replace("${CurrentPage}", (i + 1).ToString());
                                pagesJson += singlejson;
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex.Message??"");
                                errorinfo = errorinfo + "|" + ex.Message + "|";
                                errorlist += string.Format("|{0}-{1}|", i+1, ex.Message);

                                JObject jerr = new JObject();
                                jerr.Add("seq", (i + 1).ToString());
                                jerr.Add("msg", ex.Message);
                                jErrors.Add(jerr);

                                i++;
                                // As in the default branch, a failure in a one-entry request fails
                                // the task; with several entries it is skipped.
                                if (dataArray.Count == 1)
                                {
                                    throw ex;
                                }
                                continue;
                            }
                            i++;
                        }
                    }
                    pagesJson += "]";
                    json = pagesJson;
                    if (pagesJson.Length < 3)
                    {
                        if (string.IsNullOrEmpty(response_status))
                        {
                            response_status = PrintTypes.RETURN_ERROR_WRONGPRINTDATA;
                        }
                        throw new PrintException("JDE0009000");
                    }
                    #endregion
                }


                #endregion
                // The caller parses this text into a JArray for the dispatch payload.
                return json;
            }
            catch (Exception e)
            {
                // Errors are logged and rethrown; the finally block still logs the duration.
                logger.Error("Process data error:" + e.Message);
                throw e;
            }
            finally
            {
                watch.Stop();
                SettingUtil.DebugLogRecord($"Key [{key}] process data end ... Duration [{watch.ElapsedMilliseconds}]ms.");
            }
        }

        /// <summary>
        /// 获取模板
        /// </summary>
        /// <param name="jobj"></param>
        /// <param name="templateContent"></param>
        /// <param name="pin"></param>
        /// <param name="appKey"></param>
        /// <param name="cpCode"></param>
        /// <param name="customTemplateContent"></param>
        private void GetTemplateContent(JObject jobj, out string templateContent, string pin, string appKey, string cpCode, out string customTemplateContent, string printName, string sysflag)
        {
            // Resolves template and custom template through three stages: the CachUtile cache
            // (unless cacheStrategy is "RealTime"), local files via maplist, then remote fetch;
            // new content is written back to cache and files before JSON post-processing.
            SettingUtil.DebugLogRecord("Get template content begin ...");
            Stopwatch watch = new Stopwatch();
            watch.Start();

            try
            {
                // urlType: 1 _id/_type, 2 _code, 3 _url in an object, 4 inline content (or a
                // string template with splitPageType "1"), 5 a plain string URL.
                int urlType = 0;    //0:null 1:模板nfs模型 2：模板编码 3：模板url 4:直接传模板的标准化协议
                templateContent = string.Empty;            //最终的模板内容
                customTemplateContent = string.Empty;      //最终的自定义模板内容
                string _id = "";
                string _type = "";
                string _url = "";
                string _code = "";
                string _ver = "";
                string _content = "";           //要拉去的模板内容
                JToken templateToken = jobj["tempUrl"];
                string standardTUrl = "";       //经过标准化拼装后的模板URL地址
                string originalTUrl = "";       //原始模板URL地址
                string cTemplatUrl = "";        //自定义模板地址
                //打印接口 version4.0新增"splitPageType":0//0：多画布打印(目前依然兼容原来的多画布打印方式，此字段不影响打印输出效果)；1：单页打印（将多画布合并成一页打印出来）
                string splitPageType = jobj["splitPageType"]?.ToString();

                if (templateToken == null)
                {
                    // A missing tempUrl fails at once with JDE0000100.
                    throw new PrintException("JDE0000100","tempUrl");
                }

                switch (templateToken.Type)
                {
                    case JTokenType.Object:
                        //网页模型
                        JObject modeJson = (JObject)templateToken;
                        _id = modeJson["_id"]?.ToString();
                        _type = modeJson["_type"]?.ToString();
                        _url = modeJson["_url"]?.ToString();
                        _code = modeJson["_code"]?.ToString();
                        _ver = modeJson["_ver"]?.ToString();
                        _content = modeJson["content"]?.ToString();

                        // Object fields are tried in order: _id with _type, then _code, then _url,
                        // then content; none of them gives JDE0000600.
                        if (!string.IsNullOrEmpty(_id) && !string.IsNullOrEmpty(_type))
                        {
                            urlType = 1;
                            // standardTUrl is both the remote address and the cache/mapping key.
                            standardTUrl = ConfigurationManager.AppSettings["GetTemplateContentCodeURL"] + "?tempId=" + _id + "&tempType=" + _type;
                        }
                        //模板编码
                        else if (!string.IsNullOrEmpty(_code))
                        {
                            urlType = 2;
                            string getTemplateURL = ConfigurationManager.AppSettings["GetTemplateContentCodeURL"];
                            if (!string.IsNullOrEmpty(_ver))
                            {
                                // With a version the key includes tempVersion, so different
                                // versions cache separately.
                                standardTUrl = getTemplateURL + "?tempCode=" + _code + "&tempVersion=" + _ver;
                            }
                            else
                            {
                                standardTUrl = getTemplateURL + "?tempCode=" + _code;
                            }
                        }
                        
                        //模板url
                        else if (!string.IsNullOrEmpty(_url))
                        {
                            //url+args
                            originalTUrl = _url;
                            // The object URL is rewritten with the first order's appKey, pin and
                            // cpCode.
                            _url = TemplateUrlTranslator(_url, appKey, pin, cpCode);
                            urlType = 3;
                            standardTUrl = _url == null ? "" : _url;

                            // customTempUrl may be an object (its _url is used) or the URL string
                            // itself.
                            JToken tempCustomJson = jobj["customTempUrl"];
                            if (tempCustomJson != null)
                            {
                                switch (tempCustomJson.Type)
                                {
                                    case JTokenType.Object:
                                        cTemplatUrl = tempCustomJson["_url"]?.ToString();
                                        break;
                                    case JTokenType.String:
                                    default:
                                        cTemplatUrl = tempCustomJson.ToString();
                                        break;
                                }
                            }
                        }
                        //5.手动传入模板内容.4.26新增，定版为：content属性
                        else if(!string.IsNullOrEmpty(_content))
                        {
                            urlType = 4;
                            templateContent = _content;
                        }
                        else
                        {
                            logger.Error($"Template param error: {templateToken}");
                            throw new PrintException("JDE0000600");
                        }
                        break;
                    case JTokenType.String:
                    default:
                        //旧模型
                        _url = templateToken.ToString();
                        originalTUrl = _url;
                        // With splitPageType "1" the string is the template content itself, not an
                        // address.
                        if (splitPageType == "1")
                        {
                            urlType = 4;
                            templateContent = _url;
                        }
                        else
                        {
                            // Otherwise the string must be a well-formed absolute URI, else
                            // JDE0000200.
                            if (!Uri.IsWellFormedUriString(_url, UriKind.Absolute))
                            {
                                throw new PrintException("JDE0000200",templateToken?.ToString());
                            }

                            _url = TemplateUrlTranslator(_url, appKey, pin, cpCode);

                            urlType = 5;
                            standardTUrl = _url == null ? "" : _url;
                            cTemplatUrl = jobj["customTempUrl"]?.ToString();
                        }
                        break;
                }

                // "RealTime" skips both the cache and local files, so content always comes from
                // the remote stage.
                string cacheStrategy = CachUtile.GetValue("cacheStrategy");
                //缓存机制
                string strCacheTime = string.Empty;
                if (cacheStrategy != "RealTime")
                {
                    #region 缓存机制
                    try
                    {
                        switch (urlType)
                        {
                            case 1:
                            case 2:
                            case 3:
                                // Cache keys are "template_" plus the standard URL, and the same
                                // plus "_custom" for the custom template.
                                templateContent = CachUtile.GetValue("template_" + standardTUrl);
                                customTemplateContent = CachUtile.GetValue("template_" + standardTUrl + "_custom");
                                break;
                            case 4:
                                break;
                            case 5:
                                templateContent = CachUtile.GetValue("template_" + standardTUrl);
                                // String URLs keep their custom template under the custom URL
                                // itself.
                                customTemplateContent = CachUtile.GetValue("template_" + cTemplatUrl);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        response_status = PrintTypes.RETURN_NO_TEMP;
                        logger.Error("Read template cache error." + e.Message);
                        throw new PrintException("JDE0000300",e);
                    }
                    try
                    {
                        string resourcePath = AppManagementInfo.GetResourceTemplate;
                        if (string.IsNullOrEmpty(templateContent))
                        {
                            // Local fallback reads the file mapped to the key;
                            // GetTemplateContentFromLocal also refills the cache on a hit.
                            templateContent = GetTemplateContentFromLocal(standardTUrl);
                        }
                        if (string.IsNullOrEmpty(customTemplateContent))
                        {
                            if (urlType == 5 && !string.IsNullOrEmpty(cTemplatUrl))
                            {
                                customTemplateContent = GetTemplateContentFromLocal(cTemplatUrl);
                            }
                            else
                            {
                                string customUrl = standardTUrl + "_custom";
                                customTemplateContent = GetTemplateContentFromLocal(customUrl);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        response_status = PrintTypes.RETURN_NO_TEMP;
                        logger.Error("Read local template error." + e.Message);
                        throw new PrintException("JDE0000400",e);
                    }
                    #endregion
                }

                bool writeflag = false;
                //缓存无；本地也没有；远程拉取
                try
                {
                    // Remote fetching happens only when neither cache nor local files gave
                    // content; id/type templates have no remote step here.
                    if (string.IsNullOrEmpty(templateContent))
                    {
                        strCacheTime = standardTUrl;
                        HttpResponseEntiy httpResponseEntiy = null;
                        switch (urlType)
                        {
                            case 1:
                                break;
                            case 2://地址带编码_code,version
                                // Code lookup fills the template and custom template together.
                                GetTemplateContentByCode(_code, _ver, ref templateContent, ref customTemplateContent);
                                break;
                            case 3:
                                // The translated and original URLs are both passed to HttpClient;
                                // the body goes through Base64Utile.base64enorde, and a failure
                                // there gives JDE0000700.
                                httpResponseEntiy = HttpClient.GetHttpResponse(_url,originalTUrl);
                                if (httpResponseEntiy != null && !string.IsNullOrEmpty(httpResponseEntiy.ReponseBody))
                                {
                                    try
                                    {
                                        templateContent = Base64Utile.base64enorde(httpResponseEntiy.ReponseBody, false);
                                    }
                                    catch (Exception e)
                                    {
                                        throw new PrintException("JDE0000700",e);
                                    }
                                }
                                break;
                            case 4:
                                templateContent = _content;
                                break;
                            case 5:
                                if (splitPageType != "1")
                                {
                                    httpResponseEntiy = HttpClient.GetHttpResponse(_url, originalTUrl);
                                    if (httpResponseEntiy != null && !string.IsNullOrEmpty(httpResponseEntiy.ReponseBody))
                                    {
                                        try
                                        {
                                            templateContent = Base64Utile.base64enorde(httpResponseEntiy.ReponseBody, false);
                                        }
                                        catch (Exception e)
                                        {
                                            throw new PrintException("JDE0000700",e);
                                        }
                                    }
                                }
                                else
                                {
                                    templateContent = _url;
                                }
                                break;
                            default:
                                break;
                        }

                        if (!string.IsNullOrEmpty(templateContent))
                        {
                            // A TemplatePlatform "3.0" response header is written into the
                            // template JSON, which later sets useNewPrintData.
                            if (httpResponseEntiy != null && httpResponseEntiy.ReponseHeaders.Get("TemplatePlatform") == "3.0")
                            {
                                JObject tmpJO = JObject.Parse(templateContent);
                                tmpJO.Add("TemplatePlatform", "3.0");
                                templateContent = tmpJO.ToString();
                            }

                            // Content is stored only for keys not yet mapped: in the cache with
                            // 600 and in a new local file.
                            if (!maplist.ContainsKey(standardTUrl))
                            {
                                CachUtile.Add($"template_{standardTUrl}", templateContent, 600);
                                UpdateLocalTemplatecontentCacheFile(standardTUrl ?? "", templateContent, ref maplist);
                                writeflag = true;
                            }
                            // Custom templates from id/type or code lookups are stored under the
                            // standard key plus "_custom".
                            if (!string.IsNullOrEmpty(customTemplateContent) && (urlType == 1 || urlType == 2))
                            {
                                if (!maplist.ContainsKey(standardTUrl + "_custom"))
                                {
                                    CachUtile.Add("template_" + standardTUrl + "_custom", customTemplateContent, 600);
                                    UpdateLocalTemplatecontentCacheFile(standardTUrl + "_custom", customTemplateContent, ref maplist);
                                    writeflag = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error($"Get tempUrl [{strCacheTime}] content error.{e.Message}");
                    // JDE errors keep their code; anything else becomes JDE0000x00 with the
                    // original message.
                    if (e.Message.StartsWith("JDE"))
                    {
                        throw e;
                    }
                    else
                    {
                        throw new PrintException("JDE0000x00", e.Message, e);
                    }
                }

                #region 抓取自定义模板，此处抓customUrl
                // URL templates fetch their custom template separately when earlier stages left it
                // empty.
                if ((urlType == 5||urlType == 3) && (!string.IsNullOrEmpty(cTemplatUrl))&& string.IsNullOrEmpty(customTemplateContent))
                {
                    try
                    {
                        strCacheTime = cTemplatUrl;
                        if (cTemplatUrl.ToLower().Trim().StartsWith("file:///"))
                        {
                            string templocpath = cTemplatUrl.Remove(0, 8);
                            StreamReader sr = new StreamReader(templocpath, Encoding.UTF8);
                            customTemplateContent = sr.ReadToEnd().ToString();
                            sr.Close();
                            sr.Dispose();
                            customTemplateContent = Base64Utile.base64enorde(customTemplateContent, false);
                            customTemplateContent = customTemplateContent.Replace("\n", "");
                        }
                        else
                        {
                            // Remote custom content is saved to a local file in its raw form,
                            // while the converted form goes into the cache and the output.
                            customTemplateContent = HttpClient.GetTemplateForUrlRetry(cTemplatUrl, 0, 1);
                            try
                            {
                                if (!string.IsNullOrEmpty(customTemplateContent))
                                {
                                    var customTemplateContentStr = Base64Utile.base64enorde(customTemplateContent, false);
                                    if (!maplist.ContainsKey(cTemplatUrl))
                                    {
                                        UpdateLocalTemplatecontentCacheFile(cTemplatUrl ?? "", customTemplateContent, ref maplist);
                                    }
                                    customTemplateContent = customTemplateContentStr;
                                    CachUtile.Add($"template_{cTemplatUrl}", customTemplateContent, 600);
                                    writeflag = true;
                                }
                            }
                            catch (Exception e)
                            {
                                // A failed custom template is logged and treated as absent rather
                                // than failing the task.
                                logger.Error("Get custom template content error:" + e.Message + " " + customTemplateContent);
                                customTemplateContent = "";
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        // Any other failure while getting the custom template is only logged.
                        logger.Error($"请求模板[{cTemplatUrl}]异常:{e.Message}");
                    }
                }
                #endregion

                // New entries rewrite the whole mappings file as "key,value;key,value", passed
                // through base64enorde with true, e.g. two entries give "u1,f1;u2,f2" before
                // conversion.
                if (writeflag)
                {
                    string mapliststr = string.Empty;
                    foreach (KeyValuePair<string, string> item in maplist)
                    {
                        mapliststr += item.Key + "," + item.Value + ";";
                    }

                    File.WriteAllText(AppManagementInfo.GetResourceTemplateMapping, Base64Utile.base64enorde(mapliststr.Trim(';'), true));
                }

                if (!string.IsNullOrEmpty(templateContent))
                {
                    JObject templateJson = null;
                    try
                    {
                        // Template content must parse as a JSON object, else JDE0000700.
                        templateJson = (JObject)JsonConvert.DeserializeObject(templateContent);
                    }
                    catch (Exception e)
                    {
                        throw new PrintException("JDE0000700", e);
                    }
                    //特定为wms系统添加的参数
                    if (sysflag == "jwms")
                    {
                        // sys "jwms" adds jwms = 1 to the template.
                        templateJson["jwms"] = 1;
                    }

                    if (templateJson["TemplatePlatform"]?.ToString() == "3.0")
                    {
                        // The template's TemplatePlatform decides useNewPrintData for the merge
                        // that follows and for extendCode.
                        ProcessData.useNewPrintData = true;
                    }
                    else
                    {
                        ProcessData.useNewPrintData = false;
                    }

                    // The resolved printer name is written into every template.
                    templateJson["printerName"] = printName;
                    if (!string.IsNullOrEmpty(customTemplateContent))
                    {
                        JObject customTemplateJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(customTemplateContent);

                        #region 处理退款自动合并单据返回值 2018-08-28 16：45

                        // pageFilter is copied from the custom template only when it is "1".
                        if (customTemplateJson != null && customTemplateJson["pageFilter"]?.ToString() == "1")
                        {
                            templateJson["pageFilter"] = customTemplateJson["pageFilter"];
                        }
                        #endregion

                        switch (urlType)
                        {
                            case 1:
                            case 2:
                                // For id/type and code templates the custom items are appended to
                                // the template items (JArray.Merge concatenates by default), so 3
                                // items plus 2 custom give 5.
                                JArray templateItems = (JArray)templateJson["items"];
                                JArray customItems = (JArray)customTemplateJson["items"];
                                templateItems.Merge(customItems);
                                break;
                            default:
                                break;
                        }
                    }

                    templateContent = templateJson.ToString();
                }
                else
                {
                    logger.Error("Template content is empty.");
                    // Ending with no content after all stages fails with JDE0000600.
                    throw new PrintException("JDE0000600");
                }
            }
            catch (Exception e)
            {
                // JDE exceptions pass through; anything else is logged with its type and wrapped
                // as JDE0000x00.
                if (e.Message.StartsWith("JDE"))
                    throw e;
                logger.Error($"Get template content error:{e.GetType()} {e.Message}");
                throw new PrintException("JDE0000x00", e);
            }

            watch.Stop();
            SettingUtil.DebugLogRecord($"Get template content end ... Duration [{watch.ElapsedMilliseconds}]ms ");
        }

        private void GetTemplateContentByTemplateProcess(JObject jobj, out string templateContent, string pin, string appKey, string cpCode, out string customTemplateContent, string printName, string sysflag)
        {
            // Same contract as GetTemplateContent, but fetching and caching are left to
            // TemplateProcess, and each step records in templateContentRequestMode how content was
            // obtained.
            SettingUtil.DebugLogRecord("Get template content begin ...");
            Stopwatch watch = new Stopwatch();
            watch.Start();

            try
            {
                int urlType = 0;    //0:null 1:模板nfs模型 2：模板编码 3：模板url 4:直接传模板的标准化协议
                templateContent = string.Empty;            //最终的模板内容
                customTemplateContent = string.Empty;      //最终的自定义模板内容
                // Reset to "00" so a failed lookup does not keep the previous task's mode.
                templateContentRequestMode = "00"; //拉取模板内容处理过程记录信息
                string _id = "";
                string _type = "";
                string _url = "";
                string _code = "";
                string _ver = "";
                string _content = "";           //要拉去的模板内容
                JToken templateToken = jobj["tempUrl"];
                string standardTUrl = "";       //经过标准化拼装后的模板URL地址
                string originalTUrl = "";       //原始模板URL地址
                string cTemplatUrl = "";        //自定义模板地址
                //打印接口 version4.0新增"splitPageType":0//0：多画布打印(目前依然兼容原来的多画布打印方式，此字段不影响打印输出效果)；1：单页打印（将多画布合并成一页打印出来）
                string splitPageType = jobj["splitPageType"]?.ToString();

                if (templateToken == null)
                {
                    throw new PrintException("JDE0000100", "tempUrl");
                }

                switch (templateToken.Type)
                {
                    case JTokenType.Object:
                        //网页模型
                        JObject modeJson = (JObject)templateToken;
                        _id = modeJson["_id"]?.ToString();
                        _type = modeJson["_type"]?.ToString();
                        _url = modeJson["_url"]?.ToString();
                        _code = modeJson["_code"]?.ToString();
                        _ver = modeJson["_ver"]?.ToString();
                        _content = modeJson["content"]?.ToString();

                        if (!string.IsNullOrEmpty(_id) && !string.IsNullOrEmpty(_type))
                        {
                            urlType = 1;
                        }
                        //模板编码
                        else if (!string.IsNullOrEmpty(_code))
                        {
                            urlType = 2;
                            // The code lookup fills both templates; the first mode character comes
                            // from TemplateProcess, the second repeats it when a custom template
                            // came back and is "0" otherwise.
                            TemplateProcess.GetTemplateContentByCode(_code, _ver, ref templateContent, ref customTemplateContent);
                            templateContentRequestMode = $"{TemplateProcess.GetTemplateContentMode}";

                            if (string.IsNullOrEmpty(customTemplateContent))
                            {
                                templateContentRequestMode += "0";
                            }
                            else
                            {
                                templateContentRequestMode += $"{TemplateProcess.GetTemplateContentMode}";
                            }
                        }
                            
                        //模板url
                        else if (!string.IsNullOrEmpty(_url))
                        {
                            //url+args
                            originalTUrl = _url;
                            // The URL is rewritten with the first order's values before
                            // TemplateProcess fetches it.
                            _url = TemplateUrlTranslator(_url, appKey, pin, cpCode);
                            urlType = 3;
                            standardTUrl = _url == null ? "" : _url;

                            templateContent = TemplateProcess.GetStandardTemplateContentByUrl(standardTUrl, originalTUrl);

                            templateContentRequestMode = $"{TemplateProcess.GetTemplateContentMode}";
                            JToken tempCustomJson = jobj["customTempUrl"];
                            if (tempCustomJson != null)
                            {
                                switch (tempCustomJson.Type)
                                {
                                    case JTokenType.Object:
                                        cTemplatUrl = tempCustomJson["_url"]?.ToString();
                                        break;
                                    case JTokenType.String:
                                    default:
                                        cTemplatUrl = tempCustomJson.ToString();
                                        break;
                                }
                                //如果有定制模板再去走http链接服务去拉取
                                customTemplateContent = TemplateProcess.GetCustomTemplateByUrlRetry(cTemplatUrl);
                                templateContentRequestMode += $"{TemplateProcess.GetTemplateContentMode}";
                            }
                            else
                            {
                                templateContentRequestMode += "0";
                            }
                        }
                        //5.手动传入模板内容.4.26新增，定版为：content属性
                        else if (!string.IsNullOrEmpty(_content))
                        {
                            urlType = 4;
                            // Inline content is used as it stands and leaves the mode at "00".
                            templateContent = _content;
                        }
                        else
                        {
                            logger.Error($"Template param error: {templateToken}");
                            throw new PrintException("JDE0000600");
                        }
                        break;
                    case JTokenType.String:
                    default:
                        //旧模型
                        _url = templateToken.ToString();
                        originalTUrl = _url;
                        if (splitPageType == "1")
                        {
                            // With splitPageType "1" the string is the template content itself.
                            urlType = 4;
                            templateContent = _url;
                        }
                        else
                        {
                            // Other strings must be well-formed absolute URIs, else JDE0000200.
                            if (!Uri.IsWellFormedUriString(_url, UriKind.Absolute))
                            {
                                throw new PrintException("JDE0000200", templateToken?.ToString());
                            }

                            _url = TemplateUrlTranslator(_url, appKey, pin, cpCode);

                            urlType = 5;
                            standardTUrl = _url == null ? "" : _url;

                            templateContent = TemplateProcess.GetStandardTemplateContentByUrl(standardTUrl, originalTUrl);

                            templateContentRequestMode = $"{TemplateProcess.GetTemplateContentMode}";
                            cTemplatUrl = jobj["customTempUrl"]?.ToString();
                            if (!string.IsNullOrEmpty(cTemplatUrl))
                            {
                                // String requests fetch a custom template only when customTempUrl
                                // is non-empty; otherwise the second mode character is "0".
                                customTemplateContent = TemplateProcess.GetCustomTemplateByUrlRetry(cTemplatUrl);
                                templateContentRequestMode += $"{TemplateProcess.GetTemplateContentMode}";
                            }
                            else
                            {
                                templateContentRequestMode += "0";
                            }
                        }
                        break;
                }

                // Post-processing matches GetTemplateContent: JSON check, jwms flag,
                // useNewPrintData, printer name, pageFilter and the item merge for urlType 1 and
                // 2.
                if (!string.IsNullOrEmpty(templateContent))
                {
                    JObject templateJson = null;
                    try
                    {
                        templateJson = (JObject)JsonConvert.DeserializeObject(templateContent);
                    }
                    catch (Exception e)
                    {
                        throw new PrintException("JDE0000700", e);
                    }
                    //特定为wms系统添加的参数
                    if (sysflag == "jwms")
                    {
                        templateJson["jwms"] = 1;
                    }

                    if (templateJson["TemplatePlatform"]?.ToString() == "3.0")
                    {
                        ProcessData.useNewPrintData = true;
                    }
                    else
                    {
                        ProcessData.useNewPrintData = false;
                    }

                    templateJson["printerName"] = printName;
                    if (!string.IsNullOrEmpty(customTemplateContent))
                    {
                        JObject customTemplateJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(customTemplateContent);

                        #region 处理退款自动合并单据返回值 2018-08-28 16：45

                        if (customTemplateJson != null && customTemplateJson["pageFilter"]?.ToString() == "1")
                        {
                            templateJson["pageFilter"] = customTemplateJson["pageFilter"];
                        }
                        #endregion

                        switch (urlType)
                        {
                            case 1:
                            case 2:
                                JArray templateItems = (JArray)templateJson["items"];
                                JArray customItems = (JArray)customTemplateJson["items"];
                                // Custom items are appended after the template's own items.
                                templateItems.Merge(customItems);
                                break;
                            default:
                                break;
                        }
                    }

                    templateContent = templateJson.ToString();
                }
                else
                {
                    logger.Error("Template content is empty.");
                    throw new PrintException("JDE0000600");
                }
            }
            catch (Exception e)
            {
                // JDE exceptions pass through unchanged; others become JDE0000x00.
                if (e.Message.StartsWith("JDE"))
                    throw e;
                logger.Error($"Get template content error:{e.GetType()} {e.Message}");
                throw new PrintException("JDE0000x00", e);
            }

            watch.Stop();
            SettingUtil.DebugLogRecord($"Get template content end ... Duration [{watch.ElapsedMilliseconds}]ms ");
        }



        /// <summary>
        /// 从本地获取存储模板
        /// </summary>
        /// <param name="mapKey"></param>
        /// <returns></returns>
        private string GetTemplateContentFromLocal(string mapKey)
        {
            // Looks up the file mapped to the key, reads it, passes it through base64enorde and,
            // when non-empty, puts it in the cache with 600; an unmapped key returns an empty
            // string.
            string templateContent = string.Empty;
            if (maplist.ContainsKey(mapKey))
            {
                string fileName = maplist[mapKey];
                templateContent = Base64Utile.base64enorde(GetTemplateText(fileName), false);
                if (!string.IsNullOrEmpty(templateContent))
                {
                    CachUtile.Add("template_" + mapKey, templateContent, 600);
                }
            }
            return templateContent;
        }

        /// <summary>
        /// 模板URL转换
        /// </summary>
        /// <param name="url"></param>
        /// <param name="isCustom"></param>
        /// <returns></returns>
        private string TemplateUrlTranslator(string url, bool isCustom = false)
        {
            // Strips the scheme and rewrites the three recognised storage host prefixes into
            // CommonFileds.TEMPLATE_DOMAIN_BASE with a query; the checks are not exclusive, so
            // each one sees the result of the previous rewrite.
            logger.Debug("Old url:" + url);
            string tempArgs = string.Empty;
            if (isCustom)
            {
                // Custom templates add isCustom=1 to the query.
                tempArgs = "?templateVersion=0&version=" + AppManagementInfo.GetAppVersion + "&isCustom=1";
            }
            else
            {
                tempArgs = "?templateVersion=0&version=" + AppManagementInfo.GetAppVersion;
            }

            string new_url = url.Replace("https://", "").Replace("http://", "");
            if (new_url.StartsWith("storage-cdn.example"))
            {
                new_url = CommonFileds.TEMPLATE_DOMAIN_BASE + tempArgs + "&path=" + GetUrlArgsStr("storage-cdn.example", new_url);
            }
            if (new_url.StartsWith("storage.example"))
            {
                new_url = CommonFileds.TEMPLATE_DOMAIN_BASE + tempArgs + "&path=" + GetUrlArgsStr("storage.example", new_url);
            }
            if (new_url.StartsWith("template-content.example/template-content"))
            {
                new_url = CommonFileds.TEMPLATE_DOMAIN_BASE + tempArgs + GetUrlArgsStr("template-content.example/template-content", new_url);
            }
            logger.Debug("New url: " + new_url);
            // If no rewrite happened the original URL, scheme included, is returned.
            if (new_url == url.Replace("https://", "").Replace("http://", ""))
            {
                return url;
            }
            else
            {
                return new_url;
            }
        }

        /// <summary>
        /// Rewrites any template URL into TEMPLATE_DOMAIN_BASE with a query carrying pin, appKey,
        /// cpCode and the app version; only file: URLs are returned unchanged.
        /// </summary>
        private string TemplateUrlTranslator(string url, string appkey, string pin, string cpCode, bool isCustom = false)
        {
            logger.Debug("Old url:" + url);
            //去空格
            url = url.Trim(' ').Trim('\t');
            if (url.ToLower().StartsWith("file:"))
            {
                return url;
            }
            string tempArgs = string.Empty;
            if (isCustom)
            {
                tempArgs = "?templateVersion=0&requestMode=0&version=" + AppManagementInfo.GetAppVersion + "&isCustom=1";
            }
            else
            {
                // pin, appKey and cpCode are inserted into the query without encoding.
                tempArgs = $"?templateVersion=0&requestMode=0&pin={pin}&appKey={appkey}&cpCode={cpCode}&version={AppManagementInfo.GetAppVersion}";
            }

            // Also strips the single-slash forms "https:/" and "http:/".
            string new_url = url.Replace("https://", "").Replace("https:/", "").Replace("http://", "").Replace("http:/", "").Trim();
            if (new_url.StartsWith("storage-cdn.example"))
            {
                new_url = CommonFileds.TEMPLATE_DOMAIN_BASE + tempArgs + "&path=" + GetUrlArgsStr("storage-cdn.example", new_url);
            }
            else if (new_url.StartsWith("storage.example"))
            {
                new_url = CommonFileds.TEMPLATE_DOMAIN_BASE + tempArgs + "&path=" + GetUrlArgsStr("storage.example", new_url);
            }
            else if (new_url.StartsWith("template-content.example/template-content"))
            {
                new_url = CommonFileds.TEMPLATE_DOMAIN_BASE + tempArgs + GetUrlArgsStr("template-content.example/template-content", new_url);
            }
            else
            {
                // An unrecognised host is sent whole, URL-encoded, as the path parameter.
                new_url = CommonFileds.TEMPLATE_DOMAIN_BASE + tempArgs + "&path=" + WebUtility.UrlEncode(url.Trim());
            }
            logger.Debug("New url: " + new_url);
            return new_url;
        }

        /// <summary>
        /// True when the URL without scheme starts with one of five recognised host prefixes;
        /// otherwise, or on an exception, false.
        /// </summary>
        private bool IsJDTemplateUrl(string url)
        {
            bool isTemplateUrl = false;

            try
            {
                url = url.Replace("https://", "").Replace("http://", "");

                if (url.StartsWith("storage-cdn.example"))
                {
                    return true;
                }
                if (url.StartsWith("storage.example"))
                {
                    return true;
                }
                if (url.StartsWith("template-content.example"))
                {
                    return true;
                }
                if (url.StartsWith("ydy-download.example"))
                {
                    return true;
                }
                if (url.StartsWith("ydy-download-uat.example"))
                {
                    return true;
                }

            }
            catch (Exception e)
            {
                logger.Error(e.Message??"");
            }

            return isTemplateUrl;
        }

        private string GetUrlArgsStr(string domain, string url)
        {
            // Removes the domain, trims slashes and encodes the remaining ones, e.g. domain "h"
            // with "h/a/b.json" gives "a%2Fb.json".
            string args = url.Replace(domain, "").Trim('/').Replace("/", "%2F");
            if (args.StartsWith("?"))
            {
                // A leading query is turned into an additional parameter, so "h?x=1" gives "&x=1"
                // to follow the fixed query.
                args = "&" + args.TrimStart('?');
            }
            return args;
        }

        /// <summary>
        /// 根据模板编码获取模板内容
        /// </summary>
        /// <param name="templateCode"></param>
        /// <param name="templateVer"></param>
        /// <param name="templateContent"></param>
        /// <param name="customTemplateContent"></param>
        private void GetTemplateContent(string templateCode, string templateVer, out string templateContent, out string customTemplateContent, string printName)
        {
            //获得等单据可编辑模板，在自定义模板表（电子面单店铺LOGO，面单模板定制）
            customTemplateContent = string.Empty;
            //获取标准化模板JSON
            templateContent = string.Empty;
            // Used by version 4: TemplateProcess fetches by code; mode is "00" when nothing was
            // found, the mode plus "0" without a custom template, the mode twice with one.
            templateContentRequestMode = "00"; //拉取模板内容处理过程记录信息
            TemplateProcess.GetTemplateContentByCode(templateCode, templateVer, ref templateContent, ref customTemplateContent);
            if (!string.IsNullOrEmpty(templateContent))
            {
                templateContentRequestMode = $"{TemplateProcess.GetTemplateContentMode}0";

                JObject templateJson = (JObject)JsonConvert.DeserializeObject(templateContent);
                // Only printerName and pageFilter are applied here; custom items are not merged
                // into the template.
                templateJson["printerName"] = printName;
                if (!string.IsNullOrEmpty(customTemplateContent))
                {
                    templateContentRequestMode = $"{TemplateProcess.GetTemplateContentMode}{TemplateProcess.GetTemplateContentMode}";

                    JObject customTemplateJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(customTemplateContent);

                    #region 处理退款自动合并单据返回值 2018-08-28 16：45
                    if (customTemplateJson != null && customTemplateJson["pageFilter"]?.ToString() == "1")
                    {
                        templateJson["pageFilter"] = customTemplateJson["pageFilter"];
                    }
                    #endregion
                }
                templateContent = templateJson.ToString();
            }
        }

        /// <summary>
        /// 更新缓存文件  
        /// </summary>
        /// <param name="tempCacheStr"></param>
        /// <param name="templateContent"></param>
        /// <param name="maplist"></param>
        private void UpdateLocalTemplatecontentCacheFile(string tempCacheStr, string templateContent, ref Dictionary<string, string> maplist)
        {

            // Writes content to a new GUID-named file, unique among mapped file names, replacing
            // and deleting any file already mapped to the key; the mappings file itself is written
            // by the caller.
            try
            {
                //更新cach文件内容
                string newfilename = Guid.NewGuid().ToString();
                //如果生成的uid已经存在则重新生成
                while (maplist.ContainsValue(newfilename))
                {
                    newfilename = Guid.NewGuid().ToString();
                }

                //如果url已经存在了则先进行删除操作
                if (maplist.ContainsKey(tempCacheStr))
                {
                    // The old file is deleted and its entry removed before the new one is added,
                    // so the key never maps to two files.
                    DropTemplateTxt(maplist[tempCacheStr]);
                    maplist.Remove(tempCacheStr);
                }
                WriteTemplateText(newfilename, templateContent);
                maplist.Add(tempCacheStr, newfilename);

            }
            catch (Exception e)
            {
                // Failures are only logged, which can leave the key removed without a new entry.
                logger.Error("ULTCF:" + e.Message);
            }

        }


        /// <summary>
        /// 根据模板编码与版本获取模板内容
        /// </summary>
        /// <param name="templateCode"></param>
        /// <param name="templateVer"></param>
        /// <param name="templateContent"></param>
        /// <param name="customTemplateContent"></param>
        private void GetTemplateContentByCode(string templateCode, string templateVer, ref string templateContent, ref string customTemplateContent)
        {
            // An empty code returns at once, leaving both ref values as the caller set them.
            if (string.IsNullOrEmpty(templateCode))
            {
                logger.Info("Template code is null.");
                return;
            }

            string urlStr = ConfigurationManager.AppSettings["GetTemplateContentCodeURL"];
            templateContent = "";
            try
            {
                if (!string.IsNullOrEmpty(urlStr))
                {
                    var url = "";
                    if (!string.IsNullOrEmpty(templateVer))
                    {
                        url = urlStr + "?tempCode=" + templateCode + "&tempVersion=" + templateVer;
                    }
                    else
                    {
                        url = urlStr + "?tempCode=" + templateCode;
                    }
                    logger.Debug("Template url:" + url);
                    // The response must be JSON with code "200" and data.tempData; tempData and
                    // cusTempData both pass through base64enorde.
                    string tempContent = HttpClient.GetInfoForUrl(url);//获取模板原始内容   

                    JObject jobj = Newtonsoft.Json.Linq.JObject.Parse(tempContent);
                    string code = jobj["code"].ToString();
                    if (code == "200")
                    {
                        JObject tempObj = (JObject)jobj["data"];
                        // A successful fetch clears pulldataflag.
                        pulldataflag = "";
                        templateContent = Base64Utile.base64enorde(tempObj["tempData"].ToString(), false);
                        customTemplateContent = Base64Utile.base64enorde(tempObj["cusTempData"]?.ToString(), false);
                    }
                    else
                    {
                        // A non-200 code becomes "code:message" and is wrapped, like every failure
                        // here, as JDE0000800.
                        throw new Exception($"{code}:{jobj["message"]}");
                    }
                }
                else
                {
                    logger.Info("Template url is null.");
                }

            }
            catch (Exception e)
            {
                logger.Error("Get template error:" + e.Message);
                throw new PrintException("JDE0000800",e);
            }
        }
        /// <summary>
        /// 获取模板文本内容
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private string GetTemplateText(string filename)
        {
            string templateContent = string.Empty;
            if (!string.IsNullOrEmpty(filename))
            {
                try
                {
                    // The path is the resource directory and file name concatenated directly; read
                    // failures are logged and give an empty string.
                    templateContent = File.ReadAllText(AppManagementInfo.GetResourceTemplate + filename);
                }
                catch (Exception e)
                {
                    logger.Error($"Get local templdate [{filename}] error:{Environment.NewLine}{e.Message}");
                }
            }
            return templateContent;
        }

        /// <summary>
        /// 写模板文本内容
        /// </summary>
        /// <param name="name"></param>
        /// <param name="content"></param>
        private void WriteTemplateText(string name, string content)
        {
            string filepath = AppManagementInfo.GetResourceTemplate + name;
            // Writes the content as given, overwriting any existing file with the same name.
            File.WriteAllText(filepath, content);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="name"></param>
        private void DropTemplateTxt(string name)
        {
            string filepath = AppManagementInfo.GetResourceTemplate + name;
            // File.Delete does not throw when the file is already missing.
            File.Delete(filepath);

        }

        private Dictionary<string, string> GetTemplateFilesMapping()
        {
            // Reads the "mappings" file in the resource directory (creating the directory if
            // needed) into a key-to-file-name dictionary.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            //获取映射表
            string resdir = AppManagementInfo.GetResourceTemplate;
            if (!Directory.Exists(resdir))
            {
                Directory.CreateDirectory(resdir);
            }
            resdir += "mappings";
            if (File.Exists(resdir))
            {
                string allmaping = File.ReadAllText(resdir);
                // Newlines are removed before base64enorde; entries are ";"-separated "key,file"
                // pairs, e.g. "u1,f1;u2,f2".
                allmaping = Base64Utile.base64enorde(allmaping.Replace("\n", ""), false);
                string[] mlist = allmaping.Split(';');
                foreach(string temp in mlist)
                {
                    string[] single = temp.Split(',');
                    // For a duplicate key the first entry read wins.
                    if (!dictionary.ContainsKey(single[0]))
                    {
                        dictionary.Add(single[0], single[1]);
                    }
                }
            }
            return dictionary;
        }

        public void CallErrorBox(string key,string printName)
        {
            // Shows the modal error dialog only when a status was set during processing.
            if (!string.IsNullOrEmpty(response_status))
            {
                var errorForm = new ErrorForm();

                switch (response_status)
                {
                    case "502":
                    case "501":
                        // Statuses "501" and "502" get their titles from PrintTypes; every other
                        // status gets the generic failure title.
                        errorForm.lbTitle.Text = PrintTypes.ResponseMessageByCode(response_status);
                        break;
                    default:
                        errorForm.lbTitle.Text = "打印失败";
                        break;
                }
                
                string lbEMtext = string.Empty;
                // With several orders and recorded errors, the message lists each failed sequence
                // number, e.g. seq 2 and 5 give "第2张、第5张" after the trailing separator is trimmed.
                if (RequestDataCount > 1 && jErrors.Count > 0)
                {
                    lbEMtext = $"打印任务【{key}】中失败的有";
                    foreach (JToken jToken in jErrors)
                    {
                        lbEMtext += $"第{jToken["seq"]}张、";
                    }
                }
                else
                {
                    // Otherwise the first error message is used, then jDetails "info", then the
                    // message for the status code.
                    if (jErrors.Count > 0)
                    {
                        lbEMtext = jErrors[0]["msg"]?.ToString();
                    }
                    else
                    {
                        lbEMtext = jDetails.ContainsKey("info")?jDetails["info"]?.ToString() : PrintTypes.ResponseMessageByCode(response_status);
                    }
                }

                

                var labelWidth = errorForm.lbErrorMsg.Width;
                var labelHeight = errorForm.lbErrorMsg.Height;
                lbEMtext = lbEMtext.Trim('、');
                var g = errorForm.CreateGraphics();
                Font ft = errorForm.lbErrorMsg.Font;
                SizeF sizeF = g.MeasureString(lbEMtext, ft, labelWidth);

                float currentSize = errorForm.lbErrorMsg.Font.Size;
                // Shrinks the font by 0.25 per step until the measured text height fits the label,
                // recreating the font in world units each time.
                while (sizeF.Height > labelHeight)
                {
                    currentSize -= 0.25f;
                    ft = new Font(ft.FontFamily, currentSize, ft.Style, GraphicsUnit.World);
                    errorForm.lbErrorMsg.Font = ft;
                    sizeF = g.MeasureString(lbEMtext, ft, labelWidth);
                }
                errorForm.lbErrorMsg.Text = lbEMtext;

                if (errorForm.ShowDialog() == DialogResult.OK)
                {
                    // Confirming the dialog resolves the print wrapper service registered under
                    // the printer name and stops it without awaiting.
                    IPrintWrapperService printWrapperService = PrintContainer.Container.ResolveNamed<IPrintWrapperService>(printName); 

                    printWrapperService.StopAsync();
                    // The printer's control entry is set to "继续" whether or not it existed, and
                    // the same text is published as a MessageNotification.
                    GlobalConstants.PrintControlDict.AddOrUpdate(printName, "继续", new Func<string, string, string>((k, v) => { return "继续"; }));
                    var mediatR = MediatRContainer.Container.Resolve<IMediator>();
                    mediatR?.Publish(new MessageNotification() { Message = "继续" });
                }
            }
        }
        private string HtmlEscapeCharacterReplace(string inputStr)
        {
            string retInputStr = inputStr;
            // Entities are replaced in array order, so "&amp;" is handled after "&lt;" and "&gt;":
            // "&amp;lt;" ends as "&lt;", while "&amp;quot;" goes on to become an escaped quote.
            string[] htmlEscapeCharHaveString = { "&nbsp;", "&ensp;", "&emsp;", "&lt;", "&gt;", "&amp;", "&quot;", "&times;", "&divide;" };
            foreach (string temp in htmlEscapeCharHaveString)
            {
                switch (temp)
                {
                    case "&nbsp;":
                    case "&ensp;":
                    case "&emsp;":
                        retInputStr = retInputStr.Replace(temp, " ");
                        break;
                    case "&lt;":
                        retInputStr = retInputStr.Replace(temp, "<");
                        break;
                    case "&gt;":
                        retInputStr = retInputStr.Replace(temp, ">");
                        break;
                    case "&amp;":
                        retInputStr = retInputStr.Replace(temp, "&");
                        break;
                    case "&quot;":
                        // The input is serialised JSON, so the quote keeps its JSON escape.
                        retInputStr = retInputStr.Replace(temp, "\\\"");
                        break;
                    case "&times;":
                        retInputStr = retInputStr.Replace(temp, "*");
                        break;
                    case "&divide;":
                        retInputStr = retInputStr.Replace(temp, "/");
                        break;
                }
            }
            // Leading and trailing whitespace is trimmed from the final text.
            return retInputStr.Trim();
        }
    }
}
