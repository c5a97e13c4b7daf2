/*
 * Draws a text element as centered bold black text with no fill, using the same measuring and box
 * rules as BackgroundText. When the text wraps within the given width, the box moves up by half a
 * line and becomes two lines tall; otherwise it is one line tall at the given top. Only the
 * two-argument ExecuteRender draws; the other overload throws.
 */
using System;
using System.Drawing;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    /// <summary>
    /// 描述：背景白(自动判断高度) 
    /// 日期：2016-03-11 12:00
    /// </summary>
    class BackgroundWhite : RenderElementBase
    {
        #region 执行
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            String content = ja["content"] == null ? "" : ja["content"].ToString();
            // Empty or missing content, or show equal to "false" in any letter case, draws
            // nothing.
            if (String.IsNullOrEmpty(content) || ja["show"]?.ToString().ToLower() == "false")
            {
                return null;
            }

            Single top = UnitTransform.StrDataTransToPrintUnit(ja["top"]?.ToString() ?? "0.0");
            Single left = UnitTransform.StrDataTransToPrintUnit(ja["left"]?.ToString() ?? "0.0");
            Single width = UnitTransform.StrDataTransToPrintUnit(ja["width"]?.ToString() ?? "0.0");
            Single height = UnitTransform.StrDataTransToPrintUnit(ja["height"]?.ToString() ?? "0.0");

            left = (PageEntity.OffsetX != 0) ? left + PageEntity.OffsetX : left;
            top = (PageEntity.OffsetY != 0) ? top + PageEntity.OffsetY : top;
            String fontName = ja["fontName"] != null ? ja["fontName"].ToString() : "黑体";
            // An absent fontSize gives 0, which the Font constructor rejects by throwing.
            float fontSize = ja["fontSize"] == null ? 0f : (float)ja["fontSize"];
            string backgroundColor = (string)ja["backgroundColor"];
            string foreColor = (string)ja["foreColor"];
            StringFormat fmtText = new StringFormat();
            fmtText.FormatFlags = StringFormatFlags.NoClip;
            fmtText.Alignment = StringAlignment.Center;
            Font _font = new Font(fontName, fontSize, FontStyle.Bold);
            SizeF tsize = g.MeasureString(content, _font);
            SizeF textSize = new SizeF(width, float.MaxValue);
            Single theight = tsize.Height;
            Single twidth = tsize.Width;
            int charactersFitted, linesFilled;
            // Wrapping is measured at the element width with no height limit, so linesFilled
            // counts the wrapped lines.
            g.MeasureString(content, _font, textSize, fmtText, out charactersFitted, out linesFilled);
            // Example: a 14-unit line that wraps puts top 7 higher and makes the box 28 tall,
            // whatever the line count above one.
            top = linesFilled > 1 ? top - theight / 2 : top;
            theight = linesFilled > 1 ? theight * 2 : theight;
            RectangleF rf = new RectangleF(left, top, width, theight);
            // NoClip lets text that needs more room than the box still draw beyond its edges.
            g.DrawString(content, _font, new SolidBrush(Color.Black), rf, fmtText);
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
