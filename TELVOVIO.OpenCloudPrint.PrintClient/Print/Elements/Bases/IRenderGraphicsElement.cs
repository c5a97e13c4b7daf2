/*
 * Defines the contract that element renderers implement, the per-page settings a renderer receives
 * before it draws, and an abstract base that supplies the PageEntity property and a shared logger.
 * The locator resolves a renderer, assigns PageEntity, and then calls one of the two ExecuteRender
 * overloads.
 */
using Newtonsoft.Json.Linq;
using System.Drawing;



using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using System.Reflection;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases
{
    public class PageEntity
    {
        public PageEntity()
        {
        }

        public string Key { get; set; }

        /// <summary>
        /// Water uses this as the alpha of its gray text, so it must stay within 0 to 255; the
        /// default of 100 gives a partly transparent mark.
        /// </summary>
        public int WaterOpacity { get; set; } = 100;

        public int CurrentTaskPageCount { get; set; } = 1;

        public int CurrentTaskPageScript { get; set; } = 1;

        public int IsPrintLight { get; set; } = 0;

        public float PageWidth { get; set; }
        public float PageHeight { get; set; }

        /// <summary>
        /// Text and Water add these to each element's left and top, which shifts the whole layout
        /// on the page.
        /// </summary>
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }

        public int PageCount { get; set; }
        public int CurrentPage { get; set; }
        public int logoTop { get; set; }

        public int logoBottom { get; set; }
        public int logoGray { get; set; }
    }
    public interface IRenderGraphicsElement
    {
        /// <summary>
        /// 打印分页实体在外界获得的渲染vo码，在执行渲染器之前提供；
        /// </summary>
        PageEntity PageEntity { get; set; }

        /// <summary>
        /// 标准tag（含子标签和属性）生成器
        /// </summary>
        /// <param name="g"></param>
        /// <param name="ja"></param>
        /// <returns></returns>
        JObject ExecuteRender(Graphics g, JObject ja);

        /// <summary>
        /// 渲染器执行函数
        /// </summary>
        /// <param name="g"></param>
        /// <param name="ja"></param>
        /// <param name="pX"></param>
        /// <param name="pY"></param>
        /// <param name="trHeight"></param>
        /// <param name="tdWidth"></param>
        void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth);
    }

    public abstract class RenderElementBase : IRenderGraphicsElement
    {

        /// <summary>
        /// page entity propty.
        /// </summary>
        public PageEntity PageEntity { get; set; }





        /// <summary>
        /// Static, so every renderer subclass shares one factory and one logger, named after
        /// RenderElementBase rather than after the subclass.
        /// </summary>
        protected static ILogFactory log4NetFactory = new Log4NetFactory(@"Config\log4net.config", AppDescriptor.AppName);
        protected static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Both overloads are abstract; Text and Water implement only this one and throw
        /// NotSupportedException from the positional one.
        /// </summary>
        public abstract JObject ExecuteRender(Graphics g, JObject ja);
        public abstract void ExecuteRender(Graphics g, JObject ja, float pX, float pY, float trHeight, float tdWidth);

    }
}
