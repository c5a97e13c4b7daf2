/*
 * Prints the documents of one print task on each of its configured printers and reports the
 * failures as JSON. FileTaskDispath drives the work. For every printer it walks all documents and
 * calls SetFileInfo to store the document's type, source mode and source data in instance fields.
 * It then calls Print, which reads those fields, puts the file in the temp folder (or uses the
 * given path) and sends it through PdfiumPrinter. SetFileInfo and Print share state only through
 * fields, so each document needs them in that order. The counts and the last error are read
 * through properties after dispatch, and logEntity must be assigned before it.
 */
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.exception;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using PdfiumPrinter;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.handlers
{
    public class FilePrintHandler
    {
        /// <summary>
        /// Only lowercase "pdf" is accepted, because SetFileInfo compares against this list with
        /// exact, case-sensitive equality, so "PDF" is rejected.
        /// </summary>
        private string[] SupportFileType = new string[] {  "pdf" };
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private string _fileSrcData;
        private string _fileSrcMode;

        /// <summary>
        /// Defaults to pdf. It is kept when a document arrives with an empty type, so the previous
        /// document's type carries over.
        /// </summary>
        private string _fileType = "pdf";

        private PrintTaskEntity _pte;
        private List<string> printerList = new List<string>();
        /// <summary>
        /// Built once per handler. SetFileInfo adds the document's extension, and Print writes
        /// decoded or downloaded content to this name in tempFileFolder. All documents of one task
        /// therefore reuse the same temp path, each overwriting the last.
        /// </summary>
        private string tempFileName = null;
        private string tempFileFolder = AppManagementInfo.GetResourceTempFileFolder;

        /// <summary>
        /// Counts every print attempt across all printer-document pairs of the last dispatch,
        /// failed or not. The error count holds only the failed ones.
        /// </summary>
        private int _pdfPrintCount = 0;
        private int _pdfPrintErrorCount = 0;
        /// <summary>
        /// Holds the exception message of the most recent failed document, which is not necessarily
        /// a code.
        /// </summary>
        private string _lastErrorCode = "";
        /// <summary>
        /// Must be assigned before FileTaskDispath whenever a task is present, because dispatch
        /// writes task details and timing into it.
        /// </summary>
        public PrintLog logEntity { get; set; }

        public int PdfPrintCount
        {
            get { return _pdfPrintCount; }
        }
        public int PdfPrintErrorCount
        {
            get { return _pdfPrintErrorCount; }
        }

        public string LastErrorCode
        {
            get { return _lastErrorCode; }
        }
        public FilePrintHandler(PrintTaskEntity pte)
        {
            _pte = pte;
            // A GUID in "N" form (32 hex digits, no dashes) followed by the current Unix
            // milliseconds. The name has no extension until SetFileInfo adds one.
            tempFileName = Guid.NewGuid().ToString("N") + DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }


        /// <summary>
        /// Turns the current document's source into a local file and prints it on the named
        /// printer. It relies on SetFileInfo having set the mode, data and type first.
        /// </summary>
        private void Print(string printer)
        {
            var sourceFile = Path.Combine(tempFileFolder, tempFileName);
            try
            {

                switch (_fileSrcMode)
                {
                    case "base64":
                        // Decodes the whole base64 payload in memory and saves it to the temp
                        // path. Invalid base64 throws FormatException, which reaches the caller.
                        Stream ms = new MemoryStream(Convert.FromBase64String(_fileSrcData));
                        FileHelper.SaveFile(sourceFile, ms);
                        break;
                    case "url":
                        HttpClient.DownloadFile(_fileSrcData, sourceFile);
                        break;
                    // The data is used directly as a local file path. Nothing is copied, so the
                    // existence check below applies to the caller's own file.
                    case "path":
                        sourceFile = _fileSrcData;
                        break;
                    default:
                        throw new PrintException("JDE0100000");
                }
                // Catches a failed save or download, or a bad path, before the PDF is loaded.
                if (File.Exists(sourceFile))
                {
                    switch (_fileType.ToLower())
                    {
                        case "pdf":
                            var pdfPrinter = new PdfPrinter(printer);
                            // The loaded document is disposed after printing, but the temp file
                            // itself is not deleted here.
                            using (var doc = PdfDocument.Load(sourceFile))
                            {
                                pdfPrinter.Print(doc, 1);
                            }
                            break;
                        default:
                            throw new PrintException("JDE0100001");
                    }
                }
                else
                {
                    throw new PrintException("JDE0100002", "打印文件暂存失效");
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Prints every document on every configured printer and returns JSON listing only the
        /// failures, grouped by printer. Example: 2 printers and 3 documents give 6 attempts. If
        /// document d2 fails on P1 only, the result is
        /// {"output":[{"printer":"P1","info":[{"documentId":"d2","error":"..."}]}]}, with
        /// PdfPrintCount 6 and PdfPrintErrorCount 1. With no failures, or a null task, the result
        /// is "{}".
        /// </summary>
        public string FileTaskDispath()
        {
            JObject resultObj = new JObject();
            JArray arrOutput = new JArray();
            // The counters reset on each dispatch, but printerList is never cleared. A second
            // dispatch on the same handler appends the printer names again.
            _pdfPrintCount = 0;
            _pdfPrintErrorCount = 0;
            if (_pte != null)
            {
                logEntity.Sys = _pte.callSystem;
                logEntity.printLocation = _pte.printLocation;
                logEntity.operater = _pte.operater;
                // Records the number of documents, not documents multiplied by printers.
                logEntity.TotalPrintCount = _pte.documents.Count;
                logEntity.PrintTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                // 循环打印机打印任务
                foreach (var output in _pte.outputConfig)
                {
                    JObject objOutput = new JObject();
                    JArray arrInfo = new JArray();
                    foreach (var doc in _pte.documents)
                    {
                        JObject objPrintResult = new JObject();

                        // Failures are caught per document, so the remaining documents and
                        // printers still get printed.
                        try
                        {
                            this.SetFileInfo(
                            doc.fileType,
                            doc.fileSrcMode,
                            doc.fileSrcData);
                            this.Print(output.printerName);
                        }
                        catch (Exception e)
                        {
                            objPrintResult.Add("documentId", doc.documentId);
                            objPrintResult.Add("error", e.Message);
                            _pdfPrintErrorCount++;
                            _lastErrorCode = e.Message;
                        }
                        finally
                        {
                            // Only a failure adds fields, so the entry for a successful print
                            // stays empty and is dropped.
                            if (objPrintResult.Count > 0)
                            {
                                arrInfo.Add(objPrintResult);
                            }
                            // Runs in finally, so failed attempts are counted too.
                            _pdfPrintCount++;
                        }
                    }
                    // A printer appears in the output only if at least one document failed on it.
                    if (arrInfo.Count > 0)
                    {
                        objOutput.Add("printer", output.printerName);
                        objOutput.Add("info", arrInfo);
                    }

                    if (objOutput.Count > 0)
                    {
                        arrOutput.Add(objOutput);
                    }
                    printerList.Add(output.printerName);
                }

                if (arrOutput.Count > 0)
                {
                    resultObj.Add("output", arrOutput);
                }
                // The elapsed time is read before the stopwatch stops and covers the whole
                // printer-document loop. PrinterName becomes the comma-joined list, e.g. "P1,P2".
                logEntity.Duration = sw.ElapsedMilliseconds;
                logEntity.PrinterName = string.Join(",", printerList);
                sw.Stop();

            }


            return JsonConvert.SerializeObject(resultObj);
        }

        /// <summary>
        /// Validates and stores one document's type, source mode and source data for the next Print
        /// call. A non-empty type must match SupportFileType exactly, or PrintException JDE0100001
        /// is thrown before any field changes. A null or empty type leaves the previous type and
        /// temp name as they were. Mode and data are stored unchecked, so an unknown mode is only
        /// rejected later in Print.
        /// </summary>
        public void SetFileInfo(string fileType, string fileSrcMode, string fileSrcData)
        {
            if (!string.IsNullOrEmpty(fileType))
            {
                bool isSupported = false;
                foreach (var type in SupportFileType)
                {
                    if (type == fileType)
                    {
                        isSupported = true;
                        break;
                    }
                }
                if (isSupported)
                {
                    this._fileType = fileType;
                    // Adds the extension to the temp name. On later documents the existing .pdf is
                    // replaced by the same extension, so the name stays stable.
                    this.tempFileName = Path.ChangeExtension(this.tempFileName, fileType);
                }
                else
                {
                    throw new PrintException("JDE0100001");
                }

            }

            this._fileSrcMode = fileSrcMode;
            this._fileSrcData = fileSrcData;
        }

    }
}
