/*
 * Turns an HTML fragment into a Table object for printing table-style forms. procssHtmlTable loads
 * the HTML and copies the first div's inline style into the table's styles. It then passes the
 * first table's header, body and footer rows to setValues, each with a section code. setValues
 * fills that section with three parallel lists: per-row styles and first-row cell styles from
 * GetStyleList (built on GetStyles), and per-row cell text from getColumVs.
 */
using HtmlAgilityPack;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd.htmlTable;
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd
{
    /// <summary>
    /// 解析表格型服务表单的数据
    /// </summary>
    internal class AnalysisHtml
    {



        /// <summary>
        /// 取Style样式
        /// </summary>
        /// <param name="styleStr"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetStyles(string styleStr)
        {
            // Parses an inline CSS string into property/value pairs. Only each whole entry is
            // trimmed, so "color: red; width:10px" yields color → " red" (leading space kept) and
            // width → "10px".
            var styString = styleStr.Split(';');
            Dictionary<string, string> styles = new Dictionary<string, string>();
            for (var i = 0; i <= styString.Length - 1; i++)
            {
                if (!string.IsNullOrEmpty(styString[i]))
                {
                    var ss = styString[i].Trim().Split(':');
                    // An entry with no colon, or with more than one (such as a value holding a URL
                    // with a scheme), is dropped.
                    if (ss.Length == 2)
                    {
                        // A property repeated in the same string makes Add throw
                        // ArgumentException.
                        styles.Add(ss[0], ss[1]);
                    }
                }
            }
            return styles;
        }
        /// <summary>
        /// 获得Items的StyleStr
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private List<Dictionary<string, string>> GetStyleList(HtmlNodeCollection items)
        {
            List<Dictionary<string, string>> rtn = new List<Dictionary<string, string>>();
            if (items != null)
            {
                foreach (HtmlNode node in items)
                {
                    var itemStyleStr = new Dictionary<string, string>();
                    HtmlAttribute style = node.Attributes["style"];
                    // Every node gets an entry, so list positions follow node positions. An
                    // unstyled node's entry holds only its colspan and rowspan, if any.
                    if (style != null)
                    {
                        itemStyleStr = GetStyles(style.Value);
                    }
                    // The dictionary is added before colspan and rowspan are put in. Because the
                    // list holds the same reference, those later keys still appear in the list
                    // entry.
                    rtn.Add(itemStyleStr);
                    var colspan = node.Attributes["colspan"];
                    if (colspan != null)
                    {
                        // If the style string already had a colspan or rowspan property, the
                        // matching Add throws on the duplicate key.
                        itemStyleStr.Add("colspan", colspan.Value);
                    }
                    var rowspan = node.Attributes["rowspan"];
                    if (rowspan != null)
                    {
                        itemStyleStr.Add("rowspan", rowspan.Value);
                    }
                }
            }
            return rtn;
        }
        /// <summary>
        /// 获得表格的所有纵向的内容
        /// </summary>
        /// <param name="trs"></param>
        /// <returns></returns>
        private List<List<string>> getColumVs(HtmlNodeCollection trs)
        {
            //里层的数组为行，外层为列
            var rtn = new List<List<string>>();
            if (trs != null)
            {
                // Builds one inner list per row, holding the trimmed text of its direct td and th
                // cells in document order. A row with no cells still gets an empty list, so
                // indexes stay aligned with the tr collection and its style list.
                foreach (HtmlNode node in trs)
                {
                    var tds = new List<string>();
                    var cs = node.SelectNodes("./td|./th");
                    if (cs != null)
                    {
                        foreach (HtmlNode c in cs)
                        {
                            // InnerText includes the text of nested elements, so a cell holding
                            // markup yields its flattened text.
                            tds.Add(c.InnerText.Trim());
                        }
                    }
                    rtn.Add(tds);
                }
            }

            return rtn;
        }
        /// <summary>
        /// 解析表格模式的html
        /// </summary>
        /// <param name="tableHtml"></param>
        public TELVOVIO.OpenCloudPrint.PrintClient.Processd.htmlTable.Table procssHtmlTable(string tableHtml)
        {
            var table = new TELVOVIO.OpenCloudPrint.PrintClient.Processd.htmlTable.Table();
            HtmlDocument doucment = new HtmlDocument();
            doucment.LoadHtml(tableHtml);
            // SelectSingleNode with //div[1] returns the first div in document order. With no div,
            // the table keeps its default styles.
            HtmlNode div = doucment.DocumentNode.SelectSingleNode("//div[1]");
            if (div != null)
            {
                //取到style
                HtmlAttribute style = div.Attributes["style"];
                if (style != null)
                {
                    Dictionary<string, string> styles = GetStyles(style.Value);
                    table.TableStyes = styles;
                }
            }
            // The input must contain a table element; if none exists, mytable is null and the next
            // SelectNodes call throws.
            var mytable = doucment.DocumentNode.SelectSingleNode("//table[1]");
            // Only mytable's own sections are read, and only its first header row. Rows written
            // directly under the table, without a tbody, are body rows.
            var theadTrs = mytable.SelectNodes("./thead[1]/tr[1]");
            if (theadTrs != null)
            {
                // Section codes are 1 header, 2 body and 3 footer. HtmlAgilityPack returns null
                // rather than an empty collection when nothing matches, so each null check skips a
                // missing section.
                setValues(table, theadTrs, 1);
            }
            var tbodyTrs = mytable.SelectNodes("./tbody[1]/tr|./tr");
            if (tbodyTrs != null)
            {
                setValues(table, tbodyTrs, 2);
            }
            var tfootTrs = mytable.SelectNodes("./tfoot[1]/tr");
            if (tfootTrs != null)
            {
                setValues(table, tfootTrs, 3);
            }
            return table;
        }
        /// <summary>
        /// 给表格对象设置值
        /// </summary>
        /// <param name="table"></param>
        /// <param name="trs"></param>
        /// <param name="type"></param>
        private Table setValues(Table table, HtmlNodeCollection trs, int type)
        {
            //行样式集合
            var trStyles = GetStyleList(trs);

            //本行的td 
            var tds = trs[0].SelectNodes(".//td");
            // Cell styles come from the first row only. The .//td path also matches cells of
            // tables nested in that row, and th is used only when the row has no td at all.
            if (tds == null || tds.Count == 0)
            {
                tds = trs[0].SelectNodes(".//th");
            }
            //td的样式集合
            var tdStyles = GetStyleList(tds);
            var trValues = getColumVs(trs);
            // Any code other than 1, 2 or 3 computes the lists but leaves the table unchanged.
            if (type == 1)
            {
                table.TheadTrStyles = trStyles;
                table.TheadStyles = tdStyles;
                table.TheadRows = trValues;
            }
            else if (type == 2)
            {
                table.TbodyTrStyles = trStyles;
                table.TbodyStyles = tdStyles;
                table.TbodyRows = trValues;
            }
            else if (type == 3)
            {
                table.TfootTrStyles = trStyles;
                table.TfootStyles = tdStyles;
                table.TfootRows = trValues;
            }
            return table;
        }
    }
}
