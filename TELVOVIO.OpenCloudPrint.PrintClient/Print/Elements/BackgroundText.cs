/*
 * Draws a text element as centered bold white text on a solid black bar, taking position, size and
 * font from the element's JSON. The bar is one text line tall. When the text wraps within the
 * given width, the bar is twice that height and is raised by half a line. Only the two-argument
 * ExecuteRender draws; the table-cell overload throws.
 */
using System;
using System.Drawing;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    /// <summary>
    /// 描述：背景文字(自动判断高度) 
    /// 日期：2016-03-11 12:00
    /// </summary>
    public class BackgroundText : RenderElementBase
    {
        #region 执行
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            String content = ja["content"] == null ? "" : ja["content"].ToString();
            // Missing content becomes an empty string and is skipped here. show is compared
            // case-insensitively, so "False" also hides the element.
            if (String.IsNullOrEmpty(content) || ja["show"]?.ToString().ToLower() == "false")
            {
                return null;
            }
            // Each value falls back to "0.0" when absent and is converted to print units. The
            // page-wide offset is then added; the non-zero check gives the same result as a plain
            // addition.
            Single top = UnitTransform.StrDataTransToPrintUnit(ja["top"]?.ToString() ?? "0.0");
            Single left = UnitTransform.StrDataTransToPrintUnit(ja["left"]?.ToString() ?? "0.0");
            Single width = UnitTransform.StrDataTransToPrintUnit(ja["width"]?.ToString() ?? "0.0");
            Single height = UnitTransform.StrDataTransToPrintUnit(ja["height"]?.ToString() ?? "0.0");

            left = (PageEntity.OffsetX != 0) ? left + PageEntity.OffsetX : left;
            top = (PageEntity.OffsetY != 0) ? top + PageEntity.OffsetY : top;
            String fontName = ja["fontName"] != null ? ja["fontName"].ToString() : "黑体";
            // A missing fontSize yields 0, which the Font constructor rejects by throwing.
            float fontSize = ja["fontSize"] == null ? 0f : (float)ja["fontSize"];
            string backgroundColor = (string)ja["backgroundColor"];
            string foreColor = (string)ja["foreColor"];
            Font _font = new Font(fontName, fontSize, FontStyle.Bold);
            StringFormat fmtText = new StringFormat();
            fmtText.FormatFlags = StringFormatFlags.NoClip;
            fmtText.Alignment = StringAlignment.Center;
            SizeF tsize = g.MeasureString(content, _font);
            SizeF textSize = new SizeF(width, float.MaxValue);
            float theight = tsize.Height;
            float twidth = tsize.Width;
            int charactersFitted, linesFilled;
            // Measuring against the element width with unbounded height reports how many lines
            // wrapping produces. theight keeps the single-line height from the unbounded measure
            // above.
            g.MeasureString(content, _font, textSize, fmtText, out charactersFitted, out linesFilled);
            // Any line count above one gives the same result. For a 20-unit line, top moves up 10
            // and the bar becomes 40 tall, so three wrapped lines still get a two-line bar.
            top = linesFilled > 1 ? top - theight / 2 : top;
            theight = linesFilled > 1 ? theight * 2 : theight;
            var sb = new SolidBrush(Color.Black);
            RectangleF rt = new RectangleF(left, top, width, theight);
            g.FillRectangle(sb, rt);
            sb.Dispose();
            // The text box starts 2 units below the bar, and NoClip lets glyphs draw past its
            // edges.
            RectangleF rf = new RectangleF(left, top + 2, width, theight);
            g.DrawString(content, _font, new SolidBrush(Color.White), rf, fmtText);
            fmtText.Dispose();
            return null;
        }
        public override void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
