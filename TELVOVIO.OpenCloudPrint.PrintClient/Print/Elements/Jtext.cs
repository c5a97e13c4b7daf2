/*
 * Draws a styled text element described by a JSON object, either at absolute page coordinates or
 * inside a table cell. Both ExecuteRender overloads work out the position and box size, add the
 * PageEntity offsets, and pass any non-empty text to ExecuteText. ExecuteText maps CSS-like keys
 * onto a GDI+ Font, brush and StringFormat. It then fits the text either by growing the box
 * (pre-wrap) or by shrinking the font through AutoSmallForMulti or AutoSmallForVerticalText, and
 * draws the background, text and border. The page-level overload always returns null.
 */
using System;
using System.Drawing;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    internal class Jtext : RenderElementBase
    {
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            // A missing value becomes an empty string, and an empty value skips drawing entirely
            // further down.
            var value = ja["value"] == null ? "" : ja["value"].ToString();

            // Only the text "false", in any letter case, hides the element; a missing show key
            // draws it.
            var show = ja["show"]?.ToString().ToLower();
            if (show == "false")
                return null;
            // top and left are used as the numbers given, while width and height pass through
            // UnitTransform, and a missing or empty width or height becomes 0.
            var top = (float) ja["top"];
            var left = (float) ja["left"];
            var width = string.IsNullOrEmpty(ja["width"]?.ToString()) ? 0 : UnitTransform.StrDataTransToPrintUnit(ja["width"]?.ToString());
            var height = string.IsNullOrEmpty(ja["height"]?.ToString()) ? 0 : UnitTransform.StrDataTransToPrintUnit(ja["height"].ToString());
            // Shifts the box by the page-wide PageEntity offsets, as the other element types here
            // also do.
            left = PageEntity.OffsetX != 0 ? left + PageEntity.OffsetX : left;
            top = PageEntity.OffsetY != 0 ? top + PageEntity.OffsetY : top;
            if (!string.IsNullOrEmpty(value))
            {
                ExecuteText(g, ja, value, left, top, width, height);
            }
            return null;
        }

        /// <summary>
        /// Table-cell variant: the position comes from the caller, the width is the cell width
        /// tdWidth, only the height is read from JSON, and there is no show check.
        /// </summary>
        public override void ExecuteRender(Graphics g, JObject ja, float left, float top, float trHeight,
            float tdWidth)
        {
            var height = string.IsNullOrEmpty(ja["height"]?.ToString()) ? 0 : UnitTransform.StrDataTransToPrintUnit(ja["height"].ToString());
            var value = ja["value"] == null ? "" : ja["value"].ToString();
            left = PageEntity.OffsetX != 0 ? left + PageEntity.OffsetX : left;
            top = PageEntity.OffsetY != 0 ? top + PageEntity.OffsetY : top;
            // Uses the row height when the row is more than 3.1 taller than the element; for
            // example trHeight 10 and height 5 gives 6.9 > 5, so height becomes 10, while trHeight
            // 7 gives 3.9, so 5 is kept.
            if ((trHeight - 3.1f) > height)
            {
                //行剩余空间大于3的是TD的宽度绘制
                height = trHeight;
            }
            if (!string.IsNullOrEmpty(value))
            {
                ExecuteText(g, ja, value, left, top, tdWidth, height);
            }
        }

        private void ExecuteText(Graphics g, JObject jObject, string value, float left, float top, float width, float height)
        {
            // Falls back to a fixed default font family when fontFamily is absent.
            var font = jObject["fontFamily"] != null
                ? jObject["fontFamily"].ToString()
                : "黑体";
            var size = jObject["fontSize"] == null ? 18 : (float) jObject["fontSize"];
            var function = jObject["function"]?.ToString();
            // With function "upperByRMB" the value is rewritten by UnitTransform.GetMoneyUpper; on
            // failure the error is logged and the text becomes empty, yet the background and
            // border are still drawn.
            switch (function)
            {
                //人民币大写
                case "upperByRMB":
                    try {
                        value = UnitTransform.GetMoneyUpper(value);
                    }
                    catch (Exception e) {
                        logger.Error("upperByRMB error:" + e.Message);
                        value = "";
                    }
                    
                    break;
            }

            //边框样式处理
            var border = jObject["border"] == null ? "" : jObject["border"]?.ToString();
            // Only the first space-separated token matters: "1px solid black" gives "1px", so
            // width 1; "none" or an empty border gives no border.
            var borderss = border.Split(' ');
            //1. border:none|1px solid black
            var hasBorder = false;
            float borderWidth = 1;
            if (borderss[0] != "none" && !string.IsNullOrEmpty(borderss[0])) {
                hasBorder = true;
                try {
                    // If the first token does not parse, for example "solid", the error is logged
                    // but hasBorder stays true with width 1.
                    borderWidth = Convert.ToSingle(borderss[0].Replace("px", ""));
                }
                catch (Exception e) {
                    logger.Error("Text border width data error:" + e.Message);
                }
            }
            // Converts after the border step; a missing fontSize is 18, as in Text.
            size = UnitTransform.StrDataTransToPrintUnit(size.ToString());//转换字体单位 =》mm
            //2. font color ==> color
            var color = jObject["color"] != null ? jObject["color"].ToString() : "#000000";
            // A non-blank foreColor overrides color.
            if (!string.IsNullOrEmpty(jObject["foreColor"]?.ToString().Trim())) {
                color = jObject["foreColor"].ToString().Trim();
            }
            //4. alpha || alpha: 0(fully transparent) -> 255(fully opaque)
            var alpha = jObject["alpha"] != null ? jObject["alpha"].ToString().Trim() : "255";
            alpha = alpha == "250" ? "255" : alpha;//修复250引起的Convert.ToInt32异常
            //3. background ==> label standerd
            var background = jObject["backgroundColor"] != null ? jObject["backgroundColor"].ToString().Trim() : "#FFFFFF";
            //5.align item ==> vertical-align:[top,center,bottom]
            var alignItem = jObject["alignItem"] == null ? "center" : jObject["alignItem"].ToString();
            //6.justify-content ==>[flex-start（left）, flex-end（right）, center（middle）]
            var justifyContent = jObject["justifyContent"] == null ? "center" : jObject["justifyContent"].ToString();
            //7.font-weight ==> normal、bold、lighter
            var fontWeight = FontStyle.Regular;
            // Only "bold" changes the weight; "lighter" and any unknown value draw regular.
            switch (jObject["fontWeight"] != null ? jObject["fontWeight"].ToString() : "normal") {
                case "normal":
                    fontWeight = FontStyle.Regular;
                    break;
                case "bold":
                    fontWeight = FontStyle.Bold;
                    break;
                case "lighter":
                    fontWeight = FontStyle.Regular;
                    break;
                default:
                    fontWeight = FontStyle.Regular;
                    break;
            }
            //8. font-style：normal | italic | oblique
            var fontStyle = jObject["fontStyle"] != null ? jObject["fontStyle"].ToString().Trim() : "normal";
            switch (fontStyle) {
                case "normal":
                    break;
                case "italic":
                case "oblique":
                    // Styles accumulate in one FontStyle value, so bold, italic, underline and
                    // strikeout can combine.
                    fontWeight |= FontStyle.Italic;
                    break;
            }
            //9. text-decoration：none | underline | overline（不支持） | line-through
            var textDecoration = jObject["textDecoration"] != null ? jObject["textDecoration"].ToString().Trim() : "none";
            switch (textDecoration) {
                case "none":
                    break;
                case "underline":
                    fontWeight |= FontStyle.Underline;
                    break;
                case "overline":
                    break;
                case "line-through":
                    fontWeight |= FontStyle.Strikeout;
                    break;
            }
            // Sizes of 5 or more are reduced by 1.57, for example 6.35 becomes 4.78; smaller sizes
            // are used unchanged.
            var ft = new Font(font, size >= 5 ? size - 1.57f : size, fontWeight);
            var fmtText = StringFormat.GenericTypographic;
            // Only flex-start and flex-end pick top or bottom; any other alignItem, including the
            // default "center", centres the text vertically.
            switch (alignItem) {
                case "flex-start":
                    fmtText.LineAlignment = StringAlignment.Near;
                    break;
                case "flex-end":
                    fmtText.LineAlignment = StringAlignment.Far;
                    break;
                default:
                    fmtText.LineAlignment = StringAlignment.Center;
                    break;
            }
            // An unknown justifyContent leaves the StringFormat's existing horizontal alignment.
            if ("flex-start" == justifyContent) {
                fmtText.Alignment = StringAlignment.Near;
            } else if ("center" == justifyContent) {
                fmtText.Alignment = StringAlignment.Center;
            } else if ("flex-end" == justifyContent) {
                fmtText.Alignment = StringAlignment.Far;
            }
            // alpha must parse as an integer from 0 to 255, or Convert.ToInt32 or Color.FromArgb
            // throws.
            var brush = new SolidBrush(Color.FromArgb(Convert.ToInt32(alpha), ColorTranslator.FromHtml(color)));
            //10.writing-mode
            var writingMode = jObject["writingMode"] != null ? jObject["writingMode"].ToString() : "lr";//lr:从左往右，tb:从上往下
            //11.whiteSpace：nowrap != normal
            var whiteSpace = jObject["whiteSpace"] != null ? jObject["whiteSpace"].ToString() : "normal";
            // Only "tb" sets vertical flow; "rl" and any other writing mode are laid out
            // horizontally.
            var vertical = writingMode == "tb" ? StringFormatFlags.DirectionVertical | StringFormatFlags.DirectionRightToLeft : 0;
            fmtText.FormatFlags |= vertical;
            // The output box starts as the given box; only the pre-wrap branch can enlarge it.
            var outHeight = height;//输出高度
            var outWidth = width;//输出宽度
            // pre-line keeps both the font and the box, pre-wrap keeps the font and grows the box,
            // and any other value (normal, nowrap) keeps the box and shrinks the font.
            switch (whiteSpace)
            {
                case "pre-line":
                    // This assignment replaces every earlier flag, keeping the vertical-direction
                    // flags for "tb".
                    fmtText.FormatFlags = StringFormatFlags.LineLimit | vertical;
                    break;
                case "pre-wrap":
                    // Likewise keeps the vertical-direction flags; the box is then widened or
                    // heightened to the measured text rather than shrinking the font.
                    fmtText.FormatFlags = StringFormatFlags.NoClip | vertical;
                    switch (writingMode)
                    {
                        case "tb":
                            //auto line-feed
                            SizeF layoutRect = new SizeF(float.MaxValue, height);//布局矩形(设置高度，自动宽度)
                            // The layout has a fixed height and unbounded width, so the measured
                            // width is how far the vertical columns spread sideways.
                            SizeF rect = g.MeasureString(value, ft, layoutRect, fmtText, out int codePointsFitted, out int linesFilled);
                            outWidth = rect.Width;
                            break;
                        case "rl":
                        default:
                            // The width is truncated to an int for wrapping, for example 40.7
                            // wraps at 40, and the wrapped height becomes the output height.
                            SizeF rf = g.MeasureString(value, ft, (int) width, fmtText);
                            outHeight = rf.Height;
                            break;
                    }
                    break;
                default:
                    fmtText.FormatFlags = StringFormatFlags.NoClip | vertical;
                    switch (writingMode) {
                        case "tb":
                            AutoSmallForVerticalText(ref ft, value, width, height, g, fontWeight, fmtText);
                            break;
                        case "rl":
                        default:
                            AutoSmallForMulti(ref ft, value, width, height, g, fontWeight, fmtText);
                            break;
                    }

                    break;
            }
            // The box can only grow: for example, a measured width of 55 in a 40-wide box gives
            // 55, while a measured 30 keeps 40.
            outHeight = outHeight > height ? outHeight : height;
            outWidth = outWidth > width ? outWidth : width;
            // The text rectangle starts half a unit in from top and left; the background and
            // border use this same rectangle.
            var drawRect = new RectangleF(left + 0.5f, top + 0.5f, outWidth, outHeight);
            //rotate ==> transform:rotate(90deg);
            var rotate = jObject["rotate"] != null ? jObject["rotate"].ToString() : "0";
            // Graphics.Transform returns a copy, so rotations take effect only when assigned back,
            // and the reverse rotation about the same point restores the earlier orientation.
            var matrix = g.Transform;
            if (!string.IsNullOrEmpty(rotate) && rotate != "0") {
                float angle=Convert.ToSingle(rotate);
                // The pivot is the centre of the original width and height, not of the possibly
                // enlarged output box.
                matrix.RotateAt(angle, new PointF(left + width / 2, top + height / 2));
                g.Transform = matrix;
                // A white background, compared ignoring case, is treated as none and not filled.
                if (background.ToUpper() != "#FFFFFF") {
                    g.FillRectangle(new SolidBrush(ColorTranslator.FromHtml(background)), drawRect);
                }
                g.DrawString(value, ft, brush, drawRect, fmtText);
                matrix.RotateAt(-angle, new PointF(left + width / 2, top + height / 2));
                g.Transform = matrix;
            }
            else {
                if (background.ToUpper() != "#FFFFFF") {
                    g.FillRectangle(new SolidBrush(ColorTranslator.FromHtml(background)), drawRect);
                }
                g.DrawString(value, ft, brush, drawRect, fmtText);
            }
            //绘制边框
            if (hasBorder) {
                // The border is always black and drawn after the text, so it lies on top of it.
                g.DrawRectangle(new Pen(new SolidBrush(Color.Black), borderWidth), drawRect.X, drawRect.Y, drawRect.Width, drawRect.Height);
            }
            fmtText.Dispose();
        }

        /// <summary>
        /// Shrinks the font by 0.25 per step until the wrapped text height fits the box; a height of
        /// 0 (none given) keeps the font. The caller's font is disposed and replaced through the
        /// ref parameter.
        /// </summary>
        private void AutoSmallForMulti(ref Font f, string content, float rectWidth, float rectHeight,
            Graphics g, FontStyle style, StringFormat fmtText)
        {
            var size = f.Size;
            // The wrapping width is truncated to an int, matching the measurement in ExecuteText.
            var conFont = g.MeasureString(content, f, (int)rectWidth, fmtText);

            // Nothing bounds size from below; the loop ends only when the measured height fits.
            while (rectHeight > 0 && conFont.Height > rectHeight)
            {
                f.Dispose();
                size -= 0.25f;
                f = new Font(f.FontFamily, size, style);
                conFont = g.MeasureString(content, f, (int)rectWidth, fmtText);
            }
        }

        private void AutoSmallForVerticalText(ref Font f, string content, float rectWidth, float rectHeight,
            Graphics g, FontStyle style, StringFormat fmt) {
            // Height is fixed and width unbounded, so text flows into vertical columns whose total
            // width is compared with rectWidth.
            SizeF layoutRect = new SizeF(float.MaxValue, rectHeight);//布局矩形(设置高度，自动宽度)
            var size = f.Size;
            SizeF conFont = g.MeasureString(content, f, layoutRect, fmt, out int codePointsFitted, out int linesFilled);

            // Unlike the height check in AutoSmallForMulti, there is no zero check here, so each
            // step shrinks by 0.25 until the column span fits rectWidth.
            while (conFont.Width > rectWidth) {
                f.Dispose();
                size -= 0.25f;
                f = new Font(f.FontFamily, size, style);
                conFont = g.MeasureString(content, f, layoutRect, fmt, out codePointsFitted, out linesFilled);
            }
        }
    }
}
