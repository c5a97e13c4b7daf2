/*
 * Converts an HTML table string into a TablePlus model for printing. CreateTable loads the markup
 * with HtmlAgilityPack and reads the table-level attributes. It then turns the thead, the tbody
 * (or bare tr children) and the tfoot into Tr/Td lists through getValuesPlus, which calls
 * GetStyles to split inline CSS into key/value maps. After each section, FillBaseTr picks or
 * builds a base row with no spanning cells and percentage widths made up to 100, and stores it on
 * the shared TablePlus. Any exception during parsing is logged with the source HTML, and the
 * partly filled model is still returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HtmlAgilityPack;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd.Entity;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd
{
    internal class CreateTablePlus
    {
        /// <summary>
        /// Static, so the log4net config in the Config folder under the application base directory
        /// is loaded once, when the type is first used, and the logger is named after this class.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 获取样式
        /// </summary>
        /// <param name="styleStr"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetStyles(string styleStr)
        {
            // Each non-empty piece is trimmed and split on ':', and kept only if that gives
            // exactly two parts. So 'width: 50%' gives key 'width' with the untrimmed value '
            // 50%', while a value that holds another colon is dropped. A repeated key keeps its
            // first value. A null argument throws, which callers avoid by checking the attribute
            // first or by passing an empty string.
            string[] ss = styleStr.Split(';');
            Dictionary<string, string> Styles = new Dictionary<string, string>();
            for (int i = 0; i <= ss.Length - 1; i++)
            {
                if (!string.IsNullOrEmpty(ss[i]))
                {
                    string[] tdSS = ss[i].Trim().Split(':');
                    if (tdSS.Length == 2 && !Styles.ContainsKey(tdSS[0]))
                    {
                        Styles.Add(tdSS[0], tdSS[1]);
                    }
                }
            }
            return Styles;
        }
        /// <summary>
        /// Reads a length from the style map under fieldName, with 18 when the key is absent.
        /// '24px' gives 24 and '50%' gives the fraction 0.5. Any other value goes through
        /// Convert.ToInt32, so '20.5' or 'auto' throws FormatException, which ends the parse in
        /// CreateTable's catch.
        /// </summary>
        private float getTrHight(Dictionary<string, string> styles, string fieldName)
        {
            float lineH = 18f;
            if (styles != null && styles.Count > 0 && styles.ContainsKey(fieldName))
            {
                string lineHStr = styles[fieldName].Trim();
                if (lineHStr.Contains("px"))
                {
                    lineH = Convert.ToSingle(lineHStr.Replace("px", ""));
                }
                else if (lineHStr.Contains("%"))
                {
                    double tableHeith = Convert.ToDouble(lineHStr.Replace("%", "")) * 0.01;
                    lineH = (float)tableHeith;
                }
                else
                {
                    lineH = Convert.ToInt32(lineHStr);
                }
            }
            return lineH;
        }

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="trs"></param>
        /// <param name="isTh"></param>
        /// <returns></returns>
        private List<Tr> getValuesPlus(HtmlNodeCollection trs, bool isTh = false)
        {
            // Builds one Tr per row node, and a null collection yields an empty list. With isTh
            // set, row heights of 18 or less become 20 and every cell is given font-weight bold.
            List<Tr> Trs = new List<Tr>();
            if (trs == null)
            {
                return Trs;
            }
            foreach (var tr in trs)
            {
                Tr t = new Tr();
                //td样式
                HtmlAttribute style = tr.Attributes["style"];
                int trHeight = 18;
                if (style != null)
                {
                    Dictionary<string, string> Styles = new Dictionary<string, string>();
                    Styles = GetStyles(style.Value);
                    t.Styles = Styles;
                    // The float is truncated to int, so a percentage height such as '50%' (0.5)
                    // becomes 0. In a header row that 0 is then raised to 20.
                    trHeight = (int)getTrHight(Styles, "height");
                }
                if (isTh && trHeight <= 18)
                {
                    trHeight = 20;
                }
                t.LineH = trHeight;

                // Cells are the row's direct td and th children in document order; cells of nested
                // tables are not picked up.
                HtmlNodeCollection tds = tr.SelectNodes("./td|./th");
                if (tds == null || tds.Count == 0)
                {
                    tds = tr.SelectNodes("./th");
                }
                List<Td> Cols = new List<Td>();
                // A row without any cells is left out of the result, so every Tr returned here has
                // at least one Td. FillBaseTr therefore never divides widths among zero cells for
                // rows built here.
                if (tds != null && tds.Count > 0)
                {
                    foreach (var td in tds)
                    {
                        Td d = new Td();
                        HtmlAttribute tdStyleAttr = td.Attributes["style"];
                        if (tdStyleAttr != null)
                        {
                            Dictionary<string, string> tdstyle = new Dictionary<string, string>();
                            tdstyle = GetStyles(tdStyleAttr.Value);
                            d.Styles = tdstyle;
                        }
                        //attribute
                        Dictionary<string, string> Attributes = new Dictionary<string, string>();
                        // Only the tdata, format and tindex attributes are copied. The map is
                        // assigned in every case, and is empty when none of them is present.
                        HtmlAttribute tdataAttr = td.Attributes["tdata"];
                        if (tdataAttr != null)
                        {
                            Attributes.Add("tdata", tdataAttr.Value);
                        }

                        HtmlAttribute formatAttr = td.Attributes["format"];
                        if (formatAttr != null)
                        {
                            Attributes.Add("format", formatAttr.Value);
                        }

                        HtmlAttribute tindexAttr = td.Attributes["tindex"];
                        if (tindexAttr != null)
                        {
                            Attributes.Add("tindex", tindexAttr.Value);
                        }

                        d.Attributes = Attributes;

                        if (isTh)
                        {
                            if (d.Styles == null)
                            {
                                d.Styles = new Dictionary<string, string>();
                            }
                            if (!d.Styles.ContainsKey("font-weight"))
                            {
                                d.Styles.Add("font-weight", "bold");
                            }
                            else
                            {
                                d.Styles["font-weight"] = "bold";
                            }
                        }

                        //colspan
                        HtmlAttribute colspanAttr = td.Attributes["colspan"];
                        if (colspanAttr != null)
                        {
                            // Convert.ToInt16 throws on a non-numeric span, which aborts the whole
                            // CreateTable parse. A missing colspan counts as 1, so the colspan
                            // sums in FillBaseTr still count that cell.
                            d.Colspan = Convert.ToInt16(colspanAttr.Value.Trim());
                        }
                        else
                        {
                            d.Colspan = 1;
                        }
                        //rowspan
                        HtmlAttribute rowspanAttr = td.Attributes["rowspan"];
                        if (rowspanAttr != null)
                        {
                            // Rowspan is set only when the attribute is present. FillBaseTr
                            // rejects any row with a cell whose rowspan is above 1 as a base row.
                            d.Rowspan = Convert.ToInt16(rowspanAttr.Value.Trim());
                        }
                        //value
                        d.Value = td.InnerHtml.Trim();
                        
                        //替换br
                        d.Value = d.Value.Replace("<br>", "\n").Replace("<BR>", "\n");
                        // The value keeps any other inner markup. Only the exact tags '<br>' and
                        // '<BR>' were turned into newlines; other spellings of the tag stay as
                        // they are.
                        Cols.Add(d);
                    }
                    t.Cols = Cols;
                    Trs.Add(t);
                }
            }
            return Trs;
        }
        /// <summary>
        /// 填充基础列Tr
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="tablePlus"></param>
        public void FillBaseTr( List<Tr> rows,ref TablePlus tablePlus)
        {
            //判断之前基础列是否含有列合并情况，含有则重置，否则返回避免重复工作
            if (tablePlus.BaseTr != null)
            {
                // When a base row already exists, it is kept unless some row here spans more
                // columns in total than the base row has cells. The loop stops at the first such
                // row; otherwise trcolscount ends as the last row's sum. Example: a base of 4
                // cells with rows summing 3 and 5 stops at 5, so the base is cleared and rebuilt
                // from these rows. An empty rows list leaves 0 and returns at once.
                int colsum = tablePlus.BaseTr.Cols.Count;
                int trcolscount = 0;
                foreach (Tr tr in rows)
                {
                    trcolscount = tr.Cols.Sum(x => x.Colspan);
                    if (trcolscount > colsum)
                    {
                        break;
                    }
                }

                if (colsum >= trcolscount)
                {
                    return;
                }
                else
                {
                    //需要重置tablePlus.BaseTr
                    tablePlus.BaseTr = null;
                }
            }
            //基础列Tr
            foreach (Tr tr in rows)
            {
                // Picks the first row in which no cell has a colspan or rowspan above 1. That row
                // object itself becomes BaseTr, so the width changes below also alter it inside
                // the section's row list.
                List<Td> Cols = tr.Cols;
                bool baseFlag = true;
                foreach (Td td in Cols)
                {
                    if (td.Colspan > 1 || td.Rowspan > 1)
                    {
                        baseFlag = false;
                        break;
                    }
                }
                if (baseFlag)
                {

                    //根据基础Tr进行百分比检查并赋值为100%
                    float baseWidth = 0f;
                    // Only percentage widths count toward the total; pixel or missing widths add
                    // nothing. A total of 100 or more leaves the row's widths untouched.
                    for (int i = 0; i < tr.Cols.Count; i++)
                    {
                        string tdWith = "";
                        if (tr.Cols[i].Styles != null)
                        {
                            tr.Cols[i].Styles.TryGetValue("width",out tdWith);
                        }
                        
                        if (!string.IsNullOrEmpty(tdWith) && tdWith.Contains("%"))
                        {
                            tdWith = tdWith.Replace("%", "");
                            baseWidth += Convert.ToSingle(tdWith);
                        }
                    }
                    //读取基础Tr的百分比进行补足
                    if (baseWidth < 100)
                    {
                        //求差平均分配后最后一次修正
                        float subWidth = 100 - baseWidth;
                        // Every cell, including one that already has a percentage, gets an equal
                        // share of the shortfall, and the last cell takes what float rounding
                        // leaves. Example: widths 50%, none and none give a shortfall of 50 and a
                        // share of about 16.67. The cells end as about 66.67%, 16.67% and 16.67%.
                        float avageWidth = subWidth / tr.Cols.Count;
                        float endWidth = subWidth - avageWidth * (tr.Cols.Count - 1);
                        for (int i = 0; i < tr.Cols.Count; i++)
                        {
                            // A cell with no width, or with a non-percentage width such as
                            // '120px', is set to '0' first, so it ends up with just the share.
                            if (tr.Cols[i].Styles == null)
                            {
                                tr.Cols[i].Styles = new Dictionary<string, string>();
                                tr.Cols[i].Styles.Add("width", "0");
                            }
                            else if (!tr.Cols[i].Styles.ContainsKey("width"))
                            {
                                tr.Cols[i].Styles.Add("width", "0");
                            }
                            else if (!tr.Cols[i].Styles["width"].Contains("%"))
                            {
                                tr.Cols[i].Styles["width"] = "0";
                            }
                            string wStr = tr.Cols[i].Styles["width"].Replace("%", "");
                            float w = Convert.ToSingle(wStr);
                            if (i != tr.Cols.Count - 1)
                            {
                                w += avageWidth;
                            }
                            else
                            {
                                w += endWidth;
                            }
                            tr.Cols[i].Styles["width"] = w + "%";
                        }
                    }
                    tablePlus.BaseTr = tr;
                    break;
                }
            }
            //当全部tr没有基础列，重新创建统一百分比tr
            if (tablePlus.BaseTr == null)
            {
                // Reached when every row has a spanning cell. A synthetic base row is built with
                // as many cells as the widest row's colspan total, and at least one. Each cell has
                // an empty value and colspan 1.
                List<Td> Cols = new List<Td>();
                int colNum = 1;
                foreach (Tr tr in rows)
                {
                    int colsum = tr.Cols.Sum(x => x.Colspan);
                    colNum = colsum > colNum ? colsum : colNum;
                }
                //平均百分比
                int avageWidth = 100 / colNum;
                // Integer division leaves the remainder to the last cell. 3 columns give 33%, 33%
                // and 34%; 7 columns give six cells of 14% and one of 16%.
                int endWidth = 100 - avageWidth * (colNum - 1);
                for (int i = 0; i < colNum; i++)
                {
                    Td td = new Td();
                    td.Colspan = 1;
                    td.Value = "";
                    if (td.Styles == null)
                    {
                        td.Styles = new Dictionary<string, string>();
                    }
                    if (i != colNum - 1)
                    {
                        td.Styles.Add("width", avageWidth + "%");
                    }
                    else
                    {
                        td.Styles.Add("width", endWidth + "%");
                    }
                    Cols.Add(td);
                }
                Tr tr2 = new Tr();
                tr2.Cols = Cols;
                tablePlus.BaseTr = tr2;
            }

        }

        /// <summary>
        /// 创建表格
        /// </summary>
        /// <param name="tableHtml"></param>
        /// <returns></returns>
        public TablePlus CreateTable(string tableHtml)
        {
            // The model is created before the try, so an object is returned even when parsing
            // fails. A document with no table makes the first attribute access throw, and the
            // caller then gets a TablePlus with none of its fields set here.
            TablePlus tablePlus = new TablePlus();
            try
            {
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(tableHtml);
                // The first table in the document; every section and row below comes only from
                // this element.
                HtmlNode table = doc.DocumentNode.SelectSingleNode("//table[1]");
                HtmlAttribute styleAttr = table.Attributes["style"];
                HtmlAttribute tableBorderAttr = table.Attributes["border"];
                //判断是否为模版表格
                HtmlAttribute dataTableTemplate = table.Attributes["dataTableTemplate"];
                // FixFlag is 1 for an ordinary table and 0 when the dataTableTemplate attribute is
                // present, whatever its value.
                if (dataTableTemplate == null)
                {
                    tablePlus.FixFlag = 1;
                }
                else
                {
                    tablePlus.FixFlag = 0;
                }
                //设置style属性值
                if (styleAttr != null)
                {
                    Dictionary<string, string> Styles = GetStyles(styleAttr.Value);
                    tablePlus.Styles = Styles;
                }
                if (tableBorderAttr != null)
                {
                    tablePlus.Border = tableBorderAttr.Value;
                }
                HtmlAttribute widthAttr = table.Attributes["width"];
                if (widthAttr != null)
                {
                    // Only a percentage width is stored, as a fraction where 100% is 1. A pixel or
                    // unitless width leaves Width unset.
                    if (widthAttr.Value.Contains("%"))
                    {
                        //百分比完全占纸张，因此是1
                        tablePlus.Width = Convert.ToSingle(widthAttr.Value.Replace("%", "")) * 0.01f;
                    }
                }

                //获取pageheigt
                string pageheight = "";
                // The page height comes from the document's first div, not from the table. A
                // height in its style wins over a height attribute, and either one sets PageFilter
                // to 0. With no div or no height, PageFilter is 1.
                HtmlNode checkNode = doc.DocumentNode.SelectSingleNode(".//div[1]");
                if (checkNode != null)
                {
                    HtmlAttribute checkAttr = checkNode.Attributes["style"];
                    Dictionary<string, string> checkstyle = GetStyles(checkAttr?.Value ?? "");
                    if (checkstyle.ContainsKey("height"))
                    {
                        pageheight = checkstyle["height"];
                    }
                    else
                    {
                        HtmlAttribute heightAttr = checkNode.Attributes["height"];
                        if (!string.IsNullOrEmpty(heightAttr?.Value))
                        {
                            pageheight = heightAttr?.Value;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(pageheight))
                {
                    tablePlus.PageFilter = 0;
                }
                else
                {
                    tablePlus.PageFilter = 1;
                }

                //解析thead
                HtmlNode thead = table.SelectSingleNode("./thead[1]");
                if (thead != null)
                {
                    Thbf Thead = new Thbf();
                    HtmlAttribute theadStyleAttr = thead.Attributes["style"];
                    if (theadStyleAttr != null)
                    {
                        Dictionary<string, string> theadstyle = GetStyles(theadStyleAttr.Value);
                        Thead.Styles = theadstyle;
                    }
                    HtmlNodeCollection trs = thead.SelectNodes("./tr");
                    List<Tr> trss = getValuesPlus(trs, true);
                    FillBaseTr(trss, ref tablePlus);
                    Thead.Rows = trss;
                    tablePlus.Thead = Thead;
                }
                //解析body
                HtmlNode tbody = table.SelectSingleNode("./tbody[1]");
                // Tbody is assigned to tablePlus only when a tbody element exists or the table has
                // direct tr children.
                Thbf Tbody = new Thbf();
                if (tbody != null)
                {
                    HtmlAttribute tbodyStyleAttr = tbody.Attributes["style"];
                    if (tbodyStyleAttr != null)
                    {
                        Dictionary<string, string> tbodystyle = GetStyles(tbodyStyleAttr.Value);
                        Tbody.Styles = tbodystyle;
                    }
                    HtmlNodeCollection tbodyTrs = tbody.SelectNodes("./tr");
                    List<Tr> tbodyValues = getValuesPlus(tbodyTrs, false);
                    FillBaseTr(tbodyValues, ref tablePlus);
                    Tbody.Rows = tbodyValues;
                    tablePlus.Tbody = Tbody;
                }
                else
                {
                    //以表格为模版的
                    HtmlNodeCollection tbodyTrs = table.SelectNodes("./tr");
                    // Direct tr children of the table are treated as body rows when there is no
                    // tbody. If there are none, the body is not assigned.
                    if (tbodyTrs != null)
                    {
                        List<Tr> tbodyValues = getValuesPlus(tbodyTrs);
                        FillBaseTr(tbodyValues, ref tablePlus);
                        Tbody.Rows = tbodyValues;
                        tablePlus.Tbody = Tbody;
                    }
                }
                //解析tfoot
                HtmlNode tfoot = table.SelectSingleNode("./tfoot[1]");
                if (tfoot != null)
                {
                    Thbf Tfoot = new Thbf();
                    HtmlAttribute tableStyleAttr = table.Attributes["style"];
                    if (tableStyleAttr != null)
                    {
                        Dictionary<string, string> tfootstyle = GetStyles(tableStyleAttr.Value);
                        Tfoot.Styles = tfootstyle;
                    }
                    // Unlike thead and tbody, tfoot rows are gathered from all of its descendants.
                    // Tfoot is assigned even when no rows are found, and its Rows are then left
                    // unset.
                    HtmlNodeCollection trs = tfoot.SelectNodes(".//tr");
                    if (trs != null)
                    {
                        List<Tr> trss = getValuesPlus(trs);
                        FillBaseTr(trss, ref tablePlus);
                        Tfoot.Rows = trss;
                    }
                    tablePlus.Tfoot = Tfoot;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, followed by the full input HTML; the stack
                // trace is not recorded.
                logger.Error("Create table error:" + ex.Message + Environment.NewLine + "Table string:" + tableHtml);
            }
            return tablePlus;
        }
    }
}
