/*
 * Turns one print task into output: each document's template is fetched and merged with its order
 * data into JSON items, then every configured output is handled in turn as printer dispatch,
 * base64 image rendering or a recorded file path. Per-document failures collected during
 * preparation are either folded into printer results or returned under "errors". TaskDispatch
 * writes task and timing fields into logEntity, so logEntity must be assigned before it is called.
 * Afterwards the caller reads errorPrintCount, outputList and PJN to set the job status and send
 * notifications.
 */
using TELVOVIO.OpenCloudPrint.Common.Enum;
using TELVOVIO.OpenCloudPrint.Model;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.impl;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TELVOVIO.OpenCloudPrint.Mediator;
using static TELVOVIO.OpenCloudPrint.Common.TemplateProcess;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.handlers
{
    public class PrintTaskHandler
    {
        /// <summary>
        /// 日志实体类
        /// </summary>
        public PrintLog logEntity { get; set; }

        private PrintTaskEntity _pte;
        private ProcessData processData;
        /// <summary>
        /// Holds one serialized DocumentContentEntity string for each document whose merge produced
        /// an "items" array; documents that failed are absent.
        /// </summary>
        private JArray printDataDocumentData;
        /// <summary>
        /// Shared by all outputs: page size comes from the first template that loads, and any
        /// custom template can raise pageFilter to "1".
        /// </summary>
        private DocumentSummaryEntiy printDocumentSummary;

        private string _requestId;

        /// <summary>
        /// 打印过程数据
        /// </summary>
        public List<OutputResultEntity> outputDetailList = new List<OutputResultEntity>();
        /// <summary>
        /// Holds one entry per document that threw during preparation; the same list is reused for
        /// every printer output.
        /// </summary>
        private List<RenderDetailResultEntity> renderDetailResultList = new List<RenderDetailResultEntity>();

        /// <summary>
        /// 输出列表
        /// </summary>
        public List<string> outputList { get; set; }

        /// <summary>
        /// 返回信息
        /// </summary>
        public PrintJobNotification PJN { get; set; }

        /// <summary>
        /// 打印错误状态码
        /// </summary>
        public string PrintReturnCode { get; set; }

        /// <summary>
        /// 打印错误数
        /// </summary>
        public int errorPrintCount { get; set; } = 0;

        /// <summary>
        /// Creates only empty working collections; logEntity is not set here.
        /// </summary>
        public PrintTaskHandler(PrintTaskEntity pte, string requestId)
        {
            _pte = pte;
            _requestId = requestId;
            processData = new ProcessData();
            printDataDocumentData = new JArray();
            printDocumentSummary = new DocumentSummaryEntiy();
            PJN = new PrintJobNotification();
            outputList = new List<string>();
        }

        /// <summary>
        /// 打印任务分发 
        /// </summary>
        public string TaskDispatch()
        {
            logEntity.Sys = _pte.callSystem;
            logEntity.printLocation = _pte.printLocation;
            logEntity.operater = _pte.operater;
            // TotalPrintCount counts every submitted document, including documents that fail
            // later.
            logEntity.TotalPrintCount = _pte.documents.Count;

            PJN.Num = _pte.documents.Count;
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // Fills printDataDocumentData and renderDetailResultList; this time is logged
            // separately from output time.
            PreparePrintDocumentPrintData();
            stopWatch.Stop();
            logEntity.DurationProcessData = stopWatch.ElapsedMilliseconds;

            JObject resultObject = new JObject();
            // When no document was prepared, no output is attempted and every document counts as
            // failed.
            if (printDataDocumentData.Count > 0)
            {
                if (_pte.outputConfig.Count > 0)
                {
                    // The stopwatch restarts once here, and DurationRender is rewritten after each
                    // output from the same stopwatch.
                    stopWatch.Restart();
                    PJN.Status = (int)PrintJobStatus.Doing;

                    foreach (OutputConfigDTO oc in _pte.outputConfig)
                    {
                        TasktDispatchHandler td = new TasktDispatchHandler(_requestId);
                        printDocumentSummary.printDocuments = printDataDocumentData;

                        OutputResultEntity result = new OutputResultEntity();
                        // "0" means printer and "2" means image; any other value is treated as
                        // file output.
                        if (oc.outputType == "0")
                        {
                            //打印机输出
                            string outputPrinter = PrinterUtil.CheckPrinter(oc.printerName);
                            // The name returned by PrinterUtil.CheckPrinter, not the configured
                            // name, is recorded and used for dispatch.
                            outputList.Add(outputPrinter);
                            string dispatchResult= td.DispathToPrinter(printDocumentSummary, outputPrinter);
                            result.outputType = (int)OutputType.Printer;
                            result.printer = outputPrinter;
                            // Merge failures and printer errors are combined into one array. For
                            // example, 1 merge failure plus 2 printer errors gives failedDocuments.Count = 3.
                            JArray failedDocuments = JArray.Parse(JsonConvert.SerializeObject(renderDetailResultList));
                            failedDocuments.Merge(JArray.Parse(dispatchResult));
                            if (failedDocuments.Count > 0)
                            {
                                result.info = failedDocuments;
                                outputDetailList.Add(result);
                                // The count is assigned, not added. A result entry is recorded
                                // only when something failed, so a successful printer output adds
                                // nothing to outputDetailList.
                                errorPrintCount = failedDocuments.Count;
                            }

                        }
                        else if (oc.outputType == "2")
                        {
                            // The ratio stays 1 when fileRatio cannot be converted, because the
                            // conversion exception is swallowed.
                            int ratio = 1;
                            try
                            {
                                ratio = Convert.ToInt32(oc.fileRatio);
                            }
                            catch (Exception) { }

                            //图片输出
                            result.outputType = (int)OutputType.Image;
                            try
                            {
                                Print.impl.RenderImageServiceImp rsImp = new RenderImageServiceImp(ratio, "png", printDocumentSummary);
                                result.fileData = rsImp.GetRenderImageBase64Data();//生成图片base64
                                result.code = (int)PrintStatus.Success;
                                result.message = "文件渲染成功";
                                result.fileType = rsImp.ImageType;
                            }
                            catch (Exception exc)
                            {
                                result.message = "文件渲染失败[" + exc.Message + "]";
                                result.code = (int)PrintStatus.PrintError;
                                // An image failure adds one to errorPrintCount, whatever the
                                // number of documents.
                                errorPrintCount++;
                            }
                            // Image results are reported whether rendering succeeded or failed.
                            outputDetailList.Add(result);
                        }
                        else
                        {
                            //输出PDF文件
                            string filePath = oc.filePath;
                            // File outputs are only recorded as a path in outputList; nothing is
                            // rendered for them here.
                            outputList.Add("file:\\\\\\" + filePath);
                        }
                        stopWatch.Stop();
                        logEntity.DurationRender = stopWatch.ElapsedMilliseconds;
                    }
                    if (outputDetailList.Count > 0)
                    {
                        // The entity list is round-tripped through JSON into a JArray under
                        // "output"; when there are no entries the result stays an empty object.
                        resultObject.Add("output", JArray.Parse(JsonConvert.SerializeObject(outputDetailList)));
                    }

                }
            }
            else
            {
                // Preparation errors are returned under "errors" only on this path; when some
                // documents succeeded they go into printer results instead.
                if (renderDetailResultList.Count > 0)
                {
                    resultObject.Add("errors", JArray.Parse(JsonConvert.SerializeObject(renderDetailResultList)));
                }
                //任务错误
                if (_pte.outputConfig.Count > 0)
                {
                    foreach (OutputConfigDTO oc in _pte.outputConfig)
                    {
                        if (oc.outputType == "0")
                        {
                            // Printer names are recorded without CheckPrinter here, and every
                            // non-printer output, including image outputs, is recorded as "File:"
                            // plus filePath, so the caller can still publish a notification per
                            // target.
                            outputList.Add(oc.printerName);
                        }
                        else
                        {
                            //输出pdf文件
                            string filePath = oc.filePath;
                            outputList.Add("File:" + filePath);
                        }
                    }
                }
                // Every document counts as failed, which the caller treats as a total failure.
                errorPrintCount = _pte.documents.Count;
            }

            // All outputs are joined with commas into the single printer-name field of the log.
            logEntity.PrinterName = string.Join(",", outputList);
            logEntity.PrintTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // Returns "{}" when no output or error entry was added.
            return JsonConvert.SerializeObject(resultObject);
        }

        /// <summary>
        /// 准备打印数据
        /// </summary>
        private void PreparePrintDocumentPrintData()
        {
            // Holds the zero-based document index. The page number substituted is i + 1, and i
            // advances even when a document fails.
            int i = 0;
            string templateContent = string.Empty;
            string templateCustom = string.Empty;

            // Code and version of the template currently held in templateContent and
            // templateCustom; they are reused while consecutive documents share them.
            string tempCode = "";
            string tempVer = "";

            foreach (PrintDocumentsDTO pdd in _pte.documents)
            {
                try
                {
                    string templateCode = pdd.templateCode;
                    string templateVersion = pdd.templateVersion;

                    // Page size comes only from the first template that is fetched. Later templates
                    // with a different size do not change it.
                    if (string.IsNullOrEmpty(tempCode))
                    {
                        // GetTemplateContentByCode comes from the static TemplateProcess import
                        // and fills both strings by reference.
                        GetTemplateContentByCode(templateCode, templateVersion, ref templateContent, ref templateCustom);
                        SetDocumentPageSize(templateContent);
                        // These are set only after fetching and sizing succeed, so if either
                        // throws, the next document takes this branch again.
                        tempCode = templateCode;
                        tempVer = templateVersion;
                    }
                    else
                    {
                        //相邻两个模板版本不一致情况, or the last fetch failed and left no content
                        if (!(templateCode == tempCode && templateVersion == tempVer) || string.IsNullOrEmpty(templateContent))
                        {
                            // Only a change between neighbouring documents triggers a fetch: A1,
                            // A1, B1 fetches twice, while A1, B1, A1 fetches three times.
                            tempCode = templateCode;
                            tempVer = templateVersion;
                            GetTemplateContentByCode(templateCode, templateVersion, ref templateContent, ref templateCustom);
                        }
                    }

                    //读取渲染信息进行渲染
                    //模版过滤 默认是零
                    if (!string.IsNullOrEmpty(templateCustom))
                    {
                        // The custom template can only switch filtering on. A value of "0" or a
                        // missing value leaves the value set by SetDocumentPageSize, and once the
                        // filter is "1" it stays "1" for later documents.
                        var json = JObject.Parse(templateCustom);
                        string cusfilter = string.IsNullOrEmpty(json["pageFilter"]?.ToString()) ? "0" : json["pageFilter"]?.ToString();
                        if (cusfilter == "1")
                        {
                            printDocumentSummary.pageFilter = cusfilter;
                        }
                    }

                    string typeData = pdd.printData;
                    string customData = pdd.customizedPrintData;

                    // Only an exact "encrypt" dataType is decrypted; any other value uses
                    // printData as given.
                    if (pdd.dataType == "encrypt")
                    {
                        //依据数据类型解密打印数据json
                        typeData = SecurityControl.DecryptPrintData(typeData);
                    }

                    var data = processData.MergeOrderAndTemplateData(templateContent, typeData, templateCustom, customData);
                    // Placeholders are replaced after merging. For the third of five documents,
                    // "${CurrentPage}" becomes "3" and "${PageCount}" becomes "5"; failed
                    // documents still count.
                    data = data.Replace("${PageCount}", _pte.documents.Count.ToString())
                           .Replace("${CurrentPage}", (i + 1).ToString());
                    // An empty merge result, or one without "items", is skipped: it neither
                    // renders nor records an error.
                    if (!string.IsNullOrEmpty(data))
                    {
                        JObject rootObj = JObject.Parse(data);

                        var ddEntity = new DocumentContentEntity();
                        if (rootObj["items"] != null)
                        {
                            ddEntity.documentItems = JArray.Parse(rootObj["items"]?.ToString());
                            ddEntity.documentId = pdd.documentId;

                            // The entity is added as a JSON string token, not as an object.
                            printDataDocumentData.Add(JsonConvert.SerializeObject(ddEntity));
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Any exception, including one from decryption or parsing, records the
                    // document with a user message; PrintReturnCode keeps only the code from the
                    // last failure.
                    RenderDetailResultEntity detailResult = new RenderDetailResultEntity();
                    detailResult.documentId = pdd.documentId;

                    ErrorMessageEntity eme = ErrorMessageProcess.ErrorForPrintStatus(exp.Message);
                    detailResult.message = eme.RspToUserMsg;
                    PrintReturnCode = eme.ReturnErrorCodeV3;
                    renderDetailResultList.Add(detailResult);
                }
                i++;
            }
        }

        /// <summary>
        /// 设置打印页面大小
        /// </summary>
        /// <param name="templateContent"></param>
        private void SetDocumentPageSize(string templateContent)
        {

            // Empty content leaves the page size and filter unchanged.
            if (!string.IsNullOrEmpty(templateContent))
            {
                JObject tempJson = JObject.Parse(templateContent);
                //设置打印页面纸张
                string pw = tempJson["width"]?.ToString() ?? "0";
                // A missing width or height falls back to "0" before conversion.
                string ph = tempJson["height"]?.ToString() ?? "0";
                string pFilter = string.IsNullOrEmpty(tempJson["pageFilter"]?.ToString()) ? "0" : tempJson["pageFilter"]?.ToString();

                printDocumentSummary.pageWidth = UnitTransform.StrDataTransToPrintUnit(pw);
                printDocumentSummary.pageHeight = UnitTransform.StrDataTransToPrintUnit(ph);
                // Unlike the custom-template check, this sets pageFilter to "0" as well as to "1".
                printDocumentSummary.pageFilter = pFilter;

                // Landscape is only ever turned on; "false" or a missing value leaves the current
                // setting.
                if (tempJson["landscape"]?.ToString().ToLower() == "true")
                {
                    printDocumentSummary.landscape = true;
                }
            }
        }
    }
}
