/*
 * Handles PrintDocument page events using BasePrintService state. It draws the full print data on
 * the first page and continues split tables on later pages. Unlike the other single-page service,
 * it ends by comparing pageIndex with pageSize, and on error it records a status through UpdateDB
 * instead of stopping the job. printHtml draws the bs image for the current page at a position
 * read from a JSON element.
 */
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd.Entity;
using TELVOVIO.OpenCloudPrint.PrintClient.Repository;
using TELVOVIO.OpenCloudPrint.PrintClient.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Web;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.impl
{
    class SinglePrintTableImageNew : BasePrintService
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config")), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public override void docToPrint_PrintPage(object sender, PrintPageEventArgs e)
        {
            e.HasMorePages = true;
            try
            {
                if (pageIndex == 0)
                {
                    // Draws the full print data with 0 as the second argument.
                    excutePrintData(e.Graphics, 0);
                }
                else
                {
                    if (listTablePlus.Count > 0)
                    {
                        for (var i = 0; i < listTablePlus.Count; i++)
                        {
                            var tab = listTablePlus[i];
                            var yTable = tab.Table;

                            // Captured before drawing and reassigned when the table continues with
                            // ShowHeader "1", so the next page repeats the same header rows.
                            var yHeader = yTable.Thead.Rows;

                            printTablePlus.pintTableData(e.Graphics, ref yTable, tab.Left, tab.Top, tab.Width, tab.Height, 0);

                            if (yTable.IsNext)
                            {
                                if (tab.ShowHeader == "1" && yHeader.Count > 0)
                                {
                                    yTable.Thead.Rows = yHeader;
                                }
                                listTablePlus[i].Table = yTable;
                            }
                        }

                        // Finished tables are dropped, so only continuing tables are drawn on the
                        // next page.
                        listTablePlus.RemoveAll(t => t.Table.IsNext == false);
                    }

                }
            }
            catch (Exception ex)
            {
                // Writes status "3" through UpdateDB and keeps going. HasMorePages stays true
                // here, so only the page count decides when the job ends.
                UpdateDB("3");
                logger.Error(key + "==打印异常==\n" + ex.Message);
            }

            pageIndex++;

            // Stops once the incremented pageIndex reaches pageSize. With pageSize 3, the handler
            // runs for pages 0, 1 and 2 and ends after the third.
            if (pageIndex < pageSize) return;
            e.HasMorePages = false;
        }

        public void printHtml(JObject ja, Graphics g)
        {
            // top, left and width must all be present, and top and left must be integer text or
            // Convert.ToInt32 throws. The bs image at the current pageIndex is drawn at its own
            // size at that point.
            string y = ja["top"].ToString();
            string x = ja["left"].ToString();
            string width = ja["width"].ToString();

            g.DrawImage((Image)bs[pageIndex], Convert.ToInt32(x), Convert.ToInt32(y));
        }
    }
}
