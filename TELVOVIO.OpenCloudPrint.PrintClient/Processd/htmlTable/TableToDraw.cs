/*
 * Parses table HTML into a Table of strings and style maps. procssHtmlTable runs setValues for
 * thead, tbody and tfoot in turn. For each section found, setValues reads row and cell styles from
 * its first tr and cell text from every tr, then stores them in that section's properties. All
 * parsing uses regexes and string splits, so the attribute forms noted below must hold in the
 * input.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd.htmlTable
{/// <summary>
 /// table转打印数据
 /// </summary>
    class TableToDraw
    {

        /// <summary>
        /// 解析出thead、tbody、tfoot三部分的样式和数据
        /// </summary>
        /// <param name="tableHtml"></param>
        /// <returns></returns>
        public Table procssHtmlTable(string tableHtml)
        {
            Table table = new Table();
            string theadReg = "<thead.*?[\\s\\S]+?</thead>";
            // Codes 1, 2 and 3 select the thead, tbody and tfoot properties; setValues changes the
            // given Table in place.
            setValues(table, tableHtml, theadReg, 1);
            string tbodyReg = "<tbody.*?[\\s\\S]+?</tbody>";
            setValues(table, tableHtml, tbodyReg, 2);
            string tfootReg = "<tfoot.*?[\\s\\S]+?</tfoot>";
            setValues(table, tableHtml, tfootReg, 3);
            return table;




        }



        private Table setValues(Table table, string tableHtml, string regex, int type)
        {
            Regex sectionRegex = new Regex(regex, RegexOptions.Singleline);
            Match sectionMatch = sectionRegex.Match(tableHtml);

            string str = sectionMatch.Value;

            // An absent section leaves its three properties null rather than empty.
            if (!string.IsNullOrEmpty(str))
            {
                Regex regexTrPlus = new Regex(@"<tr.*?[\s\S]+?</tr>", RegexOptions.Singleline);
                MatchCollection mcTrPlus = regexTrPlus.Matches(str);
                //需转实体
                string firsttr = mcTrPlus[0].Value;

                // The section must contain a tr, since the first match is indexed directly; styles
                // of later rows are not read.
                List<Dictionary<string, string>> trStyles = getTrStyels(firsttr);
                List<Dictionary<string, string>> tdStyles = getStylesNew(firsttr);
                List<List<string>> trValues = getColumVs(mcTrPlus);

                // Any other type code parses the section but stores nothing.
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
            }
            return table;
        }

        //暂时不考虑标签类型 只抽出数据
        private List<List<string>> getColumVs(MatchCollection mc)
        {
            string regTd = "<td.*?[\\s\\S]+?</td>";
            string spanRegTd = ">.*?[\\s\\S]+?</td>";

            string regTh = "<th.*?[\\s\\S]+?</th>";
            string spanRegTh = ">.*?[\\s\\S]+?</th>";
            List<List<string>> listOfColumValues = new List<List<string>>();

            foreach (Match m in mc)
            {//每一tr
                List<string> rowColumValues = new List<string>();

                string rowTr = m.Value;

                Regex regexTd = new Regex(regTd, RegexOptions.Singleline);
                MatchCollection mcTds = regexTd.Matches(rowTr);
                // A row is read as th cells only when it has no td at all, so a row mixing both
                // yields just its td cells.
                if (mcTds.Count == 0)
                {//th

                    regexTd = new Regex(regTh, RegexOptions.Singleline);
                    mcTds = regexTd.Matches(rowTr);
                }
                foreach (Match td in mcTds)
                {//每一个td
                    Regex spanreg = new Regex(spanRegTd, RegexOptions.Singleline);
                    string str = "";
                    if (spanreg.IsMatch(td.Value))
                    {
                        // For <td style="x">Foo</td> the match is >Foo</td; removing '>' leaves
                        // Foo</td and removing "</td" leaves Foo. Markup inside a cell stays,
                        // minus its '>' characters.
                        str = spanreg.Match(td.Value).Value.Replace("\t", "").Replace("\n", "").Replace(">", "").Replace("</td", "").Trim();

                    }
                    else
                    {
                        // Reached for th cells, which hold no "</td>"; the same clean-up runs with
                        // "</th".
                        Regex spanregh = new Regex(spanRegTh, RegexOptions.Singleline);

                        str = spanregh.Match(td.Value).Value.Replace("\t", "").Replace("\n", "").Replace(">", "").Replace("</th", "").Trim();
                    }
                    rowColumValues.Add(str);
                }

                listOfColumValues.Add(rowColumValues);
            }
            return listOfColumValues;
        }


        /// <summary>
        /// Takes the first "height" text anywhere in the row, cell styles included, up to the next
        /// ';'. For height:30px; the split gives height:30px and an empty tail, which is skipped,
        /// so the map is {height: 30px}.
        /// </summary>
        private List<Dictionary<string, string>> getTrStyels(string firstRow)
        {
            List<Dictionary<string, string>> trStyles = new List<Dictionary<string, string>>();

            string trRegstyles = "height.*?[\\s\\S]+?;";

            Regex regexTd = new Regex(trRegstyles, RegexOptions.Singleline);
            if (regexTd.IsMatch(firstRow))
            {
                Match m = regexTd.Match(firstRow);
                string strStyle = m.Value;
                string[] styles = strStyle.Split(';');
                Dictionary<string, string> oneDic = new Dictionary<string, string>();
                for (int i = 0; i < styles.Length - 1; i++)
                {
                    string[] style = styles[i].Split(':');
                    oneDic.Add(style[0], style[1]);
                }
                trStyles.Add(oneDic);



            }

            return trStyles;
        }
        //type 合并单元格标示 1为 合并列 2 为合并行
        private Dictionary<string, string> getSpan(string td, int type)
        {
            // For colspan="2" the match is colspan="2"; the part after '=' is "2" in quotes, and
            // the Substring strips both quotes. No attribute, or a type other than 1 or 2, gives
            // an empty map.
            Dictionary<string, string> oneDic = new Dictionary<string, string>();
            string spanType = "";
            string trRegstyles = "";
            if (type == 1)
            {
                trRegstyles = "colspan.*?[\\s\\S]+?\".*?\"";
                spanType = "colspan";
            }
            else if (type == 2)
            {
                trRegstyles = "rowspan.*?[\\s\\S]+?\".*?\"";
                spanType = "rowspan";
            }

            Regex regexTd = new Regex(trRegstyles, RegexOptions.Singleline);
            Match m = regexTd.Match(td);
            string strStyle = m.Value;
            if (!string.IsNullOrEmpty(strStyle))
            {
                string[] styles = strStyle.Split('=');
                oneDic.Add(spanType, styles[1].Substring(1, styles[1].Length - 2));
            }


            return oneDic;
        }


        private List<Dictionary<string, string>> getStylesNew(string firstRow)
        {
            // One map per cell opening tag in the first row, matched from "<td" (or "<th" when no
            // td exists) to the first '>'.
            List<Dictionary<string, string>> headertds = new List<Dictionary<string, string>>();

            string tdRegexstr = @"<td.*?[\s\S]+?>";
            Regex regexTd = new Regex(tdRegexstr, RegexOptions.Singleline);
            MatchCollection mcTds = regexTd.Matches(firstRow);
            if (mcTds.Count == 0)
            {
                tdRegexstr = @"<th.*?[\s\S]+?>";
                regexTd = new Regex(tdRegexstr, RegexOptions.Singleline);
                mcTds = regexTd.Matches(firstRow);
            }
            foreach (Match m in mcTds)
            {
                var all = m.Value;

                string regStyle = @"style=.*?[\s\S]+?>";
                Regex regexTd2 = new Regex(regStyle, RegexOptions.Singleline);
                Match m2 = regexTd2.Match(all);
                // Each tag must carry a style attribute closed by a quote and '>':
                // style="width:50px;text-align:center;"> becomes width:50px;text-align:center;
                // once the leading quote and the final two characters are cut.
                string[] styles = m2.Value.Split('=');
                string styleValue = styles[1].Substring(1, styles[1].Length - 3);
                string[] allStreles = styleValue.Split(';');
                Dictionary<string, string> oneDic = new Dictionary<string, string>();
                // The piece after the last ';' is skipped, so a declaration without a trailing ';'
                // is dropped. Names and values are not trimmed, and a repeated name makes Add
                // throw.
                for (int i = 0; i < allStreles.Length - 1; i++)
                {
                    string[] style = allStreles[i].Split(':');
                    oneDic.Add(style[0], style[1]);
                }

                // colspan and rowspan values from the whole tag join the same map under those
                // keys.
                oneDic = oneDic.Concat(getSpan(all, 1)).ToDictionary(k => k.Key, v => v.Value);
                oneDic = oneDic.Concat(getSpan(all, 2)).ToDictionary(k => k.Key, v => v.Value);
                headertds.Add(oneDic);




            }
            return headertds;
        }


        private List<Dictionary<string, string>> getStyles(string firstRow)
        {
            // Reads cell styles from text rather than tags: each run of width, text-align and
            // font-size declarations, in that order and each ending in ';', becomes one map.
            List<Dictionary<string, string>> headertds = new List<Dictionary<string, string>>();


            string trRegstyles = "width.*?[\\s\\S]+?;text-align.*?[\\s\\S]+?;font-size.*?[\\s\\S]+?;";

            Regex regexTd = new Regex(trRegstyles, RegexOptions.Singleline);
            MatchCollection mcTds = regexTd.Matches(firstRow);
            foreach (Match m in mcTds)
            {
                var all = m.Value;
                string[] styles = all.Split(';');

                Dictionary<string, string> oneDic = new Dictionary<string, string>();
                for (int i = 0; i < styles.Length - 1; i++)
                {
                    string[] style = styles[i].Split(':');
                    oneDic.Add(style[0], style[1]);
                }
                headertds.Add(oneDic);
            }
            return headertds;
        }
    }
}
