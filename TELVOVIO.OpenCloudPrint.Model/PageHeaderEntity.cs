/*
 * Describes a template's page header band in the same shape as the footer: height, boder colour
 * and top spacing as strings, with child elements in an unchecked JArray. Members that are null
 * are omitted when the header is written back to JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.Model
{
    public class PageHeaderEntity
    {
        /// <summary>
        /// PageHeader容器类型
        ///PageHeader区域高度
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string height { get; set; }

        /// <summary>
        /// PageHeader区域边框色
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string boder { get; set; }

        /// <summary>
        /// PageHeader容器类型下包含任意基本类型：image、text、polygon、ellipse、polyline、straightline、buzhidao
        ///但不包含table和barcode类型
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public JArray children { get; set; }

        /// <summary>
        /// PageHeader区域顶部间距
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string top { get; set; }
    }
}
