/*
 * Renders one page of a table-driven print job per PrintPage event, using layout state held by
 * BasePrintService. When no tables are left, the whole content is drawn as a single page through
 * excutePrintData. Otherwise each page draws the header and footer children, continues every
 * pending TablePlus table and, once a table ends, the items placed below it, then the fixed items
 * and the remaining jtable parts. Finished tables are removed from their lists, and pageIndex,
 * pageSize and pageFilter decide when the job stops. Any error outside the per-item handlers ends
 * the job with a PrintException.
 */
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.exception;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd.Entity;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    class MultiPrintServiceNew : BasePrintService
    {
        private static TELVOVIO.OpenCloudPrint.Interfaces.ILogFactory log4NetFactory =
                new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config")), AppDescriptor.AppName);
        private static TELVOVIO.OpenCloudPrint.Interfaces.ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        public override void docToPrint_PrintPage(object sender, PrintPageEventArgs e)
        {
            logger.Info(string.Format("Document page [{0}] render...", pageIndex + 1));
            // More pages are assumed until the end check at the bottom says otherwise.
            e.HasMorePages = true;
            try
            {
                #region 处理打印，如果没有表格，就不需要设置页眉页脚
                // With no table left to carry, the whole job is one page: the task counters are
                // pinned to 1 and pageIndex moves on, so the end check stops once pageIndex reaches pageSize.
                if (listTablePlus.Count < 1 && listJtable.Count < 1)
                {
                    printTaskPageSize = 1;
                    printTaskCurrentPage = 1;
                    excutePrintData(e.Graphics, 1);
                    pageIndex = pageIndex + 1;
                }
                else
                {
                    //处理正常打印内容（有表格）
                    printTaskCurrentPage++;
                    // The header is drawn only when it exists, has a positive height and has at
                    // least one child; the footer below follows the same rule.
                    if (PageHeader != null && documentHeaderHeight > 0 && ((JContainer)PageHeader["children"]).Count > 0)
                    {
                        foreach (var jtoken in PageHeader["children"])
                        {
                        var pagedJObject =(JObject)jtoken;
                        // The drawer is looked up by the lower-cased type with no ContainsKey
                        // check, unlike the below-table and fixed items, and any exception here
                        // reaches the outer handler and ends the job.
                        string type = pagedJObject["type"].ToString();
                        // Each element receives both the job page (pageIndex of pageSize) and the
                        // task page (printTaskCurrentPage of printTaskPageSize).
                        GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintClient.Common.PrintItemDictMap.ElementDrawerDict[type.ToLower()],e.Graphics, (JObject)jtoken, new PageEntity()
                        {
                            Key = this.key ?? "",
                            IsPrintLight = 1,
                            CurrentPage = pageIndex,
                            PageCount = pageSize,
                            PageWidth = y_width,
                            PageHeight = y_height,
                            OffsetX = x_offset,
                            OffsetY = y_offset,
                            WaterOpacity = WaterOpacity,
                            logoTop = logoTop,
                            logoBottom = logoBottom,
                            logoGray = logoGray,
                            CurrentTaskPageCount = printTaskPageSize,
                            CurrentTaskPageScript = printTaskCurrentPage
                        });
                        }
                    }

                    #region H5页脚
                    if (PageFooter != null && documentFooterHeight > 0 && ((JContainer)PageFooter["children"]).Count > 0)
                    {
                        foreach (var jtoken in PageFooter["children"])
                        {
                            var pagedJObject =(JObject)jtoken;
                            string type = pagedJObject["type"].ToString();
                        GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintClient.Common.PrintItemDictMap.ElementDrawerDict[type.ToLower()], e.Graphics, (JObject)jtoken, new PageEntity()
                            {
                                Key = this.key ?? "",
                                IsPrintLight = 1,
                                CurrentPage = pageIndex,
                                PageCount = pageSize,
                                PageWidth = y_width,
                                PageHeight = y_height,
                                OffsetX = x_offset,
                                OffsetY = y_offset,
                                WaterOpacity = WaterOpacity,
                                logoTop = logoTop,
                                logoBottom = logoBottom,
                                logoGray = logoGray,
                                CurrentTaskPageCount = printTaskPageSize,
                                CurrentTaskPageScript = printTaskCurrentPage
                            });

                        }

                    }
                    #endregion
                    #region 处理页面的其他元素
                    if (listTablePlus.Count > 0)
                    {
                        for (int i = 0; i < listTablePlus.Count; i++)
                        {
                            try
                            {
                                TablePlusPro tableObj = listTablePlus[i];
                                TablePlus tableType = tableObj.Table;
                                // The header rows are saved before drawing, because pintTableData
                                // takes the table by ref, and they are put back afterwards for a
                                // continued table.
                                List<Tr> rows = null;
                                if (tableType.Thead != null)
                                {
                                    rows = tableType.Thead.Rows;
                                }
                                printTablePlus.cellMode = tableObj.CellMode;

                                // On every page a continued table is drawn from 20 units below the
                                // top edge.
                                tableObj.Top = 20;
                                float Height = 0;
                                // When pageFilter is not "1" and items lie below the table, the
                                // table gets the space down to the highest of them: a nearest item
                                // top of 300 gives Height 300 - 20 = 280. Otherwise it uses the
                                // rest of the page less 5 units: y_height 1169 gives 1169 - 20 - 5
                                // = 1144.
                                if (pageFilter != "1" && tableObj.ItemBelowTable.Count > 0)
                                {
                                    // Ordering by top picks the item closest below the table.
                                    JToken itemJso = tableObj.ItemBelowTable.OrderBy(x => Convert.ToSingle(x["top"])).FirstOrDefault();
                                    float itemTop = (float)itemJso["top"];
                                    Height = itemTop - tableObj.Top;//下面的一个表哥单元高度
                                }
                                else
                                {
                                    Height = y_height - tableObj.Top - 5;
                                }

                                SettingUtil.DebugLogRecord("【" + key + "】render table-next-page type=\"" + tableType.Type + "\"");
                                printTablePlus.pintTableData(e.Graphics, ref tableType, tableObj.Left, tableObj.Top, tableObj.Width, Height, 0);

                                // When the table goes on to another page and ShowHeader is "1",
                                // the saved header rows are put back so that the next page repeats
                                // them.
                                if (tableType.IsNext && tableObj.ShowHeader == "1" && rows != null && rows.Count > 0)
                                {
                                    tableType.Thead.Rows = rows;
                                }
                                // pageFilter "0" cuts each table after one page, so its items
                                // below are drawn at once.
                                if (pageFilter == "0")
                                {
                                    tableType.IsNext = false;
                                }
                                // tableType may have been replaced through ref, so it is written
                                // back into the list.
                                listTablePlus[i].Table = tableType;
                                if (!tableType.IsNext && tableObj.ItemBelowTable.Count > 0)
                                {
                                    // A copy is iterated because the finally block removes each
                                    // item from ItemBelowTable, and removing from the list being
                                    // enumerated would throw.
                                    var itemBelowTable = tableObj.ItemBelowTable.ToList();
                                    foreach (JObject jObject in itemBelowTable)
                                    {
                                        try
                                        {
                                            string eltype = jObject["type"].ToString();
                                            if (string.IsNullOrEmpty(eltype)) continue;
                                            // The check lower-cases the type as the lookup does, so
                                            // a type given in upper case is drawn too.
                                            if (!PrintClient.Common.PrintItemDictMap.ElementDrawerDict.ContainsKey(eltype.ToLower())) continue;
                                            SettingUtil.DebugLogRecord("【" + key + "】render table-related item type=\"" + eltype + "\" ");
                                            // These items get no logo settings or task page
                                            // counters in their PageEntity.
                                            GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintClient.Common.PrintItemDictMap.ElementDrawerDict[eltype.ToLower()], e.Graphics, jObject, new PageEntity()
                                            {
                                                Key = this.key,
                                                IsPrintLight = 1,
                                                CurrentPage = pageIndex,
                                                PageCount = pageSize,
                                                PageWidth = y_width,
                                                PageHeight = y_height,
                                                OffsetX = x_offset,
                                                OffsetY = y_offset,
                                                WaterOpacity = WaterOpacity
                                            });
                                        }
                                        catch (Exception ex)
                                        {
                                            logger.Error(string.Format("Document page[{0}] table related item render error:{1} {2}{3}{4}",
                                                printTaskCurrentPage, ex.GetType(), ex.Message, Environment.NewLine, jObject));
                                        }
                                        // Each item is removed whether or not it rendered (also
                                        // when skipped), so a failing item is logged once and not
                                        // retried on every page.
                                        finally
                                        {
                                            tableObj.ItemBelowTable.Remove(jObject);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error(string.Format("Document page[{0}] table print error:{1} {2} {3}{4}",
                                            printTaskCurrentPage, ex.GetType(), ex.Message, Environment.NewLine, listTablePlus[i].Table.Html));
                                // A table that fails to draw is dropped with its items, so it is
                                // not tried again on every following page.
                                listTablePlus[i].Table.IsNext = false;
                                listTablePlus[i].ItemBelowTable.Clear();
                            }
                        }
                        // A table leaves the list only when it is not continuing and has no items
                        // left; once this list and listJtable are empty, the next page takes the
                        // no-table branch.
                        listTablePlus.RemoveAll(t => !t.Table.IsNext && (t.ItemBelowTable == null || t.ItemBelowTable.Count == 0));
                    }

                    // Fixed items are drawn on every page that has tables; a type with no drawer
                    // is skipped, and a failure in one item is logged without stopping the rest.
                    foreach (JObject jObject in FixRenderItemList)
                    {
                        try
                        {
                            string type = jObject["type"].ToString();
                            if (PrintClient.Common.PrintItemDictMap.ElementDrawerDict.ContainsKey(type.ToLower()))
                            {
                                SettingUtil.DebugLogRecord("【" + key + "】fix item type=\"" + type + "\" ");
                                GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintClient.Common.PrintItemDictMap.ElementDrawerDict[type.ToLower()], e.Graphics, jObject, new PageEntity()
                                {
                                    Key = this.key,
                                    IsPrintLight = 1,
                                    CurrentPage = pageIndex,
                                    PageCount = pageSize,
                                    PageWidth = y_width,
                                    PageHeight = y_height,
                                    OffsetX = x_offset,
                                    OffsetY = y_offset,
                                    WaterOpacity = WaterOpacity,
                                    logoTop = logoTop,
                                    logoBottom = logoBottom,
                                    logoGray = logoGray,
                                    CurrentTaskPageCount = printTaskPageSize,
                                    CurrentTaskPageScript = printTaskCurrentPage
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(string.Format("Document page[{0}] fix item print error:{1} {2} {3}{4}",
                                            printTaskCurrentPage, ex.GetType(), ex.Message, Environment.NewLine, jObject));
                        }
                    }
                    if (listJtable.Count > 0)//重置部分属性
                    {
                        for (int i = 0; i < listJtable.Count; i++)
                        {
                            // A null entry stops the pass for the rest of the list.
                            if (listJtable[i] == null) break;
                            // Each remaining jtable part is placed for a fresh page: its top goes
                            // under the header height, or at 20 when there is no header.
                            if (PageHeader != null)
                            {
                                listJtable[i]["top"] = PageHeader.height;
                            }
                            else
                            {
                                listJtable[i]["top"] = 20;
                            }
                            if (PageFooter != null)
                            {
                                // The height fills the space down to the footer top: header height
                                // 100 and footer top 1000 give 900. Without a footer the height is
                                // y_height - 20, and it is left unchanged when y_height is 20 or
                                // less.
                                listJtable[i]["height"] = Convert.ToSingle(PageFooter.top) - Convert.ToSingle(listJtable[i]["top"]);
                            }
                            else
                            {
                                if (y_height > 20)
                                {
                                    listJtable[i]["height"] = y_height - 20;
                                }
                            }
                            // The jtable drawer's result replaces the entry when it is not null; a
                            // null result marks the entry as finished.
                            var rest = GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintClient.Common.PrintItemDictMap.ElementDrawerDict["jtable"], e.Graphics, listJtable[i], new PageEntity()
                            {
                                Key = this.key,
                                IsPrintLight = 1,
                                CurrentPage = pageIndex,
                                PageCount = pageSize,
                                PageWidth = y_width,
                                PageHeight = y_height,
                                OffsetX = x_offset,
                                OffsetY = y_offset,
                                WaterOpacity = WaterOpacity,
                                logoTop = logoTop,
                                logoBottom = logoBottom,
                                logoGray = logoGray,
                                CurrentTaskPageCount = printTaskPageSize,
                                CurrentTaskPageScript = printTaskCurrentPage
                            });
                            if (rest != null)
                            {
                                listJtable[i] = rest;
                            }
                            else
                            {
                                listJtable[i] = null;
                            }
                        }
                        // Finished jtables are removed only after the loop, so the indices stay
                        // valid while it runs.
                        listJtable.RemoveAll(x => x == null);
                    }
                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any error not caught per item ends the job: no more pages are requested, and the
                // exception is rethrown wrapped in a PrintException.
                logger.Error(key + "==Render error==\n" + ex.Message);
                //打印页面失败
                e.HasMorePages = false;
                throw new PrintException("JDE2000000", ex);
            }
            // At or past pageSize, pageFilter "1" keeps printing while tables remain, so the
            // overflow pages can go past pageSize; any other value stops here.
            if (pageIndex >= pageSize)
            {
                // pageFilter "1"继续打印表格 "0"不继续打印
                if (pageFilter == "1" && (listTablePlus.Count > 0 || listJtable.Count > 0))
                {
                }
                else
                {
                    e.HasMorePages = false;
                    //打印完成
                }
            }
            else
            {
                // Before pageSize is reached, pageFilter "0" drops all pending tables, so the
                // following pages take the no-table branch.
                if (pageFilter == "0")
                {
                    listTablePlus.RemoveAll(x => true);
                    listJtable.RemoveAll(x => true);
                }
            }
        }
    }
}
