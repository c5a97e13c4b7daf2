/*
 * Lays out and draws tables parsed from HTML onto a GDI+ Graphics surface and works out where they
 * break across printed pages. pintTableData is the entry point: it reads the table's height and
 * border styles, picks a base row whose column widths size every cell, then runs exeTablePrint
 * over thead, tbody and tfoot in turn. exeTablePrint measures each row with getLineHeight and
 * draws it with drawVLine. When the running height passes the page height it either splits the row
 * with SplitLineContent or stops, and it removes the printed rows from the section so the next
 * call resumes there. The shared StringFormat, the border flags, rowcount, tablePage and
 * printedData are instance state that carries from one call to the next. CalTablePage and
 * getTablePages estimate page breaks without drawing, and cells that hold a nested table are
 * measured and drawn by recursing through CreateTablePlus.
 */
using HtmlAgilityPack;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.JsEngine;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd.htmlTable
{
    /// <summary>
    /// Every call on one instance shares the StringFormat, the pen, the border flags and the row
    /// and page counters. Those counters only grow, so later calls see the effects of earlier ones.
    /// </summary>
    class PrintTablePlus
    {

        /// <summary>
        /// Deep-copies a list by sending it through JSON and back. Only state that Newtonsoft.Json
        /// serializes is copied, and the result shares no Td instances with the source.
        /// SplitLineContent and exeTablePrint depend on this so the part drawn now and the part
        /// kept for the next page can be edited separately.
        /// </summary>
        public static List<T> Clone<T>(object List)
        {
            string json = JsonConvert.SerializeObject(List);
            return JsonConvert.DeserializeObject<List<T>>(json);
        }


        /// <summary>
        /// This format is shared by every measure and draw call. getLineHeight and SplitLineContent
        /// change Alignment only when a cell has text-align, so a cell without it is measured with
        /// the alignment the previous cell left behind. drawVLine resets Alignment to Near in that
        /// case.
        /// </summary>
        private StringFormat fmt;
        /// <summary>
        /// Cleared by pintTableData when the table's Border is "0" and never set back. It decides
        /// whether the closing horizontal line is drawn under the last printed row.
        /// </summary>
        private bool isShowLine = true;
        private Pen pen;
        /// <summary>
        /// Points at the table's PrintedData list once the body has been printed. Each entry is one
        /// printed row laid out as [row index, page number, cell values...]. drawVLine reads it to
        /// total subsum and allsum cells.
        /// </summary>
        private List<List<string>> printedData;
        /// <summary>
        /// Starts at 1 and goes up each time exeTablePrint stops at a page break. The current value
        /// is written into every printed row record.
        /// </summary>
        public int tablePage = 1;
        /// <summary>
        /// "compress-wrap" makes drawVLine shrink the font until the text fits the cell. Both
        /// "compress-wrap" and "pre-line" skip text measurement in getLineHeight and
        /// SplitLineContent, so such rows keep their styled height.
        /// </summary>
        public string cellMode = "";

        //logger
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        /// <summary>
        /// The static factory reads Config\log4net.config under the application base directory. The
        /// logger is named after the type that declares this static initializer.
        /// </summary>
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A value of 1 means the table draws its outer borders. drawVLine falls back to it when
        /// neither the cell nor the row sets a border, and pintTableData sets it to 0 when the
        /// table's Border is "0".
        /// </summary>
        private int tableBorder = 1;

        /// <summary>
        /// Counts the rows exeTablePrint has handled on this instance, over all sections and all
        /// pages. drawVLine compares it with 1 to single out the very first row.
        /// </summary>
        private int rowcount = 0;
        /// <summary>
        /// NoClip lets text run past its layout rectangle, and LineAlignment Center places text in
        /// the middle of the row. The pen is black and solid.
        /// </summary>
        public PrintTablePlus()
        {
            fmt = new StringFormat();
            fmt.FormatFlags = StringFormatFlags.NoClip;
            fmt.LineAlignment = StringAlignment.Center;
            pen = new Pen(Color.Black);
            pen.DashStyle = DashStyle.Solid;
        }

        //px按打印单位，in（英寸）换算为打印单位（百分之一英寸）
        private static float PxOrInchToPrintUnit(string length)
        {
            // Removes "px" and "in" and multiplies by 100 when the text contains "in". For example
            // "1.5in" gives 150, while "40px" and "40" both give 40, so pixel values count one to
            // one as print units. Convert.ToSingle uses the current culture and throws
            // FormatException on text it cannot parse.
            return Convert.ToSingle(length.Replace("px", "").Replace("in", "").Trim()) * (length.Contains("in") ? 100 : 1);
        }

        /// <summary>
        /// Returns 18 when the style has no entry. px and in values go through PxOrInchToPrintUnit
        /// and plain numbers are parsed as they are. A percentage becomes a bare fraction, so "50%"
        /// yields 0.5 with no reference height applied.
        /// </summary>
        private float getTrHight(Dictionary<string, string> styles, string fieldName)
        {
            float height = 18;
            if (styles != null && styles.Count > 0 && styles.ContainsKey(fieldName))
            {
                string heightStr = styles[fieldName].Trim();
                if (heightStr.Contains("px") || heightStr.Contains("in"))
                {
                    height = PxOrInchToPrintUnit(heightStr);
                }
                else if (heightStr.Contains("%"))
                {
                    // "30%" gives 30 * 0.01 = 0.3. pintTableData casts this result to int, which
                    // makes it 0.
                    double val = Convert.ToDouble(heightStr.Replace("%", "")) * 0.01;
                    height = (float)val;
                }
                else
                {
                    height = Convert.ToSingle(heightStr);
                }
            }
            return height;
        }

        #region 设置查询格式
        /// <summary>
        /// Maps "center" to Center and "right" to Far. Every other value, null included, gives
        /// Near. The change lands on the shared fmt and stays there until the next call.
        /// </summary>
        private void setFmt(string alignment)
        {
            if ("center" == alignment)
            {
                //设置格式为水平居中
                fmt.Alignment = StringAlignment.Center;
            }
            else if ("right" == alignment)
            {
                //设置格式为右对齐
                fmt.Alignment = StringAlignment.Far;
            }
            else if ("left" == alignment)
            {
                //设置格式为左对齐
                fmt.Alignment = StringAlignment.Near;
            }
            else
            {
                //设置格式为左对齐
                fmt.Alignment = StringAlignment.Near;
            }
        }
        #endregion

        #region 获取界面获取宽度对应实际打印宽度
        /// <summary>
        /// Works out a cell's width from its own style. px and in values are absolute, and any
        /// other value is read as a percentage of width: "25%" or a bare "25" against width 800
        /// gives 200. If the base row preTr has a width for the same column, that width replaces
        /// the cell's own. With neither width set the result is 0, and an index past preTr's
        /// columns throws ArgumentOutOfRangeException.
        /// </summary>
        private float getWidth(Dictionary<string, string> style, float width, Entity.Tr preTr = null, int index = 0)
        {
            float rectWidth = 0;
            if (style != null && style.ContainsKey("width"))
            {
                string cWidth = style["width"];
                if (cWidth.Contains("px") || cWidth.Contains("in"))
                {
                    rectWidth = PxOrInchToPrintUnit(cWidth);
                }
                else
                {
                    double val = Convert.ToDouble(cWidth.Replace("%", "")) * 0.01;
                    rectWidth = width * Convert.ToSingle(val);
                }
            }

            float preRowWidth = 0;

            if (preTr != null)
            {
                Dictionary<string, string> preStyle = preTr.Cols[index].Styles;

                if (preStyle != null && preStyle.ContainsKey("width"))
                {
                    string preWidth = preStyle["width"];

                    if (preWidth.Contains("px") || preWidth.Contains("in"))
                    {
                        preRowWidth = PxOrInchToPrintUnit(preWidth);
                    }
                    else
                    {
                        double val = Convert.ToDouble(preWidth.Replace("%", "")) * 0.01;
                        preRowWidth = width * Convert.ToSingle(val);
                    }
                }
            }
            // The base row's width wins whenever it is non-zero. For example, a cell styled 100px
            // under a base-row column of 25% of 800 ends up 200 wide. If the base row has no
            // width, the cell's own width stands.
            if (rectWidth != preRowWidth && preRowWidth != 0)
            {
                rectWidth = preRowWidth;
            }
  

            return rectWidth;
        }
        #endregion

        /// <summary>
        /// Measures the wrapped text at rectWidth - 4 and, while it is taller than rectHeight,
        /// lowers the size by 0.25 and builds a new font at that size minus 1.57. Starting from 10
        /// points, the first new font is 10 - 0.25 - 1.57 = 8.18. Measurements inside the loop use
        /// the full rectWidth. The last font goes back to the caller through ref.
        /// </summary>
        private void AutoSmallForMulti(ref Font f, string content, float rectWidth, float rectHeight, Graphics g, FontStyle style)
        {

            //转换pt为浮点值
            float fontSize = f.Size;
            //放置文本的高度
            float stringHeight = g.MeasureString(content, f, (int)rectWidth - 4, fmt).Height;

            //当高度超过指定高度时渐渐缩小字号，直到合适大小
            while (stringHeight > rectHeight)
            {
                // The font the caller passed in is disposed here. The caller must keep using the
                // reference that comes back through ref and not any copy it held earlier.
                f.Dispose();
                fontSize -= 0.25f;
                f = new Font(f.FontFamily, (fontSize - 1.57f), style);
                stringHeight = g.MeasureString(content, f, (int)rectWidth, fmt).Height;
            }
        }

        #region 获取行高
        /// <summary>
        /// Returns the tallest cell in the row, and never less than 18, and hands out the shortest
        /// cell height through minLineHeight. A cell with overflow hidden counts at its styled
        /// height only. Other cells are measured with the font their styles describe, inside the
        /// width the base row preTr gives their column.
        /// </summary>
        private float getLineHeight(List<Entity.Td> cols, Graphics g, float width, Entity.Tr preTr, out float minLineHeight)
        {
            float lineHeigth = 18;
            // Starts at 100, so the minimum reported never goes above 100. Cells 18 and 40 high
            // give 18, while every cell at 150 gives 100.
            minLineHeight = 100;

            int col = 0;
            foreach (var cu in cols)
            {
                Dictionary<string, string> currStyles = cu.Styles;
                float lH = 18;
                if (currStyles != null && currStyles.ContainsKey("height"))
                {
                    lH = PxOrInchToPrintUnit(currStyles["height"]);
                }

                // Text in these cells is drawn with NoWrap and clipped to the styled height, so it
                // is not measured. col still moves on by one.
                if (currStyles != null && currStyles.ContainsKey("overflow") && currStyles["overflow"] == "hidden")
                {
                    lineHeigth = lineHeigth > lH ? lineHeigth : lH;
                    minLineHeight = minLineHeight < lH ? minLineHeight : lH;
                    col++;
                }
                else
                {
                    // Empty cells and the two compact cell modes skip measurement. lH then stays
                    // at the style height or the default of 18.
                    if ((cellMode != "compress-wrap" && cellMode != "pre-line") && !string.IsNullOrEmpty(cu.Value))
                    {
                        // 单元格所占宽度
                        float w = 0;
                        //计算本列宽度
                        if (cu.Colspan > 1)//计算合并单元格
                        {
                            //合并的列数
                            int W_index = 0;
                            //横向合并单元格
                            List<Entity.Td> mergeList = preTr.Cols.Skip(col).Take(cu.Colspan).ToList();
                            // Columns are taken from the base row starting at the logical column
                            // col, Colspan of them. With base widths of 100 and 150, a colspan-2
                            // cell at column 1 gets w = 250 and col jumps to 3.
                            foreach (var item in mergeList)
                            {
                                Dictionary<string, string> tdStyle = item.Styles;
                                w += getWidth(tdStyle, width, preTr, col + W_index);
                                W_index += 1;
                            }
                            col += W_index;
                        }
                        else
                        {
                            // Even for a single cell, getWidth lets the base row's width at col
                            // replace the cell's own width.
                            w = getWidth(currStyles, width, preTr, col);
                            col++;
                        }

                        //字号
                        string tsize = "8";
                        if (currStyles != null && currStyles.ContainsKey("font-size"))
                        {
                            // Only the number is kept and it is used as a point size, so px and in
                            // values are not converted. With no font-size the default is 8.
                            tsize = currStyles["font-size"].Replace("pt", "").Replace("px", "").Replace("in", "").Trim();
                        }

                        //字体样式
                        System.Drawing.FontStyle fStyle = FontStyle.Regular;
                        if (currStyles != null && currStyles.ContainsKey("font-weight"))
                        {
                            switch (currStyles["font-weight"]?.ToString().Trim())
                            {
                                case "bold":
                                    //"粗体"
                                    fStyle = FontStyle.Bold;
                                    break;
                                case "normal":
                                default:
                                    //"普通"
                                    fStyle = FontStyle.Regular;
                                    break;
                            }
                        }

                        //字体类型
                        string fType = "Arial";
                        // The font family defaults to Arial. The font built below is 1.57 points
                        // smaller than the styled size, so the default 8 becomes 6.43. drawVLine
                        // makes the same reduction for sizes of 5 and up.
                        if (currStyles != null && currStyles.ContainsKey("font-family"))
                        {
                            fType = currStyles["font-family"]?.ToString().Trim();
                        }

                        //构造字体
                        Font font = new Font(fType, Convert.ToSingle(tsize) - 1.57f, fStyle);

                        //左右对齐
                        if (currStyles != null && currStyles.ContainsKey("text-align"))
                        {
                            string textAligin = currStyles["text-align"];
                            setFmt(textAligin.Trim());
                        }

                        string cellText = cu.Value;
                        float tdHeight = 0;

                        // A cell holding a whole nested table is measured by CalTableHeight, which
                        // parses it and adds up its rows' heights at this cell's width w.
                        if (cellText.Contains("<table") && cellText.Contains("</table>"))
                        {
                            tdHeight = CalTableHeight(g, cellText, w);
                        }
                        else
                        {
                            //去除script标签
                            if (cellText.Contains("<script") && cellText.Contains("</script>"))
                            {
                                // Cells containing script are measured as empty text, so the row
                                // falls back to the style height for them.
                                cellText = "";
                            }
                            //计算高度
                            tdHeight = g.MeasureString(cellText, font, (int)w, fmt).Height;
                        }
                        // A cell is at least as tall as its styled height, and taller if its text
                        // needs more room.
                        lH = tdHeight > lH ? tdHeight : lH;

                    }
                    else
                    {
                        col++;
                    }
                    // Both bounds take in lH for measured cells and for cells that skipped
                    // measurement alike.
                    minLineHeight = minLineHeight < lH ? minLineHeight : lH;
                    lineHeigth = lineHeigth > lH ? lineHeigth : lH;
                }
            }
            return lineHeigth;

        }
        #endregion 获取行高


        #region 分割单元格
        /// <summary>
        /// 分割单元格
        /// </summary>
        /// <param name="cols"></param>
        /// <param name="g"></param>
        /// <param name="width"></param>
        /// <param name="baseTr"></param>
        /// <param name="splitedTrCols"></param>
        /// <param name="fullWriteHeight"></param>
        /// <param name="allowHeight"></param>
        private List<Entity.Td> SplitLineContent(List<Entity.Td> cols, Graphics g, float width, Entity.Tr baseTr, ref List<Entity.Td> splitedTrCols, float fullWriteHeight, float allowHeight)
        {

            // Splits a row that crosses the page edge. The returned copy holds the text that fits
            // in allowHeight, and splitedTrCols, a separate clone, receives the text that is left
            // over. Both lists are indexed by col, which goes up by one per cell even when the
            // cell spans columns, while widths come from the base row's Colspan columns.
            List<Entity.Td> tempTrds = Clone<Entity.Td>(cols);

            int col = 0;
            foreach (var cu in cols)
            {
                Dictionary<string, string> currStyles = cu.Styles;
                float lH = 18;
                if (currStyles != null && currStyles.ContainsKey("height"))
                {
                    lH = PxOrInchToPrintUnit(currStyles["height"]);
                }
                // Cells that are empty, in a compact mode or hold a nested table are not split.
                // Each keeps its full original value in both lists.
                if ((cellMode != "compress-wrap" && cellMode != "pre-line") && !string.IsNullOrEmpty(cu.Value))
                {
                    // 单元格所占宽度
                    float w = 0;
                    //计算本列宽度
                    if (cu.Colspan > 1)//计算合并单元格
                    {
                        //合并的列数
                        List<Entity.Td> mergeList = baseTr.Cols.Skip(col).Take(cu.Colspan).ToList();
                        int W_index = 0;
                        foreach (var item in mergeList)
                        {
                            Dictionary<string, string> tdStyle = item.Styles;
                            w += getWidth(tdStyle, width, baseTr, col + W_index);
                            W_index += 1;
                        }
                    }
                    else
                    {
                        w = getWidth(currStyles, width, baseTr, col);
                    }

                    //字号
                    string tsize = "8";
                    if (currStyles != null && currStyles.ContainsKey("font-size"))
                    {
                        tsize = currStyles["font-size"].Replace("pt", "").Replace("px", "").Replace("in", "").Trim();
                    }

                    //字体样式
                    System.Drawing.FontStyle fStyle = FontStyle.Regular;
                    if (currStyles != null && currStyles.ContainsKey("font-weight"))
                    {
                        switch (currStyles["font-weight"]?.ToString().Trim())
                        {
                            case "bold":
                                //"粗体"
                                fStyle = FontStyle.Bold;
                                break;
                            case "normal":
                            default:
                                //"普通"
                                fStyle = FontStyle.Regular;
                                break;
                        }
                    }

                    //字体类型
                    string fType = "Arial";
                    if (currStyles != null && currStyles.ContainsKey("font-family"))
                    {
                        fType = currStyles["font-family"]?.ToString().Trim();
                    }

                    //构造字体
                    Font font = new Font(fType, Convert.ToSingle(tsize) - 1.57f, fStyle);

                    //左右对齐
                    if (currStyles != null && currStyles.ContainsKey("text-align"))
                    {
                        string textAligin = currStyles["text-align"];
                        setFmt(textAligin.Trim());
                    }

                    //计算高度
                    string cellText = cu.Value;
                    float tdHeight = 0;
                    if (cellText.Contains("<table") && cellText.Contains("</table>"))
                    {
                        tdHeight = CalTableHeight(g, cellText, w);
                    }
                    else
                    {
                        //去除script标签
                        if (cellText.Contains("<script") && cellText.Contains("</script>"))
                        {
                            cellText = "";
                        }
                        int charactersFitted, linesFilled;
                        // The layout box is w wide and allowHeight tall, so charactersFitted and
                        // linesFilled describe how much of the original cu.Value fits the space
                        // left on the page.
                        SizeF size = g.MeasureString(cu.Value, font, new SizeF(w, allowHeight), fmt, out charactersFitted, out linesFilled);
                        if (cellText.Length > charactersFitted)
                        {
                            if (size.Height > allowHeight && linesFilled > 1)
                            {
                                // When the text overflows across more than one line, the cut is
                                // made at the average characters per line times (lines - 1). For
                                // 60 characters fitted over 3 lines the cut falls at 20 * 2 = 40,
                                // so 40 characters stay on this page and the rest go to the next.
                                int splitIndex = (charactersFitted / linesFilled) * (linesFilled - 1);
                                tempTrds[col].Value = cellText.Substring(0, splitIndex);
                                splitedTrCols[col].Value = cellText.Substring(splitIndex);
                            }
                            else
                            {
                                // Otherwise the text is cut exactly where measurement stopped, and
                                // everything after charactersFitted goes to the next page.
                                tempTrds[col].Value = cellText.Substring(0, charactersFitted);
                                splitedTrCols[col].Value = cellText.Substring(charactersFitted);
                            }
                        }
                        else
                        {
                            // The whole text fits, so the cell on the next page is left empty.
                            splitedTrCols[col].Value = "";
                            tempTrds[col].Value = cellText;
                        }
                    }

                }
                col++;
            }
            return tempTrds;
        }
        #endregion


        #region 作竖线、区域线
        /// <summary>
        /// Draws one row starting at (l, t). For each visible cell it resolves the border flags,
        /// fills in sum and format values, takes the width from the base row, draws the text or a
        /// nested table in a box lineHeight tall, and then draws the borders. cu.Value is changed
        /// in place by totals, formatting, cutting and time replacement. rowVal receives the value
        /// once for each column the cell covers, so it lines up with the base row's columns.
        /// </summary>
        private void drawVLine(List<Entity.Td> cols, Graphics g, float t, float l, float width, ref float lineHeight, Entity.Tr preTr, out List<string> rowVal, string tabBorder, float pageHeight, int trBoder)
        {
            rowVal = new List<string>();
            float actTop = t;
            float actLeft = l;
            int col = 0;
            // indexCol is the 1-based position in this row's cell list. col is the logical column
            // after spans, used to index the base row.
            int indexCol = 0;
            // 单元格所占宽度
            float cellWidth = 0;
            // Once a spanning cell has been seen, pre_merge stays true for the rest of the row.
            // Later single cells then look up the base row by col instead of indexCol - 1, because
            // after a span those two no longer match.
            bool pre_merge = false;
            foreach (Entity.Td cu in cols)
            {
                // The border flags below use -1 for not set, 0 for hidden and 1 for shown.
                indexCol += 1;
                //表格行的边框显隐标志
                //- 1  全显示
                //0 全隐藏
                //1 显示
                int isTdBoder = -1;
                //右侧区域边框标志位
                int isRightBorder = -1;
                //下侧区域显示标志位
                int isDownBorder = -1;

                //上侧区域显示标志位
                int isUpBorder = -1;


                //获取单元格属性
                Dictionary<string, string> currStyles = cu.Styles;
                //获取字体大小
                string tSize = "8";
                // A cell hidden with display:none draws nothing and adds nothing to rowVal.
                // indexCol has already counted it, but col is not advanced.
                if (currStyles != null && currStyles.ContainsKey("display") && currStyles["display"] == "none")
                {
                    continue;
                }
                if (currStyles != null && currStyles.ContainsKey("font-size"))
                {
                    tSize = currStyles["font-size"].Replace("pt", "").Replace("in", "").Replace("px", "").Trim();
                }

                //检测当前行的边框显示情况
                if (currStyles != null && currStyles.ContainsKey("border"))
                {
                    var borderVal = currStyles["border"].ToString().ToLower().Trim();

                    if ("0".Equals(borderVal) || borderVal.Contains("0px") || borderVal.Contains("none"))
                    {
                        isTdBoder = 0;
                    }
                    else
                    {
                        isTdBoder = 1;
                    }
                }
                // The cell's border decision falls back first to the row's border and then to the
                // table's border.
                if (isTdBoder == -1)
                {
                    isTdBoder = trBoder;
                }
                if (isTdBoder == -1)
                {
                    isTdBoder = tableBorder;
                }


                //检测当前行右侧的边框显示情况
                if (currStyles != null && currStyles.ContainsKey("border-right"))
                {
                    var borderVal = currStyles["border-right"].ToString().ToLower().Trim();

                    if (borderVal.Contains("0px") || borderVal.Contains("none") || "0".Equals(borderVal))
                    {
                        isRightBorder = 0;
                    }
                    else
                    {
                        isRightBorder = 1;
                    }
                }

                //检测当前行下侧的边框显示情况
                if (currStyles != null && currStyles.ContainsKey("border-bottom"))
                {
                    var borderVal = currStyles["border-bottom"].ToString().ToLower().Trim();

                    if (borderVal.Contains("0px") || borderVal.Contains("none") || "0".Equals(borderVal))
                    {
                        isDownBorder = 0;
                    }
                    else
                    {
                        isDownBorder = 1;
                    }
                }

                // On the very first row of a bordered table, a cell that hides its border still
                // gets its top line. Its bottom, right and inner-left lines are switched off, so
                // the table keeps a top edge above a borderless header.
                if (rowcount == 1 && tableBorder == 1 && isTdBoder == 0)
                {
                    isTdBoder = 1;
                    isDownBorder = 0;
                    isRightBorder = 0;
                    isUpBorder = 0;
                }

                //获取单元格标签属性
                Dictionary<string, string> attributes = cu.Attributes;

                //小计、合计
                if (attributes != null && attributes.ContainsKey("tdata"))
                {
                    string tdata = attributes["tdata"];
                    switch (tdata.ToLower())
                    {
                        case "subsum":
                        case "allsum":
                            string tindex = attributes.ContainsKey("tindex") ? attributes["tindex"] : "";
                            float sum = 0;
                            if (!string.IsNullOrEmpty(tindex) && printedData != null)
                            {
                                // tindex is a 1-based column number. Every printed row record
                                // begins with two extra entries, the row index and the page, so
                                // tindex "3" reads position 3 - 1 + 2 = 4. Empty values count as
                                // 0. The sum is 0 while printedData is still null, which is the
                                // case before pintTableData first assigns it after printing a
                                // body.
                                int sumIndex = Convert.ToInt16(tindex) - 1 + 2;
                                foreach (List<string> printedRow in printedData)
                                {
                                    for (int k = 0; k < printedRow.Count; k++)
                                    {
                                        if (k == sumIndex)
                                        {
                                            sum += Convert.ToSingle(string.IsNullOrEmpty(printedRow[k]) ? "0" : printedRow[k]);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                sum = 0;
                            }
                            cu.Value = sum.ToString();
                            break;
                        default:
                            break;
                    }
                }

                // "ChineseNum" and "UpperMoney" pass the value to UnitTransform.GetMoneyUpper. Any
                // other non-empty format is used as a .NET numeric format string when the value
                // parses as decimal: "N2" turns "1234.5" into "1,234.50" in an English culture.
                // Text that does not parse is left unchanged.
                if (attributes != null && attributes.ContainsKey("format"))
                {
                    string format = attributes.ContainsKey("format") ? attributes["format"] : "";
                    switch (format)
                    {
                        case "ChineseNum":
                        case "UpperMoney":
                            cu.Value = UnitTransform.GetMoneyUpper(cu.Value);
                            break;
                        default:
                            if (!string.IsNullOrEmpty(format))
                            {
                                // decimal.TryParse and ToString both follow the current culture.
                                cu.Value = decimal.TryParse(cu.Value, out decimal num) ? num.ToString(format) : cu.Value;
                            }
                            else
                            {
                                cu.Value = cu.Value;
                            }
                            break;
                    }


                }

                // 单元格所占宽度
                cellWidth = 0;
                // A spanning cell gets the summed width of its base-row columns, and its value
                // goes into rowVal once for each of them. A colspan of 3 therefore adds three
                // copies, which keeps later tindex sums aimed at the right column.
                if (cu.Colspan > 1)
                {
                    pre_merge = true;
                    //计算合并单元格
                    //合并的列数
                    List<Entity.Td> mergeList = preTr.Cols.Skip(col).Take(cu.Colspan).ToList();
                    int W_index = 0;
                    foreach (var item in mergeList)
                    {
                        Dictionary<string, string> tdStyle = item.Styles;

                        cellWidth += getWidth(tdStyle, width, preTr, col + W_index);
                        // rowVal is filled before the text is drawn, so it holds the value as it
                        // was before any cutting or $printtime replacement below.
                        rowVal.Add(cu.Value);
                        W_index += 1;
                    }
                    col += cu.Colspan;
                }
                else
                {
                    if (pre_merge)
                    {
                        List<Entity.Td> mergeList = preTr.Cols.Skip(col).Take(1).ToList();
                        int W_index = 0;
                        foreach (var item in mergeList)
                        {
                            Dictionary<string, string> tdStyle = item.Styles;
                            cellWidth += getWidth(tdStyle, width, preTr, col + W_index);
                            W_index += 1;
                        }
                        col++;
                    }
                    else
                    {
                        // The style of the base row at list position indexCol - 1 is passed in,
                        // but getWidth replaces it with the base row's width at col whenever that
                        // width is set.
                        Dictionary<string, string> tdStyle = preTr.Cols[indexCol - 1].Styles;
                        cellWidth = getWidth(tdStyle, width, preTr, col);
                        col++;
                    }
                    rowVal.Add(cu.Value);
                }

                if (!string.IsNullOrEmpty(cu.Value))
                {
                    // The text box starts one unit below the row top and is exactly the cell's
                    // width and the row's height.
                    RectangleF rect1 = new RectangleF(actLeft, actTop + 1, cellWidth, lineHeight);

                    //字体样式
                    System.Drawing.FontStyle fStyle = FontStyle.Regular;
                    if (currStyles != null && currStyles.ContainsKey("font-weight"))
                    {
                        switch (currStyles["font-weight"].ToString().Trim())
                        {
                            case "bold":
                                //"粗体"
                                fStyle = FontStyle.Bold;
                                break;
                            case "normal":
                            default:
                                //"普通"
                                fStyle = FontStyle.Regular;
                                break;
                        }
                    }

                    //字体类型
                    string fType = "Arial";
                    if (currStyles != null && currStyles.ContainsKey("font-family"))
                    {
                        fType = currStyles["font-family"]?.ToString().Trim();
                    }

                    //构造字体
                    float fontSize = Convert.ToSingle(tSize);
                    // Sizes of 5 or more lose 1.57 points and smaller sizes stay as they are, so
                    // 12 becomes 10.43 and 4 stays 4.
                    fontSize = fontSize >= 5 ? (fontSize - 1.57f) : fontSize;
                    Font font = new Font(fType, fontSize, fStyle);

                    //左右对齐
                    if (currStyles != null && currStyles.ContainsKey("text-align"))
                    {
                        string textAligin = currStyles["text-align"];
                        setFmt(textAligin);
                    }
                    else
                    {
                        // Resetting here keeps the previous cell's alignment from carrying over to
                        // this cell.
                        fmt.Alignment = StringAlignment.Near;
                    }


                    //在表格内居中
                    fmt.LineAlignment = StringAlignment.Center;

                    if (currStyles != null && currStyles.ContainsKey("overflow") && currStyles["overflow"] == "hidden")
                    {
                        // This replaces all of fmt's flags. They are set back to NoClip after
                        // drawing, so NoWrap only applies to this cell.
                        fmt.FormatFlags = StringFormatFlags.NoWrap;//字符不换行
                    }
                    if (cellMode == "compress-wrap")
                    {
                        // The cell's width and height, each minus 4, are handed over as the space
                        // the shrunken text has to fit.
                        AutoSmallForMulti(ref font, cu.Value, cellWidth - 4, lineHeight - 4, g, fStyle);
                    }
                    else
                    {
                        int chactersFitted, ilnesFilled;
                        // Measures the text inside the cell box to find how many characters fit
                        // and over how many lines.
                        SizeF aReadSize = g.MeasureString(cu.Value, font, new SizeF(cellWidth, lineHeight), fmt, out chactersFitted, out ilnesFilled);

                        float aReadHeight = font.GetHeight(g);
                        float aTotalHeight = ilnesFilled * aReadHeight;

                        if (aTotalHeight > lineHeight && ilnesFilled > 1
                            && !cu.Value.Contains("<table")
                            && !cu.Value.Contains("</table>")
                            && !cu.Value.Contains("<script")
                            && !cu.Value.Contains("</script>")
                        )
                        {
                            // The text's height is estimated as lines filled times the font's line
                            // height. If that is taller than the row, the text is cut to the
                            // average characters per line times (lines - 1). For example, 5 lines
                            // at 12 each (60) in a 50-high row with 100 characters fitted keeps 20
                            // * 4 = 80 characters. Nested tables and scripts are never cut.
                            cu.Value = cu.Value.Substring(0, (chactersFitted / ilnesFilled) * (ilnesFilled - 1));
                        }
                    }

                    //表格打印时间替换
                    if (cu.Value.Contains("$printtime"))
                    {
                        // Every "$printtime" in the text becomes the local time at the moment of
                        // drawing, in the pattern yyyy-MM-dd HH:mm:ss.fff.
                        cu.Value = (cu.Value.Replace("$printtime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));
                    }


                    //表格套表格 处理
                    if ((cu.Value.Contains("<table") || cu.Value.Contains("</table>")))
                    {
                        string htmlStr = cu.Value;
                        // The nested table is drawn by a new instance at the cell's top-left
                        // corner, with the cell's width and the space from the cell top to the
                        // page bottom. That instance keeps its own counters and state, so rowcount
                        // and tablePage here are not touched.
                        Entity.TablePlus tp = new CreateTablePlus().CreateTable(htmlStr);
                        PrintTablePlus ptp = new PrintTablePlus();
                        ptp.pintTableData(g, ref tp, actLeft, actTop, cellWidth, pageHeight - actTop, 0);
                    }
                    else
                    {
                        // Span wrappers are flattened and the first script is replaced by its
                        // result before drawing. Text is drawn with a new black SolidBrush each
                        // time.
                        string innerText = GetHtmlInnerText(cu.Value);
                        g.DrawString(innerText, font, new SolidBrush(Color.Black), rect1, fmt);
                    }
                    //还原换行，字符不换行只作用于本单元格
                    fmt.FormatFlags = StringFormatFlags.NoClip;
                }

                //画左竖线
                if ((indexCol == 1 && (tableBorder == 1 || isTdBoder == 1 || isUpBorder == 1))
                     || (indexCol != 1 && isUpBorder != 0 && isTdBoder != 0))
                {
                    // The first cell draws its left edge when the table, the cell or the up flag
                    // asks for a border. Any other cell draws it unless the up flag or the cell's
                    // border is 0, which the first-row case above sets.
                    g.DrawLine(pen, actLeft, actTop, actLeft, (actTop + lineHeight));
                }

                float lineH = 0;
                if (cu.Rowspan != 0)
                {
                    // A rowspan stretches the bottom and right lines down by the row count:
                    // rowspan 2 with a height of 20 reaches 40. The left and top lines always use
                    // the single row height, and a rowspan of 0 is treated as 1.
                    lineH = lineHeight * cu.Rowspan;
                }
                else
                {
                    lineH = lineHeight;

                }
                //画上水平线
                if (isTdBoder != 0)
                {
                    g.DrawLine(pen, actLeft, actTop, actLeft + cellWidth, actTop);
                }

                //画下水平线
                if (isTdBoder != 0 && isDownBorder != 0)
                {
                    // The bottom line needs both the cell's border and its bottom border to be
                    // left on.
                    g.DrawLine(pen, actLeft, actTop + lineH, actLeft + cellWidth, actTop + lineH);
                }
                // The x position moves on before the right line is drawn, so the line lands on
                // this cell's right edge and the next cell starts there.
                actLeft += cellWidth;

                //画右竖线
                if ((indexCol == cols.Count && (tableBorder == 1 || isTdBoder == 1 || isRightBorder == 1))
                    || (indexCol != cols.Count && isRightBorder != 0 && isTdBoder != 0))
                {
                    // The last cell in the list uses the outer-edge rule. Inner right lines follow
                    // the cell's own right and overall border flags.
                    g.DrawLine(pen, actLeft, actTop, actLeft, actTop + lineH);
                }
            }
        }
        #endregion

        /// <summary>
        /// Turns cell HTML into the text to draw. Each top-level span element is replaced by its
        /// processed inner HTML, and the first top-level script element is replaced by the string
        /// that JavaScriptEngine.ExecuteFunction returns for its text. Other markup stays as it is.
        /// Any exception returns the text built so far.
        /// </summary>
        private string GetHtmlInnerText(string colVal)
        {
            string colHtml = colVal.Trim();
            try
            {
                HtmlDocument document = new HtmlDocument();
                document.LoadHtml(colVal);

                //如果含有span标签
                if (colVal.ToLower().Contains("<span") && colVal.ToLower().Contains("</span>"))
                {
                    // "./span" selects only direct children of the document node. Deeper spans are
                    // handled by the recursive call on each span's inner HTML.
                    var nodesSpan = document.DocumentNode.SelectNodes("./span");
                    if (nodesSpan!=null && nodesSpan.Count > 0)
                    {
                        string tempInnerHtml = colVal;
                        //没有的话会报错
                        foreach (HtmlNode nodeSpan in nodesSpan)
                        {
                            var innerHtmlSpan = nodeSpan.InnerHtml.Trim();
                            // The recursion peels off nested wrappers, so
                            // "<span><span>a</span></span>" becomes "a". Each replacement matches
                            // the span's exact outer HTML text.
                            tempInnerHtml = tempInnerHtml.Replace(nodeSpan.OuterHtml, GetHtmlInnerText(innerHtmlSpan)).Trim();
                        }
                        colHtml = tempInnerHtml;
                    }
                }

                //寻找script标签
                var nodes = document.DocumentNode.SelectNodes("./script");
                // Only the first top-level script is run. Its outer HTML is replaced in the text
                // that has already had its spans flattened.
                if (nodes != null && nodes.Count > 0)
                {
                    var innerHtmlAppendix = nodes[0].InnerText;
                    JavaScriptEngine javaScriptEngine = new JavaScriptEngine();
                    try
                    {
                        // If the script fails, the error is swallowed and the script markup stays
                        // in the text.
                        var tempVal = javaScriptEngine.ExecuteFunction(innerHtmlAppendix);
                        colHtml = colHtml.Replace(nodes[0].OuterHtml, tempVal).Trim();
                    }
                    catch (Exception)
                    {

                    }
                }
                return colHtml;
            }
            catch (Exception)
            {
                return colHtml;
            }

        }

        #region 绘制表格
        /// <summary>
        /// 绘制表格
        /// </summary>
        /// <param name="g"></param>
        /// <param name="thbf"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="pageHeight"></param>
        /// <param name="baseTr"></param>
        /// <param name="tableH"></param>
        /// <param name="orTrH"></param>
        /// <param name="printedRowVal"></param>
        /// <param name="tabBorder"></param>
        /// <returns></returns>
        public float exeTablePrint(Graphics g, ref Entity.Thbf thbf, float left, ref float top, float width, float pageHeight, Entity.Tr baseTr, float tableH, float orTrH, ref List<List<string>> printedRowVal, string tabBorder)
        {
            // The running height starts at orTrH, the height already used by earlier sections, and
            // each row's height is added to it. The result is returned so the next section can
            // carry on from there. top moves only for rows drawn in full. When the call ends,
            // thbf.Rows keeps only the rows that still need printing, plus a split remainder if
            // there is one.
            float actTrHight = orTrH;

            List<List<string>> printedRows;
            // A null list is replaced by a new one, which goes back to the caller through
            // printedRowVal at the end.
            if (printedRowVal == null)
            {
                printedRows = new List<List<string>>();
            }
            else
            {
                printedRows = printedRowVal;
            }

            if (thbf != null)
            {

                //当前表格数据
                List<Entity.Tr> rows = thbf.Rows;
                // A section with no rows returns at once and leaves printedRowVal as it was.
                if (rows == null)
                {
                    return actTrHight;
                }

                //控制分页时的行高度
                float trHeight = 0;

                //最小行高度
                float minLineHeight = 0;

                int bIndex = 0;
                for (int i = 0; i < rows.Count; i++)
                {
                    // The counter goes up before the page check. A row that does not fit is
                    // counted again when it is handled on the next page.
                    rowcount++;
                    int trBoder = -1;

                    Entity.Tr tr = rows[i];

                    //调整行高通过确定每行最内部单元格高度
                    trHeight = tr.LineH;

                    // 单元格
                    List<Entity.Td> cols = tr.Cols;

                    //行样式
                    Dictionary<string, string> style = tr.Styles;

                    if (style != null && style.ContainsKey("border"))
                    {

                        string val = style["border"]?.ToString();
                        if ("0".Equals(val) || val.Contains("0px") || val.Contains("none"))
                        {
                            trBoder = 0;
                        }
                        else
                        {
                            trBoder = 1;
                        }
                    }
                    // The row height is the larger of the row's LineH and the measured content
                    // height: LineH 25 with content 40 gives 40.
                    float temp = getLineHeight(cols, g, width, baseTr, out minLineHeight);
                    if (temp > trHeight) //如果参与计算的实际行高大于表头行高，则用大的
                        trHeight = temp;
                    actTrHight += trHeight;

                    //如果超出页面高度分页开始打印
                    if (actTrHight > pageHeight)
                    {
                        // The space left on the page above this row. For example, pageHeight 1000
                        // with a running height of 1030 after adding a 60-high row gives 1000 -
                        // 970 = 30.
                        float pageLoseHeight = 0;//每页丢失的高度
                        pageLoseHeight = pageHeight - (actTrHight - temp);

                        // The row is split only when it is taller than the space left, that space
                        // is over 5, and the space is more than the shortest cell height. With 30
                        // left and a shortest cell of 18 the row is split; otherwise the page ends
                        // and the row moves whole to the next page.
                        if (temp > pageLoseHeight && pageLoseHeight > 5 && pageLoseHeight > minLineHeight)
                        {
                            List<Entity.Td> splitedTrds = Clone<Entity.Td>(cols);
                            // The part that fits is drawn using the space left as its height. The
                            // leftover text replaces row i's cells, so that row starts the next
                            // page.
                            List<Entity.Td> tempTrds = SplitLineContent(cols, g, width, baseTr, ref splitedTrds, temp, pageLoseHeight);

                            List<string> rowVal;
                            drawVLine(tempTrds, g, top, left, width, ref pageLoseHeight, baseTr, out rowVal, tabBorder, pageHeight, trBoder);
                            if (rowVal != null && rowVal.Count > 0)
                            {
                                // A printed row record reads [row index, page, values...]. The
                                // index counts within the rows still left in this call, because
                                // rows printed before have already been removed.
                                rowVal.Insert(0, tablePage.ToString());
                                rowVal.Insert(0, i.ToString());
                                printedRows.Add(rowVal);
                            }
                            tablePage++;
                            thbf.Rows[i].Cols = splitedTrds;
                            // bIndex is not moved forward here, so Skip(bIndex) keeps row i, now
                            // holding only its leftover text, together with every row after it.
                            break;
                        }
                        else
                        {
                            tablePage++;
                            // The page is full and row i is kept whole, along with the rows after
                            // it.
                            break;
                        }
                    }
                    else
                    {
                        List<string> rowVal;
                        drawVLine(cols, g, top, left, width, ref trHeight, baseTr, out rowVal, tabBorder, pageHeight, trBoder);
                        if (rowVal != null && rowVal.Count > 0)
                        {
                            rowVal.Insert(0, tablePage.ToString());
                            rowVal.Insert(0, i.ToString());
                            printedRows.Add(rowVal);
                        }
                        //打印完成后处理数据
                        top = top + trHeight;

                        // A height set on the table limits how many rows are printed; the values 0
                        // and 25 turn the limit off. The row that goes past the limit has already
                        // been drawn.
                        if (tableH != 0 && tableH != 25 && (actTrHight > tableH))
                        {
                            break;
                        }
                        bIndex = i + 1;
                    }
                }
                // With a height limit set, every row is cleared from the section, including rows
                // not yet printed. Otherwise only the rows before bIndex are removed.
                if (tableH != 0 && tableH != 25)
                {
                    thbf.Rows = rows.Skip(rows.Count).ToList();
                }
                else
                {
                    thbf.Rows = rows.Skip(bIndex).ToList();
                }
            }
            // The caller's list is replaced by the one used here, which is the same list whenever
            // the caller passed one that was not null.
            printedRowVal = printedRows;
            return actTrHight;
        }
        #endregion

        /// <summary>
        /// 打印表格数据
        /// </summary>
        /// <param name="g"></param>
        /// <param name="tablePlus"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="pageHeight"></param>
        /// <param name="trH"></param>
        /// <returns></returns>
        public float pintTableData(Graphics g, ref Entity.TablePlus tablePlus, float left, float top, float width, float pageHeight, float trH)
        {
            // Prints as much of the table as fits from top down to pageHeight. thead, tbody and
            // tfoot are printed in that order, and each section object loses the rows printed from
            // it. IsNext is set when body or footer rows remain, which tells the caller to call
            // again on the next page. Errors are logged and the height reached so far is returned.
            float tableH = 0;
            try
            {
                tablePlus.IsNext = false;

                Entity.Tr th = tablePlus.BaseTr;

                //表格行高
                int getTrHeight = 0;
                //表格样式
                Dictionary<string, string> styles = tablePlus.Styles;
                if (styles != null && styles.Count > 0)
                {
                    // The table's height style becomes an integer row limit for exeTablePrint, so
                    // "300px" gives 300. A percentage such as "50%" becomes 0, which means no
                    // limit.
                    if (styles.ContainsKey("height"))
                        getTrHeight = (int)getTrHight(styles, "height");

                    if (styles.ContainsKey("border"))
                    {
                        var borderVal = styles["border"].ToString().ToLower().Trim();
                        // A table border containing "0px", "none" or "null" sets Border to "0",
                        // which then turns off lines further down. Any other value keeps
                        // tableBorder at 1.
                        if (borderVal.Contains("0px") || borderVal.Contains("none") || borderVal.Contains("null"))
                        {
                            tablePlus.Border = "0";
                        }
                        else
                        {
                            tableBorder = 1;
                        }
                    }
                }
                else
                {
                    tableBorder = 1;
                }
                // 表头
                List<Entity.Td> tds = new List<Entity.Td>();
                if (tablePlus.BaseTr != null)
                {
                    tds = tablePlus.BaseTr.Cols;
                }
                // When the base row has no cells, the first row of tbody, or failing that of
                // thead, sets the column widths. That row is then passed as the base row to every
                // section. An empty row list throws, and the catch below logs it.
                if (tds == null || tds.Count < 1)
                {
                    //如果没有表头则以表体中的单元格标签设置主样式
                    if (tablePlus.Tbody != null)
                    {
                        th = tablePlus.Tbody.Rows[0];
                        tds = th.Cols;
                    }
                    else if (tablePlus.Thead != null)
                    {
                        th = tablePlus.Thead.Rows[0];
                        tds = th.Cols;
                    }
                    else if (tablePlus.Tbody != null)
                    {
                        th = tablePlus.Tbody.Rows[0];
                        tds = th.Cols;
                    }
                }


                //获取实际表格宽度
                float actTablWidth = 0;
                // Adds up the base cells' own widths without a base-row override. For example,
                // 25%, 25% and 50% of 800 give 800. This width is used only for the closing bottom
                // line, and with no base cells it is the full width.
                if (tds.Count > 0)
                {
                    foreach (var td in tds)
                    {
                        Dictionary<string, string> tdStyle = td.Styles;
                        actTablWidth += getWidth(tdStyle, width);
                    }
                }
                else
                {
                    actTablWidth = width;
                }

                //判断是否有边线
                if (tablePlus.Border == "0")
                {
                    isShowLine = false;
                    tableBorder = 0;
                }

                //处理thead
                Entity.Thbf thb = tablePlus.Thead;
                // Row records from thead are collected here and then thrown away. Only body rows
                // go into PrintedData for the totals.
                List<List<string>> rowVal = new List<List<string>>();

                //打印表头
                tableH = exeTablePrint(g, ref thb, left, ref top, width, pageHeight, th, getTrHeight, trH, ref rowVal, tablePlus.Border);

                //判断thbf 是否存在
                Entity.Thbf thbfReal = tablePlus.Tbody;

                //判断表格体是否存在
                if (thbfReal != null)
                {
                    // The body carries on from the header's height and appends its row records to
                    // tablePlus.PrintedData. The field then points at that list, so footer totals
                    // see every body row printed so far.
                    tableH = exeTablePrint(g, ref thbfReal, left, ref top, width, pageHeight, th, getTrHeight, tableH, ref tablePlus.PrintedData, tablePlus.Border);
                    printedData = tablePlus.PrintedData;
                    // Body rows still left mean the table continues on the next page.
                    if (thbfReal.Rows.Count > 0)
                    {
                        tablePlus.IsNext = true;
                    }

                    //当打印完表格数据时打印table区域，如果空间不足显示下一页

                    if (thbfReal.Rows.Count == 0 && !tablePlus.IsNext)
                    {
                        // The footer prints only on the page where the body finishes. Any footer
                        // rows it cannot fit set IsNext as well.
                        Entity.Thbf thbfFt = tablePlus.Tfoot;
                        if (thbfFt != null)
                        {
                            List<List<string>> footRowVal = new List<List<string>>();
                            tableH = exeTablePrint(g, ref thbfFt, left, ref top, width, pageHeight, th, getTrHeight, tableH, ref footRowVal, tablePlus.Border);
                            if (thbfFt.Rows != null && thbfFt.Rows.Count > 0)
                            {
                                tablePlus.IsNext = true;
                            }
                        }
                    }

                    //有打印数据时才打印边线
                    if (isShowLine)
                    {
                        // Draws a line across the table at the current top, under the last row
                        // drawn in full.
                        g.DrawLine(pen, left, top, left + actTablWidth, top);
                    }
                }
                else
                {

                    // With no tbody, only the footer follows the header.
                    Entity.Thbf thbfFt = tablePlus.Tfoot;
                    if (thbfFt != null)
                    {
                        List<List<string>> footRowVal = new List<List<string>>();
                        tableH = exeTablePrint(g, ref thbfFt, left, ref top, width, pageHeight, th, getTrHeight, tableH, ref footRowVal, tablePlus.Border);
                        // The closing line is drawn only when the returned height is positive.
                        if (tableH > 0)
                        {
                            //有打印数据时才打印边线
                            if (isShowLine)
                            {
                                g.DrawLine(pen, left, top, left + actTablWidth, top);
                            }
                        }
                        if (thbfFt.Rows != null && thbfFt.Rows.Count > 0)
                        {
                            tablePlus.IsNext = true;
                        }
                    }
                }
                return tableH;
            }
            catch (Exception ex)
            {
                // Only the message is logged, at Info level, and the method returns the height
                // reached before the failure.
                logger.Info("Table print error:" + ex.Message);
                return tableH;
            }
        }

        #region 计算每个行的页次
        /// <summary>
        /// Counts the pages a table needs by adding up getLineHeight for each row without drawing
        /// anything. The first page holds tableHeight and later pages hold pageHeight. After a
        /// break the count starts again at the breaking row's height, plus 2 for header and footer
        /// rows. With tableHeight 100 and 40-high rows it goes 40, 80, then 120 &gt; 100, so page 2
        /// begins at 42. The result is 1 for a table with no rows. Errors are logged, and the page
        /// count reached so far is returned.
        /// </summary>
        public int CalTablePage(Graphics g, Entity.TablePlus tp, float width, float tableHeight, float pageHeight)
        {
            TELVOVIO.OpenCloudPrint.Common.Utiles.SettingUtil.DebugLogRecord("Calc table page count begin.");
            Stopwatch sw = new Stopwatch();
            sw.Start();

            float upHeight = 0;

            //当前表格页次值
            int page = 1;

            // Becomes true after the first break. From then on, rows are checked against
            // pageHeight instead of tableHeight.
            bool flag = false;

            Entity.Thbf thead = tp.Thead;
            try
            {
                if (thead != null && thead.Rows != null)
                {
                    foreach (Entity.Tr tr in thead.Rows)
                    {
                        float minLineHeight = 0;
                        float tempHeight = getLineHeight(tr.Cols, g, width, tp.BaseTr, out minLineHeight);
                        upHeight += tempHeight;
                        if (!flag)
                        {
                            // A ratio above 1 means the running height has gone past the first
                            // page's capacity.
                            if (upHeight / tableHeight > 1)
                            {
                                page++;
                                upHeight = tempHeight + 2;
                                flag = true;
                            }
                        }
                        else
                        {
                            if (upHeight / pageHeight > 1)
                            {
                                page++;
                                upHeight = tempHeight + 2;
                            }
                        }
                    }
                }
                Entity.Thbf tbody = tp.Tbody;
                if (tbody != null && tbody.Rows != null)
                {
                    foreach (Entity.Tr tr in tbody.Rows)
                    {
                        float minLineHeight = 0;
                        float tempHeight = getLineHeight(tr.Cols, g, width, tp.BaseTr, out minLineHeight);
                        upHeight += tempHeight;
                        if (!flag)
                        {
                            if (upHeight / tableHeight > 1)
                            {
                                page++;
                                upHeight = tempHeight + 2;
                                flag = true;
                            }
                        }
                        else
                        {
                            if (upHeight / pageHeight > 1)
                            {
                                page++;
                                // Body rows start the next page at their own height, with no extra
                                // 2.
                                upHeight = tempHeight;
                            }
                        }
                    }
                }
                Entity.Thbf tfoot = tp.Tfoot;
                if (tfoot != null && tfoot.Rows != null)
                {
                    foreach (Entity.Tr tr in tfoot.Rows)
                    {
                        float minLineHeight = 0;
                        float tempHeight = getLineHeight(tr.Cols, g, width, tp.BaseTr, out minLineHeight);
                        upHeight += tempHeight;
                        if (!flag)
                        {
                            if (upHeight / tableHeight > 1)
                            {
                                page++;
                                upHeight = tempHeight + 2;
                                flag = true;
                            }
                        }
                        else
                        {
                            if (upHeight / pageHeight > 1)
                            {
                                page++;
                                upHeight = tempHeight + 2;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Cal table page error:" + ex.Message);
            }
            sw.Stop();
            TELVOVIO.OpenCloudPrint.Common.Utiles.SettingUtil.DebugLogRecord(string.Format("Calc table page count end. Duration [{0}]", sw.ElapsedMilliseconds));
            return page;
        }
        #endregion

        /// <summary>
        /// 根据表格的高度按行分割表格
        /// 适应pt1.14的改版
        /// 通过空白行的高度分割表格行
        /// 如果高度设置的为-1，则根据当前纸张高度（纸张输入）智能格式化表格
        /// </summary>
        /// <param name="tablePlus"></param>
        /// <param name="height"></param>
        /// <param name="titleHeight"></param>
        /// <returns></returns>
        public List<List<Entity.Tr>> getTablePages(Entity.TablePlus tablePlus, int height, int titleHeight)
        {
            //分页后的表格数组
            List<List<Entity.Tr>> result = new List<List<Entity.Tr>>();
            //数据集合
            List<Entity.Tr> data = new List<Entity.Tr>();
            // Joins thead, tbody and tfoot rows with Union, which drops rows that compare equal
            // under Tr's equality. The first page takes (height - titleHeight) / LineH rows, using
            // the first row's LineH and integer division: 500, 100 and 25 give 16. Later pages
            // take height / LineH rows each, 20 here. There must be at least one row and the first
            // LineH must not be zero.
            Entity.Thbf Thead = tablePlus.Thead;
            if (Thead != null)
            {
                data = data.Union(Thead.Rows).ToList();
            }
            Entity.Thbf Tbody = tablePlus.Tbody;
            if (Tbody != null)
            {
                data = data.Union(Tbody.Rows).ToList();
            }
            Entity.Thbf Tfoot = tablePlus.Tfoot;
            if (Tfoot != null)
            {
                data = data.Union(Tfoot.Rows).ToList();
            }
            //行高
            int trHeight = data[0].LineH;
            //行数
            int rows = (height - titleHeight) / trHeight;
            result.Add((data.Take(rows)).ToList());
            // The rows of the first page are removed so the loop below pages only the rest.
            if (data.Count > rows)
            {
                data.RemoveRange(0, rows);
            }
            else
            {
                data.RemoveRange(0, data.Count);
            }


            #region 高度是-1的时候的处理

            //另外一个表单的实际高度
            int sizeHight = height / trHeight;
            int endRows = sizeHight;
            //高度是-1的时候的处理
            //智能分页处理         
            for (int i = 0; i < data.Count; i += sizeHight)
            {
                List<Entity.Tr> tempPage = new List<Entity.Tr>();
                // Take(endRows).Skip(i) yields rows i up to i + sizeHight - 1. With 20 per page
                // that is 0 to 19, then Take 40 and Skip 20 for 20 to 39.
                tempPage = data.Take(endRows).Skip(i).ToList();
                endRows = endRows + sizeHight;
                result.Add(tempPage);
            }

            #endregion
            //判断高度是否为-1
            Dictionary<string, string> styles = tablePlus.Styles;
            if (styles != null && styles.ContainsKey("height"))
            {
                var height1 = styles["height"];
                // Unless the table height, with px removed, is "-1", only the first page is
                // returned. A height of "-1" or no height style returns every page.
                if (height1.Replace("px", "").Trim() != "-1")
                {
                    return result.Take(1).ToList();
                }
            }
            return result;
        }

        /// <summary>
        /// 计算table表格高度
        /// </summary>
        /// <param name="g"></param>
        /// <param name="tableHtml"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        private float CalTableHeight(Graphics g, string tableHtml, float width)
        {
            // Builds the nested table from its HTML and adds up getLineHeight for every thead,
            // tbody and tfoot row, using that table's own base row and the given width. Deeper
            // nested tables are measured through getLineHeight calling back into this method. Row
            // LineH values are not used.
            float calLineHeight = 0;
            Entity.TablePlus tablePlus = new CreateTablePlus().CreateTable(tableHtml);
            tablePlus.Width = width;

            Entity.Thbf thead = tablePlus.Thead;
            if (thead != null)
            {
                foreach (Entity.Tr tr in thead.Rows)
                {
                    float minLineHeight = 0;
                    calLineHeight = calLineHeight + getLineHeight(tr.Cols, g, width, tablePlus.BaseTr, out minLineHeight);
                }
            }

            Entity.Thbf tbody = tablePlus.Tbody;
            if (tbody != null)
            {
                foreach (Entity.Tr tr in tbody.Rows)
                {
                    float minLineHeight = 0;
                    calLineHeight = calLineHeight + getLineHeight(tr.Cols, g, width, tablePlus.BaseTr, out minLineHeight);
                }
            }
            Entity.Thbf tfoot = tablePlus.Tfoot;
            if (tfoot != null)
            {
                foreach (Entity.Tr tr in tfoot.Rows)
                {
                    float minLineHeight = 0;
                    calLineHeight = calLineHeight + getLineHeight(tr.Cols, g, width, tablePlus.BaseTr, out minLineHeight);
                }
            }
            return calLineHeight;
        }


        /// <summary>
        /// Parses text like "a:b;c:d" into a dictionary. A piece that does not split into exactly
        /// two parts, such as a value with its own colon, is skipped, and so are empty pieces from
        /// a trailing ';'. Only the whole piece is trimmed, so "color : red" gives the key "color "
        /// and the value " red".
        /// </summary>
        private Dictionary<string, string> GetStyles(string styleStr)
        {
            string[] styles = styleStr.Split(';');
            Dictionary<string, string> dic = new Dictionary<string, string>();
            for (int i = 0; i <= styles.Length - 1; i++)
            {
                if (!string.IsNullOrEmpty(styles[i]))
                {
                    string[] values = styles[i].Trim().Split(':');
                    if (values.Length == 2)
                    {
                        // When a key appears twice, the first value is kept.
                        if (!dic.ContainsKey(values[0]))
                        {
                            dic.Add(values[0], values[1]);
                        }
                    }
                }
            }
            return dic;
        }
    }
}
