/*
 * Draws one page each time the PrintPage event fires, for documents that can span several pages.
 * With no split tables, the whole page is handed to excutePrintData. Otherwise it draws the page
 * header and footer children, the next slice of each TablePlus table, then the fixed items, then
 * the next slice of each "jtable" entry. Each TablePlus table's below-table items are drawn once
 * that table is finished. Unfinished tables stay in listTablePlus and listJtable between calls,
 * and whether another page follows depends on pageIndex, pageSize, pageFilter and those lists.
 */
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.exception;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using static TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases.GraphicsElementLocator;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.impl
{
    /// <summary>
    /// 渲染多文档（多页）
    /// </summary>
    #region Render
    class RenderMultiPrintServiceImp : RenderBasePrintServiceImp
    {
        /// <summary>
        /// Print Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void docToPrint_PrintPage(object sender, PrintPageEventArgs e)
        {
            // pageIndex is zero-based, so the log shows it plus one.
            logger.Info($"Document page [{pageIndex + 1}] render...");
            // More pages is the default, and it turns false only in the end check at the bottom or
            // on the error path.
            e.HasMorePages = true;

            try
            {
                // With no split tables, the whole page is drawn in one call as task page 1 of 1,
                // and pageIndex advances here. The table branch below does not change pageIndex.
                if (listTablePlus.Count < 1 && listJtable.Count < 1)
                {
                    // Resetting both task counters to 1 makes every element on this page see
                    // itself as page 1 of 1.
                    printTaskPageSize = 1;
                    printTaskCurrentPage = 1;
                    excutePrintData(e.Graphics, 1);
                    pageIndex++;
                }
                else
                {
                    // printTaskCurrentPage counts the pages drawn in the table branch. It feeds
                    // CurrentTaskPageScript and the page number in the error logs.
                    printTaskCurrentPage++;
                    //Page header background
                    if (PageHeader != null && documentHeaderHeight > 0 && PageHeader.children.Count > 0)
                    {
                        // Header and footer children are drawn again on every page of the table
                        // branch.
                        foreach (JObject item in PageHeader.children)
                        {
                            // The drawer is looked up without a ContainsKey check. A type missing
                            // from ElementDrawerDict throws, and the outer catch turns that into a
                            // PrintException for the whole page.
                            string key = item["type"].ToString();
                            ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict[key.ToLower()], e.Graphics, item, new PageEntity()
                            {
                                Key = requestId + '-' + _documentId,
                                IsPrintLight = 1,
                                CurrentPage = pageIndex,
                                PageCount = pageSize,
                                PageWidth = documentWidth,
                                PageHeight = documentHeight,
                                OffsetX = x_offset,
                                OffsetY = y_offset,
                                WaterOpacity = WaterOpacity,
                                logoTop = logoTop,
                                logoBottom = logoBottom,
                                CurrentTaskPageCount = printTaskPageSize,
                                CurrentTaskPageScript = printTaskCurrentPage

                            });
                        }
                    }
                    //Page footer background
                    if (PageFooter != null && documentFooterHeight > 0 && PageFooter.children.Count > 0)
                    {
                        foreach (JObject item in PageFooter.children)
                        {
                            string key = item["type"].ToString();
                            ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict[key.ToLower()], e.Graphics, item, new PageEntity()
                            {
                                Key = requestId + '-' + _documentId,
                                IsPrintLight = 1,
                                CurrentPage = pageIndex,
                                PageCount = pageSize,
                                PageWidth = documentWidth,
                                PageHeight = documentHeight,
                                OffsetX = x_offset,
                                OffsetY = y_offset,
                                WaterOpacity = WaterOpacity,
                                logoTop = logoTop,
                                logoBottom = logoBottom,
                                CurrentTaskPageCount = printTaskPageSize,
                                CurrentTaskPageScript = printTaskCurrentPage

                            });
                        }
                    }
                    if (listTablePlus.Count > 0)
                    {
                        for (int i = 0; i < listTablePlus.Count; i++)
                        {
                            try
                            {
                                TablePlusPro item = listTablePlus[i];
                                TablePlus table = item.Table;
                                // The header rows are saved before drawing, so they can be put
                                // back if drawing the slice replaces or consumes them.
                                List<Tr> trHeaders = null;
                                if (table.Thead != null)
                                {
                                    trHeaders = table.Thead.Rows;
                                }
                                printTablePlus.cellMode = item.CellMode;
                                // Every slice starts at the same top of 20, whatever its position
                                // in the source layout.
                                item.Top = 20;
                                float height = 0f;
                                // Unless pageFilter is "1", the table only gets the space above
                                // the highest below-table item. For a minimum top of 400 and Top
                                // 20, the height is 400 - 20 = 380.
                                if (pageFilter != "1" && item.ItemBelowTable.Count > 0)
                                {
                                    JToken belowItemMinTop = item.ItemBelowTable.OrderBy(x => Convert.ToSingle(x["top"])).FirstOrDefault();
                                    // The lowest "top" is found with Convert.ToSingle, then read
                                    // again with a JToken float cast.
                                    float bhmin = (float)belowItemMinTop["top"];
                                    height = bhmin - item.Top;
                                }
                                else
                                {
                                    // The table gets the full page minus its top of 20 and a
                                    // 5-unit margin. For documentHeight 1000, the height is 1000 -
                                    // 20 - 5 = 975.
                                    height = documentHeight - item.Top - 5;
                                }

                                //TABLE
                                printTablePlus.pintTableData(e.Graphics, ref table, item.Left, item.Top, item.Width, height, 0f);
                                // When rows remain and ShowHeader is "1", the saved header rows
                                // are restored so the next page repeats them. An empty or absent
                                // saved list leaves Thead as drawn.
                                if (table.IsNext && item.ShowHeader == "1")
                                {
                                    if (trHeaders != null && trHeaders.Count > 0)
                                    {
                                        table.Thead.Rows = trHeaders;
                                    }
                                }
                                // With pageFilter "0", each table stops after its first slice and
                                // any remaining rows are dropped. Its below-table items then draw
                                // on this same page, because IsNext is now false.
                                if (pageFilter == "0")
                                {
                                    table.IsNext = false;
                                }
                                listTablePlus[i].Table = table;

                                // Below-table items wait until the table has no rows left, so they
                                // appear under its last slice.
                                if (!table.IsNext && item.ItemBelowTable.Count > 0)
                                {
                                    // The loop runs over a copy because the finally block removes
                                    // each item from ItemBelowTable, which would otherwise change
                                    // the collection being enumerated.
                                    var list = item.ItemBelowTable.ToList();
                                    foreach (JObject belowItem in list)
                                    {
                                        try
                                        {
                                            var keyBelow = belowItem["type"].ToString();
                                            // Items with an empty type, or a type that has no
                                            // drawer, are skipped, and the finally block still
                                            // removes them.
                                            if (string.IsNullOrEmpty(keyBelow) || !PrintItemDictMap.ElementDrawerDict.ContainsKey(keyBelow.ToLower()))
                                            {
                                                continue;
                                            }
                                            // Unlike the other calls, this PageEntity leaves the
                                            // logo and task-page fields at their defaults.
                                            ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict[keyBelow.ToLower()], e.Graphics, belowItem, new PageEntity()
                                            {
                                                Key = requestId + '-' + _documentId,
                                                IsPrintLight = 1,
                                                CurrentPage = pageIndex,
                                                PageCount = pageSize,
                                                PageWidth = documentWidth,
                                                PageHeight = documentHeight,
                                                OffsetX = x_offset,
                                                OffsetY = y_offset,
                                                WaterOpacity = WaterOpacity,

                                            });
                                        }
                                        catch (Exception belowItemEx)
                                        {
                                            // The log records the failing item's JSON along with
                                            // the exception type and message.
                                            logger.Error(string.Format("Document page[{0}] table related item render error:{1} {2}{3}{4}", printTaskCurrentPage, belowItemEx.GetType(), belowItemEx.Message, Environment.NewLine, belowItem));
                                        }
                                        // The item is removed even when it was skipped or its render
                                        // failed, so a failed below-table item is never retried.
                                        finally
                                        {
                                            item.ItemBelowTable.Remove(belowItem);
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // One failing table is logged and skipped, and the other tables on
                                // this page still render. It is dropped with its items, so it is
                                // not tried again on every following page.
                                logger.Error(string.Format("Document page[{0}] table print error:{1} {2} {3}{4}", printTaskCurrentPage, ex.GetType(), ex.Message, Environment.NewLine, listTablePlus[i].Table.Html));
                                listTablePlus[i].Table.IsNext = false;
                                listTablePlus[i].ItemBelowTable.Clear();
                            }
                        }
                        // A table is dropped only when it has no rows left and no below-table
                        // items pending.
                        listTablePlus.RemoveAll(t => t.Table.IsNext == false && (t.ItemBelowTable == null || t.ItemBelowTable.Count == 0));
                    }

                    //FIX Render Item
                    foreach (JObject item in FixRenderItemList)
                    {
                        try
                        {
                            var keyBelow = item["type"].ToString();
                            // Fixed items whose type has no drawer are skipped without any log
                            // entry.
                            if (PrintItemDictMap.ElementDrawerDict.ContainsKey(keyBelow.ToLower()))
                            {
                                ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict[keyBelow.ToLower()], e.Graphics, item, new PageEntity()
                                {
                                    Key = requestId + '-' + _documentId,
                                    IsPrintLight = 1,
                                    CurrentPage = pageIndex,
                                    PageCount = pageSize,
                                    PageWidth = documentWidth,
                                    PageHeight = documentHeight,
                                    OffsetX = x_offset,
                                    OffsetY = y_offset,
                                    WaterOpacity = WaterOpacity,
                                    logoTop = logoTop,
                                    logoBottom = logoBottom,
                                    CurrentTaskPageCount = printTaskPageSize,
                                    CurrentTaskPageScript = printTaskCurrentPage
                                });
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failing fixed item is logged and the rest of the page continues.
                            logger.Error(string.Format("Document page[{0}] fix item print error:{1} {2} {3}{4}", printTaskCurrentPage, ex.GetType(), ex.Message, Environment.NewLine, item));
                        }
                    }

                    //Print Table List Beta
                    if (listJtable.Count > 0)
                    {
                        // The loop only clears entries to null and never removes them, so the
                        // indexes stay stable until the RemoveAll below.
                        for (int i = 0; i < listJtable.Count; i++)
                        {
                            // Nulls are cleared by the RemoveAll at the end of each page. A null
                            // found here therefore stops this entry and every later table on the
                            // page.
                            if (listJtable[i] == null)
                            {
                                break;
                            }
                            float headerHeight = 0f;
                            if (PageHeader != null)
                            {
                                // With a header, the table starts at the header's height. Without
                                // one, it starts at a top of 20.
                                listJtable[i]["top"] = PageHeader.height;
                                headerHeight = Convert.ToSingle(PageHeader.height);
                            }
                            else
                            {
                                listJtable[i]["top"] = 20;
                            }

                            if (PageFooter != null)
                            {
                                // The table runs from "top" down to the footer. With a header
                                // height of 60 and a footer top of 1000, top is 60 and height is
                                // 1000 - 60 = 940.
                                listJtable[i]["height"] = Convert.ToSingle(PageFooter.top) - Convert.ToSingle(listJtable[i]["top"]);
                            }
                            else
                            {
                                // Without a footer, the height is the page minus the top margin of
                                // 20 and any header height. For documentHeight 1100 and no header,
                                // the height is 1100 - 20 - 0 = 1080.
                                listJtable[i]["height"] = documentHeight - 20 - headerHeight;
                            }
                            //TABLE-BETA
                            var tabNext = ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict["jtable"], e.Graphics, listJtable[i], new PageEntity()
                            {
                                Key = requestId + '-' + _documentId,
                                IsPrintLight = 1,
                                CurrentPage = pageIndex,
                                PageCount = pageSize,
                                PageWidth = documentWidth,
                                PageHeight = documentHeight,
                                OffsetX = x_offset,
                                OffsetY = y_offset,
                                WaterOpacity = WaterOpacity,
                                logoTop = logoTop,
                                logoBottom = logoBottom,
                                CurrentTaskPageCount = printTaskPageSize,
                                CurrentTaskPageScript = printTaskCurrentPage
                            });
                            // A non-null return replaces the entry and is drawn on the next page.
                            // Null marks the table as finished.
                            if (tabNext != null)
                            {
                                listJtable[i] = tabNext;
                            }
                            else
                            {
                                listJtable[i] = null;
                            }
                        }
                        // Finished jtable entries are dropped, so listJtable.Count becomes 0 once
                        // every table is done.
                        listJtable.RemoveAll(x => x == null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error not caught by an inner handler ends the print job. HasMorePages is
                // cleared and the exception is rethrown wrapped in a PrintException with code
                // "JDE2000000".
                logger.Error("==Render error==" + Environment.NewLine + requestId + '-' + _documentId + Environment.NewLine + ex.Message);
                e.HasMorePages = false;
                throw new PrintException("JDE2000000", ex);
            }

            // The table branch does not advance pageIndex, so this test uses whatever value
            // pageIndex already holds.
            if (pageIndex >= pageSize)
            {
                // With pageFilter "1", printing goes on past pageSize while any table still has
                // content. The early return leaves HasMorePages true.
                if (pageFilter == "1")
                {
                    if (listTablePlus.Count > 0 || listJtable.Count > 0)
                    {
                        return;
                    }
                }
                // Otherwise, reaching pageSize ends the document even if tables are still pending.
                e.HasMorePages = false;
            }
        }
    }
    #endregion
}
