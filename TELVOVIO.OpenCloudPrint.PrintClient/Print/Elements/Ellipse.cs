/*
 * Draws an ellipse inscribed in the element's box, optionally filled, with an outline whose color,
 * width and dash style come from the element's JSON. Unlike the text elements, it needs no content
 * and is skipped only when show is "false". The table-cell overload throws.
 */
using System;
using System.Drawing;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    /// <summary>
    /// 描述：椭圆
    /// 日期：2016-03-10 12:00
    /// </summary>
    internal class Ellipse : RenderElementBase
    {
        #region 执行
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            String content = ja["content"] == null ? "" : ja["content"].ToString();
            if (ja["show"]?.ToString().ToLower() == "false")
            {
                return null;
            }
            Single top = UnitTransform.StrDataTransToPrintUnit(ja["top"]?.ToString() ?? "0.0");
            Single left = UnitTransform.StrDataTransToPrintUnit(ja["left"]?.ToString() ?? "0.0");
            Single width = UnitTransform.StrDataTransToPrintUnit(ja["width"]?.ToString() ?? "0.0");
            Single height = UnitTransform.StrDataTransToPrintUnit(ja["height"]?.ToString() ?? "0.0");

            left = (PageEntity.OffsetX != 0) ? left + PageEntity.OffsetX : left;
            top = (PageEntity.OffsetY != 0) ? top + PageEntity.OffsetY : top;
            // Defaults are a solid black outline 1 unit wide and no fill.
            String lineStyle = (ja["lineStyle"] != null) ? ja["lineStyle"].ToString() : "solid";
            String lineWidth = (ja["lineWidth"] != null) ? ja["lineWidth"].ToString() : "1";
            String lineColor = (ja["lineColor"] != null) ? ja["lineColor"].ToString() : "#000000";
            String backgroundColor = (ja["backgroundColor"] != null) ? ja["backgroundColor"].ToString() : "transparent";
            Pen pen = new Pen(ColorTranslator.FromHtml(lineColor));

            // A "px" suffix is removed before parsing, so "2px" gives a 2-unit pen.
            // Convert.ToSingle parses with the current culture.
            pen.Width = Convert.ToSingle(lineWidth.Replace("px", "").Trim());
            // The style is matched after trimming and lower-casing. Anything other than dotted or
            // dashed draws solid.
            switch (lineStyle.ToLower().Trim())
            {
                case "dotted":
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    break;
                case "dashed":
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    break;
                case "solid":
                default:
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                    break;
            }
            // Only the exact lower-case string "transparent" skips the fill. Other values go
            // through ColorTranslator.FromHtml, which accepts hex codes and named colors.
            if (backgroundColor != "transparent")
            {
                g.FillEllipse(new SolidBrush(ColorTranslator.FromHtml(backgroundColor)), left, top, width, height);
            }
            // The outline is drawn after the fill so it stays visible on top.
            g.DrawEllipse(pen, left, top, width, height);
            pen.Dispose();

            return null;
        }
        public override void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
