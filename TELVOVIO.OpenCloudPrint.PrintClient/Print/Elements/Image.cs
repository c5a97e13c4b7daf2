/*
 * Draws an image element into its box after resolving its content through a chain of icon lookup
 * tables. Content is matched against fixed keys in the SfIcons dictionaries and replaced by the
 * mapped value at each hit. The final string is handed to ImageChangeUtile.GetImage. Any exception
 * is logged with the element's JSON and swallowed, so one bad image does not stop the page; the
 * table-cell overload throws.
 */
using System;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using TELVOVIO.OpenCloudPrint.Common.Utiles;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    /// <summary>
    /// 描述：图片(已解析) 
    /// 日期：2016-03-10 12:00
    /// </summary>
    public class Image : RenderElementBase
    {
        #region 执行
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            try
            {
                String content = ja["content"] == null ? "" : ja["content"].ToString();
                if (String.IsNullOrEmpty(content) || ja["show"]?.ToString().ToLower() == "false")
                {
                    return null;
                }
                var sizeMode = ja["sizeMode"]?.ToString();
                Single top = UnitTransform.StrDataTransToPrintUnit(ja["top"]?.ToString() ?? "0.0");
                Single left = UnitTransform.StrDataTransToPrintUnit(ja["left"]?.ToString() ?? "0.0");
                Single width = UnitTransform.StrDataTransToPrintUnit(ja["width"]?.ToString() ?? "0.0");
                Single height = UnitTransform.StrDataTransToPrintUnit(ja["height"]?.ToString() ?? "0.0");

                left = (PageEntity.OffsetX != 0) ? left + PageEntity.OffsetX : left;
                top = (PageEntity.OffsetY != 0) ? top + PageEntity.OffsetY : top;

                // The lookups run in sequence on the current value, so a value produced by one
                // table is checked against the following tables too.
                if (content.Equals("CODAmount:Visible"))
                {
                    content = SfIcons.CodAmountDict["CodAmount"];
                }
                if (SfIcons.AbFlagDict.Keys.Contains(content))
                {
                    content = SfIcons.AbFlagDict[content];
                }
                if (SfIcons.PrintIconDict.Keys.Contains(content))
                {
                    content = SfIcons.PrintIconDict[content];
                }
                if (SfIcons.XbFlagDict.Keys.Contains(content))
                {
                    content = SfIcons.XbFlagDict[content];
                }

                // A resolved string of 10 characters or fewer is not drawn and raises no error.
                if (content.Length > 10)
                {
                    System.Drawing.Image img = ImageChangeUtile.GetImage(content, false);
                    // With sizeMode "zoom" the image passes through GetThumbnail2 with height
                    // before width, both truncated to integers. The result is still drawn into the
                    // full box.
                    if (!string.IsNullOrEmpty(sizeMode) && sizeMode == "zoom")
                    {
                        img = ImageChangeUtile.GetThumbnail2(img, (int)height, (int)width);
                    }
                    g.DrawImage(img, left, top, width, height);
                }
            }
            catch (Exception ex)
            {
                // logger comes from the base class. The method returns null whether drawing
                // succeeded or failed.
                logger.Error("Item Render Error " + Environment.NewLine + ja.ToString() + Environment.NewLine + ex.ToString());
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
