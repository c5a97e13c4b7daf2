/*
 * Draws a single straight line for a JSON element. The start point comes from top and left plus
 * the page offsets, the direction from orient, the extent from length, and the pen from lineWidth
 * and lineStyle.
 */
using System.Drawing;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    internal class Line : RenderElementBase
    {
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            var content = ja["content"] == null ? "" : ja["content"].ToString();
            var show = ja["show"]?.ToString().ToLower();
            if (show == "false")
                return null;
            // A missing coordinate is converted from "0.0".
            var top = UnitTransform.StrDataTransToPrintUnit((ja["top"]?.ToString()) == null ? "0.0" : ja["top"]?.ToString());
            var left = UnitTransform.StrDataTransToPrintUnit((ja["left"]?.ToString()) == null ? "0.0" : ja["left"]?.ToString());
            var width = UnitTransform.StrDataTransToPrintUnit((ja["width"]?.ToString()) == null ? "0.0" : ja["width"]?.ToString());
            var height = UnitTransform.StrDataTransToPrintUnit((ja["height"]?.ToString()) == null ? "0.0" : ja["height"]?.ToString());

            left = PageEntity.OffsetX != 0 ? left + PageEntity.OffsetX : left;
            top =  PageEntity.OffsetY != 0 ? top + PageEntity.OffsetY : top;

            var lineStyle = ja["lineStyle"]?.ToString();
            var lineWidth = ja["lineWidth"]?.ToString();
            var length = ja["length"]?.ToString();
            var orient = ja["orient"]?.ToString();

            // lineWidth must be present and numeric, because float.Parse throws on null or on text
            // such as "1px"; the line is always black.
            Pen p = new Pen(Color.Black, float.Parse(lineWidth));
            // A missing or unknown lineStyle keeps the pen's solid default.
            switch (lineStyle?.ToLower())
            {
               case "dashed":
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    break;
               case "dotted":
                   p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                   break;
               case "solid":
                   p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                   break;
            }
            // Only an exact "v" draws downward; anything else, including no orient, draws to the
            // right.
            if ("v".Equals(orient))
            {
                // length is converted like top and left.
                g.DrawLine(p, left, top, left, top + UnitTransform.StrDataTransToPrintUnit(length));
            } else
            {
                g.DrawLine(p, left, top, left + UnitTransform.StrDataTransToPrintUnit(length), top);
            }
            p.Dispose();
            return null;
        }

        /// <summary>
        /// Inside a table cell this element draws nothing.
        /// </summary>
        public override void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth)
        {
        }
    }
}
