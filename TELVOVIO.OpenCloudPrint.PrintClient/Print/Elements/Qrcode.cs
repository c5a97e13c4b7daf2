/*
 * Draws a code image built from the element's content. The box is converted from JSON and shifted
 * by the page offsets, and the image is stretched to fill it.
 */
using System.Drawing;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    internal class Qrcode : RenderElementBase
    {
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            var value = ja["content"] == null ? "" : ja["content"].ToString();
            var show = ja["show"]?.ToString().ToLower();
            if (show == "false")
                return null;
            var top = UnitTransform.StrDataTransToPrintUnit((ja["top"]?.ToString()) == null ? "0.0" : ja["top"]?.ToString());
            var left = UnitTransform.StrDataTransToPrintUnit((ja["left"]?.ToString()) == null ? "0.0" : ja["left"]?.ToString());
            var width = UnitTransform.StrDataTransToPrintUnit((ja["width"]?.ToString()) == null ? "0.0" : ja["width"]?.ToString());
            var height = UnitTransform.StrDataTransToPrintUnit((ja["height"]?.ToString()) == null ? "0.0" : ja["height"]?.ToString());

            left = PageEntity.OffsetX != 0 ? left + PageEntity.OffsetX : left;
            top = PageEntity.OffsetY != 0 ? top + PageEntity.OffsetY : top;

            // Empty content draws nothing, though the box is still computed.
            if (!string.IsNullOrEmpty(value))
            {
                // The generated image is scaled to width by height, so a non-square box stretches
                // it.
                var image = BarCodeUtile.Create_ImgCode(value, 10);
                g.DrawImage(image, left, top, width, height);
            }
            return null;
        }

        public override void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth)
        {
        }
    }
}
