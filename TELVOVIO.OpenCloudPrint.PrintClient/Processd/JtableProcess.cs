/*
 * Estimates how many printed pages a table described by a JSON layout will take. The constructor
 * fixes the page geometry and the Graphics used for measuring. CalTablePageSize is the entry
 * point: it measures the header, footer and summary blocks, then walks the data rows while
 * tracking the space left on the current page. Each row's height comes from AutoCalcTrHeight,
 * which stacks cell children and asks CalcTextHeight to measure text. The whiteSpace field is set
 * inside CalTablePageSize and read by CalcTextHeight, so text is measured for wrapping only during
 * that call.
 */
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Linq;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd
{
    public class JtableProcess
    {
        /// <summary>
        /// Table JToken数据对象
        /// </summary>
        private JToken Table;
        /// <summary>
        /// 画布
        /// </summary>
        private Graphics g;

        /// <summary>
        /// 表头高度
        /// </summary>
        private float HeaderHeight = 0;

        /// <summary>
        /// 表格底栏高度
        /// </summary>
        private float FooterHeight = 0;

        /// <summary>
        /// 页面高度
        /// </summary>
        private float PageHeight = 0;
        /// <summary>
        /// 一页的页头高度
        /// </summary>
        private float PageHeaderHeight = 0;

        /// <summary>
        /// 一页的页尾高度
        /// </summary>
        private float PageFooterHeight = 0;
        /// <summary>
        /// Copied from the table's whiteSpace property at the start of CalTablePageSize. Only
        /// "pre-wrap" makes CalcTextHeight measure text instead of using the design height.
        /// </summary>
        private string whiteSpace = "";

        /// <summary>
        /// 实例化
        /// </summary>
        /// <param name="jtable"></param>
        /// <param name="ga"></param>
        /// <param name="pageHeight"></param>
        /// <param name="pageHeaderHeight"></param>
        /// <param name="pageFooterHeight"></param>
        public JtableProcess(JToken jtable, Graphics ga, float pageHeight, float pageHeaderHeight, float pageFooterHeight)
        {
            this.Table = jtable;
            this.PageHeight = pageHeight;
            // A page height of 0 falls back to the table's own height. If that key is missing too,
            // Convert.ToSingle of a null string gives 0.
            if (this.PageHeight == 0)
            {
                this.PageHeight = Convert.ToSingle(jtable["height"]?.ToString());
            }
            this.PageHeaderHeight = pageHeaderHeight;
            this.PageFooterHeight = pageFooterHeight;
            this.g = ga;
        }

        /// <summary>
        /// 计算表格要分几页，
        /// 1.表头每页都要打印
        /// 2.表底，可选每页都打印
        /// 3.某个多行数据的行，不能跨页，特殊情况：因为行highth太大，超出一个页面无法容纳，该行可跨页
        /// 4.从中途分页时，保证其页头能正常，不用计算，磨具printarea控制
        /// 表格的高度要按象素来计算计你 重点计算出文字区域达到的行高，比如用固定的一行高度
        /// </summary>
        /// <returns></returns>
        public int CalTablePageSize()
        {
            // Starts at 1, so a null table or an empty lists array still counts as one page.
            int pageCount = 1;
            float height = 0;
            if (Table != null)
            {
                // The lists key must hold an array of rows, each row an array of cell objects. If
                // the key is missing, lists is null and the row loop below throws.
                var lists = (JArray)Table["lists"];
                //表头数据
                var headers = new JArray();
                if (!string.IsNullOrEmpty(Table["headers"]?.ToString()))
                {
                    headers = (JArray)Table["headers"];
                }
                //表尾数据
                var footers = new JArray();
                if (!string.IsNullOrEmpty(Table["footers"]?.ToString()))
                {
                    footers = (JArray)Table["footers"];
                }
                //分页汇总行
                var summaryRow = new JArray();
                if (!string.IsNullOrEmpty(Table["summaryRow"]?.ToString()))
                {
                    summaryRow = (JArray)Table["summaryRow"];
                }
                //表格相对于body的顶边距
                float top = Convert.ToSingle(Table["top"]);
                //是否显示表头
                bool showHeader = Table["hideHeader"]?.ToString().ToLower() == "false";
                //是否显示表尾
                bool showFooter = Table["hideFooter"]?.ToString().ToLower() == "false";
                //是否显示汇总行
                bool showSummary = Table["hideSummary"]?.ToString().ToLower() == "false";
                //是否多页显示表头
                bool headerAlwaysRender = Table["headerAlwaysRender"]?.ToString().ToLower() == "true";
                //是否多页显示表尾
                bool footerAlwaysRender = Table["footerAlwaysRender"]?.ToString().ToLower() == "true";

                whiteSpace = Table["whiteSpace"]?.ToString();
                height = Convert.ToSingle(Table["height"]?.ToString());
                //计算表头尺寸
                float headerTotal = 0;
                //计算表尾尺寸
                float footerTotal = 0;
                //计算汇总行尺寸
                float summaryTotal = 0;
                //一页的高度减去页眉，页尾高度
                float perPageHeight = 0;

                #region 计算表头高度 每页都要，对多行自动计算表头高度
                if (showHeader && headers != null)
                {
                    foreach (var item in headers)
                    {
                        var itemArray = (JArray)item;
                        //计算表头行高
                        float trHeight = UnitTransform.StrDataTransToPrintUnit(itemArray.OrderByDescending(a => a["height"]).FirstOrDefault()["height"]?.ToString());
                        trHeight = AutoCalcTrHeight(g, trHeight, itemArray,true);
                        headerTotal += trHeight;
                    }
                }
                #endregion

                #region 计算表尾高度 行数可根据配置的参数、自动设置每页不在后面插入行
                if (showFooter && footers != null)
                {
                    //行数可根据配置的参数、自动设置每页不在后面插入行
                    foreach (var item in footers)
                    {
                        var itemArray = (JArray)item;
                        //计算表尾行高
                        float trHeight = UnitTransform.StrDataTransToPrintUnit(itemArray.OrderByDescending(a => a["height"]).FirstOrDefault()["height"]?.ToString());
                        trHeight = AutoCalcTrHeight(g, trHeight, itemArray);
                        footerTotal += trHeight;
                    }
                }
                #endregion

                #region 计算分页汇总行高度
                if (showSummary && summaryRow != null)
                {
                    foreach (var item in summaryRow)
                    {
                        var itemArray = (JArray)item;
                        //计算汇总行行高
                        float trHeight = UnitTransform.StrDataTransToPrintUnit(itemArray.OrderByDescending(a => a["height"]).FirstOrDefault()["height"]?.ToString());
                        trHeight = AutoCalcTrHeight(g, trHeight, itemArray);
                        summaryTotal += trHeight;
                    }
                }

                #endregion
                //第一页的可用空间高度
                perPageHeight = height - PageFooterHeight - headerTotal;
                if (footerAlwaysRender)
                {
                    perPageHeight -= footerTotal;
                }
                //针对数据列表计算
                foreach (var item in lists)
                {
                    //计算数据行行高
                    var itemArray = (JArray)item;
                    float trHeight = UnitTransform.StrDataTransToPrintUnit(itemArray.OrderByDescending(a => a["height"]).FirstOrDefault()["height"]?.ToString());

                    trHeight = AutoCalcTrHeight(g, trHeight, itemArray);

                    height += trHeight;//sum行高                   
                    //累计当前行的高度与高度最大比较，如果超出当前页的空闲空间，就另起一页
                    if (perPageHeight > trHeight)
                    {
                        perPageHeight = perPageHeight - trHeight;
                    }
                    else
                    {
                        // A later page holds the page height less the page header, page footer and
                        // a fixed 20, then less each block that repeats. Example: 1000 − 50 − 50 −
                        // 20 = 880, a repeating 40 header leaves 840, and a 100 row leaves 740.
                        perPageHeight = PageHeight - PageHeaderHeight - PageFooterHeight - 20;

                        if (headerAlwaysRender)
                        {
                            perPageHeight -= headerTotal;
                        }
                        if (footerAlwaysRender)
                        {
                            perPageHeight -= footerTotal;
                        }
                        pageCount++;
                        // A row taller than a whole page drives the remainder negative, which
                        // forces the next row onto a new page too.
                        perPageHeight = perPageHeight - trHeight;
                    }
                }
                //如果最后一页剩余的空间，不够放汇总行了，另起一页
                if (perPageHeight - summaryTotal < 0)
                {
                    pageCount++;
                }
                else
                {
                    //如果最后一页剩余的空间，不够放表尾了，另起一页
                    if (footerAlwaysRender == false && perPageHeight - summaryTotal-footerTotal < 0)
                    {
                        pageCount++;
                    }
                }
            }
            return pageCount;
        }

        /// <summary>
        /// 计算表格td列的高度 最后返回这行的最大高度值 
        /// 一列文字大，单行撑开td的高度，文字行间距line-height 文字上下的margin等样式影响高度
        /// 但单列的高度要与其所在行的高度one row height保持一致
        /// </summary>
        /// <param name="g">画板</param>
        /// <param name="trHeight">行高度</param>
        /// <param name="tds">列数据对象数组</param>
        /// <returns></returns>
        private float AutoCalcTrHeight(Graphics g, float trHeight, JArray tds, bool isTableHeader = false)
        {
            // Each element of tds is cast to JObject. Within a cell the children are stacked, so
            // their heights add up. Across cells, the tallest stack is compared with the incoming
            // trHeight and the larger wins.
            foreach (JObject item in tds)
            {
                //储存一行中的最大高度，用来把td内同行中的所有元素的高度设置相同，这样务真才能体现出表格的样式
                float theMaxCellHigth = 0;
                // The cell width becomes the wrap width when its text children are measured.
                float tdWidth = UnitTransform.StrDataTransToPrintUnit(item["width"]?.ToString());
                if (item.ContainsKey("children") && item["children"].Type == JTokenType.Array)
                {
                    // Parsing the children's JSON text builds a separate copy. The alias written
                    // into value below therefore changes only what is measured, not the caller's
                    // table data.
                    JArray _children = JArray.Parse(item["children"].ToString());
                    foreach (JObject child in _children)
                    {
                        //单元格子项的类型
                        string itemType = child["type"].ToString();
                        //单元格子项的高度
                        float itemHeight = UnitTransform.StrDataTransToPrintUnit(child["height"]?.ToString());
                        if (!string.IsNullOrEmpty(itemType) && (itemType == "text" || itemType == "jtext"))
                        {
                            //表头打印时，用value没值时，用alias替换一下
                            if (isTableHeader && string.IsNullOrEmpty(child["value"]?.ToString()))
                            {
                                child["value"] = child["alias"];
                            }
                            // Text children use the measured height, while other children keep
                            // their design height. A cell without a children array adds 0 and
                            // cannot raise the row.
                            itemHeight = CalcTextHeight(g, child, tdWidth);
                        }
                        theMaxCellHigth = theMaxCellHigth + itemHeight;
                    }
                }
                trHeight = trHeight > theMaxCellHigth ? trHeight : theMaxCellHigth;
            }
            return trHeight;
        }
        /// <summary>
        /// 计算文字占用的高度 不足使用设计之后的高度，超出使用计算之后的高度
        /// </summary>
        /// <param name="g"></param>
        /// <param name="jo"></param>
        /// <param name="tdWidth"></param>
        /// <returns></returns>
        private float CalcTextHeight(Graphics g, JObject jo, float tdWidth)
        {
            float height = 0;
            float designHeight = UnitTransform.StrDataTransToPrintUnit(jo["height"]?.ToString());
            Font font;
            StringFormat sf;
            //文本为空 返回配置高度
            if (string.IsNullOrEmpty(jo["value"]?.ToString()))
                return designHeight;
            height = designHeight;
            //单行文本情况
            //多行文本情况
            if (whiteSpace == "pre-wrap")

            {
                string value = jo["value"]?.ToString();
                //作为cell中的一个子元素来看 字体样式
                string fontFamily = string.IsNullOrEmpty(jo["fontFamily"]?.ToString()) ? "微软雅黑" : jo["fontFamily"]?.ToString();
                // Missing font settings fall back to a default family, size 4 and regular weight.
                // Only the exact value "bold" makes the font bold.
                float fontSize = string.IsNullOrEmpty(jo["fontSize"]?.ToString()) ? 4 : UnitTransform.StrDataTransToPrintUnit(jo["fontSize"].ToString()) - 1.57f;
                string fontWeight = string.IsNullOrEmpty(jo["fontWeight"]?.ToString()) ? "normal" : jo["fontWeight"]?.ToString();
                //alignItems决定元素在其父容器的交叉轴上排列，该属性的取值是一个字符串，所以begin值为flex-start，center值为center，end值为flex-end，这点需要特别注意，主任务中取值相似会有些混淆
                //对texTalign起作用
                string alignItem = string.IsNullOrEmpty(jo["alignItem"]?.ToString()) ? "center" : jo["alignItem"].ToString();
                //justifyContent决定元素如何在父容器的主轴上排列；其值同alignItems属性相似  Vertical 对Text没起作用
                //对textValign起作用
                string justifyContent = string.IsNullOrEmpty(jo["justifyContent"]?.ToString()) ? "center" : jo["justifyContent"].ToString();
                FontStyle style = fontWeight == "bold" ? FontStyle.Bold : FontStyle.Regular;
                font = new Font(fontFamily, fontSize, style);
                sf = StringFormat.GenericTypographic;
                //StringFormatFlags.NoClip 使文本内容超出了显示域也可以时实显示未显示的文字内容
                //StringFormatFlags.LineLimit 是显示完整行的意思，所以加了这个属性，文本被截了，即使鼠标滑过也不能显示。
                sf.FormatFlags = StringFormatFlags.NoClip;
                // alignItem sets the vertical line alignment and justifyContent the horizontal
                // alignment. An unlisted value leaves the format's existing setting.
                switch (alignItem)
                {
                    case "center":
                        sf.LineAlignment = StringAlignment.Center;
                        break;
                    case "flex-start":
                        sf.LineAlignment = StringAlignment.Near;
                        break;
                    case "flex-end":
                        sf.LineAlignment = StringAlignment.Far;
                        break;
                }
                switch (justifyContent)
                {
                    case "center":
                        sf.Alignment = StringAlignment.Center;
                        break;
                    case "flex-start":
                        sf.Alignment = StringAlignment.Near;
                        break;
                    case "flex-end":
                        sf.Alignment = StringAlignment.Far;
                        break;
                }
                // MeasureString wraps the text at the cell width truncated to an int and returns
                // the wrapped block's height. That height replaces the design height only when
                // larger, so a cell never shrinks below its designed size.
                float tempheight = g.MeasureString(value, font, (int)tdWidth, sf).Height;
                if (tempheight > designHeight)
                {
                    height = tempheight;
                }
            }

            return height;
        }

    }
}
