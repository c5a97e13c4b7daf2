using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    /// <summary>
    /// Prints a job of merged template pages (one page object per document: width, height,
    /// items, printerName, pageFilter, offsetTop, offsetLeft) on the printer they name, and draws
    /// single pages for the preview. The pages that tables run onto are MultiPrintServiceNew's.
    /// </summary>
    class BasePrintService : PrintServiceBase
    {
        /// <summary>
        /// Failed print calls (Win32) that were tried again.
        /// </summary>
        private const int MaxRetry = 2;

        /// <summary>
        /// The job's key; it names the print document.
        /// </summary>
        public string key = "";

        /// <summary>
        /// Page size in print units (hundredths of an inch).
        /// </summary>
        public float y_width = 0;
        public float y_height = 0;

        /// <summary>
        /// The current document's page header and footer items (JObject: height, top, children).
        /// </summary>
        public dynamic PageHeader;
        public dynamic PageFooter;

        /// <summary>
        /// 打印重试次数
        /// </summary>
        public int reTry = 0;

        private JArray pages = new JArray();

        public BasePrintService()
        {
            CachePrintOptions();
        }

        protected override float PageWidth => y_width;
        protected override float PageHeight => y_height;
        protected override string RenderKey => key;

        protected override void SetPageHeader(JObject header)
        {
            PageHeader = header;
        }

        protected override void SetPageFooter(JObject footer)
        {
            PageFooter = footer;
        }

        /// <summary>
        /// Prints the pages as one job, synchronously: the document is named by the key and goes
        /// to the printer that the first page names. Its size, page filter and offsets (with the
        /// printer's own) hold for all pages.
        /// </summary>
        public void StartPrint(string key, JArray pages)
        {
            this.key = key;
            this.pages = pages;
            pageSize = pages.Count;
            JObject first = (JObject)pages[0];
            y_width = UnitTransform.StrDataTransToPrintUnit(first["width"]?.ToString() ?? "0");
            y_height = UnitTransform.StrDataTransToPrintUnit(first["height"]?.ToString() ?? "0");
            pageFilter = string.IsNullOrEmpty(first["pageFilter"]?.ToString()) ? "0" : first["pageFilter"].ToString();
            printer = first["printerName"]?.ToString();
            if (string.IsNullOrEmpty(printer))
            {
                printer = new PrinterSettings().PrinterName;
            }
            float offsetTop = string.IsNullOrEmpty(first["offsetTop"]?.ToString()) ? 0 : UnitTransform.StrDataTransToInch(first["offsetTop"].ToString());
            float offsetLeft = string.IsNullOrEmpty(first["offsetLeft"]?.ToString()) ? 0 : UnitTransform.StrDataTransToInch(first["offsetLeft"].ToString());
            UsePrintOptions(offsetLeft, offsetTop);

            reTry = 0;
            while (true)
            {
                pageIndex = 0;
                listTablePlus.Clear();
                listJtable.Clear();
                try
                {
                    RunPrintDocument(key, y_width, y_height);
                    return;
                }
                catch (Win32Exception ex) when (reTry < MaxRetry)
                {
                    reTry++;
                    logger.Error(string.Format("[{0}] print call failed, try again ({1}): {2}", key, reTry, ex.Message));
                }
            }
        }

        /// <summary>
        /// Draws the first page of the current document (pageIndex).
        /// </summary>
        public override void excutePrintData(Graphics g, int isPrintLight)
        {
            PrintData((JObject)pages[pageIndex], g, isPrintLight, 1);
        }

        /// <summary>
        /// Draws the first page of a page object, as task page currentTaskPage, and queues what
        /// runs onto further pages.
        /// </summary>
        public void PrintData(JObject page, Graphics g, int isPrintLight, int currentTaskPage)
        {
            printTaskCurrentPage = currentTaskPage;
            RenderDocument((JArray)page["items"], g, isPrintLight);
        }

        /// <summary>
        /// One page a document; MultiPrintServiceNew adds the pages that tables run onto.
        /// </summary>
        public override void docToPrint_PrintPage(object sender, PrintPageEventArgs e)
        {
            excutePrintData(e.Graphics, 1);
            pageIndex++;
            e.HasMorePages = pageIndex < pageSize;
        }
    }
}
