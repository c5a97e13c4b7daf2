using Newtonsoft.Json;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// 先走本地模板缓存打印
    /// 代码走相对路径的本地模板文件
    /// </summary>
    public class TemplateCacheEntity
    {
        /// <summary>
        /// URL 地址
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string url { get; set; }

        /// <summary>
        /// 原始URL
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string originalUrl { get; set; }

        /// <summary>
        /// 模板编码
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string templateCode { get; set; }

        /// <summary>
        /// 本地模板缓存文件绝对路径
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string localCachePath { get; set; }

        /// <summary>
        /// 是否属于自定义模板，通过模板编码生成模板的地址路径
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string isCustomTemplateCode { get; set; }

        /// <summary>
        /// 标准模板数据
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string tempData { get; set; }

        /// <summary>
        /// 自定义模板数据
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string customTempData { get; set; }

        /// <summary>
        /// 缓存时间
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string cacheTime { get; set; }

        /// <summary>
        /// 最后使用
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string lastUseTime { get; set; }
    }
}
