/*
 * Renders a barcode element. It reads placement and barcode options from the element's JSON, asks
 * BarCodeUtile.GetBarcodeForLib for an unrotated image sized to the box, optionally turns it by a
 * fixed step, and draws it into the box. If any step throws, the content is written as small
 * centered text in the same box and the exception is rethrown to the caller. The table-cell
 * overload throws.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using TELVOVIO.OpenCloudPrint.Common.Utiles;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    /// <summary>
    /// 描述：条码(已解析) 
    /// 日期：2016-03-10 12:00
    /// </summary>
    internal class Barcode : RenderElementBase
    {

        /// <summary>
        /// Only these three exact strings rotate the image. Any other rotate value, including none,
        /// leaves the image as generated.
        /// </summary>
        private Dictionary<string, RotateFlipType> BarCodeRotateDict = new Dictionary<string, RotateFlipType>()
        {
            {"90deg", RotateFlipType.Rotate90FlipNone},{"180deg", RotateFlipType.Rotate180FlipNone},{"270deg", RotateFlipType.Rotate270FlipNone }
        };
        #region 执行
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            String content = ja["content"] == null ? "" : ja["content"].ToString();
            if (String.IsNullOrEmpty(content) || ja["show"]?.ToString().ToLower() == "false")
            {
                return null;
            }
            // Declared before the try so the catch block can still draw the fallback text. If
            // conversion fails early, the values not yet set stay 0.
            Single top = 0f;
            Single left = 0f;
            Single width = 0f;
            Single height = 0f;
            try
            {
                top = UnitTransform.StrDataTransToPrintUnit(ja["top"]?.ToString() ?? "0.0");
                left = UnitTransform.StrDataTransToPrintUnit(ja["left"]?.ToString() ?? "0.0");
                width = UnitTransform.StrDataTransToPrintUnit(ja["width"]?.ToString() ?? "0.0");
                height = UnitTransform.StrDataTransToPrintUnit(ja["height"]?.ToString() ?? "0.0");

                left = (PageEntity.OffsetX != 0) ? left + PageEntity.OffsetX : left;
                top = (PageEntity.OffsetY != 0) ? top + PageEntity.OffsetY : top;
                if (!String.IsNullOrEmpty(content))
                {
                    // Defaults when a key is absent: CODE128 format, bar width "1", aspect ratio
                    // "2.00", no text, and the label at BottomCenter. A "dm" suffix is stripped,
                    // so "2dm" becomes "2".
                    String Format = ja["format"] == null ? "CODE128" : ja["format"].ToString();
                    String barWidth = ja["barWidth"] == null ? "1" : ja["barWidth"].ToString();
                    barWidth = barWidth.Replace("dm", "");
                    String aspectRatio = ja["aspectRatio"] == null ? "2.00" : ja["aspectRatio"].ToString();
                    String isText = ja["isText"] == null ? "false" : ja["isText"].ToString();
                    String labelLocation = ja["labelLocation"] == null ? "BottomCenter" : ja["labelLocation"].ToString();
                    var picRatio = CachUtile.GetValue("picRatio");
                    if (string.IsNullOrEmpty(picRatio))
                    {
                        picRatio = "1";
                    }
                    String rotate = ja["rotate"] != null ? ja["rotate"].ToString() : string.Empty;
                    // Width and height are truncated to whole numbers for the generator, so 150.7
                    // becomes 150.
                    var barcode = BarCodeUtile.GetBarcodeForLib(content, RotateFlipType.RotateNoneFlipNone, (int)width, (int)height, Format, barWidth, aspectRatio, isText, labelLocation);
                    if (BarCodeRotateDict.ContainsKey(rotate))
                    {
                        barcode.RotateFlip(BarCodeRotateDict[rotate]);
                    }
                    // The image is always scaled into the original width-by-height box, so after a
                    // 90 or 270 degree turn its swapped dimensions are stretched to fit.
                    g.DrawImage(barcode, left, top, width, height);
                }

            }
            catch (Exception)
            {

                // The fallback draws the raw content at 6 points, centered both ways, then
                // rethrows so the caller still sees the failure.
                StringFormat _fmtText = new StringFormat();
                _fmtText.Alignment = StringAlignment.Center;
                _fmtText.LineAlignment = StringAlignment.Center;
                RectangleF rf = new RectangleF(left, top, width, height);
                g.DrawString(content, new Font("黑体", 6f), new SolidBrush(Color.Black), rf, _fmtText);
                throw;
            }
            return null;
        }
        public override void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
