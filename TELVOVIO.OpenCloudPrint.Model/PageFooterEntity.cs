/*
 * Describes a template's page footer band, with its height, border colour and top spacing held as
 * text and its child elements held as a raw JArray, so the element types named below are not
 * checked here. The boder property serializes under that exact key, and null members are skipped.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.Model
{
    public class PageFooterEntity
    {
        /// <summary>
        /// PageFooter区域高度
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string height { get; set; }

        /// <summary>
        /// PageFooter区域边框色
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string boder { get; set; }

        /// <summary>
        /// PageFooter容器类型下包含任意基本类型：
        /// image、text、polygon、ellipse、polyline、straightline、buzhidao
        ///但不包含table和barcode类型
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public JArray children { get; set; }

        /// <summary>
        /// PageFooter区域顶部间距
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string top { get; set; }
    }
}
