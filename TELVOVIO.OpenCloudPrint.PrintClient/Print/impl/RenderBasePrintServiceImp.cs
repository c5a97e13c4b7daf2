using TELVOVIO.OpenCloudPrint.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.impl
{
    /// <summary>
    /// Prints the documents of a V3 print task (DocumentContentEntity: documentId and its items)
    /// as one job, one page a document; RenderMultiPrintServiceImp adds the pages that tables run
    /// onto. The documents that fail are listed in rdrList.
    /// </summary>
    abstract class RenderBasePrintServiceImp : PrintServiceBase
    {
        /// <summary>
        /// 请求Id; it names the print document.
        /// </summary>
        public string requestId = "";

        /// <summary>
        /// The document being drawn.
        /// </summary>
        public string _documentId = "";

        /// <summary>
        /// Page size in print units (hundredths of an inch).
        /// </summary>
        public float documentWidth = 0;
        public float documentHeight = 0;

        public PageHeaderEntity PageHeader;
        public PageFooterEntity PageFooter;

        /// <summary>
        /// 渲染失败的文档
        /// </summary>
        public List<RenderDetailResultEntity> rdrList = new List<RenderDetailResultEntity>();

        protected JArray documents = new JArray();

        protected override float PageWidth => documentWidth;
        protected override float PageHeight => documentHeight;
        protected override string RenderKey => requestId + '-' + _documentId;

        protected override void SetPageHeader(JObject header)
        {
            PageHeader = header?.ToObject<PageHeaderEntity>();
        }

        protected override void SetPageFooter(JObject footer)
        {
            PageFooter = footer?.ToObject<PageFooterEntity>();
        }

        /// <summary>
        /// Prints the documents (each a DocumentContentEntity, as JSON text or object) on the
        /// printer, with the printer's options, and returns when the job is spooled. When the job
        /// fails, the document being drawn and all after it go to rdrList.
        /// </summary>
        public void StartRender(JArray printDocuments)
        {
            documents = printDocuments;
            pageSize = documents.Count;
            pageIndex = 0;
            if (string.IsNullOrEmpty(printer))
            {
                printer = new System.Drawing.Printing.PrinterSettings().PrinterName;
            }
            UsePrintOptions(0, 0);
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                RunPrintDocument(requestId, documentWidth, documentHeight);
            }
            catch (Exception ex)
            {
                logger.Error("==Print error==" + Environment.NewLine + requestId + Environment.NewLine + ex);
                string code = ex.Message.StartsWith("JDE") ? ex.Message.Split(':')[0] : "JDE2000000";
                string message = "[" + code + "] " + (ex.InnerException ?? ex).Message;
                for (int i = Math.Min(pageIndex, pageSize); i < pageSize; i++)
                {
                    string documentId = Document(i).documentId;
                    if (rdrList.Any(r => r.documentId == documentId)) continue;
                    rdrList.Add(new RenderDetailResultEntity()
                    {
                        documentId = documentId,
                        code = code,
                        message = message,
                        renderDuration = watch.ElapsedMilliseconds.ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Draws the first page of the current document (pageIndex).
        /// </summary>
        public override void excutePrintData(Graphics g, int isPrintLight)
        {
            DocumentContentEntity document = Document(pageIndex);
            _documentId = document.documentId;
            RenderDocument(document.documentItems ?? new JArray(), g, isPrintLight);
        }

        protected DocumentContentEntity Document(int index)
        {
            JToken token = documents[index];
            return token.Type == JTokenType.String ? JsonConvert.DeserializeObject<DocumentContentEntity>(token.ToString()) : token.ToObject<DocumentContentEntity>();
        }
    }
}
