/*
 * Draws a table described by JSON onto a GDI+ Graphics surface and splits it across pages.
 * ExecuteRender reads arrays of header, body, summary and footer rows and sizes each row with
 * AutoCalcTrHeight, which uses CalcTextHeight for wrapped text. It then draws the rows through
 * printTh or printTr, which pass each cell's children to the element drawers in PrintItemDictMap
 * and outline cells through DrawLine. When body or summary rows do not fit the element's height,
 * it writes the undrawn body rows back into the input's "lists" and returns that object. It
 * returns null when the table is hidden, empty or finished. The whiteSpace and border fields are
 * set at the start of each ExecuteRender call and read by the helpers.
 */
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Linq;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    public class Jtable : RenderElementBase
    {
        /// <summary>
        /// Copied from the table's whiteSpace value on every render and pushed into header and body
        /// text children; CalcTextHeight measures wrapped text only when it equals "pre-wrap".
        /// </summary>
        private string whiteSpace = "";
        /// <summary>
        /// Table-wide switch read by DrawLine. ExecuteRender sets it true only when the table's
        /// border value is "true", so a missing value suppresses every grid line whatever each
        /// cell's own border says.
        /// </summary>
        private bool border = true;
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            #region -----Jtable渲染-----
            // Only an explicit "false" (any case) hides the table; a missing show key renders it.
            if (ja["show"]?.ToString().ToLower() == "false")
            {
                return null;
            }
            var lists = ja["lists"] as JArray ?? new JArray();
            var headers = new JArray(); //表头
            // Headers, footers and summaryRow are each arrays of rows, and each row is an array of
            // cell objects; a missing or empty value leaves an empty array.
            if (!string.IsNullOrEmpty(ja["headers"]?.ToString()))
            {
                headers = (JArray)ja["headers"];
            }
            var footers = new JArray(); //表尾
            if (!string.IsNullOrEmpty(ja["footers"]?.ToString()))
            {
                footers = (JArray)ja["footers"];
            }
            var summaryRow = new JArray(); //合计栏
            if (!string.IsNullOrEmpty(ja["summaryRow"]?.ToString()))
            {
                summaryRow = (JArray)ja["summaryRow"];
            }

            // A table with no body rows but with summary rows still renders; this is how a later
            // call finishes a summary that overflowed after the body was fully drawn.
            if ((lists == null || lists.Count <= 0) && (summaryRow == null || summaryRow.Count <= 0))
            {
                return null;
            }

            // _lists is a separate copy made by reparsing, so rows can be removed from it while
            // the loop below walks lists; it always holds the rows not yet drawn.
            var _lists = JArray.Parse(lists.ToString());
            var width = string.IsNullOrEmpty(ja["width"]?.ToString()) ? 0 : ja["width"].ToString().StrDataTransToPrintUnit();
            // A missing height gives 0, and every fit check below requires the running offset plus
            // a row height to stay below it, so no body row of positive height is drawn in that
            // case.
            var height = string.IsNullOrEmpty(ja["height"]?.ToString()) ? 0 : ja["height"].ToString().StrDataTransToPrintUnit();
            var top = (ja["top"]?.ToString() ?? "0.0").StrDataTransToPrintUnit();
            var left = (ja["left"]?.ToString() ?? "0.0").StrDataTransToPrintUnit();


            // PageEntity offsets shift the whole table, including every row drawn from top and
            // left below.
            left = PageEntity.OffsetX != 0 ? left + PageEntity.OffsetX : left;//叠加横向偏移量
            top = PageEntity.OffsetY != 0 ? top + PageEntity.OffsetY : top;//叠加纵向偏移量

            // Each section is shown only when its hide flag is the literal "false" (any case); a
            // missing flag hides that section.
            var showHeader = ja["hideHeader"]?.ToString().ToLower() == "false"; //表头
            var showFooter = ja["hideFooter"]?.ToString().ToLower() == "false"; //表尾
            var showSummary = ja["hideSummary"]?.ToString().ToLower() == "false";
            var headerAlwaysRender = ja["headerAlwaysRender"]?.ToString().ToLower() == "true";

            var footerAlwaysRender = ja["footerAlwaysRender"]?.ToString().ToLower() == "true";
            whiteSpace = ja["whiteSpace"]?.ToString();

            // This local string shadows the bool field, which is why the field is set through
            // this.border.
            string border = string.IsNullOrEmpty(ja["border"]?.ToString()) ? "false" : ja["border"]?.ToString().ToLower();
            if ("true".Equals(border))
            {
                this.border = true;
            }
            else
            {
                this.border = false;
            }


            float tableWidth = 0.0f; //计算表格的宽
            if (lists.Count > 0) //表体
            {
                tableWidth = lists[0].Sum(x => Convert.ToSingle(x["width"]));
            }
            else
            {
                if (summaryRow.Count > 0)
                {
                    tableWidth = summaryRow[0].Sum(x => Convert.ToSingle(x["width"]));
                }
                else
                {
                    return null;
                }
            }
            tableWidth = tableWidth.ToString().StrDataTransToPrintUnit();
            // tableTop is the offset below top where the next row starts; each print call returns
            // the height it drew, and that height is added here.
            float tableTop = 0.0f;//表格的top
            float bodyHeight = 0.0f;//表体高度
            float footerHeight = 0.0f;//表尾高度
            float summaryHeight = 0.0f;//合计高度

            float headerHeight = 0.0f;
            if (showHeader && headers != null)
            {
                //表头
                if (PageEntity.CurrentTaskPageScript == 1 || PageEntity.CurrentTaskPageScript > 1 & headerAlwaysRender)
                {
                    foreach (var header in headers)
                    {
                        var list = (JArray)header;
                        // The starting row height comes from the cell whose height token sorts
                        // highest; AutoCalcTrHeight can only raise it to fit content.
                        var rH = (list.OrderByDescending(a => a["height"]).FirstOrDefault()["height"]?.ToString()).StrDataTransToPrintUnit();
                        // Passing true lets empty header text be measured with its alias, which is
                        // what printTh actually draws.
                        rH = AutoCalcTrHeight(g, rH, list, true);
                        headerHeight += rH;

                        tableTop += printTh(g, left, top + tableTop, list, rH);

                    }
                }
            }

            //表尾
            if (showFooter)
            {
                // Footer and summary rows are only measured here, not drawn, so the body loop and
                // the summary check can reserve space for them.
                foreach (var footer in footers)
                {
                    var list = (JArray)footer;
                    var rH = (list.OrderByDescending(a => a["height"]).FirstOrDefault()["height"]?.ToString()).StrDataTransToPrintUnit();
                    rH = AutoCalcTrHeight(g, rH, list);
                    footerHeight += rH;
                }
            }
            //合计栏
            if (summaryRow != null)
            {
                foreach (var sum in summaryRow)
                {
                    var list = (JArray)sum;
                    var rH = (list.OrderByDescending(a => a["height"]).FirstOrDefault()["height"]?.ToString()).StrDataTransToPrintUnit();
                    rH = AutoCalcTrHeight(g, rH, list);
                    summaryHeight += rH;
                }
            }

            // Body rows are drawn in order until one does not fit, so the row just drawn is always
            // the first entry left in _lists.
            foreach (var list in lists)
            {
                var item = (JArray)list;
                var rH = (item.OrderByDescending(a => a["height"]).FirstOrDefault()["height"]?.ToString()).StrDataTransToPrintUnit();
                rH = AutoCalcTrHeight(g, rH, item);
                bodyHeight += rH;//表体
                if (footerAlwaysRender)
                {
                    // Space for the footers is reserved before the row is accepted, and the
                    // comparison is strict. For example, with height 100, footerHeight 20,
                    // tableTop 60 and rH 20, the check is 80 < 80, which fails, so the row moves
                    // to the next page.
                    if (tableTop + rH < height - footerHeight)//表头、表尾、表体整体高度
                    {
                        tableTop += printTr(g, left, top + tableTop, item, rH);
                        _lists.RemoveAt(0);
                    }
                    else
                    {
                        // The undrawn rows replace "lists" on the returned object. Footers go
                        // directly under the last drawn row, where the reserved space guarantees
                        // they fit.
                        ja["lists"] = _lists;
                        if (showFooter)
                        {
                            foreach (var footer in footers)//永远渲染表尾
                            {
                                var f = (JArray)footer;
                                var fH = (f.OrderByDescending(a => a["height"]).FirstOrDefault()["height"]?.ToString()).StrDataTransToPrintUnit();
                                fH = AutoCalcTrHeight(g, fH, f);
                                tableTop += printTr(g, left, top + tableTop, f, fH);
                            }
                        }
                        return ja;
                    }
                }
                else
                {
                    // Without footerAlwaysRender the whole height is available to the body, and an
                    // overflowing page ends with no footer.
                    if (tableTop + rH < height)
                    {
                        tableTop += printTr(g, left, top + tableTop, item, rH);
                        _lists.RemoveAt(0);
                    }
                    else
                    {
                        ja["lists"] = _lists;
                        return ja;
                    }
                }
            }

            if (showSummary)
            {
                if (summaryRow != null)
                {
                    // The summary rows must fit as one block with the footer height reserved,
                    // whether or not footerAlwaysRender is set. For example, with height 100,
                    // tableTop 70, summaryHeight 15 and footerHeight 20, 85 < 80 fails.
                    if (tableTop + summaryHeight < height - footerHeight)//预留表尾高度
                    {
                        foreach (var sum in summaryRow)
                        {
                            var item = (JArray)sum;
                            var rH = (item.OrderByDescending(a => a["height"]).FirstOrDefault()["height"]?.ToString()).StrDataTransToPrintUnit();
                            rH = AutoCalcTrHeight(g, rH, item);
                            tableTop += printTr(g, left, top + tableTop, item, rH);
                        }
                    }
                    else
                    {
                        // Every body row has been drawn by now, so _lists is empty. The next call
                        // therefore starts with summary rows only, which the early empty check
                        // lets through.
                        ja["lists"] = _lists;
                        if (showFooter)
                        {
                            foreach (var footer in footers)//永远渲染表尾
                            {
                                var item = (JArray)footer;
                                var rH = (item.OrderByDescending(a => a["height"]).FirstOrDefault()["height"]?.ToString()).StrDataTransToPrintUnit();
                                rH = AutoCalcTrHeight(g, rH, item);
                                tableTop += printTr(g, left, top + tableTop, item, rH);
                            }
                        }
                        return ja;
                    }
                }
            }

            // Reaching this point means every body and summary row fit, so footers are drawn once
            // after them.
            if (showFooter)
            {
                foreach (var footer in footers)
                {
                    var list = (JArray)footer;
                    var rH = (list.OrderByDescending(a => a["height"]).FirstOrDefault()["height"]?.ToString()).StrDataTransToPrintUnit();
                    rH = AutoCalcTrHeight(g, rH, list);
                    tableTop += printTr(g, left, top + tableTop, list, rH);
                }
            }
            #endregion
            // Null tells the caller the table is finished; a returned object means rows remain.
            return null;
        }

        /// <summary>
        /// The positioned overload does nothing for this element; tables are drawn only through the
        /// JObject-only overload.
        /// </summary>
        public override void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth)
        {
        }

        /// <summary>
        /// A black pen one unit wide is used when none is given, and nothing is drawn unless the
        /// table-wide border field is true.
        /// </summary>
        private void DrawLine(Graphics g, float sX, float sY, float eX, float eY, Pen pen = null)
        {
            if (pen == null)
            {
                pen = new Pen(Color.Black, 1);
            }
            if (border)
            {
                g.DrawLine(pen, new PointF(sX, sY), new PointF(eX, eY));
            }
        }

        private float printTh(Graphics g, float x, float y, JArray tds, float trHeight)
        {
            #region------表头----
            float tdx = 0;
            foreach (var tdo in tds)
            {
                // Cells are drawn only when show is "true"; a hidden cell adds no width, so the
                // cells after it move left into its place.
                if (tdo["show"]?.ToString().ToLower() != "true")
                {
                    continue;
                }
                string border = tdo["border"]?.ToString();
                float tdWidth = (tdo["width"]?.ToString()).StrDataTransToPrintUnit();

                JArray childrenArr = (JArray)tdo["children"];
                var _x = x + tdx;
                var _y = y;
                if (childrenArr != null && childrenArr.Count > 0)
                {
                    foreach (JObject io in childrenArr)
                    {
                        string t = io["type"]?.ToString();
                        switch (t)
                        {
                            case "text":
                            case "jtext":
                                t = "jtext";
                                // Header text cells always display their alias, overwriting value
                                // in the table's own JSON.
                                io["value"] = io["alias"];
                                io["whiteSpace"] = whiteSpace;
                                break;
                        }
                        // Each child gets the cell's top-left corner, the row height and the cell
                        // width, and the drawer is looked up by the lowercased type name.
                        GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict[t.ToLower()], g, io, PageEntity, _x, _y, trHeight, tdWidth);
                    }
                }
                tdx += tdWidth;
                // A cell border of "0" skips all four edges of that cell; any other value,
                // including a missing one, draws them subject to the border field.
                if (border != "0")
                {
                    DrawLine(g, _x, y, _x, y + trHeight);
                    DrawLine(g, _x, y, _x + tdWidth, y);
                    DrawLine(g, _x + tdWidth, y, _x + tdWidth, y + trHeight);
                    DrawLine(g, _x, y + trHeight, _x + tdWidth, y + trHeight);
                }
            }
            #endregion
            return trHeight;
        }
        /// <summary>
        /// Returns the larger of the given height and the tallest cell's content, where a cell's
        /// content is the sum of its children's heights as if they were stacked.
        /// </summary>
        private float AutoCalcTrHeight(Graphics g, float trHeight, JArray tds, bool isTableHeader = false)
        {
            #region 自动计算tr的高度
            foreach (JObject jo in tds)
            {
                float thisTrH = 0;
                float tdWidth = (jo["width"]?.ToString()).StrDataTransToPrintUnit();
                // For example, with a given height of 8, cell A with children of heights 5 and 6,
                // and cell B with one child of height 7, the result is max(8, 11, 7) = 11.
                if (jo.ContainsKey("children") && jo["children"].Type == JTokenType.Array)
                {
                    // Children are reparsed into a copy, so filling in an alias for measurement
                    // leaves the table's JSON untouched.
                    JArray jchild = JArray.Parse(jo["children"].ToString());
                    foreach (JObject child in jchild)
                    {
                        string t = child["type"].ToString();
                        float tdChildHeight = (child["height"]?.ToString()).StrDataTransToPrintUnit();
                        // Text children are measured by CalcTextHeight; every other child counts
                        // with its declared height. Cells are measured whatever their show flag
                        // says.
                        if (!string.IsNullOrEmpty(t) && (t == "text" || t == "jtext"))
                        {
                            if (isTableHeader && string.IsNullOrEmpty(child["value"]?.ToString()))
                            {
                                child["value"] = child["alias"];
                            }
                            tdChildHeight = CalcTextHeight(g, child, tdWidth);
                        }
                        thisTrH += tdChildHeight;
                    }
                }
                trHeight = trHeight > thisTrH ? trHeight : thisTrH;
            }
            #endregion
            return trHeight;
        }

        /// <summary>
        /// Returns the child's declared height when its value is empty or whiteSpace is anything
        /// other than "pre-wrap"; otherwise it returns the larger of the declared height and the
        /// measured wrapped height.
        /// </summary>
        private float CalcTextHeight(Graphics g, JObject jo, float tdWidth)
        {
            float currH = 0;
            float trHeight = (jo["height"]?.ToString()).StrDataTransToPrintUnit();
            if (string.IsNullOrEmpty(jo["value"]?.ToString()))
            {
                return trHeight;
            }
            else
            {
                currH = trHeight;
                string current = jo["value"]?.ToString();
                switch (whiteSpace)
                {
                    case "pre-wrap":
                        string fontFamily = string.IsNullOrEmpty(jo["fontFamily"]?.ToString()) ? "微软雅黑" : jo["fontFamily"]?.ToString();//字体
                        // Defaults to a size of 4; a given size is converted to print units and
                        // then reduced by the fixed 1.57.
                        float fontSize = string.IsNullOrEmpty(jo["fontSize"]?.ToString()) ? 4 : jo["fontSize"].ToString().StrDataTransToPrintUnit() - 1.57f;//字体大小
                        string fontWeight = string.IsNullOrEmpty(jo["fontWeight"]?.ToString()) ? "normal" : jo["fontWeight"]?.ToString();//是否加粗
                        string alignItem = string.IsNullOrEmpty(jo["alignItem"]?.ToString()) ? "center" : jo["alignItem"].ToString();//纵向对齐
                        string justifyContent = string.IsNullOrEmpty(jo["justifyContent"]?.ToString()) ? "center" : jo["justifyContent"].ToString();//横向对齐

                        // Only the exact value "bold" gives a bold font; every other weight
                        // measures as regular.
                        FontStyle fs = fontWeight == "bold" ? FontStyle.Bold : FontStyle.Regular;
                        Font font = new Font(fontFamily, fontSize, fs);
                        StringFormat format = StringFormat.GenericTypographic;
                        format.FormatFlags = StringFormatFlags.NoClip;
                        switch (alignItem)
                        {
                            case "center":  //垂直居中
                                format.LineAlignment = StringAlignment.Center;
                                break;
                            case "flex-start":  //顶部
                                format.LineAlignment = StringAlignment.Near;
                                break;
                            case "flex-end":  //底部
                                format.LineAlignment = StringAlignment.Far;
                                break;
                        }
                        switch (justifyContent)
                        {
                            case "center":  //水平居中
                                format.Alignment = StringAlignment.Center;
                                break;
                            case "flex-start":  //左对齐
                                format.Alignment = StringAlignment.Near;
                                break;
                            case "flex-end":    //右对齐
                                format.Alignment = StringAlignment.Far;
                                break;
                        }
                        // The wrap width is the cell width truncated to an integer, so a width of
                        // 45.8 wraps at 45; the measured height includes every wrapped line.
                        float currTextHeight = g.MeasureString(current, font, (int)(tdWidth), format).Height;
                        if (currTextHeight > trHeight)
                        {
                            currH = currTextHeight;
                        }
                        break;
                }
            }
            return currH;
        }

        /// <summary>
        /// 表体
        /// </summary>
        /// <param name="g"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="tds"></param>
        /// <param name="trHeight"></param>
        /// <returns></returns>
        private float printTr(Graphics g, float x, float y, JArray tds, float trHeight)
        {
            #region ------表体----
            // Lays cells out like printTh, except that text keeps its own value instead of the
            // alias, and nested tables of type jtable or stable both go to the jtable drawer.
            float tdx = 0;
            foreach (var tdo in tds)
            {
                if (tdo["show"]?.ToString().ToLower() != "true")
                {
                    continue;
                }
                string border = tdo["border"]?.ToString();
                float tdWidth = (tdo["width"]?.ToString()).StrDataTransToPrintUnit();

                JArray childrenArr = (JArray)tdo["children"];
                var _x = x + tdx;
                var _y = y;
                if (childrenArr != null && childrenArr.Count > 0)
                {
                    foreach (JObject io in childrenArr)
                    {
                        string t = io["type"]?.ToString();
                        switch (t)
                        {
                            case "text":
                            case "jtext":
                                t = "jtext";
                                io["whiteSpace"] = whiteSpace;
                                break;
                            case "jtable":
                            case "stable":
                                t = "jtable"; //新老兼容
                                break;
                        }
                        GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict[t.ToLower()], g, io, PageEntity, _x, _y, trHeight, tdWidth);
                    }
                }
                tdx += tdWidth;
                if (border != "0")
                {
                    DrawLine(g, _x, y, _x, y + trHeight);
                    DrawLine(g, _x, y, _x + tdWidth, y);
                    DrawLine(g, _x + tdWidth, y, _x + tdWidth, y + trHeight);
                    DrawLine(g, _x, y + trHeight, _x + tdWidth, y + trHeight);
                }
            }
            #endregion
            return trHeight;
        }

        /// <summary>
        /// 表尾、表头、合计栏
        /// </summary>
        /// <param name="g"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="tds"></param>
        /// <returns></returns>
        private float printFooter(Graphics g, float x, float y, JArray tds)
        {
            #region ------表尾----
            // Unlike printTr, this ignores show and per-cell border flags and does not auto-size;
            // the row height comes from the highest height token.
            var tdHeightArray = tds.OrderByDescending(a => a["height"]).FirstOrDefault();//取得最高的tr赋值
            var trHeight = (tdHeightArray["height"]?.ToString()).StrDataTransToPrintUnit();
            // Only the left edge is drawn before the cells; each cell adds its right divider and
            // one bottom line closes the row, with no top line.
            DrawLine(g, x, y, x, y + trHeight);

            float tdx = 0;
            foreach (var tdo in tds)
            {
                float tdWidth = (tdo["width"]?.ToString()).StrDataTransToPrintUnit();

                JArray childrenArr = (JArray)tdo["children"];
                var _x = x + tdx;
                var _y = y;
                if (childrenArr != null && childrenArr.Count > 0)
                {
                    foreach (JObject io in childrenArr)
                    {
                        string t = io["type"]?.ToString();
                        switch (t)
                        {
                            case "text":
                                t = "jtext";
                                // A plain "text" child shows its formulaOutput; a "jtext" child
                                // keeps its value unchanged.
                                io["value"] = io["formulaOutput"];
                                break;
                        }
                        GraphicsElementLocator.ExecuteRenderGraphicsElement(PrintItemDictMap.ElementDrawerDict[t.ToLower()], g, io, PageEntity, _x, _y, trHeight, tdWidth);
                    }
                }
                tdx += tdWidth;
                // tdx is already advanced here, so the divider falls on this cell's right edge.
                DrawLine(g, x + tdx, y, x + tdx, y + trHeight);
            }
            // The bottom line spans the summed width of every cell, since no cell is skipped here.
            DrawLine(g, x, y + trHeight, x + tdx, y + trHeight);
            #endregion
            return trHeight;
        }
    }
}
