/*
 * Draws one text element of a print page onto a Graphics surface from the element's JSON
 * description. It reads position, size, font, colors, alignment, writing direction, wrapping and
 * rotation from the JSON and applies the page offsets from PageEntity. It then fits the text,
 * either by resizing the box or by shrinking the font, before filling the background, drawing the
 * string and drawing an optional border. Any exception during the render is logged together with
 * the element's JSON and swallowed, and every path returns null.
 */
using System;
using Newtonsoft.Json.Linq;

using System.Drawing;

using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    public class Text : RenderElementBase
    {
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {

            try
            {
                // A missing content key becomes an empty string, which the check below treats as
                // nothing to draw.
                string content = ja["content"] == null ? "" : ja["content"].ToString();

                // Content that carries div or table markup is skipped here and not drawn as text.
                if (content.Contains("<div") || content.Contains("</table>") || content.Contains("</div>"))
                {
                    return null;
                }

                // The show test ignores case, so "False" also hides the element.
                if (string.IsNullOrEmpty(content.ToString()) || ja["show"]?.ToString().ToLower() == "false")
                {
                    return null;
                }

                // Missing coordinates and sizes default to "0.0" before they are converted to
                // print units.
                float pY = UnitTransform.StrDataTransToPrintUnit(ja["top"]?.ToString() ?? "0.0");
                float pX = UnitTransform.StrDataTransToPrintUnit(ja["left"]?.ToString() ?? "0.0");
                float trWidth = UnitTransform.StrDataTransToPrintUnit(ja["width"]?.ToString() ?? "0.0");

                float trHeight = UnitTransform.StrDataTransToPrintUnit(ja["height"]?.ToString() ?? "0.0");

                // Only the first space-separated token of border is read, as the line width; e.g.
                // "1px solid red" takes its width from "1px", any color token is ignored, and the
                // border is drawn black.
                var boder = (ja["border"] == null ? "" : ja["border"]?.ToString());
                var strborder = boder.Split(' ');
                var isBorder = false;
                float borderWidth = 1.0f;

                if (strborder[0] != "none" && !string.IsNullOrEmpty(strborder[0]))
                {
                    isBorder = true;
                    // If the width fails to convert, the error is logged and the border is still
                    // drawn at the default width of 1.0.
                    try
                    {
                        borderWidth = UnitTransform.StrDataTransToPrintUnit(strborder[0]);
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"Text border width data error:{ex.Message}");

                    }

                }

                // The page offsets shift the element; with OffsetX 5 and a converted left of 20,
                // pX becomes 25.
                pX = PageEntity.OffsetX == 0 ? pX : pX + PageEntity.OffsetX;
                pY = PageEntity.OffsetY == 0 ? pY : pY + PageEntity.OffsetY;

              

                // Each occurrence of $printtime becomes the local time at render, formatted with
                // milliseconds.
                if (content.Contains("$printtime"))
                {
                    content = content.Replace("$printtime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                }

                if (content.Equals("到付"))
                {
                    content = "到付";
                }

                // These marker contents hide the element: payTypeInvisible must match exactly,
                // while parentWaybillCodeInvisible: may appear anywhere in the text.
                if (content.Equals("payTypeInvisible"))
                {
                    return null;
                }

                if (content.Contains("parentWaybillCodeInvisible:"))
                {
                    return null;
                }

                string fontName = ja["fontName"] != null ? ja["fontName"].ToString() : "黑体";
                // The explicit float cast throws when fontSize is not numeric; the outer catch
                // then logs the error and nothing is drawn.
                float size = ja["fontSize"] == null ? 18.0f : (float)ja["fontSize"];
                string color = ja["color"] != null ? ja["color"].ToString() : "#000000";
                //color 字段和 foreColor 字段兼容处理 优先使用 foreColor
                if (!string.IsNullOrEmpty(ja["foreColor"]?.ToString().Trim()))
                {
                    color = ja["foreColor"].ToString().Trim();
                }

                // alpha stays a string here and is converted with Convert.ToInt32 when the brush
                // is made; a value outside 0 to 255 makes Color.FromArgb throw.
                string alpha = ja["alpha"] != null ? ja["alpha"].ToString().Trim() : "255";
                // The white default means no fill, because the background is painted only when its
                // upper-cased value differs from "#FFFFFF".
                string backgroundColor = ja["backgroundColor"] != null ? ja["backgroundColor"].ToString().Trim() : "#FFFFFF";

                // The single character 柜 is always drawn inverted, white on black, whatever colors
                // the JSON gives.
                if (content == "柜")
                {
                    backgroundColor = "#000000";
                    color = "#FFFFFF";
                }
                // Alignment uses flex-box names: alignItem sets vertical placement and
                // justifyContent sets horizontal placement, and both center when absent.
                string alignItem = ja["alignItem"] == null ? "center" : ja["alignItem"].ToString();
                string justifyContent = ja["justifyContent"] == null ? "center" : ja["justifyContent"].ToString();

                //为兼容API取出打印项目并新增样式代码 textAlign 以及到 verticalAlign
                //API 新增的变量
                var textAlign = ja["textAlign"]?.ToString();
                // textAlign applies only when justifyContent is missing or empty; "end" maps to
                // flex-end, "center" maps to center, and any other value, including "right", maps
                // to flex-start.
                if (string.IsNullOrEmpty(ja["justifyContent"]?.ToString()) && !string.IsNullOrEmpty(textAlign))
                {
                    switch (textAlign)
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

                //API 新增的变量
                var vAlign = ja["verticalAlign"]?.ToString();
                // verticalAlign likewise applies only when alignItem is absent; top, middle and
                // bottom map to the flex names, and unknown values fall back to flex-start.
                if (string.IsNullOrEmpty(ja["alignItem"]?.ToString()) && !string.IsNullOrEmpty(vAlign))
                {
                    switch (vAlign)
                    {
                        case "top": alignItem = "flex-start";
                            break;
                        case "middle":
                            alignItem = "center";
                            break;
                        case "bottom":
                            alignItem = "flex-end";
                            break;
                        default:
                            alignItem = "flex-start";
                            break;
                    }
                }


                //处理字体设置 fontWeight fontStyle textDecoration

                FontStyle fsText = FontStyle.Regular;
                //"normal | bold | bolder | lighter | length | initial | inherit"
                var fontWeight = ja["fontWeight"] != null ? ja["fontWeight"].ToString() : "normal";
                // Only "bold" produces a bold face; "bolder", numeric weights and every other
                // value render regular.
                switch (fontWeight)
                {
                    case "bold":
                        fsText = FontStyle.Bold;
                        break;
                    case "lighter":
                    case "normal":
                    default:
                        fsText = FontStyle.Regular;
                        break;
                }
                //"normal | italic | oblique | initial | inherit"
                var fontStyle = ja["fontStyle"] != null ? ja["fontStyle"].ToString().Trim() : "normal";
                // Italic and oblique both set the Italic flag, which is ORed with any bold already
                // chosen.
                switch (fontStyle)
                {
                    case "italic":
                    case "oblique":
                        fsText |= FontStyle.Italic;
                        break;
                    case "normal":
                    default:
                        break;
                }

                // 文本的装饰效果  overline | line-through | underline | none | initial | inherit"
                var textDecoration = ja["textDecoration"] != null ? ja["textDecoration"].ToString().Trim() : "none";
                // overline has no FontStyle counterpart and is ignored; line-through maps to
                // Strikeout.
                switch (textDecoration)
                {
                    case "overline":
                        break;
                    case "line-through":
                        fsText |= FontStyle.Strikeout;
                        break;
                    case "underline":
                        fsText |= FontStyle.Underline;
                        break;
                    case "none":
                    default:
                        break;
                }


                // Sizes of 5 or more are reduced by 1.57 before the Font is made, so the default
                // 18 becomes 16.43, while a size of 4 stays 4. The size is taken as points, and a
                // size of zero or less throws.
                Font font = new System.Drawing.Font(fontName, size >= 5 ? size - 1.57f : size, fsText);


                StringFormat fmtText = new StringFormat();


                // alignItem sets the vertical line alignment inside the box; unknown values center
                // the text.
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

               

               

                // NoClip lets glyphs that overflow the rectangle still be drawn.
                fmtText.FormatFlags = StringFormatFlags.NoClip;

                // Any justifyContent other than these three keeps the StringFormat default, Near.
                if ("flex-start" == justifyContent)
                {
                    fmtText.Alignment = System.Drawing.StringAlignment.Near;
                }
                else if ("center" == justifyContent)
                {
                    fmtText.Alignment = System.Drawing.StringAlignment.Center;
                }
                else if ("flex-end" == justifyContent)
                {
                    fmtText.Alignment = System.Drawing.StringAlignment.Far;
                }


                // ColorTranslator.FromHtml parses the color and FromArgb replaces its alpha; a
                // color that cannot be parsed throws into the outer catch.
                Brush brushText = new SolidBrush(Color.FromArgb(Convert.ToInt32(alpha), System.Drawing.ColorTranslator.FromHtml(color)));

                var writingMode = ja["writingMode"]!= null ? ja["writingMode"].ToString() : "lr";
                var whiteSpace = ja["whiteSpace"] != null ? ja["whiteSpace"].ToString() : "normal";
                // Vertical writing adds both the vertical and the right-to-left direction flags to
                // the format that is used for measuring and for drawing.
                if ("tb" == writingMode)
                {
                    fmtText.FormatFlags = fmtText.FormatFlags | StringFormatFlags.DirectionVertical | StringFormatFlags.DirectionRightToLeft;

                }

                var rectTrueHeight = trHeight;
                var rectTrueWidth = trWidth;
                // whiteSpace chooses the fitting strategy. pre-line keeps the given box and font,
                // nowrap and pre-wrap keep the font and resize the box to the measured text, and
                // every other value, including the default normal, shrinks the font until the text
                // fits the given box.
                switch (whiteSpace)
                {
                    case "pre-line":
                        break;
                    case "nowrap":
                    case "pre-wrap":

                        if ("tb" == writingMode)
                        {
                            // For vertical text the height is fixed and the width unbounded, so
                            // the measured width shows how wide the columns really run.
                            var rectF = new SizeF(Single.MaxValue, trHeight);

                            int charactersFitted;
                            int linesFilled;


                            var sizeF = g.MeasureString(content, font, rectF, fmtText,
                               out charactersFitted,
                               out linesFilled);
                            rectTrueWidth = sizeF.Width;
                        }
                        else //rl lr
                        {
                            // Horizontal text is measured at the given width, truncated to an
                            // integer, and the box takes the measured height, so it may grow or
                            // shrink.
                            var sizeF = g.MeasureString(content, font, (int)trWidth, fmtText);
                            rectTrueHeight = sizeF.Height;
                        }

                        break;
                    case "compress-wrap":
                    default:
                        if ("tb" == writingMode)
                        {
                           
                            AutoSmallForVerticalText(ref font, content, trWidth, trHeight, g, fsText, fmtText);

                        }
                        else
                        {
                            AutoSmallForMulti(ref font, content, trWidth, trHeight, g, fsText, fmtText);

                        }
                        break;
                }




                // The box starts at the offset position and uses the measured size wherever one
                // was taken.
                RectangleF drawRect = new RectangleF(pX, pY, rectTrueWidth, rectTrueHeight);

                // rotate is parsed as degrees by Convert.ToSingle, so it follows the current
                // culture's number format.
                var rototate = ja["rotate"] != null ? ja["rotate"].ToString() : "0";
                // Graphics.Transform returns a copy, so the rotated matrix must be assigned back
                // before it takes effect.
                var matrix = g.Transform;

                if (!string.IsNullOrEmpty(rototate) && rototate != "0")
                {
                    var angle = Convert.ToSingle(rototate);

                    // The pivot is the center of the box as the JSON gives it, not the center of
                    // the measured box.
                    matrix.RotateAt(angle, new PointF(pX + trWidth / 2, pY + trHeight / 2));
                    g.Transform = matrix;


                    // The order matters: background first, then text, then border, so each one
                    // draws over the one before.
                    if ("#FFFFFF" != backgroundColor.ToUpper())
                    {
                        g.FillRectangle(new SolidBrush(System.Drawing.ColorTranslator.FromHtml(backgroundColor)), drawRect);
                    }
                    g.DrawString(content, font, brushText, drawRect, fmtText);

                    if (isBorder)
                    {
                        g.DrawRectangle(new Pen(new SolidBrush(Color.Black), borderWidth), drawRect.X, drawRect.Y, drawRect.Width, drawRect.Height);

                    }
                    // Rotating back by the same angle and assigning the matrix again restores the
                    // transform for elements drawn later on the same Graphics.
                    matrix.RotateAt(-angle, new PointF(pX + trWidth / 2, pY + trHeight / 2));
                    g.Transform = matrix;
                }
                else
                {


                    // The unrotated path draws in the same order and does not touch the transform.
                    if ("#FFFFFF" != backgroundColor.ToUpper())
                    {
                        g.FillRectangle(new SolidBrush(System.Drawing.ColorTranslator.FromHtml(backgroundColor)), drawRect);
                    }
                    g.DrawString(content, font, brushText, drawRect, fmtText);

                    if (isBorder)
                    {
                        g.DrawRectangle(new Pen(new SolidBrush(Color.Black), borderWidth), drawRect.X, drawRect.Y, drawRect.Width, drawRect.Height);

                    }
                }

                fmtText.Dispose();


            }
            catch (Exception ex)
            {
                // The whole element JSON is logged with the exception and the error is not
                // rethrown, so one bad element does not stop the rest of the page.
                logger.Error("Item Render Error " + Environment.NewLine + ja.ToString() + Environment.NewLine + ex.ToString());
            }


            // The result is always null, so callers get no JSON back from this renderer.
            return null;

        }

        /// <summary>
        /// The positional overload is not supported; a caller that reaches it through the locator
        /// gets NotSupportedException.
        /// </summary>
        public override void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Shrinks the font in 0.25 steps until the text, wrapped at the box width, is no taller
        /// than the box; e.g. 16.43 becomes 16.18, then 15.93, and so on. Each step disposes the
        /// old font and hands the new one back through ref, and the size has no lower limit.
        /// </summary>
        private void AutoSmallForMulti(ref Font f, string content, float rectWidth, float rectHeight, Graphics g, FontStyle style, StringFormat fmtText)
        {
            float size = f.Size;
            SizeF sizeF = g.MeasureString(content, f, (int)rectWidth, fmtText);

            float currentHeight = sizeF.Height;



            // The check runs before any change, so text that already fits keeps its font.
            while (currentHeight > rectHeight)
            {
                f.Dispose();
                size = size - 0.25f;
                f = new Font(f.FontFamily, size, style);
                sizeF = g.MeasureString(content, f, (int)rectWidth, fmtText);
                currentHeight = sizeF.Height;


            }

        }

        /// <summary>
        /// Vertical counterpart: the height stays fixed, the width is unbounded, and the font
        /// shrinks in 0.25 steps until the measured width fits the box width, with the caller's
        /// font replaced through ref.
        /// </summary>
        private void AutoSmallForVerticalText(ref Font f, string content, float rectWidth, float rectHeight, Graphics g, FontStyle style, StringFormat fmt)
        {
            var rectF = new SizeF(Single.MaxValue, rectHeight);
            var size = f.Size;
            int charactersFitted;
            int linesFilled;

            var sizeF = g.MeasureString(content, f, rectF, fmt,
               out charactersFitted,
               out linesFilled);
            float rectTrueWidth = sizeF.Width; // font 理论上应占的像素面积宽
            while (rectTrueWidth > rectWidth)
            {
                f.Dispose();
                size = size - 0.25f;
                f = new Font(f.FontFamily, size, style);
                sizeF = g.MeasureString(content, f, rectF, fmt,
                   out charactersFitted,
                   out linesFilled);
                rectTrueWidth = sizeF.Width;
            }

        }
    }
}
