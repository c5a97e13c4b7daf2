/*
 * Prints a JSON array of page descriptions through a System.Drawing PrintDocument, one array
 * element per printed page, and records the job in a local SQLite print_job table. StartPrint
 * parses the data, sizes the page from the first element, picks the printer and calls Print. The
 * document then raises BeginPrint, which inserts the job row and waits for it, then PrintPage once
 * per element, then EndPrint. Status changes for the first page, a render error and the end go
 * through UpdateDB, which also pushes a callback when a URL and cookies are cached. All handlers
 * share the instance fields set in StartPrint.
 */
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.exception;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    class MultiPrintService
    {
        /// <summary>
        /// Parsed page list; element i-1 is drawn when pageIndex is i.
        /// </summary>
        private JArray arrays;
        /// <summary>
        /// Page size in hundredths of an inch, taken from the first page only and passed to the
        /// renderer for every page.
        /// </summary>
        private float y_width;
        private float y_height;
        PrintDocument docToPrint = new PrintDocument();
        /// <summary>
        /// One-based index of the next page to draw; it is never reset in this class.
        /// </summary>
        private int pageIndex = 1;
        private int pageSize = 1;
        /// <summary>
        /// Time of the StartPrint call to the second, as a 14-digit string; SaveDB inserts it and
        /// UpdateDB matches rows by it.
        /// </summary>
        private String jobId = "";
        private String printer = "";
        private String key = "";

        private static TELVOVIO.OpenCloudPrint.Interfaces.ILogFactory log4NetFactory =
                new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static TELVOVIO.OpenCloudPrint.Interfaces.ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public MultiPrintService()
        {
            docToPrint.BeginPrint += new PrintEventHandler(printDocument1_beginPrint);
            docToPrint.PrintPage += new PrintPageEventHandler(docToPrint_PrintPage);
            docToPrint.EndPrint += new PrintEventHandler(printDocument1_endPrint);
        }

        public void StartPrint(string key, String printData)
        {
            this.key = key;
            jobId = DateTime.Now.ToString("yyyyMMddHHmmss") ?? "";
            // printData must be a JSON array: other JSON makes the cast throw, and an empty array
            // makes arrays[0] below throw.
            arrays = (JArray)JsonConvert.DeserializeObject(printData);
            pageSize = arrays.Count;

            JObject page = (JObject)arrays[0];

            string pageWidth = page["width"].ToString().Replace("cm", "");
            string pageHeight = page["height"].ToString().Replace("cm", "");
            // Centimetres become hundredths of an inch, the unit System.Drawing printing uses:
            // "21cm" gives 21 / 2.54 * 100 ≈ 826.8.
            y_width = (float)(float.Parse(pageWidth) / 2.54 * 100);
            y_height = (float)(float.Parse(pageHeight) / 2.54 * 100);

            StandardPrintController standardPrintController = new StandardPrintController();
            // StandardPrintController prints without the progress dialog that the default
            // controller shows.
            docToPrint.PrintController = standardPrintController;
            string printName = CachUtile.GetValue(CommonFileds.PRINT_NAME);
            // A printer name cached in settings wins; otherwise the document's default printer is
            // kept and only its name is recorded.
            if (!string.IsNullOrEmpty(printName))
            {
                printer = printName;
                docToPrint.PrinterSettings.PrinterName = printName;
            }
            else
            {
                printer = docToPrint.PrinterSettings.PrinterName;
            }
            docToPrint.Print();
        }

        private void docToPrint_PrintPage(object sender, PrintPageEventArgs e)
        {
            if (pageIndex == 1)
            {
                // Status 1 is written on a new STA thread that is not joined, so the first page
                // renders without waiting for the update or the callback.
                System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(UpdateDB));
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start("1");
            }
            e.HasMorePages = true;
            try
            {
                var rp = new ProcessReport();
                rp.excutePrintData(e.Graphics, (JObject)arrays[pageIndex - 1], y_width, y_height);
            }
            catch (Exception ex)
            {
                // A page that fails to render is logged and marked status 3, but pageIndex still
                // advances, so the remaining pages still print.
                UpdateDB("3");
                logger.Error(ex.Message);
            }
            // With three pages, pages 1, 2 and 3 draw elements 0, 1 and 2; after the third,
            // pageIndex is 4, greater than pageSize, so printing stops.
            pageIndex++;
            if (pageIndex > pageSize)
                e.HasMorePages = false;
        }

        private void printDocument1_beginPrint(object sender, PrintEventArgs e)
        {
            System.Threading.ThreadStart threadStart = new System.Threading.ThreadStart(SaveDB);
            System.Threading.Thread thread = new System.Threading.Thread(threadStart);
            // The insert runs on a separate thread; printing waits for it, so the row exists
            // when the first status update runs.
            thread.Start();
            thread.Join();
        }

        private void SaveDB()
        {
            SqLiteHelper db = new SqLiteHelper(CommonFileds.DB_PATH);
            string sql = "insert into print_job (job_id,print_name,num,note) VALUES('" + EscapeSql(jobId) + "','" + EscapeSql(printer) + "','" + pageSize.ToString() + "','" + EscapeSql(key) + "')";
            db.ExecuteQuery(sql);
        }

        private static string EscapeSql(string value)
        {
            // Doubling single quotes keeps each value inside its SQL string literal; null becomes
            // an empty string.
            return (value ?? "").Replace("'", "''");
        }

        private void printDocument1_endPrint(object sender, PrintEventArgs e)
        {
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(UpdateDB));
            thread.Start("2");
        }

        private void UpdateDB(object status)
        {
            SqLiteHelper db = new SqLiteHelper(CommonFileds.DB_PATH);
            // Only rows still at status 0 or 1 change, so a job already at 2 or 3 keeps that
            // status.
            string sql = "update print_job set status = " + status.ToString() + " where job_id = " + jobId + " and status in(0,1)";
            db.ExecuteQuery(sql);
            string callBackUrl = CachUtile.GetValue(CommonFileds.CALL_BACK_URL);
            string cookies = CachUtile.GetValue(CommonFileds.COOKIES);
            // The callback is sent only when both a callback URL and cookies are cached; otherwise
            // the status change stays local.
            if (!string.IsNullOrEmpty(callBackUrl) && !string.IsNullOrEmpty(cookies))
            {
                HttpClient.pushData(callBackUrl, key, cookies, "", "");
                logger.Info(key + "Update print job status");
            }
        }
    }
}
