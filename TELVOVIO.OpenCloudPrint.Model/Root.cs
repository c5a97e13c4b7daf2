/*
 * Models a page layout as plain properties. Root holds the printer, page size, orientation,
 * position, size and background of the page, plus a list of ItemsItem elements, each with its own
 * geometry, rotation, alpha, text styling and content. No JSON attributes are used, so Newtonsoft
 * maps keys by property name.
 */
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.Model
{
    //20200603 新增
    public class Root
    {
        /// <summary>
        /// 打印机名称
        /// </summary>
        public string printerName { get; set; }

        /// <summary>
        /// A4
        /// </summary>
        public string pageSize { get; set; }

        /// <summary>
        /// 打印方向
        /// </summary>
        public string pageOrient { get; set; }

        /// <summary>
        /// The page's position and size are strings, while each ItemsItem uses numbers, so values
        /// must be converted before a page is compared with its items.
        /// </summary>
        public string top { get; set; }

        public string left { get; set; }

        public string width { get; set; }

        public string height { get; set; }

        public string backgroundColor { get; set; }
        public List<ItemsItem> items { get; set; }
    }

    public class ItemsItem
    {
        public string type { get; set; }
        /// <summary>
        /// Width and height take whole numbers, while left and top take doubles, so only positions
        /// keep fractional values.
        /// </summary>
        public int width { get; set; }
        public int height { get; set; }
        public double left { get; set; }
        public double top { get; set; }
        public int rotate { get; set; }
        public int alpha { get; set; }
        public double fontSize { get; set; }
        public int letterSpacing { get; set; }
        public int lineHeight { get; set; }
        public string fontWeight { get; set; }
        public string writingMode { get; set; }
        public string fontStyle { get; set; }
        public string textDecoration { get; set; }
        public string whiteSpace { get; set; }
        public string alignItem { get; set; }
        public string justifyContent { get; set; }
        public string alias { get; set; }
        public string hasParent { get; set; }
        public string backgroundColor { get; set; }
        public string index { get; set; }
        public string undefined { get; set; }
        public string fontName { get; set; }
        public string foreColor { get; set; }
        public string content { get; set; }
    }
}
