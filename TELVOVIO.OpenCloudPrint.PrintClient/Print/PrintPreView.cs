/*
 * Shows a print preview of a JSON print job. StartView keeps the job array and reads the first
 * item's width and height in centimetres. It turns them into hundredths of an inch and opens a
 * modal PrintPreviewDialog on docToPrint. When the preview renders, docToPrint_PrintPage hands the
 * first item and those sizes to ProcessReport to draw.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Reflection;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    /// <summary>
    /// Class to view a printer document.
    /// </summary>
    class PrintPreView
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // The PrintDocument to preview.
        System.Drawing.Printing.PrintDocument docToPrint =
            new System.Drawing.Printing.PrintDocument();
        /// <summary>
        /// Set by StartView before the dialog opens, because the PrintPage handler reads it while
        /// rendering.
        /// </summary>
        JArray arrays;
        float y_width = 0F;//nPrintWidth
        float y_height = 0F;//nPrintHeight

        /// <summary>
        /// The handler is wired once here, so every preview rendered from this instance goes
        /// through docToPrint_PrintPage.
        /// </summary>
        public PrintPreView()
        {
            // Set up the print document and print controller.
            docToPrint.PrintPage +=
                new System.Drawing.Printing.PrintPageEventHandler(docToPrint_PrintPage);
        }

        /// <summary>
        /// StartView:
        /// </summary>
        public void StartView(JArray printData)
        {
            arrays = printData;

            // An empty array throws here, outside the try, so the exception reaches the caller
            // before any dialog appears.
            JObject fJson = (JObject)arrays[0];

            // Expects values such as "21cm". Only the unit text is removed, and float.Parse then
            // reads the number with the current culture.
            string fPrintWidth = fJson["width"].ToString().Replace("cm", "");
            string fPrintHeight = fJson["height"].ToString().Replace("cm", "");

            // Centimetres divided by 2.54 give inches, and times 100 give hundredths of an inch:
            // 21 cm gives 21 / 2.54 * 100 ≈ 826.77.
            y_width = (float)(float.Parse(fPrintWidth) / 2.54 * 100);
            y_height = (float)(float.Parse(fPrintHeight) / 2.54 * 100);

            System.Drawing.Printing.StandardPrintController fStandardPrintController = new System.Drawing.Printing.StandardPrintController();

            // Assign the print controller.
            docToPrint.PrintController = fStandardPrintController;
            // Create a System.Windows.Forms.PrintPreviewDialog.
            System.Windows.Forms.PrintPreviewDialog dlg =
                new System.Windows.Forms.PrintPreviewDialog();

            dlg.Document = docToPrint;
            try
            {
                dlg.TopMost = true;
                // Blocks until the user closes the preview. Rendering the preview raises PrintPage
                // on docToPrint.
                dlg.ShowDialog();
            }
            catch (System.Exception ex)
            {
                // Errors from the dialog go to the user in a message box rather than to the log.
                System.Windows.Forms.MessageBox.Show(ex.Message, "打印出错", System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// docToPrint_PrintPage: draws the first print data item on the page.
        /// </summary>
        private void docToPrint_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            try
            {
                ProcessReport fTmpProcessReport = new ProcessReport();
                // Only the first array item is drawn, and HasMorePages is never set, so the
                // preview has one page.
                fTmpProcessReport.excutePrintData(e.Graphics, (JObject)(arrays[0]), y_width, y_height);
            }
            catch (System.Exception ex)
            {
                // Drawing errors are only logged, so the preview still opens with whatever was
                // drawn before the failure.
                logger.Error(ex.Message);
            }
        }
    }
}
