/*
 * Draws a right-pointing chevron for one template element: two black lines join the top-left and
 * bottom-left corners of the element's box to the midpoint of its right edge. Position and size
 * are read from the element JSON, converted to print units and shifted by the page offsets in
 * PageEntity. The JObject overload returns null on every path.
 */
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using Newtonsoft.Json.Linq;
using System.Drawing;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    /// <summary>
    ///  箭头
    /// </summary>
    public class Arrow : RenderElementBase
    {
        /// <summary>
        /// 渲染唯一接口 
        /// </summary>
        /// <param name="g">Graph对象</param>
        /// <param name="ja">单个积木元素属性</param>
        /// <returns></returns>
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            // A missing "show" key gives null, which is not "false", so the element is drawn;
            // "False" also hides it because of ToLower.
            if (ja["show"]?.ToString().ToLower() == "false")  //如果“show”属性为false，此元素不显示
            {
                return null;
            }
            // Missing coordinates default to "0.0", so an element with no keys collapses to a
            // zero-size chevron at the page offset.
            float top = UnitTransform.StrDataTransToPrintUnit(ja["top"]?.ToString() ?? "0.0");
            float left = UnitTransform.StrDataTransToPrintUnit(ja["left"]?.ToString() ?? "0.0");
            float width = UnitTransform.StrDataTransToPrintUnit(ja["width"]?.ToString() ?? "0.0");
            float height = UnitTransform.StrDataTransToPrintUnit(ja["height"]?.ToString() ?? "0.0");

            //处理边距
            left = PageEntity.OffsetX != 0 ? left += PageEntity.OffsetX : left;
            top = PageEntity.OffsetY != 0 ? top += PageEntity.OffsetY : top;

            PointF ptStart = new PointF(left, top);
            // The tip is half way down the right edge: left 10, top 20, width 30, height 40 gives
            // points (10,20), (40,40), (10,60).
            PointF ptCenter = new PointF(left + width, top + height / 2);
            PointF ptEnd = new PointF(left, top + height);

            string lw = ja["lineWidth"] == null ? "1px" : ja["lineWidth"]?.ToString();
            lw = "1px";  //修正为1像素门限，打印后很小是纸张问题
            // The width always comes from the fixed "1px" string, whatever lineWidth the element
            // carries.
            float lineWidth = UnitTransform.StrDataTransToPrintUnit(lw);

            Pen p = new Pen(Color.Black, lineWidth);

            //画线条
            g.DrawLine(p, ptStart, ptCenter);
            g.DrawLine(p, ptCenter, ptEnd);

            return null;
        }

        public override void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth)
        {
        }
    }
}
