/*
 * Renders an HTML table from the element's content in one of two ways, chosen by
 * PageEntity.IsPrintLight. With 1, the HTML is parsed into a TablePlus and drawn directly by
 * PrintTablePlus down to near the page bottom. With 0, the HTML is rendered to bitmaps and the one
 * for PageEntity.CurrentPage is drawn into the box. Any other mode draws nothing.
 */
using System.Collections.Generic;
using System.Drawing;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd.Entity;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd.htmlTable;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    internal class Stable : RenderElementBase
    {
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            // content holds the table HTML; empty HTML draws nothing.
            var html = ja["content"] == null ? "" : ja["content"].ToString();
            var show = ja["show"]?.ToString().ToLower();
            if (show == "false")
                return null;
            var top = UnitTransform.StrDataTransToPrintUnit((ja["top"]?.ToString()) == null ? "0.0" : ja["top"]?.ToString());
            var left = UnitTransform.StrDataTransToPrintUnit((ja["left"]?.ToString()) == null ? "0.0" : ja["left"]?.ToString());
            var width = UnitTransform.StrDataTransToPrintUnit((ja["width"]?.ToString()) == null ? "0.0" : ja["width"]?.ToString());
            var height = UnitTransform.StrDataTransToPrintUnit((ja["height"]?.ToString()) == null ? "0.0" : ja["height"]?.ToString());

            left = PageEntity.OffsetX != 0 ? left + PageEntity.OffsetX : left;
            top = PageEntity.OffsetY != 0 ? top + PageEntity.OffsetY : top;
            TablePlus table;
            var printTable = new PrintTablePlus();
            List<Bitmap> aryList = null;
             /**
             * isprint=0 图片
             * isprint=1 表格
             **/
            if (PageEntity == null) return null;
            var isprint = PageEntity.IsPrintLight;
            var currentPage = PageEntity.CurrentPage;
            if (string.IsNullOrEmpty(html)) return null;
            if (isprint == 1)
            {
                table = new CreateTablePlus().CreateTable(html);
                // The table height ignores the JSON height and runs to 5 short of the page bottom;
                // for example PageHeight 297 and top 20 gives 272.
                height = PageEntity.PageHeight - top - 5;

                printTable.cellMode = ja["whiteSpace"]?.ToString();
                // A missing whiteSpace or "nowrap" is drawn as "compress-wrap".
                if(printTable.cellMode == "nowrap" || string.IsNullOrEmpty(printTable.cellMode)) {
                    printTable.cellMode = "compress-wrap";
                }
                printTable.pintTableData(g, ref table, left, top, width, height, 0);
            }
            else if (isprint == 0)
            {
                if (aryList == null)
                {
                    // aryList is always null here, so the bitmaps are rebuilt on each call, sized
                    // to width and height truncated to int.
                    aryList = new TableToBitImage().getBitmap((int)width, (int)height, html);
                }
                //修复DrawImage((Image image, RectangleF rectangle))导致系统内存上升问题
                RectangleF r = new RectangleF(left, top, width, height);
                // CurrentPage is used as an index into the bitmap list, so it must be less than
                // the number of bitmaps returned.
                g.DrawImage(aryList[currentPage], r);
                // All bitmaps are disposed once the current one is drawn.
                aryList.ForEach(b => b.Dispose());
            }
            return null;
        }

        public override void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth)
        {

        }
    }
}
