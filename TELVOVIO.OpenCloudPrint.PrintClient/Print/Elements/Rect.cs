/*
 * Draws a rectangle outline from a JSON element, optionally filled. Position and size are
 * converted and offset like the other elements, and the line colour, width, style and fill colour
 * default when absent.
 */
using System;
using System.Drawing;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    internal class Rect : RenderElementBase
    {
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            var content = ja["content"] == null ? "" : ja["content"].ToString();
            var show = ja["show"]?.ToString().ToLower();
            if (show == "false")
                return null;
            var top = UnitTransform.StrDataTransToPrintUnit((ja["top"]?.ToString()) == null ? "0.0" : ja["top"]?.ToString());
            var left = UnitTransform.StrDataTransToPrintUnit((ja["left"]?.ToString()) == null ? "0.0" : ja["left"]?.ToString());
            var width = UnitTransform.StrDataTransToPrintUnit((ja["width"]?.ToString()) == null ? "0.0" : ja["width"]?.ToString());
            var height = UnitTransform.StrDataTransToPrintUnit((ja["height"]?.ToString()) == null ? "0.0" : ja["height"]?.ToString());

            left = PageEntity.OffsetX != 0 ? left + PageEntity.OffsetX : left;
            top = PageEntity.OffsetY != 0 ? top + PageEntity.OffsetY : top;

            // The defaults are a solid 1-wide black outline with no fill.
            var lineStyle = ja["lineStyle"] != null ? ja["lineStyle"].ToString() : "solid";
            var lineWidth = ja["lineWidth"] != null ? ja["lineWidth"].ToString() : "1";
            var lineColor = ja["lineColor"] != null ? ja["lineColor"].ToString() : "#000000";
            var backgroundColor = ja["backgroundColor"] != null ? ja["backgroundColor"].ToString() : "transparent";

            Pen p = new Pen(ColorTranslator.FromHtml(lineColor));
            // A "px" suffix is removed before parsing, so "2px" gives a pen width of 2.
            p.Width= Convert.ToSingle(lineWidth.Replace("px", "").Trim());
            // Only dotted and dashed are recognised; any other style draws solid.
            switch (lineStyle.ToLower().Trim())
            {
                case "dotted":
                    //点线
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    break;
                case "dashed":
                    //虚线
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    break;
                default:
                    //实线
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                    break;
            }
            RectangleF rct = new RectangleF(left, top, width, height);
            // Only the exact word "transparent" (trimmed, case-sensitive) skips the fill; any
            // other value must be readable by ColorTranslator.FromHtml.
            if (backgroundColor.Trim() != "transparent")
            {
                g.FillRectangle(new SolidBrush(ColorTranslator.FromHtml(backgroundColor)), rct);
            }
            // The outline uses a rounded integer rectangle while the fill uses the float one; for
            // example X 10.4 and width 20.6 become 10 and 21.
            g.DrawRectangle(p, Rectangle.Round(rct));
            p.Dispose();
            return null;
        }

        public override void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth)
        {
        }
    }
}
