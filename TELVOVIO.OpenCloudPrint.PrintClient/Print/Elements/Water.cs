/*
 * Draws a watermark text element whose content, position and font come from the JSON, while its
 * color is a fixed gray with the page's WaterOpacity as alpha. The text is always bold and
 * centered in both directions. whiteSpace decides whether the text is limited to whole lines,
 * measured, or shrunk to fit. Nothing here catches exceptions, so a failure in parsing, font
 * creation or drawing reaches the locator's caller.
 */
using System;
using System.Drawing;
using Newtonsoft.Json.Linq;

using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    class Water: RenderElementBase
    {
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {


            // Empty or missing content, or a show value of false in any case, draws nothing.
            string content = ja["content"] == null ? "" : ja["content"].ToString();

            if (string.IsNullOrEmpty(content.ToString()) || ja["show"]?.ToString().ToLower()=="false")
            {
                return null;
            }


            float pY = UnitTransform.StrDataTransToPrintUnit(ja["top"]?.ToString() ?? "0.0");
            float pX = UnitTransform.StrDataTransToPrintUnit(ja["left"]?.ToString() ?? "0.0");
            float trWidth = UnitTransform.StrDataTransToPrintUnit(ja["width"]?.ToString() ?? "0.0");
            float trHeight = UnitTransform.StrDataTransToPrintUnit(ja["height"]?.ToString() ?? "0.0");
            // The page offsets shift the watermark in the same way as other elements.
            pX = PageEntity.OffsetX == 0 ? pX : pX + PageEntity.OffsetX;
            pY = PageEntity.OffsetY == 0 ? pY : pY + PageEntity.OffsetY;

            // Read from PageEntity, which the locator must set before this runs; it defaults to
            // 100.
            int WaterOpacity = PageEntity.WaterOpacity;
            string fontName = ja["fontName"] != null ? ja["fontName"].ToString() : "黑体";
            // A missing fontSize defaults to 18, as in Text.
            float size = ja["fontSize"] == null ? 18.0f : (float)ja["fontSize"];

           
            var whiteSpace = ja["whiteSpace"] != null ? ja["whiteSpace"].ToString() : "normal";
            var writingMode = ja["writingMode"] != null ? ja["writingMode"].ToString() : "lr";
            // As in Text, sizes of 5 or more are reduced by 1.57 before use.
            Font font = new System.Drawing.Font(fontName, size >= 5 ? size - 1.57f : size, FontStyle.Bold);


            StringFormat fmtText = new StringFormat();


            // Alignment is fixed at center, and the JSON's alignment keys are not read here.
            fmtText.Alignment = System.Drawing.StringAlignment.Center;
            fmtText.LineAlignment = System.Drawing.StringAlignment.Center;



            var rectTrueHeight = trHeight;
            var rectTrueWidth = trWidth;
            switch (whiteSpace)
            {
                case "pre-line":
                    // LineLimit shows only whole lines that fit the box; this branch neither
                    // measures nor shrinks.
                    fmtText.FormatFlags =StringFormatFlags.LineLimit;
                    break;
                // pre-wrap keeps the font and measures the text extent, with unbounded width for
                // vertical text and at the given width for horizontal text.
                case "pre-wrap":

                    fmtText.FormatFlags = StringFormatFlags.NoClip;
                    if ("tb" == writingMode)
                    {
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
                        var sizeF = g.MeasureString(content, font, (int)trWidth, fmtText);
                        rectTrueHeight = sizeF.Height;
                    }


                    break;
                // Every other value, including the default normal, shrinks the bold font until the
                // text fits.
                case "compress-wrap":
                default:
                    fmtText.FormatFlags = StringFormatFlags.NoClip;
                    if ("tb" == writingMode)
                    {

                        AutoSmallForVerticalText(ref font, content, trWidth, trHeight, g, FontStyle.Bold, fmtText);

                    }
                    else
                    {
                        AutoSmallForMulti(ref font, content, trWidth, trHeight, g, FontStyle.Bold, fmtText);

                    }
                    break;
            }

            // Gray RGB 70,70,70 with alpha taken from WaterOpacity; a value outside 0 to 255
            // throws.
            SolidBrush brush = new SolidBrush(Color.FromArgb(WaterOpacity, 70, 70, 70));
            // The box uses the given width and the given height plus 4, not the measured size.
            RectangleF rect = new RectangleF(pX, pY, trWidth, trHeight + 4);

            g.DrawString(content, font, brush, rect, fmtText);






            brush.Dispose();

            // The result is always null.
            return null;
        }

        /// <summary>
        /// Positional rendering is not supported for watermarks.
        /// </summary>
        public override void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Steps the font size down by 0.25 until the wrapped text height fits; a height of 0 (none
        /// given) keeps the font. There is no lower bound, and the caller's font is disposed and
        /// replaced through the ref parameter.
        /// </summary>
        private void AutoSmallForMulti(ref Font f, string content, float rectWidth, float rectHeight, Graphics g, FontStyle style, StringFormat fmtText)
        {
            float size = f.Size;
            SizeF sizeF = g.MeasureString(content, f, (int)rectWidth, fmtText);

            float currentHeight = sizeF.Height;



            while (rectHeight > 0 && currentHeight > rectHeight)
            {
                f.Dispose();
                size = size - 0.25f;
                f = new Font(f.FontFamily, size, style);
                sizeF = g.MeasureString(content, f, (int)rectWidth, fmtText);
                currentHeight = sizeF.Height;


            }

        }

        /// <summary>
        /// Holds the height fixed with an unbounded width and steps the font down by 0.25 until the
        /// measured width fits; the caller's font is disposed and replaced through ref.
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
