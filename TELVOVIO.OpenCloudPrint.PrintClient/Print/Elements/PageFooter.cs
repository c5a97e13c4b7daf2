/*
 * Both render overloads throw NotImplementedException, so any attempt to draw this element through
 * this class fails at once.
 */
using System;
using System.Drawing;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements
{
    /// <summary>
    /// 描述：页尾 (内部引用使用)
    /// 日期：2016-03-10 12:00
    /// </summary>
    public class PageFooter : RenderElementBase
    {
        #region 执行
        /// <summary>
        /// Calling this overload or the table-cell one raises immediately; nothing is drawn.
        /// </summary>
        public override JObject ExecuteRender(Graphics g, JObject ja)
        {
            throw new NotImplementedException();
        }
        public override void ExecuteRender(Graphics g, JObject ja, Single pX, Single pY, float trHeight, float tdWidth)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
