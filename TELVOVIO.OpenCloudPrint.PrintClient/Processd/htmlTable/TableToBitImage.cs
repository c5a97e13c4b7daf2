/*
 * Cuts a table's HTML into pages by row count and makes one bitmap per page. getHtmlsByP finds the
 * thead, tbody and tfoot with lazy regexes and splits the tbody into tr elements. It groups those
 * rows into pages sized from the height and wraps each group in a body holding the markup that
 * precedes the table sections. getBitmap calls it and builds one bitmap per page string.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd.htmlTable
{
    /// <summary>
    /// 生成打印数据为bitmap
    /// </summary>
    class TableToBitImage
    {
        /// <summary>
        /// 按高度切分html
        /// </summary>
        /// <param name="height"> 切分高度 </param>
        /// <param name="tableHtml"></param>
        /// <returns></returns>
        public List<string> getHtmlsByP(int height, string tableHtml)
        {

            //thead 只拼在第一页，tfoot 只拼在最后一页
            Regex regexThead = new Regex(@"<thead.*?[\s\S]+?</thead>", RegexOptions.Singleline);
            // Each lazy pattern stops at the first closing tag, so only the first thead, tfoot or
            // tbody is used; a missing section yields an empty Value.
            Match mTheadMatch = regexThead.Match(tableHtml);

            string theadHtml = mTheadMatch.Value;
            // The text before thead, such as the opening table tag, is repeated on every page.
            // Without a thead the failed match has index 0, so this is empty and the fallback
            // below takes the text before tbody instead.
            string firtTableHtml = tableHtml.Substring(0, mTheadMatch.Index);


            Regex regexTfoot = new Regex(@"<tfoot.*?[\s\S]+?</tfoot>", RegexOptions.Singleline);
            Match mTfootMatch = regexTfoot.Match(tableHtml);

            string tFootHtml = mTfootMatch.Value;

            Regex regexTbody = new Regex(@"<tbody.*?[\s\S]+?</tbody>", RegexOptions.Singleline);
            Match mTbodyMatch = regexTbody.Match(tableHtml);
            string tbodyHtml = mTbodyMatch.Value;

            if (string.IsNullOrEmpty(firtTableHtml))
                firtTableHtml = tableHtml.Substring(0, mTbodyMatch.Index);

            /*
                1  先明确 数据格式  每一页 是一个height的div ，div里面是 一个table。
                2  正常的数据数  bitmap可以直接填充  特殊数据没法定义格式,则按行进行切割
                3 是因为 有时候不确定 html能打印多少数据 只能按行来切分  实际测试  按25高度切分 定义的height是280
                4 拆分为多个bitmap 的时候，会有空白页，原因是计算多了1页，减去1即可 这就分页时候 无法保证 thead 和  tfoot 所以只能用Html 方式实现
                 
            */

            Regex regexTrPlus = new Regex(@"<tr.*?[\s\S]+?</tr>", RegexOptions.Singleline);
            MatchCollection mcTrPlus = regexTrPlus.Matches(tbodyHtml);//先按行切割 获得多个tr
            List<string> listTr = new List<string>();
            foreach (Match m in mcTrPlus)
            {
                listTr.Add(m.Value);
            }
            int recordNum = mcTrPlus.Count;//记录数
                                           //每页应该打印行数
            int pageCountP = height / 25 - 1;
            pageCountP = pageCountP == 0 ? 1 : pageCountP;
            List<List<string>> aPageHtml = new List<List<string>>();

            int sPcount = pageCountP;
            // sPcount is the end index of the current page, so Take then Skip yields rows i to
            // i+pageCountP-1; 23 rows at 10 per page give pages of 10, 10 and 3. A tbody with no
            // tr gives no pages and an empty list.
            for (int i = 0; i < recordNum; i += pageCountP)
            {
                List<string> aRowPlus = new List<string>();

                aRowPlus = listTr.Take(sPcount).Skip(i).ToList();
                sPcount += pageCountP;
                aPageHtml.Add(aRowPlus);
            }
            List<string> htmlss = new List<string>();
            for (int i = 0; i < aPageHtml.Count; i++)
            {
                string aPageHtmlO = "<body style=\"margin: 0 0 0 0; \">";
                aPageHtmlO += firtTableHtml;
                if (i == 0)
                {
                    aPageHtmlO += theadHtml;
                }
                List<string> sc = aPageHtml[i];
                aPageHtmlO += "<tbody>";
                for (int j = 0; j < sc.Count; j++)
                {
                    aPageHtmlO += sc[j];
                }
                aPageHtmlO += "</tbody>";
                // A single page is both first and last, so it gets both the thead and the tfoot.
                if (i == aPageHtml.Count - 1)
                {
                    aPageHtmlO = aPageHtmlO + tFootHtml + "</table></ div >"; ;

                }
                else
                {
                    aPageHtmlO += "</table></ div >";
                }
                aPageHtmlO += "</body>";
                htmlss.Add(aPageHtmlO);
            }
            return htmlss;
        }
        /// <summary>
        /// One width-by-height bitmap is created for each page string, and the same height also
        /// sets the rows per page.
        /// </summary>
        public List<Bitmap> getBitmap(int width, int height, string tableHtml)
        {
            var aPageHtml = getHtmlsByP(height, tableHtml);
            List<Bitmap> bitmaps = new List<Bitmap>();


            foreach (var ss in aPageHtml)
            {
                Bitmap b = new Bitmap(width, height);
                bitmaps.Add(b);
            }

            return bitmaps;
        }
    }
}
