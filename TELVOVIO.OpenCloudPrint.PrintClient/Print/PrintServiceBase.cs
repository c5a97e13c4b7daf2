using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd.Entity;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd.htmlTable;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    /// <summary>
    /// What the template print service (BasePrintService) and the V3 document print service
    /// (RenderBasePrintServiceImp) share: the page state that the element renderers read, the
    /// first page of a document, which also queues what runs onto further pages (tables, the
    /// items below them, fixed items, header and footer), the printer's options and the print job.
    /// The further pages are drawn by the services' docToPrint_PrintPage.
    /// </summary>
    abstract class PrintServiceBase
    {
        protected static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        protected static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 打印机名称; empty means the default printer, whose name is put here when the job runs.
        /// </summary>
        public string printer = "";

        /// <summary>
        /// "0": a table ends on its document's page; "1": tables run onto further pages.
        /// </summary>
        public string pageFilter = "0";

        /// <summary>
        /// Documents finished so far, so while a document's first page is drawn, its index.
        /// </summary>
        public int pageIndex = 0;

        /// <summary>
        /// Documents of the job.
        /// </summary>
        public int pageSize = 1;

        /// <summary>
        /// Pages of the current document (with the pages its tables run onto), and the number of
        /// the page being drawn: the "page x of y" of paging items.
        /// </summary>
        public int printTaskPageSize = 1;
        public int printTaskCurrentPage = 1;

        /// <summary>
        /// Shift of every item, in print units (hundredths of an inch).
        /// </summary>
        public float x_offset = 0;
        public float y_offset = 0;

        /// <summary>
        /// The printer's options: 1 prints the top or bottom logo, 1 prints logos in grey, and the
        /// watermark's opacity.
        /// </summary>
        public int logoTop = 0;
        public int logoBottom = 0;
        public int logoGray = 0;
        public int WaterOpacity = 100;

        /// <summary>
        /// Heights of the current document's page header and footer (0 without them).
        /// </summary>
        public float documentHeaderHeight = 0;
        public float documentFooterHeight = 0;

        /// <summary>
        /// Tables (html) and jtables whose rows go on, and the items drawn on every page.
        /// </summary>
        public List<TablePlusPro> listTablePlus = new List<TablePlusPro>();
        public List<JObject> listJtable = new List<JObject>();
        public List<JObject> FixRenderItemList = new List<JObject>();

        public PrintTablePlus printTablePlus = new PrintTablePlus();

        protected abstract float PageWidth { get; }
        protected abstract float PageHeight { get; }

        /// <summary>
        /// The key that the renderers get (PageEntity.Key).
        /// </summary>
        protected abstract string RenderKey { get; }

        /// <summary>
        /// Keeps the current document's page header or footer item (null: it has none).
        /// </summary>
        protected abstract void SetPageHeader(JObject header);
        protected abstract void SetPageFooter(JObject footer);

        /// <summary>
        /// Draws the first page of the current document (pageIndex) and queues what goes on.
        /// </summary>
        public abstract void excutePrintData(Graphics g, int isPrintLight);

        public abstract void docToPrint_PrintPage(object sender, PrintPageEventArgs e);

        /// <summary>
        /// Draws the first page of a document, in the order of its items, and queues what runs on:
        /// tables with rows left (with the items below them, which wait for the table's end), the
        /// items marked alwaysRender "1", and the page header and footer, whose children are drawn
        /// on every page. isPrintLight 1 draws html tables as tables, 0 as pictures.
        /// </summary>
        protected void RenderDocument(JArray items, Graphics g, int isPrintLight)
        {
            listTablePlus.Clear();
            listJtable.Clear();
            FixRenderItemList.Clear();
            SetPageHeader(null);
            SetPageFooter(null);
            documentHeaderHeight = 0;
            documentFooterHeight = 0;
            printTaskPageSize = 1;

            var headerFooter = new List<JObject>();
            foreach (JObject item in items)
            {
                string type = item["type"]?.ToString().ToLower();
                if (type == "pageheader")
                {
                    SetPageHeader(item);
                    documentHeaderHeight = UnitTransform.StrDataTransToPrintUnit(item["height"]?.ToString() ?? "0");
                    headerFooter.Add(item);
                }
                else if (type == "pagefooter")
                {
                    SetPageFooter(item);
                    documentFooterHeight = UnitTransform.StrDataTransToPrintUnit(item["height"]?.ToString() ?? "0");
                    headerFooter.Add(item);
                }
                else if (item["alwaysRender"]?.ToString() == "1")
                {
                    FixRenderItemList.Add(item);
                }
            }

            // Tables are laid out before anything is drawn, so that paging items know the count.
            var tables = new Dictionary<JObject, TablePlusPro>();
            foreach (JObject item in items)
            {
                string type = item["type"]?.ToString().ToLower();
                if ((type == "html" || type == "stable") && isPrintLight == 1 && !string.IsNullOrEmpty(item["content"]?.ToString()) && item["show"]?.ToString().ToLower() != "false")
                {
                    tables[item] = LayOutTable(item);
                }
            }
            var below = new HashSet<JObject>();
            foreach (JObject item in items)
            {
                if (tables.ContainsKey(item) || headerFooter.Contains(item) || FixRenderItemList.Contains(item)) continue;
                // An item lower than a table's designed bottom belongs to the nearest such table.
                float top = UnitTransform.StrDataTransToPrintUnit(item["top"]?.ToString() ?? "0") + y_offset;
                var owner = tables.Values.Where(t => t.Top + t.Height <= top).OrderByDescending(t => t.Top + t.Height).FirstOrDefault();
                if (owner != null)
                {
                    owner.ItemBelowTable.Add(item);
                    below.Add(item);
                }
            }
            if (pageFilter != "0")
            {
                CountTaskPages(g, items, tables.Values);
            }

            foreach (JObject item in items)
            {
                if (below.Contains(item)) continue;
                string type = item["type"]?.ToString() ?? "";
                try
                {
                    if (headerFooter.Contains(item))
                    {
                        foreach (JObject child in (JArray)item["children"] ?? new JArray())
                        {
                            RenderItem(g, child, isPrintLight);
                        }
                    }
                    else if (tables.TryGetValue(item, out TablePlusPro table))
                    {
                        DrawTable(g, table);
                    }
                    else if (type.ToLower() == "jtable")
                    {
                        JObject rest = GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict["jtable"], g, item, NewPageEntity(isPrintLight));
                        if (rest != null && pageFilter != "0")
                        {
                            listJtable.Add(rest);
                        }
                    }
                    else
                    {
                        RenderItem(g, item, isPrintLight);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(string.Format("Document page[{0}] item render error:{1} {2}{3}{4}", printTaskCurrentPage, ex.GetType(), ex.Message, Environment.NewLine, item));
                }
            }

            // A finished table's items are drawn now; those of a table that goes on wait for its end.
            foreach (TablePlusPro table in tables.Values.Where(t => !listTablePlus.Contains(t)))
            {
                foreach (JObject item in table.ItemBelowTable)
                {
                    try
                    {
                        RenderItem(g, item, isPrintLight);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(string.Format("Document page[{0}] table related item render error:{1} {2}{3}{4}", printTaskCurrentPage, ex.GetType(), ex.Message, Environment.NewLine, item));
                    }
                }
                table.ItemBelowTable.Clear();
            }
        }

        /// <summary>
        /// Draws an item whose type the renderers know; others are skipped.
        /// </summary>
        private void RenderItem(Graphics g, JObject item, int isPrintLight)
        {
            string type = item["type"]?.ToString().ToLower() ?? "";
            if (PrintItemDictMap.ElementDrawerDict.ContainsKey(type))
            {
                GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict[type], g, item, NewPageEntity(isPrintLight));
            }
        }

        private TablePlusPro LayOutTable(JObject item)
        {
            var table = new TablePlusPro()
            {
                Table = new CreateTablePlus().CreateTable(item["content"].ToString()),
                ShowHeader = item["showHeader"]?.ToString(),
                Left = UnitTransform.StrDataTransToPrintUnit(item["left"]?.ToString() ?? "0") + x_offset,
                Top = UnitTransform.StrDataTransToPrintUnit(item["top"]?.ToString() ?? "0") + y_offset,
                Width = UnitTransform.StrDataTransToPrintUnit(item["width"]?.ToString() ?? "0"),
                Height = UnitTransform.StrDataTransToPrintUnit(item["height"]?.ToString() ?? "0"),
            };
            string cellMode = item["whiteSpace"]?.ToString();
            // Empty and "nowrap" both mean "compress-wrap", as the Stable renderer has it.
            table.CellMode = string.IsNullOrEmpty(cellMode) || cellMode == "nowrap" ? "compress-wrap" : cellMode;
            return table;
        }

        /// <summary>
        /// The first part of a table: down to the highest item below it, else to 5 units above the
        /// page bottom. With rows left, it is queued for the next pages.
        /// </summary>
        private void DrawTable(Graphics g, TablePlusPro tableObj)
        {
            TablePlus table = tableObj.Table;
            List<Tr> rows = table.Thead?.Rows;
            float height = PageHeight - tableObj.Top - 5;
            if (pageFilter != "1" && tableObj.ItemBelowTable.Count > 0)
            {
                height = tableObj.ItemBelowTable.Min(x => UnitTransform.StrDataTransToPrintUnit(x["top"]?.ToString() ?? "0") + y_offset) - tableObj.Top;
            }
            printTablePlus.cellMode = tableObj.CellMode;
            printTablePlus.pintTableData(g, ref table, tableObj.Left, tableObj.Top, tableObj.Width, height, 0);
            if (table.IsNext && tableObj.ShowHeader == "1" && rows != null && rows.Count > 0)
            {
                table.Thead.Rows = rows;
            }
            if (pageFilter == "0")
            {
                table.IsNext = false;
            }
            tableObj.Table = table;
            if (table.IsNext)
            {
                listTablePlus.Add(tableObj);
            }
        }

        /// <summary>
        /// printTaskPageSize: the pages of the longest table of the document. Later pages hold
        /// tables from 20 units below the top down to 5 units above the bottom.
        /// </summary>
        private void CountTaskPages(Graphics g, JArray items, IEnumerable<TablePlusPro> tables)
        {
            try
            {
                foreach (TablePlusPro table in tables)
                {
                    float firstHeight = PageHeight - table.Top - 5;
                    if (pageFilter != "1" && table.ItemBelowTable.Count > 0)
                    {
                        firstHeight = table.ItemBelowTable.Min(x => UnitTransform.StrDataTransToPrintUnit(x["top"]?.ToString() ?? "0") + y_offset) - table.Top;
                    }
                    printTaskPageSize = Math.Max(printTaskPageSize, printTablePlus.CalTablePage(g, table.Table, table.Width, firstHeight, PageHeight - 25));
                }
                foreach (JObject item in items.Where(x => x["type"]?.ToString().ToLower() == "jtable" && x["show"]?.ToString().ToLower() != "false"))
                {
                    printTaskPageSize = Math.Max(printTaskPageSize, new JtableProcess(item, g, PageHeight, documentHeaderHeight, documentFooterHeight).CalTablePageSize());
                }
            }
            catch (Exception ex)
            {
                logger.Error("Count task pages error:" + ex.Message);
            }
        }

        protected PageEntity NewPageEntity(int isPrintLight)
        {
            return new PageEntity()
            {
                Key = RenderKey ?? "",
                IsPrintLight = isPrintLight,
                CurrentPage = pageIndex,
                PageCount = pageSize,
                PageWidth = PageWidth,
                PageHeight = PageHeight,
                OffsetX = x_offset,
                OffsetY = y_offset,
                WaterOpacity = WaterOpacity,
                logoTop = logoTop,
                logoBottom = logoBottom,
                logoGray = logoGray,
                CurrentTaskPageCount = printTaskPageSize,
                CurrentTaskPageScript = printTaskCurrentPage
            };
        }

        /// <summary>
        /// Puts every printer's row of print_options into MemoryCacheUtil, under
        /// "&lt;printer&gt;-&lt;column&gt;", where the services and PreView read them.
        /// </summary>
        protected static void CachePrintOptions()
        {
            try
            {
                foreach (var row in new PrintOptionsManager().GetList())
                {
                    if (string.IsNullOrEmpty(row.PrinterName)) continue;
                    MemoryCacheUtil<int>.Set(row.PrinterName + "-OffsetLeft", row.OffsetLeft ?? 0);
                    MemoryCacheUtil<int>.Set(row.PrinterName + "-OffsetTop", row.OffsetTop ?? 0);
                    MemoryCacheUtil<int>.Set(row.PrinterName + "-LogoTop", row.LogoTop ?? 0);
                    MemoryCacheUtil<int>.Set(row.PrinterName + "-LogoBottom", row.LogoBottom ?? 0);
                    MemoryCacheUtil<int>.Set(row.PrinterName + "-LogoGray", row.LogoGray ?? 0);
                    MemoryCacheUtil<int>.Set(row.PrinterName + "-WaterOpacity", row.WaterOpacity ?? 0);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Read print options error:" + ex.Message);
            }
        }

        /// <summary>
        /// Takes the printer's options: logos, watermark opacity (below 1: 100), and its offsets
        /// in millimetres added to the given ones (in inches).
        /// </summary>
        protected void UsePrintOptions(float offsetLeftInch, float offsetTopInch)
        {
            CachePrintOptions();
            logoTop = MemoryCacheUtil<int>.Get(printer + "-LogoTop");
            logoBottom = MemoryCacheUtil<int>.Get(printer + "-LogoBottom");
            logoGray = MemoryCacheUtil<int>.Get(printer + "-LogoGray");
            WaterOpacity = MemoryCacheUtil<int>.Get(printer + "-WaterOpacity");
            if (WaterOpacity < 1)
            {
                WaterOpacity = 100;
            }
            x_offset = UnitTransform.TransInchToDOCPrintInch(offsetLeftInch + UnitTransform.StrDataTransToInch(MemoryCacheUtil<int>.Get(printer + "-OffsetLeft").ToString(), "mm"));
            y_offset = UnitTransform.TransInchToDOCPrintInch(offsetTopInch + UnitTransform.StrDataTransToInch(MemoryCacheUtil<int>.Get(printer + "-OffsetTop").ToString(), "mm"));
        }

        /// <summary>
        /// Prints one job on the printer (the default one when none is named) on paper of the
        /// given size in print units; docToPrint_PrintPage draws the pages. Returns when the job
        /// is spooled.
        /// </summary>
        protected void RunPrintDocument(string documentName, float width, float height)
        {
            using (var docToPrint = new PrintDocument())
            {
                docToPrint.DocumentName = documentName;
                docToPrint.PrintController = new StandardPrintController();
                if (!string.IsNullOrEmpty(printer))
                {
                    docToPrint.PrinterSettings.PrinterName = printer;
                }
                printer = docToPrint.PrinterSettings.PrinterName;
                docToPrint.DefaultPageSettings.PaperSize = new PaperSize("Custom", (int)Math.Round(width), (int)Math.Round(height));
                docToPrint.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                if (Type.GetType("Mono.Runtime") != null)
                {
                    docToPrint.PrintPage += PrintPageAsBitmap;
                }
                else
                {
                    docToPrint.PrintPage += docToPrint_PrintPage;
                }
                docToPrint.Print();
            }
        }

        /// <summary>
        /// Under Mono, libgdiplus puts text on a printer's Graphics at the wrong scale and place
        /// (lines, shapes and pictures come out right), so there each page is drawn on a bitmap at
        /// the printer's resolution, the way the preview draws it, and the bitmap is printed.
        /// </summary>
        private void PrintPageAsBitmap(object sender, PrintPageEventArgs e)
        {
            float scale = e.Graphics.DpiX / 100f;
            Rectangle bounds = e.PageBounds;
            using (var bitmap = new Bitmap((int)Math.Ceiling(bounds.Width * scale), (int)Math.Ceiling(bounds.Height * scale)))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    g.ScaleTransform(scale, scale);
                    var page = new PrintPageEventArgs(g, e.MarginBounds, bounds, e.PageSettings);
                    try
                    {
                        docToPrint_PrintPage(sender, page);
                    }
                    finally
                    {
                        e.HasMorePages = page.HasMorePages;
                    }
                }
                e.Graphics.DrawImage(bitmap, bounds.X, bounds.Y, bounds.Width, bounds.Height);
            }
        }
    }
}
