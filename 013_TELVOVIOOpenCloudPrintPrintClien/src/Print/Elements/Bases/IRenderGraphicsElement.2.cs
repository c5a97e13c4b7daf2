using Newtonsoft.Json.Linq;
using System.Drawing;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases
{
    /// <summary>
    /// 渲染器接口
    /// </summary>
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
        void ExecuteRender(Graphics g, JObject ja,  float pX, float pY, float trHeight, float tdWidth);
    }
}
