/*
 * Draws a logo image from the element's content at the converted, page-offset position, stretched
 * to the given width and height. PageEntity controls whether the image is loaded in grey and
 * whether top or bottom logos are printed at all.
 */
using System;
using System.Drawing;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    internal class Logo : RenderElementBase
    {
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            var value = ja["content"] == null ? "" : ja["content"].ToString();
            var show = ja["show"]?.ToString().ToLower();
            // Nothing is drawn when content is empty or show is "false" in any letter case.
            if (string.IsNullOrEmpty(value) || show == "false")
                return null;
            var top = UnitTransform.StrDataTransToPrintUnit((ja["top"]?.ToString()) == null ? "0.0" : ja["top"]?.ToString());
            var left = UnitTransform.StrDataTransToPrintUnit((ja["left"]?.ToString()) == null ? "0.0" : ja["left"]?.ToString());
            var width = UnitTransform.StrDataTransToPrintUnit((ja["width"]?.ToString()) == null ? "0.0" : ja["width"]?.ToString());
            var height = UnitTransform.StrDataTransToPrintUnit((ja["height"]?.ToString()) == null ? "0.0" : ja["height"]?.ToString());

            left = PageEntity.OffsetX != 0 ? left + PageEntity.OffsetX : left;
            top = PageEntity.OffsetY != 0 ? top + PageEntity.OffsetY : top;

            if (!string.IsNullOrEmpty(value))
            {
                /**
                 * 对logo进行灰度处理
                 **/
                var position = ja["position"]?.ToString();
                position = String.IsNullOrEmpty(position) ? "top" : position;
                System.Drawing.Image img;
                // A logoGray of exactly 1 loads the grey form of the image; any other value loads
                // it unchanged.
                if (PageEntity.logoGray == 1)
                {
                    img = ImageChangeUtile.GetImage(value, true);
                }
                else
                {
                    img = ImageChangeUtile.GetImage(value, false);
                }

                 // position defaults to "top", and each position prints only when its PageEntity
                 // flag is 1; a position other than top or bottom is never drawn.
                 if (position == "top" && PageEntity.logoTop == 1)
                {
                    // The image is scaled to the box, so a box with a different aspect ratio
                    // distorts it.
                    g.DrawImage(img, left, top, width, height);
                }
                 if (position == "bottom" && PageEntity.logoBottom == 1)
                {
                    g.DrawImage(img, left, top, width, height);
                }
            }
            return null;
        }

        public override void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth)
        {
        }
    }
}
