/*
 * Draws page-number text. The element's content template has its page tokens replaced with the
 * value of PageEntity.CurrentTaskPageScript and the total page count, then is drawn as styled
 * text. One entry point places the text at the element's own coordinates, and the other places it
 * inside a table cell given by the caller. Both funnel into ExecuteText, which turns JSON style
 * keys into a Font and StringFormat, fits or shrinks the text, and draws it, optionally rotated.
 * Exceptions inside ExecuteText are logged, not rethrown.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    /// <summary>
    /// 描述：页码
    /// 日期：2016-03-10 12:00
    /// </summary>
    public class Paging : RenderElementBase
    {
        /// <summary>
        /// 输出非表格标签
        /// </summary>
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            String content = ja["content"] == null ? "" : ja["content"].ToString();
            // Only show equal to "false" in any letter case hides the element. Empty content
            // returns without drawing.
            if (ja["show"]?.ToString().ToLower() == "false")
            {
                return null;
            }
            if (!String.IsNullOrEmpty(content))
            {
                // Both the short tokens "#" and "&" and the named tokens are replaced at every
                // occurrence; with page 2 of 5, "Page # of &" becomes "Page 2 of 5". The inserted
                // numbers contain none of the tokens, so the order of passes does not matter.
                content = content.Replace("#", PageEntity.CurrentTaskPageScript.ToString()).Replace("&", PageEntity.CurrentTaskPageCount.ToString());

                content = content.Replace("$_pageNumber", PageEntity.CurrentTaskPageScript.ToString())
                    .Replace("$_totalPage", PageEntity.CurrentTaskPageCount.ToString());

                Single top = UnitTransform.StrDataTransToPrintUnit(ja["top"]?.ToString() ?? "0.0");
                Single left = UnitTransform.StrDataTransToPrintUnit(ja["left"]?.ToString() ?? "0.0");
                Single width = UnitTransform.StrDataTransToPrintUnit(ja["width"]?.ToString() ?? "0.0");
                Single height = UnitTransform.StrDataTransToPrintUnit(ja["height"]?.ToString() ?? "0.0");

                left = (PageEntity.OffsetX != 0) ? left + PageEntity.OffsetX : left;
                top = (PageEntity.OffsetY != 0) ? top + PageEntity.OffsetY : top;

                ExecuteText(g, ja, content, left, top, width, height);

            }
            return null;

        }

        /// <summary>
        /// 输出表格标签
        /// </summary>
        /// <param name="g"></param>
        /// <param name="ja"></param>
        /// <param name="pX"></param>
        /// <param name="pY"></param>
        /// <param name="trHeight"></param>
        /// <param name="tdWidth"></param>
        public override void ExecuteRender(Graphics g, JObject ja, Single pX, Single pY, float trHeight, float tdWidth)
        {
            // The table overload does not consult show, so a cell element is drawn even when show
            // is "false".
            String content = ja["content"] == null ? "" : ja["content"].ToString();

            if (!String.IsNullOrEmpty(content))
            {
                content = content.Replace("#", PageEntity.CurrentTaskPageScript.ToString()).Replace("&", PageEntity.CurrentTaskPageCount.ToString());

                content = content.Replace("$_pageNumber", PageEntity.CurrentTaskPageScript.ToString()).Replace("$_totalPage", PageEntity.CurrentTaskPageCount.ToString());

                // The caller's cell position is shifted by the same page-wide offset as free
                // elements.
                pX = (PageEntity.OffsetX != 0) ? pX + PageEntity.OffsetX : pX;
                pY = (PageEntity.OffsetY != 0) ? pY + PageEntity.OffsetY : pY;
                // A missing or empty height counts as 0 instead of going through unit conversion.
                Single height = string.IsNullOrEmpty(ja["height"]?.ToString()) ? 0 : UnitTransform.StrDataTransToPrintUnit(ja["height"].ToString());
                // The row height replaces the element height only when it exceeds it by more than
                // 3.1. With height 20, a row of 30 gives 30, while a row of 22 keeps 20. The cell
                // width always replaces the element width.
                if ((trHeight - 3.1f) > height)
                {
                    height = trHeight;
                }
                ExecuteText(g, ja, content, pX, pY, tdWidth, height);

            }
        }

        private void ExecuteText(Graphics g, JObject ja, String content, Single left, Single top, Single width, Single height)
        {
            try
            {
                String fontName = ja["fontName"] != null ? ja["fontName"].ToString() : "黑体";
                // The font size defaults to 18 when absent; a present value must be numeric for
                // the cast.
                float fontSize = ja["fontSize"] == null ? 18f : (float)ja["fontSize"];

                String color = ja["color"] != null ? ja["color"].ToString() : "#000000";
                // A non-blank foreColor overrides color; both default to black.
                if (!string.IsNullOrEmpty(ja["foreColor"]?.ToString().Trim()))
                {
                    color = ja["foreColor"].ToString().Trim();
                }
                // Alpha is parsed as an integer. A value outside 0-255 makes Color.FromArgb throw,
                // which the catch below logs.
                String alpha = ja["alpha"] != null ? ja["alpha"].ToString().Trim() : "255";
                // #FFFFFF is the default and means no background fill further down.
                String backgroundColor = ja["backgroundColor"] != null ? ja["backgroundColor"].ToString().Trim() : "#FFFFFF";

                String alignItem = ja["alignItem"] == null ? "center" : ja["alignItem"].ToString();
                String justifyContent = ja["justifyContent"] == null ? "center" : ja["justifyContent"].ToString();
                var _textAlign = ja["textAlign"]?.ToString();
                var _verticalAlign = ja["verticalAlign"]?.ToString();
                // textAlign is used only when justifyContent is missing or empty. "end" maps to
                // flex-end, "center" to center, and any other value, such as "right", to
                // flex-start.
                if (string.IsNullOrEmpty(ja["justifyContent"]?.ToString()) && !string.IsNullOrEmpty(_textAlign))
                {
                    switch (_textAlign)
                    {
                        case "end":
                            justifyContent = "flex-end";
                            break;
                        case "center":
                            justifyContent = "center";
                            break;
                        default:
                            justifyContent = "flex-start";
                            break;
                    }
                }
                // verticalAlign likewise fills in alignItem only when that key is missing or
                // empty. "bottom" gives flex-end, "middle" gives center, and anything else gives
                // flex-start.
                if (string.IsNullOrEmpty(ja["alignItem"]?.ToString()) && !string.IsNullOrEmpty(_verticalAlign))
                {
                    switch (_verticalAlign)
                    {
                        case "bottom":
                            alignItem = "flex-end";
                            break;
                        case "middle":
                            alignItem = "center";
                            break;
                        default:
                            alignItem = "flex-start";
                            break;
                    }
                }

                FontStyle style = FontStyle.Regular;//字体样式
                String fontWeight = ja["fontWeight"] != null ? ja["fontWeight"].ToString() : "normal";
                // Only "bold" sets Bold; "lighter", "normal" and unknown weights stay Regular.
                switch (fontWeight)
                {
                    case "bold":
                        style = FontStyle.Bold;
                        break;
                    case "lighter":
                    case "normal":
                        style = FontStyle.Regular;
                        break;
                }
                String fontStyle = ja["fontStyle"] != null ? ja["fontStyle"].ToString().Trim() : "normal"; //"font-style": "italic",
                // italic and oblique both add Italic to the weight chosen above.
                switch (fontStyle)
                {
                    case "italic"://斜体
                    case "oblique":
                        style = style | FontStyle.Italic;
                        break;
                    case "normal":

                        break;
                }
                String textDecoration = ja["textDecoration"] != null ? ja["textDecoration"].ToString().Trim() : "none";
                // overline has no Font equivalent and adds nothing. line-through and underline add
                // Strikeout and Underline.
                switch (textDecoration)
                {
                    case "overline"://字体上划线：
                        break;
                    case "line-through"://字体中划线
                        style = style | FontStyle.Strikeout;
                        break;
                    case "underline"://字体下划线
                        style = style | FontStyle.Underline;
                        break;
                    case "none":

                        break;

                }
                // The font is created 1.15 points below the requested size, so 18 becomes 16.85. A
                // requested size of 1.15 or less makes the constructor throw.
                Font _font = new Font(fontName, fontSize - 1.15f, style);
                StringFormat fmtText = new StringFormat();
                // alignItem sets LineAlignment, the position across lines; unknown values center.
                switch (alignItem)
                {
                    case "flex-start":
                        fmtText.LineAlignment = StringAlignment.Near;
                        break;
                    case "flex-end":
                        fmtText.LineAlignment = StringAlignment.Far;
                        break;
                    case "center":
                    default:
                        fmtText.LineAlignment = StringAlignment.Center;
                        break;
                }
                fmtText.FormatFlags = StringFormatFlags.NoClip;
                // justifyContent sets Alignment along the line. An unknown value keeps the
                // StringFormat default, Near.
                if ("flex-start" == justifyContent)
                {
                    fmtText.Alignment = StringAlignment.Near;
                }
                else if ("center" == justifyContent)
                {
                    fmtText.Alignment = StringAlignment.Center;
                }
                else if ("flex-end" == justifyContent)
                {
                    fmtText.Alignment = StringAlignment.Far;
                }
                Brush textColor = new SolidBrush(Color.FromArgb(Convert.ToInt32(alpha), System.Drawing.ColorTranslator.FromHtml(color)));
                String writingMode = ja["writingMode"] != null ? ja["writingMode"].ToString() : "lr";
                String whiteSpace = ja["whiteSpace"] != null ? ja["whiteSpace"].ToString() : "normal";
                // Vertical writing stacks characters top to bottom and orders the columns right to
                // left.
                if (writingMode == "tb")
                {
                    fmtText.FormatFlags = fmtText.FormatFlags | StringFormatFlags.DirectionVertical | StringFormatFlags.DirectionRightToLeft;
                }
                Single cHeight = height;
                Single cWidth = width;
                // whiteSpace decides the box. pre-line keeps the given size. nowrap and pre-wrap
                // resize the box along the text's flow to its measured extent. Any other value
                // keeps the box and shrinks the font until the text fits.
                switch (whiteSpace)
                {
                    case "pre-line":
                        break;
                    case "nowrap":
                    case "pre-wrap":
                        if (writingMode == "tb")
                        {
                            // Height is fixed and width unbounded, so the measured width covers
                            // all vertical columns.
                            SizeF textSize = new SizeF(float.MaxValue, height);
                            Int32 charactersFitted, linesFilled;
                            SizeF size = g.MeasureString(content, _font, textSize, fmtText, out charactersFitted, out linesFilled);
                            cWidth = size.Width;
                        }
                        else
                        {
                            // Horizontal text is measured wrapped at the integer box width. The
                            // box height becomes the text height, even when that is smaller than
                            // the height given.
                            SizeF size = g.MeasureString(content, _font, (int)width, fmtText);
                            cHeight = size.Height;
                        }
                        break;
                    case "compress-wrap":
                    default:
                        if (writingMode == "tb")
                        {
                            AutoSmallForVerticalText(ref _font, content, width, height, g, style, fmtText);
                        }
                        else
                        {
                            AutoSmallForMulti(ref _font, content, width, height, g, style, fmtText);
                        }
                        break;

                }
                // The box uses the possibly adjusted size, while the rotation center below uses
                // the element's original width and height.
                RectangleF rf = new RectangleF(left, top, cWidth, cHeight);
                //旋转角度
                String rotate = ja["rotate"] != null ? ja["rotate"].ToString() : "0";
                // Graphics.Transform returns a copy, so changes take effect only when assigned
                // back.
                Matrix matrix = g.Transform;
                if (!string.IsNullOrEmpty(rotate) && rotate != "0")
                {
                    Single fRotate = Convert.ToSingle(rotate);
                    // Rotation is in degrees about the box center. With left 10, top 20, width 100
                    // and height 40, the center is (60, 40).
                    matrix.RotateAt(fRotate, new PointF(left + width / 2, top + height / 2));  //设置旋转中心  
                    g.Transform = matrix;
                    // The background is filled inside the rotated frame, so it turns with the
                    // text. The comparison ignores case, so #ffffff also skips the fill.
                    if (backgroundColor.ToUpper() != "#FFFFFF")
                    {
                        g.FillRectangle(new SolidBrush(System.Drawing.ColorTranslator.FromHtml(backgroundColor)), rf);
                    }
                    g.DrawString(content, _font, textColor, rf, fmtText);  //绘制文本水印  
                    // Rotating back by the same angle about the same point restores the previous
                    // transform for elements drawn afterward.
                    matrix.RotateAt(-fRotate, new PointF(left + width / 2, top + height / 2));  // 设置旋转中心  旋转正值是顺时针方向  
                    g.Transform = matrix;
                }
                else
                {
                    if (backgroundColor.ToUpper() != "#FFFFFF")
                    {
                        g.FillRectangle(new SolidBrush(System.Drawing.ColorTranslator.FromHtml(backgroundColor)), rf);
                    }
                    g.DrawString(content, _font, textColor, rf, fmtText);  //绘制文本水印  
                }
                fmtText.Dispose();
                _font.Dispose();
            }
            catch (Exception ex)
            {
                // Any failure while styling or drawing is logged with the element JSON and not
                // rethrown, so the rest of the page still renders.
                logger.Error("Item Render Error " + Environment.NewLine + ja.ToString() + Environment.NewLine + ex.ToString());
            }
        }

        /// <summary>
        /// Shrinks the font in 0.25-point steps until the wrapped text fits the height; a height of
        /// 0 (none given) keeps the font. There is no lower bound, so text that never fits drives
        /// the size to zero or below and the Font constructor throws.
        /// </summary>
        private void AutoSmallForMulti(ref Font f, string content, float rectWidth, float rectHeight, Graphics g, FontStyle style, StringFormat fmtText)
        {
            float size = f.Size;
            // Width is truncated to an integer for measuring. With text 30 tall in a 24-tall box,
            // the font drops from 16.85 to 16.6, then 16.35, and so on until the measured height
            // is at most 24.
            float textHeight = g.MeasureString(content, f, (int)rectWidth, fmtText).Height;
            while (rectHeight > 0 && textHeight > rectHeight)
            {
                f.Dispose();
                size -= 0.25f;
                f = new Font(f.FontFamily, size, style);
                textHeight = g.MeasureString(content, f, (int)rectWidth, fmtText).Height;
            }
        }

        private void AutoSmallForVerticalText(ref Font f, string content, float rectWidth, float rectHeight, Graphics g, FontStyle style, StringFormat fmt)
        {
            // Height is fixed and width unbounded, so the measured width spans every column the
            // text needs.
            SizeF textSize = new SizeF(float.MaxValue, rectHeight);
            float f_size = f.Size;
            int charactersFitted, linesFilled;
            float textWidth = g.MeasureString(content, f, textSize, fmt, out charactersFitted, out linesFilled).Width;
            // The loop runs for any box width. With a width of 0, shrinking continues until the
            // Font constructor throws on a non-positive size, which ExecuteText logs.
            while (textWidth > rectWidth)
            {
                f.Dispose();
                f_size -= 0.25f;
                f = new Font(f.FontFamily, f_size, style);
                textWidth = g.MeasureString(content, f, textSize, fmt, out charactersFitted, out linesFilled).Width;
            }
        }



    }
}
