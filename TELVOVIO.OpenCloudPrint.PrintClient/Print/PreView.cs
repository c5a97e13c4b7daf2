/*
 * Renders a print job's JSON to a white page image and returns it as a Base64 JPEG string. A
 * single BasePrintService draws the first page through PrintData, which also leaves on the service
 * the table-plus and jtable items still to draw, plus the header, footer and fixed items. When the
 * job's pageFilter is "1" and either table list is non-empty, the loop draws one more page at a
 * time from that shared state until both lists are empty. Each continuation page gets the header,
 * footer, fixed items and the next slice of each table. All pages are then stacked top to bottom
 * on one bitmap, with a double line under each page.
 */
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    /// <summary>
    /// Holds one BasePrintService, so the offsets, counters and table lists set in one call stay on
    /// that service afterwards.
    /// </summary>
    class PreView
    {
        /// <summary>
        /// Shared by the first page and every continuation page: PrintData fills its lists, and the
        /// loop below reads and shrinks them.
        /// </summary>
        BasePrintService basePrintService = new BasePrintService();

        //日志处理
        private static readonly ILogFactory log4NetFactory =
            new Log4NetFactory(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        /// <summary>
        /// In this class it is only used to log fixed items that fail to draw on continuation
        /// pages.
        /// </summary>
        private static readonly ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// key is copied into every PageEntity and into debug logs. width and height are the page
        /// size in drawing units, before the picRatio scale.
        /// </summary>
        public string getPreViewImage(string key, JObject ob, float width, float height)
        {
            //设置图片精细度
            int picRatio = 1;
            // The cached picRatio multiplies the pixel size of each bitmap, and ScaleTransform
            // keeps drawing coordinates in page units. If the value is missing or empty, the
            // factor stays 1.
            var picVal = CachUtile.GetValue("picRatio");
            if (!string.IsNullOrEmpty(picVal))
            {
                // Convert.ToInt32 throws FormatException if the cached text is not an integer.
                picRatio = Convert.ToInt32(picVal);
            }


            // width is cast before it is multiplied, so the fraction is dropped first. For
            // example, width 400.7 with picRatio 2 gives 400 * 2 = 800 pixels.
            Bitmap pr_bitMap = new Bitmap((Int32)width * picRatio, (Int32)height * picRatio);
            Graphics g = Graphics.FromImage(pr_bitMap);
            //设置高质量,低速度呈现平滑程度
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            //设置高质量,低速度复合
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            //设置高质量,低速度呈现
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            //消除锯齿
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            //设置文本对象的呈现质量
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            // With picRatio 2, a point drawn at (100, 50) lands on pixel (200, 100), so the
            // elements fill the enlarged bitmap.
            g.ScaleTransform(picRatio, picRatio);
            // A new Bitmap starts transparent, so this gives the page its white background before
            // anything is drawn.
            g.Clear(Color.White);

            string printName = ob["printerName"]?.ToString();
            if (string.IsNullOrEmpty(printName))
            {
                // Lets the per-printer cache lookups below use the default printer's settings.
                printName = PrintNames.DefaultPrinter;
            }
            // The job's offsets are 0 when missing or empty. Otherwise they are converted to
            // inches with the converter's default unit. The cached printer offsets below are read
            // in millimetres.
            float y_offset = string.IsNullOrEmpty(ob["offsetTop"]?.ToString()) ? 0 : UnitTransform.StrDataTransToInch(ob["offsetTop"]?.ToString());
            float x_offset = string.IsNullOrEmpty(ob["offsetLeft"]?.ToString()) ? 0 : UnitTransform.StrDataTransToInch(ob["offsetLeft"]?.ToString());

            // Adds the printer's own offset to the job's offset. Both are in inches at this point.
            y_offset = y_offset + UnitTransform.StrDataTransToInch(MemoryCacheUtil<int>.Get(printName + "-OffsetTop").ToString(), "mm");
            x_offset = x_offset + UnitTransform.StrDataTransToInch(MemoryCacheUtil<int>.Get(printName + "-OffsetLeft").ToString(), "mm");

            // Only a negative total is written to the service. A zero or positive total leaves the
            // service's x_offset as it was.
            if (x_offset < 0)
            {
                basePrintService.x_offset = UnitTransform.TransInchToDOCPrintInch(x_offset);
            }
            if (y_offset < 0)
            {
                basePrintService.y_offset = UnitTransform.TransInchToDOCPrintInch(y_offset);
            }

            basePrintService.logoTop = MemoryCacheUtil<int>.Get(printName + "-LogoTop");
            basePrintService.logoBottom = MemoryCacheUtil<int>.Get(printName + "-LogoBottom");

            string pageFilter = ob["pageFilter"]?.ToString();
            // The service gets "0" when pageFilter is missing. The local pageFilter stays null, so
            // the multi-page check below needs the job to send exactly "1".
            basePrintService.pageFilter = pageFilter ?? "0";

            basePrintService.y_height = height;
            basePrintService.WaterOpacity = MemoryCacheUtil<int>.Get(printName + "-WaterOpacity");
            // A cached opacity below 1, such as 0, becomes 100.
            if (basePrintService.WaterOpacity < 1)
            {
                basePrintService.WaterOpacity = 100;
            }
            // key must be set before PrintData runs, because the first page is drawn and logged
            // with it.
            basePrintService.key = key;
            // Draws the first page onto pr_bitMap and fills listTablePlus, listJtable, PageHeader,
            // PageFooter and FixRenderItemList for the continuation pages.
            basePrintService.PrintData(ob, g, 1, 1);
            g.Dispose();


            //处理多页
            List<Bitmap> TargetBitList = new List<Bitmap>();

            //处理多页
            if (pageFilter == "1" && (basePrintService.listTablePlus.Count > 0 || basePrintService.listJtable.Count > 0))
            {
                // Set to "0" for the continuation pages. A table that has items beneath it is then
                // bounded by the topmost of them, instead of by the page bottom.
                basePrintService.pageFilter = "0";
                // The first page goes in first, so the stacked image keeps page order.
                TargetBitList.Add(pr_bitMap);
                do
                {
                    // Incremented before drawing, so each continuation page passes its own number
                    // as CurrentTaskPageScript.
                    basePrintService.printTaskCurrentPage++;
                    // Uses the same size, quality settings and scale as the first page, so all
                    // pages stack to the same width.
                    Bitmap pr_bitMap_next = new Bitmap((Int32)width * picRatio, (Int32)height * picRatio);
                    Graphics g_next = Graphics.FromImage(pr_bitMap_next);
                    //设置高质量,低速度呈现平滑程度
                    g_next.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    //设置高质量,低速度复合
                    g_next.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    //设置高质量,低速度呈现
                    g_next.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    //消除锯齿
                    g_next.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    //设置文本对象的呈现质量
                    g_next.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g_next.ScaleTransform(picRatio, picRatio);
                    g_next.Clear(Color.White);

                    // The header is redrawn only when it exists, has a positive
                    // documentHeaderHeight and has children. An unknown child type throws
                    // KeyNotFoundException from the dictionary lookup.
                    if (basePrintService.PageHeader != null && basePrintService.documentHeaderHeight > 0 && ((JContainer)basePrintService.PageHeader.children).Count > 0)
                    {
                        foreach (JObject childrenItem in basePrintService.PageHeader.children)
                        {
                            var itemType = childrenItem["type"].ToString();
                            GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict[itemType.ToLower()], g_next, childrenItem, new Elements.Bases.PageEntity() { Key = key ?? "", IsPrintLight = 1, CurrentPage = basePrintService.pageIndex, PageCount = basePrintService.pageSize, PageWidth = basePrintService.y_width, PageHeight = basePrintService.y_height, OffsetX = basePrintService.x_offset, OffsetY = basePrintService.y_offset, WaterOpacity = basePrintService.WaterOpacity, logoTop = basePrintService.logoTop, logoBottom = basePrintService.logoBottom, CurrentTaskPageCount = basePrintService.printTaskPageSize, CurrentTaskPageScript = basePrintService.printTaskCurrentPage });
                        }
                    }

                    //绘制页脚

                    if (basePrintService.PageFooter != null && basePrintService.documentFooterHeight > 0 && ((JContainer)basePrintService.PageFooter.children).Count > 0)
                    {
                        foreach (JObject childrenItem in basePrintService.PageFooter.children)
                        {
                            var itemType = childrenItem["type"].ToString();
                            GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict[itemType.ToLower()], g_next, childrenItem, new Elements.Bases.PageEntity() { Key = key ?? "", IsPrintLight = 1, CurrentPage = basePrintService.pageIndex, PageCount = basePrintService.pageSize, PageWidth = basePrintService.y_width, PageHeight = basePrintService.y_height, OffsetX = basePrintService.x_offset, OffsetY = basePrintService.y_offset, WaterOpacity = basePrintService.WaterOpacity, logoTop = basePrintService.logoTop, logoBottom = basePrintService.logoBottom, CurrentTaskPageCount = basePrintService.printTaskPageSize, CurrentTaskPageScript = basePrintService.printTaskCurrentPage });
                        }
                    }

                    //渲染无需分页的块级元素
                    foreach (JObject item in basePrintService.FixRenderItemList)
                    {
                        // Each fixed item is drawn on its own, so one failure is logged and the
                        // remaining items still draw. Types with no drawer are skipped without a
                        // log entry.
                        try
                        {
                            var itemType = item["type"].ToString();
                            if (PrintItemDictMap.ElementDrawerDict.ContainsKey(itemType.ToLower()))
                            {
                                SettingUtil.DebugLogRecord($"【{key}】fix item type=\"{itemType}\" ");
                                GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict[itemType.ToLower()], g_next, item, new Elements.Bases.PageEntity() { Key = key, IsPrintLight = 1, CurrentPage = basePrintService.pageIndex, PageCount = basePrintService.pageSize, PageWidth = basePrintService.y_width, PageHeight = basePrintService.y_height, OffsetX = basePrintService.x_offset, OffsetY = basePrintService.y_offset, WaterOpacity = basePrintService.WaterOpacity, logoTop = basePrintService.logoTop, logoBottom = basePrintService.logoBottom, CurrentTaskPageCount = basePrintService.printTaskPageSize, CurrentTaskPageScript = basePrintService.printTaskCurrentPage });
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(string.Format("Document page[{0}] fix item print error:{1} {2} {3}{4}", basePrintService.printTaskCurrentPage, ex.GetType(), ex.Message, Environment.NewLine, item));
                        }
                    }

                    //表格控件循环绘制
                    for (int i = 0; i < basePrintService.listTablePlus.Count; i++)
                    {
                        // Each table carries what remains of its rows from the previous page.
                        TablePlusPro jTablePlus = basePrintService.listTablePlus[i];
                        TablePlus ts = jTablePlus.Table;

                        // The header rows are captured before drawing, because pintTableData takes
                        // ts by ref. This lets them be restored for the next page.
                        List<Tr> trs = null;
                        if (ts.Thead != null)
                        {
                            trs = ts.Thead.Rows;
                        }

                        basePrintService.printTablePlus.cellMode = jTablePlus.CellMode;
                        // Every continuation page draws the table at top 5, whatever its position
                        // on the first page.
                        jTablePlus.Top = 5;
                        // The table may use the space down to the first item below it, else to
                        // the page bottom.
                        var printTablePlusBottom = basePrintService.y_height;
                        if (basePrintService.pageFilter != "1" && jTablePlus.ItemBelowTable.Count > 0)
                        {

                            //渲染于下方的组件
                            var below = jTablePlus.ItemBelowTable.OrderBy(x => Convert.ToSingle(x["top"])).FirstOrDefault();
                            // The explicit JToken conversion throws if "top" is not numeric.
                            var tabletBelowTop = (float)below["top"];
                            printTablePlusBottom = tabletBelowTop - jTablePlus.Top;
                        }
                        else
                        {
                            printTablePlusBottom = printTablePlusBottom - jTablePlus.Top;
                        }

                        basePrintService.printTablePlus.pintTableData(g_next, ref ts, jTablePlus.Left, jTablePlus.Top, jTablePlus.Width, printTablePlusBottom, 0);
                        //hack如果表格需要延续页码，还原表头信息
                        if (ts.IsNext && jTablePlus.ShowHeader == "1" && trs != null && trs.Count > 0)
                        {
                            // When the table continues and ShowHeader is "1", the saved header
                            // rows are put back, so the next page repeats them.
                            ts.Thead.Rows = trs;
                        }

                        if (pageFilter == "0")
                        {
                            ts.IsNext = false;
                        }
                        // Writes back ts, since the by-ref call may have replaced the table
                        // object.
                        basePrintService.listTablePlus[i].Table = ts;

                        // Once the table has finished on this page, the items below it are drawn
                        // on the same page, under its last rows.
                        if (!ts.IsNext && jTablePlus.ItemBelowTable.Count > 0)
                        {
                            //渲染于下方的组件
                            var lastBelows = jTablePlus.ItemBelowTable.ToList();
                            foreach (JObject item in lastBelows)
                            {
                                var jsonItemType = item["type"].ToString();
                                // The key check lowercases the type as the lookup does. An item
                                // that cannot be drawn is still removed, so the table can end.
                                if (string.IsNullOrEmpty(jsonItemType) || !PrintItemDictMap.ElementDrawerDict.ContainsKey(jsonItemType.ToLower()))
                                {
                                    jTablePlus.ItemBelowTable.Remove(item);
                                    continue;
                                }
                                GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict[jsonItemType.ToLower()], g_next, item, new Elements.Bases.PageEntity() { Key = key, IsPrintLight = 1, CurrentPage = basePrintService.pageIndex, PageCount = basePrintService.pageSize, PageWidth = basePrintService.y_width, PageHeight = basePrintService.y_height, OffsetX = basePrintService.x_offset, OffsetY = basePrintService.y_offset, WaterOpacity = basePrintService.WaterOpacity });
                                jTablePlus.ItemBelowTable.Remove(item);
                            }
                        }
                    }
                    // A table leaves the list only when it has finished and has no items left
                    // below it. This list and listJtable control when the do-while loop stops.
                    basePrintService.listTablePlus.RemoveAll(t => (!t.Table.IsNext && (t.ItemBelowTable == null || t.ItemBelowTable.Count == 0)));


                    //Jtable控件绘制
                    if (basePrintService.listJtable.Count > 0)
                    {
                        for (int i = 0; i < basePrintService.listJtable.Count; i++)
                        {
                            // A null entry stops the jtable pass for the remaining entries on this
                            // page.
                            if (basePrintService.listJtable[i] == null)
                            {
                                break;
                            }
                            if (basePrintService.PageHeader != null)
                            {
                                // The jtable starts below the page header, or at 20 when there is
                                // no header.
                                basePrintService.listJtable[i]["top"] = basePrintService.PageHeader.height;
                            }
                            else
                            {
                                basePrintService.listJtable[i]["top"] = 20;
                            }

                            if (basePrintService.PageFooter != null)
                            {
                                // The height runs from the jtable top to the footer top. For
                                // example, header height 60 and footer top 540 give 540 - 60 =
                                // 480.
                                basePrintService.listJtable[i]["height"] = Convert.ToSingle(basePrintService.PageFooter.top) - Convert.ToSingle(basePrintService.listJtable[i]["top"]);
                            }
                            else
                            {
                                if (basePrintService.y_height > 20)
                                {
                                    // Without a footer, page height 600 gives 580. A page height
                                    // of 20 or less leaves the height as it was.
                                    basePrintService.listJtable[i]["height"] = basePrintService.y_height - 20;
                                }
                            }

                            // The drawer returns the jtable JSON still to print, or null once all
                            // of it has been drawn on this page.
                            var rest = GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict["jtable"], g_next, basePrintService.listJtable[i], new Elements.Bases.PageEntity() { Key = key, IsPrintLight = 1, CurrentPage = basePrintService.pageIndex, PageCount = basePrintService.pageSize, PageWidth = basePrintService.y_width, PageHeight = basePrintService.y_height, OffsetX = basePrintService.x_offset, OffsetY = basePrintService.y_offset, WaterOpacity = basePrintService.WaterOpacity, logoTop = basePrintService.logoTop, logoBottom = basePrintService.logoBottom, CurrentTaskPageCount = basePrintService.printTaskPageSize, CurrentTaskPageScript = basePrintService.printTaskCurrentPage });
                            if (rest != null)
                            {
                                basePrintService.listJtable[i] = rest;
                            }
                            else
                            {
                                basePrintService.listJtable[i] = null;
                            }
                        }
                        //还原table数据
                        basePrintService.listJtable.RemoveAll(x => x == null);
                    }
                    // The page is kept after all its parts are drawn. The loop repeats while any
                    // table-plus or jtable remains.
                    TargetBitList.Add(pr_bitMap_next);
                    g_next.Dispose();
                } while (basePrintService.listTablePlus.Count > 0 || basePrintService.listJtable.Count > 0);
            }

            string imgStr;
            if (TargetBitList.Count == 0)
            {
                // A single page, or a job that did not use the multi-page path, is encoded
                // directly.
                imgStr = ImageChangeUtile.ImgToBase64String(pr_bitMap, ImageFormat.Jpeg);
            }
            else
            {
                // The base bitmap is page count × page height, in pixels after picRatio. For
                // example, 3 pages of height 600 at ratio 2 give 3600 pixels.
                var totalHeight = TargetBitList.Count * (Int32)height;
                Bitmap dst = new Bitmap((Int32)width * picRatio, totalHeight * picRatio);//建立底图A
                Graphics g_temp = Graphics.FromImage(dst);
                g_temp.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                //设置高质量,低速度复合
                g_temp.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                //设置高质量,低速度呈现
                g_temp.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g_temp.Clear(Color.White);

                Pen p = new Pen(Color.Black, 1);//设置画笔
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                int localH = 0;
                // The separator length comes from converting width with TransInchToDOCPrintInch,
                // not from the bitmap's pixel width.
                int maxWidth = (int)UnitTransform.TransInchToDOCPrintInch(width);
                foreach (var item in TargetBitList)
                {
                    // Page k is placed at k × (page pixel height + 5). With 1200-pixel pages, the
                    // second page starts at 1205.
                    g_temp.DrawImage(item, new Point(0, localH));
                    // The two 1-pixel lines at +2 and +4 below each page form the double
                    // separator. The next page starts at +5.
                    g_temp.DrawLine(p, 0, localH + item.Height + 2, maxWidth, localH + item.Height + 2);
                    g_temp.DrawLine(p, 0, localH + item.Height + 4, maxWidth, localH + item.Height + 4);
                    localH = localH + item.Height + 5;
                }
                g_temp.Dispose();
                // The stacked image is encoded as one JPEG, so the caller gets a single Base64
                // string for all pages.
                imgStr = ImageChangeUtile.ImgToBase64String(dst, ImageFormat.Jpeg);
            }
            return imgStr;
        }
    }
}
